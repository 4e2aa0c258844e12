/*
 * Builds and lays out a radial map of images around a query image. The first constructor turns a
 * list of image distances into ExploreList, with the query at index 0 at distance zero and every
 * other image given a random angle. ChangeRange picks a random, index-sorted subset of the first
 * Range neighbours and fetches their representations through the supplied delegate.
 * CalculatePositions then writes screen centres and rectangles into those entries, so it must run
 * again after each ChangeRange. DisplayList starts with the base entry after every constructor and
 * every rebuild.
 */
using System;
using System.Collections.Generic;

namespace TaldeRo.RelevanceFeedback
{
    public class ExploreData
    {
        /// <summary>
        /// Looks up the representation for an image identifier; ChangeRange calls it once for each
        /// neighbour it picks.
        /// </summary>
        public delegate Representation GetRepresentation(int identifier);

        #region Data Members

        private List<ExploreBase> m_exploreList;
        private ExploreEntry m_baseEntry;
        private List<ExploreEntry> m_displayList;
        private int m_range;
        /// <summary>
        /// Number of neighbours, ExploreList.Count minus one for the base; ChangeRange clamps its
        /// argument to 0..this value.
        /// </summary>
        private int m_rangemax;
        private int m_display;
        private GetRepresentation m_getRepresentation;

        #endregion

        #region Properties

        public List<ExploreBase> ExploreList
        {
            get { return m_exploreList; }
        }

        public ExploreEntry BaseEntry
        {
            get { return m_baseEntry; }
        }

        public List<ExploreEntry> DisplayList
        {
            get { return m_displayList; }
        }

        public int Range
        {
            get { return m_range; }
        }

        public int RangeMax
        {
            get { return m_rangemax; }
        }

        public int Display
        {
            get { return m_display; }
        }

        #endregion

        public ExploreData(Representation r, List<ImageDistance> d, int display, GetRepresentation getRepresentation)
        {
            // An empty list is rejected; a list holding only the query image passes and gives
            // RangeMax 0.
            if (d.Count < 1)
            {
                throw new Exception();
            }

            m_getRepresentation = getRepresentation;

            m_baseEntry = new ExploreEntry(new ExploreBase(r.Identifier, 0.0f, 0.0f), r);

            m_exploreList = new List<ExploreBase>(d.Count);
            m_exploreList.Add(m_baseEntry.Base);
            float angle;
            ExploreBase base_;
            foreach (ImageDistance id in d)
            {
                // Skips the query image so it appears once, at index 0; the order of d is kept,
                // and CalculatePositions relies on that order.
                if (id.Identifier != r.Identifier)
                {
                    angle = (float)(StaticRandom.NextDouble() * 2.0 * Math.PI);
                    base_ = new ExploreBase(id.Identifier, id.Distance, angle);
                    m_exploreList.Add(base_);
                }
            }

            m_range = 0;
            m_rangemax = m_exploreList.Count - 1;
            m_display = display;

            m_displayList = new List<ExploreEntry>(1);
            m_displayList.Add(m_baseEntry);
        }

        /// <summary>
        /// The lists are new, but the ExploreBase and ExploreEntry objects are shared with ed, so
        /// positions written by CalculatePositions on either object are seen by both.
        /// </summary>
        public ExploreData(ExploreData ed, GetRepresentation getRepresentation)
        {
            m_exploreList = new List<ExploreBase>();
            m_exploreList.AddRange(ed.ExploreList);
            m_baseEntry = ed.BaseEntry;
            m_displayList = new List<ExploreEntry>();
            m_displayList.AddRange(ed.DisplayList);
            m_range = ed.Range;
            m_rangemax = ed.RangeMax;
            m_display = ed.Display;
            m_getRepresentation = getRepresentation;
        }

