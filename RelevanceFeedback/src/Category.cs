/*
 * Holds one category's name and number with a counter that starts at zero and rises by one per Add
 * call; CategoryManager.AddIdentifier makes that call each time it maps an identifier to the
 * category.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class Category
    {
        private string      m_name;
        private int         m_number;
        private int         m_count;

        public string Name { get { return m_name; } }
        public int Number { get { return m_number; } }
        public int Count { get { return m_count; } }

        public Category(string name, int number)
        {
            m_name      = name;
            m_number    = number;
            m_count     = 0;
        }

        public void Add()
        {
            ++m_count;
        }

        public override string ToString()
        {
            return "name = " + m_name + ", number = " + m_number + ", count = " + m_count;
        }
    }
}
