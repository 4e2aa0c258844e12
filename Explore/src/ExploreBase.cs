/*
 * Immutable record of one image in an exploration: its identifier, its distance from the query
 * image and an angle in radians, which ExploreData feeds to Math.Cos and Math.Sin to place it
 * around a centre.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class ExploreBase
    {
        #region Data Members

        private int m_identifier;
        private float m_distance;
        private float m_angle;

        #endregion

        #region Properties

        public int Identifier
        {
            get { return m_identifier; }
        }

        public float Distance
        {
            get { return m_distance; }
        }

        public float Angle
        {
            get { return m_angle; }
        }

        #endregion

        public ExploreBase(int identifier, float distance, float angle)
        {
            m_identifier = identifier;
            m_distance = distance;
            m_angle = angle;
        }
    }
}