        public void ChangeRange(int range)
        {
            if (range < 0)
            {
                range = 0;
            }
            else if (range > m_rangemax)
            {
                range = m_rangemax;
            }

            // An unchanged clamped range keeps the current random selection.
            if (range == m_range)
            {
                return;
            }

            int display;
            // Caps the count at range + 1, the base plus every neighbour in range: m_display 5
            // with range 3 gives display 4, and with range 10 it stays 5.
            if (m_display <= range + 1)
            {
                display = m_display;
            }
            else
            {
                display = range + 1;
            }

            List<int> positionList = new List<int>(display);
            int count = 0;
            int position;

            // Draws display - 1 distinct positions, offset by one so index 0, the base, is never
            // picked; duplicates are drawn again.
            while (count < display - 1)
            {
                position = StaticRandom.Next(range) + 1;
                if (positionList.Contains(position))
                {
                    continue;
                }
                positionList.Add(position);
                ++count;
            }
            // Sorting keeps the shown entries in ExploreList order, so the last one is the
            // furthest down the list.
            positionList.Sort();

            m_displayList.Clear();
            m_displayList.Capacity = display;
            m_displayList.Add(m_baseEntry);
            ExploreBase eb;
            Representation r;
            foreach (int i in positionList)
            {
                eb = m_exploreList[i];
                r = m_getRepresentation(eb.Identifier);
                m_displayList.Add(new ExploreEntry(eb, r));
            }

            m_range = range;
        }

        public void CalculatePositions(int centerX, int centerY, int smallSize, int bigSize, int radius)
        {
            if (m_displayList.Count == 0)
            {
                return;
            }

            // The base sits at the centre and uses the big size for both rectangles.
            m_displayList[0].m_center = new System.Drawing.Point(centerX, centerY);
            m_displayList[0].m_small = new System.Drawing.Rectangle(centerX - bigSize / 2, centerY - bigSize / 2, bigSize, bigSize);
            m_displayList[0].m_big = new System.Drawing.Rectangle(centerX - bigSize / 2, centerY - bigSize / 2, bigSize, bigSize);

            // A single neighbour goes on the circle at full radius, whatever its distance.
            if (m_displayList.Count == 2)
            {
                ExploreEntry ee = m_displayList[1];
                int x = centerX + (int)(radius * Math.Cos(ee.Base.Angle));
                int y = centerY + (int)(radius * Math.Sin(ee.Base.Angle));
                ee.m_center = new System.Drawing.Point(x, y);
                ee.m_small = new System.Drawing.Rectangle(x - smallSize / 2, y - smallSize / 2, smallSize, smallSize);
                ee.m_big = new System.Drawing.Rectangle(x - bigSize / 2, y - bigSize / 2, bigSize, bigSize);
            }
            else if (m_displayList.Count > 2)
            {
                // The last entry's distance is taken as the largest; with sorted positions that
                // holds when d came in non-decreasing distance order.
                float max = m_displayList[m_displayList.Count - 1].Base.Distance;
                if (max == 0.0f)
                {
                    // to avoid NaN and to plot all items equally (whatever is the distance between the base and the items, it is actually 0.0)
                    for (int i = 1; i < m_displayList.Count; ++i)
                    {
                        ExploreEntry ee = m_displayList[i];
                        int x = centerX + (int)(radius * Math.Cos(ee.Base.Angle));
                        int y = centerY + (int)(radius * Math.Sin(ee.Base.Angle));
                        ee.m_center = new System.Drawing.Point(x, y);
                        ee.m_small = new System.Drawing.Rectangle(x - smallSize / 2, y - smallSize / 2, smallSize, smallSize);
                        ee.m_big = new System.Drawing.Rectangle(x - bigSize / 2, y - bigSize / 2, bigSize, bigSize);
                    }
                    return;
                }

                // Scales distances so the last entry lands on the circle of the given radius:
                // radius 100 and max 0.5 give ratio 200, so an entry at distance 0.25 and angle 0
                // is drawn 50 pixels right of the centre.
                float ratio = radius / max;
                for (int i = 1; i < m_displayList.Count; ++i)
                {
                    ExploreEntry ee = m_displayList[i];
                    int x = centerX + (int)(ee.Base.Distance * ratio * Math.Cos(ee.Base.Angle));
                    int y = centerY + (int)(ee.Base.Distance * ratio * Math.Sin(ee.Base.Angle));
                    ee.m_center = new System.Drawing.Point(x, y);
                    ee.m_small = new System.Drawing.Rectangle(x - smallSize / 2, y - smallSize / 2, smallSize, smallSize);
                    ee.m_big = new System.Drawing.Rectangle(x - bigSize / 2, y - bigSize / 2, bigSize, bigSize);
                }
            }
        }
    }
}
