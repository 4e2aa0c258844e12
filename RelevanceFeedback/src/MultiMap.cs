/*
 * A dictionary from each key to a list of values, where duplicates are kept and Count tallies
 * every value added, not the number of keys. Reading an unknown key yields a fresh empty list that
 * isn't stored, so adding to it doesn't change the map.
 */
using System.Collections.Generic;

namespace TaldeRo.RelevanceFeedback
{
    public class MultiMap<T, V>
    {
        private Dictionary<T, List<V>> m_map = new Dictionary<T, List<V>>();
    
        private int m_count = 0;

        public int Count { get { return m_count; } }

        public void Add(T key, V value)
        {
            List<V> l;

            if (m_map.TryGetValue(key, out l))
                l.Add(value);
            else
            {
                l = new List<V>();
                l.Add(value);
                m_map[key] = l;
            }

            m_count++;
        }

        public IEnumerable<T> Keys { get { return m_map.Keys; } }

        public List<V> this[T key]
        {
            get
            {
                List<V> l;

                if (m_map.TryGetValue(key, out l))
                {
                    return l;
                }
                else
                {
                    return new List<V>();
                }

            }
        }
    }
}
