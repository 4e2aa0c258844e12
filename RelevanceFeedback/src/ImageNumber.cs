/*
 * Pairs an image name with a category number; CategoryManager.ParseCategories creates one per
 * image element in a category file.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class ImageNumber
    {
        private string      m_name;
        private int         m_number;

        public string Name { get { return m_name; } }
        public int Number { get { return m_number; } }

        public ImageNumber(string name, int number)
        {
            m_name = name;
            m_number = number;
        }
    }
}
