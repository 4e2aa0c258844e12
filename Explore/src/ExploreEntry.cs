/*
 * Pairs an ExploreBase with its representation and layout state: a centre and small and big
 * rectangles written by ExploreData.CalculatePositions, plus a hover flag that starts false.
 */
using System.Drawing;

namespace TaldeRo.RelevanceFeedback
{
    public class ExploreEntry
    {
        private ExploreBase m_base;
        public Representation m_representation;
        public Point m_center;
        public Rectangle m_small;
        public Rectangle m_big;
        public bool m_mouseover;

        public ExploreEntry(ExploreBase eb, Representation r)
        {
            m_base = eb;
            m_representation = r;
            m_mouseover = false;
        }

        public ExploreBase Base
        {
            get { return m_base; }
        }
    }
}
