namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Pairs an image identifier with its distance for ranking.
    /// </summary>
    public class ImageDistance
    {
        private int m_identifier;
        private float m_distance;

        public int Identifier { get { return m_identifier; } set { m_identifier = value; } }
        public float Distance { get { return m_distance; } set { m_distance = value; } }

        public ImageDistance(int identifier, float distance)
        {
            m_identifier = identifier;
            m_distance = distance;
        }

        /// <summary>
        /// Comparison for List.Sort that puts smaller distances first. NaN distances compare as
        /// greater than every number and equal to each other.
        /// </summary>
        public static int Sort(ImageDistance a, ImageDistance b)
        {
            if (a.Distance < b.Distance || float.IsNaN(b.Distance) && !float.IsNaN(a.Distance))
                return -1;
            else if (a.Distance == b.Distance || float.IsNaN(a.Distance) && float.IsNaN(b.Distance))
                return 0;

            return 1;
        }
    }
}
