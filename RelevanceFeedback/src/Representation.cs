/*
 * Describes one item by an integer identifier, with its bitmap, category list, feature array, a
 * changeable relevance score and a table of caller data. Two items count as equal when their
 * identifiers match, whatever else differs, and hashing follows the identifier so hashed
 * collections agree with Equals. EqualsID and Sort plug into list searches and sorts, with Sort
 * ordering by relevance from highest to lowest.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{

    public class Representation
    {
        private int                         m_identifier;
        private Bitmap                      m_bitmap;
        private List<Category>              m_categories;
        private float                       m_relevance;
        private float[]                     m_features;
        private Hashtable                   m_userdata;

        public int                          Identifier      { get { return m_identifier; } }
        public Bitmap                       Bitmap          { set { m_bitmap = value; } get { return m_bitmap; } }
        public List<Category>               Categories      { get { return m_categories;  } }
        public float                        Relevance       { set { m_relevance = value; } get { return m_relevance; } }
        public float[]                      Features        { get { return m_features;  } }
        public Hashtable                    UserData        { set { m_userdata = value; } get { return m_userdata; } }


        /// <summary>
        /// Relevance starts at 0 and UserData at an empty table; the categories list and features
        /// array are the caller's own instances, not copies.
        /// </summary>
        public Representation(int identifier, Bitmap bitmap, List<Category> categories, float[] features)
        {
            m_identifier      = identifier;
            m_bitmap          = bitmap;
            m_categories      = categories;
            m_relevance       = 0f;
            m_features        = features;
            m_userdata = new Hashtable();
        }

        public override bool Equals(object obj)
        {
            Representation r = obj as Representation;

            if (r == null)
            {
                return false;
            }

            return m_identifier == r.m_identifier;
        }

        public override int GetHashCode()
        {
            return m_identifier.GetHashCode();
        }

        /// <summary>
        /// Returns a predicate that captures the identifier, for use with List.Find or FindIndex.
        /// </summary>
        public static Predicate<Representation> EqualsID(int identifier)
        {
            return delegate(Representation r)
            {
                return r.Identifier == identifier;
            };
        }

        /// <summary>
        /// Comparison for descending relevance: 0.9 comes before 0.4 because a higher relevance
        /// returns -1.
        /// </summary>
        public static int Sort(Representation a, Representation b)
        {
            if (a.Relevance > b.Relevance)
            {
                return -1;
            }
            else if (a.Relevance == b.Relevance)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// One line for the identifier, then one per category name.
        /// </summary>
        public override string ToString()
        {
            string s = "identifier = " + m_identifier + "\n";

            foreach (Category c in m_categories)
            {
                s += "category = " + c.Name + "\n";
            }

            return s;
        }
    }
}
