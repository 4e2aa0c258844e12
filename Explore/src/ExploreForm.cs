/*
 * Runs a relevance-feedback image search dialog: the user marks thumbnails relevant or not, opens
 * a circular view of each image's nearest neighbours to size its range, then searches. Each
 * Representation holds four UserData slots keyed by the static GUIDs, and m_historyList keeps one
 * instance per identifier so reference comparisons hold. Search turns feedback into an active set
 * through ActiveState, weights features with CalculateWeights, scores active images against the
 * positive examples and fills the informative and best lists shown on two tabs. GetInitialImages
 * must run first, as it opens the online session. A simulation mode replays scripted users per
 * category and writes precision and recall files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Holds the whole session in fields. Feedback sets, result lists, the history cache and the
    /// active state all live here and are shared by the interactive handlers and the simulation
    /// code, which is why a simulation run is followed by a new session.
    /// </summary>
    public class ExploreForm : Form
    {
        /// <summary>
        /// UserData key for a Representation's ExploreData, its distance-ranked neighbour list.
        /// Null means not built yet or discarded by Search, and the feedback handlers rebuild it on
        /// demand.
        /// </summary>
        private static Guid m_exploreGuid = new Guid("{3539F0E9-5D13-4692-AC20-F7B65E5029A2}");
        /// <summary>
        /// UserData key for the information score, a float. It is float.MaxValue until Search finds
        /// the image in a positive range, then the smallest weighted distance to such a positive
        /// example. Larger values sort first in the informative list.
        /// </summary>
        private static Guid m_informationGuid = new Guid("{188CBEB4-372C-443b-A4EB-3B5A1741160A}");
        /// <summary>
        /// UserData key for the best score, a float that sums 1/(1+2d) over the positive examples
        /// whose range holds the image; larger values sort first in the best list.
        /// </summary>
        private static Guid m_bestGuid = new Guid("{10513674-79F8-41fb-BF4D-165850ACCD79}");
        /// <summary>
        /// UserData key for an int stamp: -1 for images never given feedback, otherwise the
        /// m_iteration value when feedback or explore data was last set. ActiveState.UpdateState
        /// compares it with its snapshot to decide whether to take a fresh one.
        /// </summary>
        private static Guid m_iterationGuid = new Guid("{761F2C5A-4593-4c34-8591-A98D16B9D7AF}");
        /// <summary>
        /// Thumbnails per page on each tab, and the starting capacity of the four interactive
        /// result lists; Search reads a list's capacity as the number of results to keep.
        /// </summary>
        private const int m_listDisplay = 20;
        /// <summary>
        /// Limits on the positive and negative examples a simulated user gives per iteration; the
        /// exact counts follow from the comparisons in SimulateRocchio and SimulateExplore.
        /// </summary>
        private const int m_positiveFeedbackMax = 5;
        private const int m_negativeFeedbackMax = 5;
        /// <summary>
        /// Cutoff for precision in the simulations: hits among the top 40 best images divided by
        /// 40. It is also passed to every ExploreData built here.
        /// </summary>
        private const int m_precisionAtRecall = 40;

        /// <summary>
        /// Supplies the offline, online and storage components and the assembly that holds the tab
        /// bitmaps.
        /// </summary>
        private Explore m_interfaceComponent;
        /// <summary>
        /// Result of the constructor's first session load, exposed through Error; m_success is the
        /// shared success value that GetInitialImages returns.
        /// </summary>
        private IError m_error = new Success();
        private IError m_success = new Success();
        /// <summary>
        /// Simulation settings; Simulate overwrites all three from SimulateForm. The counts size
        /// the simulated informative and best lists, and m_exploreThreshold is the hit ratio
        /// FindBestRange aims for.
        /// </summary>
        private int m_informativeCount = 40;
        private int m_bestCount = 120;
        private double m_exploreThreshold = 0.7;
        /// <summary>
        /// Online session id; -1 until the first GetInitialImages, which closes any earlier session
        /// before opening the next one.
        /// </summary>
        private int m_sessionId = -1;
        /// <summary>
        /// Used by CalculateWeights to turn a feature's spread around an image into a probability
        /// mass.
        /// </summary>
        private CumulativeNormalDistribution m_cnd = new CumulativeNormalDistribution();
        /// <summary>
        /// Tab images. The bitmap assigned to informativeBox or bestBox is also that tab's state
        /// (normal, active or disabled), compared by reference in the click handlers.
        /// </summary>
        private Bitmap m_informativeNormalBitmap;
        private Bitmap m_informativeActiveBitmap;
        private Bitmap m_informativeDisabledBitmap;
        private Bitmap m_bestNormalBitmap;
        private Bitmap m_bestActiveBitmap;
        private Bitmap m_bestDisabledBitmap;
        /// <summary>
        /// Interactive feedback: images set to relevance +1 or -1. Both sets persist across
        /// searches until the user resets an image or starts a new session.
        /// </summary>
        private List<Representation> m_positiveFeedbackSet;
        private List<Representation> m_negativeFeedbackSet;
        /// <summary>
        /// Full informative result, the page shown from it, and the index in the full list of that
        /// page's first item.
        /// </summary>
        private List<Representation> m_informativeList;
        private List<Representation> m_informativeDisplay;
        private int m_informativeIndex;
        /// <summary>
        /// Best result and its first page; the best tab is not paged.
        /// </summary>
        private List<Representation> m_bestList;
        private List<Representation> m_bestDisplay;
        /// <summary>
        /// Every Representation seen this session; GetRepresentation and Search use it to keep one
        /// instance per identifier.
        /// </summary>
        private List<Representation> m_historyList;
        private ContextMenuStrip m_contextMenu;
        /// <summary>
        /// Search counter: GetInitialImages resets it to 0 and Search increments it, so stamps set
        /// between two searches share a value.
        /// </summary>
        private int m_iteration;
        /// <summary>
        /// Snapshots of feedback ranges kept between searches; m_activeSet holds the
        /// Representations of the current active set, which CalculateWeights uses when
        /// GetExploreData builds neighbour lists.
        /// </summary>
        private ActiveState m_activeState;
        private List<Representation> m_activeSet;
        /// <summary>
        /// Simulation state: the categories to test, the per-category result grids of each method,
        /// and the test and iteration counts taken from SimulateForm.
        /// </summary>
        private List<Category> m_categoryList;
        private SimulateResult m_rocchio;
        private SimulateResult m_explore;
        private int m_testMax;
        private int m_iterationMax;

        private IContainer components;
        private Button sessionButton;
        private PictureBox bannerBox;
        private Button searchButton;
        private ThumbnailListView thumbnailListView;
        private PictureBox informativeBox;
        private PictureBox bestBox;
        private Button moreInformativeButton;
        private Button simulateButton;

        /// <summary>
        /// One precision and recall pair for one test and iteration; the copy constructor carries a
        /// result forward to iterations a run skipped or did not reach.
        /// </summary>
        private class SimulatePR
        {
            public float m_precision;
            public float m_recall;

            public SimulatePR()
            {
                m_precision = 0.0f;
                m_recall = 0.0f;
            }

            public SimulatePR(float precision, float recall)
            {
                m_precision = precision;
                m_recall = recall;
            }

            public SimulatePR(SimulatePR s)
            {
                m_precision = s.m_precision;
                m_recall = s.m_recall;
            }
        }

        /// <summary>
        /// Grid of SimulatePR indexed [test, iteration]. Simulate advances m_test after each test,
        /// while SimulateRocchio and SimulateExplore move m_iteration while filling one row. A new
        /// instance starts at test row 0 because the int fields default to zero.
        /// </summary>
        private class SimulateResult
        {
            public SimulatePR[,] m_results;
            public int m_test;
            public int m_testMax;
            public int m_iteration;
            public int m_iterationMax;

            public SimulateResult(int testmax, int iterationmax)
            {
                m_results = new SimulatePR[testmax, iterationmax];
                m_testMax = testmax;
                m_iterationMax = iterationmax;
            }

            /// <summary>
            /// Averages each iteration column over all tests and returns the averages as
            /// semicolon-separated text with 1-based iteration numbers. For two tests with
            /// precision 0.5 and 0.25 at the first iteration, row 1 gets precision 0.375. Floats
            /// are formatted with the current culture.
            /// </summary>
            public string CalculatePR(out float[] precisionAverage, out float[] recallAverage)
            {
                string data = "iteration;precision;recall\r\n";
                precisionAverage = new float[m_iterationMax];
                recallAverage = new float[m_iterationMax];
                for (int i = 0; i < m_iterationMax; i++)
                {
                    for (int j = 0; j < m_testMax; j++)
                    {
                        precisionAverage[i] += m_results[j, i].m_precision;
                        recallAverage[i] += m_results[j, i].m_recall;
                    }
                    // Every cell must be filled; a null cell throws when read. Averages are taken
                    // over all m_testMax tests.
                    precisionAverage[i] /= m_testMax;
                    recallAverage[i] /= m_testMax;

                    data += (i + 1) + ";" + precisionAverage[i] + ";" + recallAverage[i] + "\r\n";
                }

                return data;
            }
        }

        /// <summary>
        /// Fixed snapshot of one feedback image: the Representation, the identifiers its explore
        /// range covered when taken, and the stamp at that time. Because the identifiers are copied
        /// into an array, later range changes to the ExploreData do not reach an existing snapshot.
        /// </summary>
        public class ActiveRepresentation
        {
            private Representation m_representation;
            private int[] m_identifiers;
            private int m_iteration;

            public Representation Representation
            {
                get { return m_representation; }
            }
            public int[] Identifiers
            {
                get { return m_identifiers; }
            }
            public int Iteration
            {
                get { return m_iteration; }
            }

            /// <summary>
            /// Snapshots the identifiers inside the current explore range, which is Range + 1
            /// entries including the image itself, together with the iteration stamp when the
            /// explore data was built. Requires the explore data to be non-null.
            /// </summary>
            public ActiveRepresentation(Representation r)
            {
                ExploreData exploreData = (ExploreData)r.UserData[m_exploreGuid];
                m_representation = r;
                m_identifiers = new int[exploreData.Range + 1];
                for (int i = 0; i < exploreData.Range + 1; i++)
                    m_identifiers[i] = exploreData.ExploreList[i].Identifier;
                m_iteration = (int)r.UserData[m_iterationGuid];
            }
        }

        /// <summary>
        /// Holds positive and negative snapshots between searches. UpdateState rebuilds both from
        /// the current feedback sets and returns the identifiers of the active set.
        /// </summary>
        public class ActiveState
        {
            private List<ActiveRepresentation> m_positiveState;
            private List<ActiveRepresentation> m_negativeState;

            public List<ActiveRepresentation> PositiveState
            {
                get { return m_positiveState; }
            }
            public List<ActiveRepresentation> NegativeState
            {
                get { return m_negativeState; }
            }

            public ActiveState()
            {
                m_positiveState = new List<ActiveRepresentation>();
                m_negativeState = new List<ActiveRepresentation>();
            }

            /// <summary>
            /// Keeps exactly the images present in the feedback sets. Old snapshots of images no
            /// longer listed are dropped, listed images with an unchanged stamp keep their old
            /// snapshot, changed stamps get a new one, and newly listed images are appended after
            /// the old ones. Results go into new lists that are swapped in only at the end, so
            /// every membership check reads the previous state. An image listed twice that was not
            /// in the old state gets two snapshots.
            /// </summary>
            public List<int> UpdateState(List<Representation> positiveFeedbackSet, List<Representation> negativeFeedbackSet)
            {
                List<ActiveRepresentation> positiveList = new List<ActiveRepresentation>();
                List<ActiveRepresentation> negativeList = new List<ActiveRepresentation>();

                // Update old positive feedback, or transfer the old one there is no new iteration of the representation.
                foreach (ActiveRepresentation aR in m_positiveState)
                {
                    foreach (Representation r in positiveFeedbackSet)
                    {
                        if (r == aR.Representation)
                        {
                            // A different stamp means new feedback or explore data was set since
                            // the snapshot, so the range is read again from the current
                            // ExploreData.
                            int iteration = (int)r.UserData[m_iterationGuid];
                            if (iteration != aR.Iteration)
                                positiveList.Add(new ActiveRepresentation(r));
                            else
                                positiveList.Add(aR);
                            break;
                        }
                    }
                }

                // Add new positive feedback
                bool found;
                foreach (Representation r in positiveFeedbackSet)
                {
                    found = false;
                    foreach (ActiveRepresentation aR in m_positiveState)
                    {
                        if (r == aR.Representation)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        positiveList.Add(new ActiveRepresentation(r));
                }

                // Update old negative feedback, or transfer the old one there is no new iteration of the representation.
                foreach (ActiveRepresentation aR in m_negativeState)
                {
                    foreach (Representation r in negativeFeedbackSet)
                    {
                        if (r == aR.Representation)
                        {
                            int iteration = (int)r.UserData[m_iterationGuid];
                            if (iteration != aR.Iteration)
                                negativeList.Add(new ActiveRepresentation(r));
                            else
                                negativeList.Add(aR);
                            break;
                        }
                    }
                }

                // Add new negative feedback
                foreach (Representation r in negativeFeedbackSet)
                {
                    found = false;
                    foreach (ActiveRepresentation aR in m_negativeState)
                    {
                        if (r == aR.Representation)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        negativeList.Add(new ActiveRepresentation(r));
                }

                m_positiveState = positiveList;
                m_negativeState = negativeList;

                // The active set is the union of all positive explore ranges, kept in first-seen
                // order with no duplicates, minus every identifier in any negative range.
                // Negatives therefore take precedence over positives.
                List<int> activeSet = new List<int>();
                foreach (ActiveRepresentation aR in m_positiveState)
                {
                    foreach (int id in aR.Identifiers)
                        if (!activeSet.Contains(id))
                            activeSet.Add(id);
                }
                // For example, positive ranges {3,5,8} and {5,9} with a negative range {8,2} give
                // 3, 5, 9; removing an identifier that is not present, such as 2, has no effect.
                foreach (ActiveRepresentation aR in m_negativeState)
                {
                    foreach (int id in aR.Identifiers)
                        activeSet.Remove(id);
                }
                return activeSet;
            }
        }

        /// <summary>
        /// Loads six tab bitmaps, creates the controls and then overrides their designer layout,
        /// wires the thumbnail events, builds the context menu and starts the first session. Errors
        /// from that session are shown in a message box and kept in Error rather than thrown.
        /// </summary>
        public ExploreForm(Explore interfaceComponent)
        {
            m_interfaceComponent = interfaceComponent;

            Stream resourceStream;

            // Resource names are namespace-qualified file names embedded in the assembly of
            // m_interfaceComponent.
            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_informative_normal.png");
            m_informativeNormalBitmap = new Bitmap(resourceStream);

            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_informative_active.png");
            m_informativeActiveBitmap = new Bitmap(resourceStream);

            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_informative_disabled.png");
            m_informativeDisabledBitmap = new Bitmap(resourceStream);

            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_best_normal.png");
            m_bestNormalBitmap = new Bitmap(resourceStream);

            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_best_active.png");
            m_bestActiveBitmap = new Bitmap(resourceStream);

            resourceStream = m_interfaceComponent.Assembly.GetManifestResourceStream("TaldeRo.RelevanceFeedback.tab_best_disabled.png");
            m_bestDisabledBitmap = new Bitmap(resourceStream);

            // new Bitmap throws on a bad stream rather than returning null, so this check never
            // fires.
            if (m_informativeNormalBitmap == null ||
                m_informativeActiveBitmap == null ||
                m_informativeDisabledBitmap == null ||
                m_bestNormalBitmap == null ||
                m_bestActiveBitmap == null ||
                m_bestDisabledBitmap == null)
            {
                throw new ApplicationException("could not load one or more resources");
            }

            // Must come before the layout code that follows, which sets sizes and positions on the
            // controls it creates.
            InitializeComponent();

            // Fixed layout replacing the designer values: buttons 75 wide with a 5 pixel gap (the
            // second starts at 6+75+5 = 86), tabs side by side at y = 82 under the 70-high top
            // row, and the thumbnail list at y = 112, just under the 30-high tabs.
            sessionButton.Size = new Size(75, 70);
            sessionButton.Location = new Point(6, 6);
            moreInformativeButton.Size = new Size(75, 70);
            moreInformativeButton.Location = new Point(6 + 1 * 75 + 1 * 5, 6);
            moreInformativeButton.Enabled = false;
            bannerBox.Size = new Size(382, 70);
            bannerBox.Location = new Point(178, 6);
            informativeBox.Size = new Size(150, 30);
            informativeBox.Location = new Point(6, 6 + 70 + 6);
            // The informative tab starts active and the best tab disabled, since there are no best
            // results until a search runs.
            informativeBox.BackgroundImage = m_informativeActiveBitmap;
            bestBox.Size = new Size(150, 30);
            bestBox.Location = new Point(6 + 150, 6 + 70 + 6);
            bestBox.BackgroundImage = m_bestDisabledBitmap;
            thumbnailListView.Size = new Size(554, 490);
            thumbnailListView.Location = new Point(6, 112);
            searchButton.Size = new Size(100, 50);
            searchButton.Location = new Point(233, 608);
            searchButton.Enabled = false;
            simulateButton.Size = new Size(100, 30);
            simulateButton.Location = new Point(6, 628);

            // A client area of 566 by 664 fits the list (112+490 = 602) and the search button
            // below it (608+50 = 658).
            ClientSize = new Size(566, 664);

            thumbnailListView.SetIconSpacing(110, 122);
            // These four handlers drive feedback, the circular explore view and the context menu.
            thumbnailListView.ThumbnailRelevanceDecreased += new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(ThumbnailRelevanceDecreased);
            thumbnailListView.ThumbnailRelevanceIncreased += new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(ThumbnailRelevanceIncreased);
            thumbnailListView.ThumbnailExplore += new ThumbnailListView.ThumbnailExploreEventHandler(ThumbnailExplore);
            thumbnailListView.ThumbnailContextMenu += new ThumbnailListView.ThumbnailContextMenuEventHandler(ThumbnailContextMenu);
            // Relevance runs from -1 to 1, matching the -1, 0 and +1 values the relevance handlers
            // assign.
            thumbnailListView.SetRelevanceLevels(-1.0f, 1.0f);

            // The first two items are found again by their text in ThumbnailContextMenu, so a
            // rename must be made in both places.
            m_contextMenu = new ContextMenuStrip();

            ToolStripMenuItem menuItem = new ToolStripMenuItem("View image");
            menuItem.Click += new EventHandler(ContextMenuViewImage);
            m_contextMenu.Items.Add(menuItem);

            menuItem = new ToolStripMenuItem("Image info");
            menuItem.Click += new EventHandler(ContextMenuImageInfo);
            m_contextMenu.Items.Add(menuItem);

            List<ToolStripMenuItem>[] menuItemLists = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
            m_interfaceComponent.OnlineComponent.GetMenuItems(menuItemLists);
            // Only the second group of menu items from each component is added, with a separator
            // before each non-empty group.
            if (menuItemLists[1].Count > 0)
            {
                m_contextMenu.Items.Add(new ToolStripSeparator());
                foreach (ToolStripMenuItem item in menuItemLists[1])
                    m_contextMenu.Items.Add(item);
            }

            // A fresh array for each component keeps the previous component's items from being
            // added a second time.
            menuItemLists = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
            m_interfaceComponent.OfflineComponent.GetMenuItems(menuItemLists);
            if (menuItemLists[1].Count > 0)
            {
                m_contextMenu.Items.Add(new ToolStripSeparator());
                foreach (ToolStripMenuItem item in menuItemLists[1])
                    m_contextMenu.Items.Add(item);
            }

            menuItemLists = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
            m_interfaceComponent.StorageComponent.GetMenuItems(menuItemLists);
            if (menuItemLists[1].Count > 0)
            {
                m_contextMenu.Items.Add(new ToolStripSeparator());
                foreach (ToolStripMenuItem item in menuItemLists[1])
                    m_contextMenu.Items.Add(item);
            }

            m_positiveFeedbackSet = new List<Representation>();
            m_negativeFeedbackSet = new List<Representation>();
            // Search keeps as many results as the list's capacity, so this value sets the
            // interactive result size as long as the list has not grown past it.
            m_informativeList = new List<Representation>(m_listDisplay);
            m_informativeDisplay = new List<Representation>(m_listDisplay);
            m_bestList = new List<Representation>(m_listDisplay);
            m_bestDisplay = new List<Representation>(m_listDisplay);
            m_historyList = new List<Representation>();
            m_activeState = new ActiveState();
            m_activeSet = new List<Representation>();

            // The first session's result is kept in m_error for the Error property; on failure,
            // whatever the list holds is still shown.
            m_error = GetInitialImages(m_informativeList);
            if (m_error.Code != 0)
                MessageBox.Show(m_error.ToString(), "New session failed", MessageBoxButtons.OK);
            m_informativeDisplay.AddRange(m_informativeList);
            thumbnailListView.SetThumbnails(m_informativeDisplay);
        }

        /// <summary>
        /// Result of the session load done in the constructor; later sessions report errors by
        /// message box only.
        /// </summary>
        public IError Error
        {
            get { return m_error; }
        }

        /// <summary>
        /// Discards all feedback, results, the history cache and the active state, resets the tabs,
        /// disables the search and paging buttons, then opens a new online session with fresh
        /// random images. simulateButton_Click also calls it to restore a usable state after a
        /// simulation.
        /// </summary>
        private void sessionButton_Click(object sender, EventArgs e)
        {
            m_positiveFeedbackSet.Clear();
            m_negativeFeedbackSet.Clear();
            m_informativeList.Clear();
            m_informativeDisplay.Clear();
            m_bestList.Clear();
            m_bestDisplay.Clear();
            // The cache is cleared before GetInitialImages so that the new random images are
            // registered as the only known instances.
            m_historyList.Clear();
            m_activeState = new ActiveState();
            m_activeSet.Clear();

            informativeBox.BackgroundImage = m_informativeActiveBitmap;
            bestBox.BackgroundImage = m_bestDisabledBitmap;

            IError error = GetInitialImages(m_informativeList);
            if (error.Code != 0)
                MessageBox.Show(error.ToString(), "New session failed", MessageBoxButtons.OK);
            m_informativeDisplay.AddRange(m_informativeList);
            thumbnailListView.SetThumbnails(m_informativeDisplay);

            searchButton.Enabled = false;
            moreInformativeButton.Enabled = false;
        }

        /// <summary>
        /// Looks up the session history cache first, so each identifier maps to a single
        /// Representation instance. Reference equality elsewhere in this class depends on that. The
        /// lookup returns null when the offline component reports an error.
        /// </summary>
        public Representation GetRepresentation(int identifier)
        {
            // Linear scan of the cache, so lookups slow down as more images are seen in the
            // session.
            foreach (Representation r in m_historyList)
                if (r.Identifier == identifier)
                    return r;

            Representation representation;
            IError error = m_interfaceComponent.OfflineComponent.GetImageRepresentation(identifier, out representation);
            if (error.Code != 0)
                return null;
            m_historyList.Add(representation);
            // New images start with maximal informativeness, zero best score, no explore data and
            // iteration -1, the same defaults used by GetInitialImages and Search.
            representation.UserData[m_informationGuid] = float.MaxValue;
            representation.UserData[m_bestGuid] = 0.0f;
            representation.UserData[m_exploreGuid] = null;
            representation.UserData[m_iterationGuid] = -1;

            return representation;
        }

        /// <summary>
        /// Weighted Euclidean distance over FeatureCount features: the square root of the sum of
        /// w·(a−b)². For features (1,2) and (4,6), weights (1,1) give 5 and weights (1,0) give 3,
        /// so a zero weight drops that feature from the comparison.
        /// </summary>
        public float GetDistance(float[] features1, float[] features2, float[] weights)
        {
            float squaredDistance = 0.0f;
            // Only the first FeatureCount entries are used; all three arrays must be at least that
            // long.
            for (int i = 0; i < m_interfaceComponent.OfflineComponent.FeatureCount; i++)
            {
                float difference = features1[i] - features2[i];
                squaredDistance += weights[i] * difference * difference;
            }
            return (float)Math.Sqrt(squaredDistance);
        }

        /// <summary>
        /// Returns one weight per feature for comparisons against r: all ones without an active
        /// set, otherwise values taken from how closely the active images match r on each feature,
        /// so agreeing features weigh more. Search calls it once per positive example, and
        /// GetExploreData calls it once per neighbour list.
        /// </summary>
        private float[] CalculateWeights(Representation r, List<Representation> activeSet)
        {
            float[] weights = new float[m_interfaceComponent.OfflineComponent.FeatureCount];

            // An empty active set means no feedback yet, so every feature counts equally.
            if (activeSet.Count == 0)
            {
                for (int i = 0; i < m_interfaceComponent.OfflineComponent.FeatureCount; i++)
                    weights[i] = 1.0f;
            }
            else
            {
                for (int i = 0; i < m_interfaceComponent.OfflineComponent.FeatureCount; i++)
                {
                    // Holds the deviations of every active image from r on feature i; after
                    // sorting, the median is picked by index. With the four values 0.1, 0.2, 0.3,
                    // 0.4, index 4/2 = 2 gives 0.3.
                    float[] deviations = new float[activeSet.Count];
                    for (int j = 0; j < activeSet.Count; j++)
                    {
                        Representation b = activeSet[j];
                        deviations[j] = Math.Abs(r.Features[i] - b.Features[i]);
                    }
                    Array.Sort(deviations);
                    // The weight starts as the median absolute deviation from the active set,
                    // taking the upper median for even counts, with 0.001 as a floor. It becomes
                    // the normal probability mass within plus or minus that spread of the feature
                    // value. Mass above 0.30 disables the feature; otherwise the weight is
                    // 1/(1+4m), so m = 0.25 gives 0.5.
                    weights[i] = deviations[activeSet.Count / 2];
                    if (weights[i] == 0.0f)
                        weights[i] = 0.001f;
                    weights[i] = (float)(m_cnd.ValueOf(r.Features[i] + weights[i]) - m_cnd.ValueOf(r.Features[i] - weights[i]));
                    if (weights[i] > 0.30f)
                        weights[i] = 0.0f;
                    else
                        weights[i] = 1 / (1 + 4 * weights[i]);
                }
            }
            return weights;
        }

        /// <summary>
        /// Ranks every image of the offline collection by weighted distance to r, using weights
        /// from the current m_activeSet, and wraps the sorted list in an ExploreData. The loop
        /// index serves as the image identifier. Each call costs one full pass over the collection.
        /// </summary>
        private ExploreData GetExploreData(Representation r)
        {
            List<ImageDistance> list = new List<ImageDistance>(m_interfaceComponent.OfflineComponent.ImageCount);

            float[] weights = CalculateWeights(r, m_activeSet);
            float[] features = null;

            // Returns null for the whole result if any single feature lookup fails.
            for (int i = 0; i < m_interfaceComponent.OfflineComponent.ImageCount; i++)
            {
                IError error = m_interfaceComponent.OfflineComponent.GetImageFeatures(i, out features);
                if (error.Code != 0)
                    return null;

                float distance = GetDistance(r.Features, features, weights);
                list.Add(new ImageDistance(i, distance));
            }
            list.Sort(ImageDistance.Sort);

            return new ExploreData(r, list, m_precisionAtRecall, GetRepresentation);
        }

        /// <summary>
        /// Opens a fresh online session, resets m_iteration to 0, and appends random images to the
        /// list with default UserData, registering each one in the history cache if it is not
        /// already there. The caller clears the list beforehand. The simulation calls it too, so
        /// each simulated test restarts the session and the iteration count.
        /// </summary>
        private IError GetInitialImages(List<Representation> list)
        {
            // Closes the previous online session before opening a new one; -1 means no session
            // exists yet.
            if (m_sessionId != -1)
                m_interfaceComponent.OnlineComponent.CloseSession(m_sessionId);

            m_interfaceComponent.OnlineComponent.NewSession(out m_sessionId);
            m_iteration = 0;

            IError error = m_interfaceComponent.OnlineComponent.GetRandomImages(m_sessionId, list);
            if (error.Code != 0)
                return error;

            // Defaults are set on every returned image, even one already in the cache, so its
            // earlier scores and explore data are discarded.
            foreach (Representation r in list)
            {
                r.UserData[m_informationGuid] = float.MaxValue;
                r.UserData[m_bestGuid] = 0.0f;
                r.UserData[m_exploreGuid] = null;
                r.UserData[m_iterationGuid] = -1;

                if (!m_historyList.Contains(r))
                    m_historyList.Add(r);
            }

            return m_success;
        }

        /// <summary>
        /// Steps relevance down one level. +1 goes to 0 and leaves the positive set, keeping its
        /// explore data and stamp. 0 goes to -1, joins the negative set, builds explore data if it
        /// is missing and stamps the current iteration. -1 stays. Search is enabled while any
        /// feedback exists, and Update repaints at once.
        /// </summary>
        private void ThumbnailRelevanceDecreased(Representation r)
        {
            if (r.Relevance > 0.0f)
            {
                r.Relevance = 0.0f;
                m_positiveFeedbackSet.Remove(r);
            }
            else if (r.Relevance == 0.0f)
            {
                r.Relevance = -1.0f;
                m_negativeFeedbackSet.Add(r);

                // A negative image needs explore data because ActiveState snapshots its range when
                // the next search runs.
                ExploreData exploreData = (ExploreData)r.UserData[m_exploreGuid];
                if (exploreData == null)
                    r.UserData[m_exploreGuid] = GetExploreData(r);

                // Stamping makes UpdateState take a fresh snapshot if the image is already in the
                // state under an older stamp.
                r.UserData[m_iterationGuid] = m_iteration;
            }
            if (m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
                searchButton.Enabled = true;
            else
                searchButton.Enabled = false;

            Update();
        }

        /// <summary>
        /// Mirror of ThumbnailRelevanceDecreased: -1 goes to 0, 0 goes to +1 with explore data and
        /// a stamp, and +1 stays. Two clicks take a negative image to positive, passing through
        /// neutral.
        /// </summary>
        private void ThumbnailRelevanceIncreased(Representation r)
        {
            if (r.Relevance < 0.0f)
            {
                r.Relevance = 0.0f;
                m_negativeFeedbackSet.Remove(r);
            }
            else if (r.Relevance == 0.0f)
            {
                r.Relevance = 1.0f;
                m_positiveFeedbackSet.Add(r);

                ExploreData exploreData = (ExploreData)r.UserData[m_exploreGuid];
                if (exploreData == null)
                    r.UserData[m_exploreGuid] = GetExploreData(r);

                r.UserData[m_iterationGuid] = m_iteration;
            }
            if (m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
                searchButton.Enabled = true;
            else
                searchButton.Enabled = false;

            Update();
        }

        /// <summary>
        /// Loads the full-size image for r, shows it in a modal ImageForm and disposes the bitmap
        /// after the dialog closes; on a load error only a message is shown.
        /// </summary>
        private void ThumbnailOriginal(Representation r)
        {
            Bitmap bitmap;
            IError error = m_interfaceComponent.OfflineComponent.GetImageOriginal(r.Identifier, out bitmap);
            if (error.Code != 0)
            {
                MessageBox.Show(error.ToString(), "View image failed", MessageBoxButtons.OK);
                return;
            }

            using (ImageForm f = new ImageForm(bitmap))
            {
                f.Text = "Original image (" + r.Identifier + ")";
                f.ShowDialog();
            }

            bitmap.Dispose();
        }

        /// <summary>
        /// Opens the circular neighbour view of r so the user can resize its range. Explore data is
        /// built and stamped if it is missing. On Cancel the previous data and stamp are put back;
        /// otherwise a neutral image becomes positive and Search is enabled, while a negative image
        /// stays negative.
        /// </summary>
        private void ThumbnailExplore(Representation r, int x, int y)
        {
            // Exploring is disabled while the best tab is shown.
            if (bestBox.BackgroundImage == m_bestActiveBitmap)
                return;

            ExploreData originallist = null;
            object originalIteration = r.UserData[m_iterationGuid];
            ExploreData exploreData = (ExploreData)r.UserData[m_exploreGuid];
            if (exploreData != null)
            {
                // Keeps a copy so that cancelling the circular view restores the earlier range.
                // When no explore data existed before, cancelling leaves null with the earlier
                // iteration stamp, which makes later feedback rebuild it.
                originallist = new ExploreData(exploreData, GetRepresentation);
            }
            else
            {
                exploreData = GetExploreData(r);
                r.UserData[m_exploreGuid] = exploreData;
                r.UserData[m_iterationGuid] = m_iteration;
            }
            // Positions are laid out around the dialog's centre on a radius of m_radius / 1.15,
            // truncated to an int; a radius of 230, for example, gives 200.
            exploreData.CalculatePositions(CircularForm.m_formWidth / 2, CircularForm.m_formHeight / 2, ThumbnailListView.m_thumbnailSize / 2, ThumbnailListView.m_thumbnailSize, (int)(CircularForm.m_radius / 1.15));

            using (CircularForm f = new CircularForm(this, exploreData.DisplayList, x, y))
            {
                f.ShowDialog();
                if (f.DialogResult == DialogResult.Cancel)
                {
                    r.UserData[m_exploreGuid] = originallist;
                    r.UserData[m_iterationGuid] = originalIteration;
                }
                else
                {
                    // Accepting the view counts as positive feedback only for a neutral image;
                    // range changes made in the view stay in the stored ExploreData either way.
                    if (r.Relevance == 0.0f)
                    {
                        r.Relevance = 1.0f;
                        m_positiveFeedbackSet.Add(r);
                    }
                    searchButton.Enabled = true;
                    Update();
                }
            }
        }

        /// <summary>
        /// Shrinks the explore range by 4 and recomputes positions with the same layout values as
        /// ThumbnailExplore. The ExploreData comes from the first entry's representation and is
        /// changed in place, so the change is seen through UserData. Range 10 becomes 6, while
        /// range 2 would give -2 and is left alone. The list must not be empty.
        /// </summary>
        public void ExploreContract(List<ExploreEntry> list)
        {
            // Contract
            ExploreData exploreData = (ExploreData)list[0].m_representation.UserData[m_exploreGuid];
            // Range changes in steps of 4 and stays within 0..RangeMax; a step that would go out
            // of bounds is ignored.
            int newRange = exploreData.Range - 4;
            if (newRange >= 0)
            {
                exploreData.ChangeRange(newRange);
                exploreData.CalculatePositions(CircularForm.m_formWidth / 2, CircularForm.m_formHeight / 2, ThumbnailListView.m_thumbnailSize / 2, ThumbnailListView.m_thumbnailSize, (int)(CircularForm.m_radius / 1.15));
            }
        }

        /// <summary>
        /// Grows the range by 4 up to RangeMax, in place. With RangeMax 40, range 36 becomes 40,
        /// but range 38 stays because 42 is over the limit.
        /// </summary>
        public void ExploreExpand(List<ExploreEntry> list)
        {
            // Expand
            ExploreData exploreData = (ExploreData)list[0].m_representation.UserData[m_exploreGuid];
            int newRange = exploreData.Range + 4;
            if (newRange <= exploreData.RangeMax)
            {
                exploreData.ChangeRange(newRange);
                exploreData.CalculatePositions(CircularForm.m_formWidth / 2, CircularForm.m_formHeight / 2, ThumbnailListView.m_thumbnailSize / 2, ThumbnailListView.m_thumbnailSize, (int)(CircularForm.m_radius / 1.15));
            }
        }

        /// <summary>
        /// Stores r in the menu's Tag for the click handlers, enables the two image items only when
        /// r is present, and shows the menu at the given point in the list view. Items added by the
        /// components are left as they are.
        /// </summary>
        private void ThumbnailContextMenu(Representation r, int x, int y)
        {
            m_contextMenu.Tag = r;
            foreach (ToolStripItem menuItem in m_contextMenu.Items)
            {
                if (menuItem.Text == "View image" || menuItem.Text == "Image info")
                {
                    // "View image" and "Image info" are disabled when the menu opens over an
                    // empty area and no image is attached.
                    menuItem.Enabled = (r != null);
                }
            }
            m_contextMenu.Show(thumbnailListView, x, y);
        }

        private void ContextMenuViewImage(object sender, EventArgs e)
        {
            // Tag holds the image the menu was opened on; this item is disabled when that image
            // was null.
            Representation r = (Representation)m_contextMenu.Tag;
            ThumbnailOriginal(r);
        }

        private void ContextMenuImageInfo(object sender, EventArgs e)
        {
            Representation r = (Representation)m_contextMenu.Tag;
            MessageBox.Show(r.ToString(), "Image info", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Switches the view to the current informative page. The best tab becomes normal unless it
        /// is disabled, and paging is enabled whenever the full list holds more images than the
        /// page shown.
        /// </summary>
        private void informativeBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Active or disabled tabs ignore clicks; the bitmap currently shown is the tab's
            // state.
            if (informativeBox.BackgroundImage == m_informativeActiveBitmap ||
                informativeBox.BackgroundImage == m_informativeDisabledBitmap)
                return;

            thumbnailListView.SetThumbnails(m_informativeDisplay);
            informativeBox.BackgroundImage = m_informativeActiveBitmap;
            if (bestBox.BackgroundImage != m_bestDisabledBitmap)
                bestBox.BackgroundImage = m_bestNormalBitmap;
            if (m_informativeDisplay.Count < m_informativeList.Count)
                moreInformativeButton.Enabled = true;
        }

        /// <summary>
        /// Switches the view to the best page; paging is turned off because the best list is not
        /// paged.
        /// </summary>
        private void bestBox_MouseClick(object sender, MouseEventArgs e)
        {
            if (bestBox.BackgroundImage == m_bestActiveBitmap ||
                bestBox.BackgroundImage == m_bestDisabledBitmap)
                return;

            thumbnailListView.SetThumbnails(m_bestDisplay);
            bestBox.BackgroundImage = m_bestActiveBitmap;
            if (informativeBox.BackgroundImage != m_informativeDisabledBitmap)
                informativeBox.BackgroundImage = m_informativeNormalBitmap;
            moreInformativeButton.Enabled = false;
        }

        private void moreInformativeButton_Click(object sender, EventArgs e)
        {
            // Pages through the informative list m_listDisplay items at a time. The button
            // disables itself once the final page is reached.
            m_informativeIndex += m_listDisplay;
            int end = m_informativeIndex + m_listDisplay;
            if (end >= m_informativeList.Count)
            {
                end = m_informativeList.Count;
                moreInformativeButton.Enabled = false;
            }
            m_informativeDisplay.Clear();
            for (int i = m_informativeIndex; i < end; i++)
            {
                m_informativeDisplay.Add(m_informativeList[i]);
            }
            thumbnailListView.SetThumbnails(m_informativeDisplay);
        }

        /// <summary>
        /// Runs Search on the UI thread with the interactive feedback sets, then shows the first
        /// page of each result with the informative tab active and the best tab available. Buttons
        /// are disabled and Update forces a repaint first, since no messages are processed until
        /// Search returns. The search button stays off until feedback changes again.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            sessionButton.Enabled = false;
            moreInformativeButton.Enabled = false;
            searchButton.Enabled = false;
            Update();

            Search(m_positiveFeedbackSet, m_negativeFeedbackSet, m_informativeList, m_bestList);

            m_bestDisplay.Clear();
            // Shows the first m_listDisplay items of each result list and resets paging to the
            // start.
            for (int i = 0; i < m_listDisplay && i < m_bestList.Count; i++)
                m_bestDisplay.Add(m_bestList[i]);

            m_informativeDisplay.Clear();
            for (int i = 0; i < m_listDisplay && i < m_informativeList.Count; i++)
                m_informativeDisplay.Add(m_informativeList[i]);
            m_informativeIndex = 0;

            informativeBox.BackgroundImage = m_informativeActiveBitmap;
            bestBox.BackgroundImage = m_bestNormalBitmap;
            thumbnailListView.SetThumbnails(m_informativeDisplay);

            sessionButton.Enabled = true;
            if (m_informativeDisplay.Count < m_informativeList.Count)
                moreInformativeButton.Enabled = true;

            Update();
        }

        /// <summary>
        /// Comparison for List.Sort that puts larger information scores first, so images whose
        /// nearest positive example is farthest away lead the informative list. Ties compare equal,
        /// and List.Sort is not stable, so their order is not fixed.
        /// </summary>
        private static int InformationSort(Representation a, Representation b)
        {
            float ai = (float)a.UserData[m_informationGuid];
            float bi = (float)b.UserData[m_informationGuid];

            if (ai > bi)
                return -1;
            if (ai == bi)
                return 0;
            return 1;
        }

        /// <summary>
        /// Larger best scores come first. Each matching positive example adds 1/(1+2d), so d = 0
        /// adds 1, d = 0.5 adds 0.5 and d = 1.5 adds 0.25; an image in two ranges at distances 0
        /// and 0.5 scores 1.5.
        /// </summary>
        private static int BestSort(Representation a, Representation b)
        {
            float ai = (float)a.UserData[m_bestGuid];
            float bi = (float)b.UserData[m_bestGuid];

            if (ai > bi)
                return -1;
            if (ai == bi)
                return 0;
            return 1;
        }

        /// <summary>
        /// Runs one feedback round. It resets scores in the history cache, updates ActiveState and
        /// m_activeSet, computes one weight set per positive example, scores each active image,
        /// drops cached explore data and refills both lists sorted by score. The lists are cleared
        /// and refilled in place, with their capacities giving the sizes to keep. Both the search
        /// button and SimulateExplore call it, and it increments m_iteration.
        /// </summary>
        private void Search(List<Representation> positiveFeedbackSet, List<Representation> negativeFeedbackSet, List<Representation> informativeList, List<Representation> bestList)
        {
            // Resets the scores of every image seen in this session, so images that fall out of
            // the active set do not keep stale values.
            foreach (Representation i in m_historyList)
            {
                i.UserData[m_informationGuid] = float.MaxValue;
                i.UserData[m_bestGuid] = 0.0f;
            }

            // Update state
            List<int> activeSet = m_activeState.UpdateState(positiveFeedbackSet, negativeFeedbackSet);

            // Maps identifiers back to representations through the history cache;
            // GetRepresentation returns null when the offline lookup fails.
            m_activeSet = new List<Representation>(activeSet.Count);
            foreach (int i in activeSet)
            {
                Representation r = GetRepresentation(i);
                m_activeSet.Add(r);
            }

            List<ActiveRepresentation> positiveResults = m_activeState.PositiveState;

            // Weight-sets
            List<float[]> weightSets = new List<float[]>(positiveResults.Count);
            foreach (ActiveRepresentation aR in positiveResults)
            {
                float[] weights = CalculateWeights(aR.Representation, m_activeSet);
                weightSets.Add(weights);
            }

            // Calculate best distance;
            foreach (Representation r in m_activeSet)
            {
                for (int p = 0; p < positiveResults.Count; p++)
                {
                    ActiveRepresentation aR = positiveResults[p];
                    foreach (int identifier in aR.Identifiers)
                    {
                        if (identifier == r.Identifier)
                        {
                            float distance = GetDistance(r.Features, aR.Representation.Features, weightSets[p]);
                            if (distance < (float)r.UserData[m_informationGuid])
                                r.UserData[m_informationGuid] = distance;
                            r.UserData[m_bestGuid] = (float)r.UserData[m_bestGuid] + 1.0f / (1.0f + 2 * distance);
                            break;
                        }
                    }
                }
            }

            // Clears cached explore data so it is recomputed with the weights of the new active
            // set the next time it is needed.
            foreach (Representation r in m_activeSet)
                r.UserData[m_exploreGuid] = null;

            // Sort by information and best distance
            int countInformative = informativeList.Capacity;
            informativeList.Clear();
            informativeList.AddRange(m_activeSet);
            int countBest = bestList.Capacity;
            bestList.Clear();
            bestList.AddRange(m_activeSet);

            informativeList.Sort(InformationSort);
            bestList.Sort(BestSort);

            // Truncates to the saved size and shrinks Capacity back to it, so the next Search call
            // reads the same size again.
            if (informativeList.Count > countInformative)
            {
                informativeList.RemoveRange(countInformative, informativeList.Count - countInformative);
                informativeList.Capacity = countInformative;
            }
            else if (informativeList.Count < countInformative)
            {
                // Pads a short informative list with random images one at a time, skipping any
                // that are already in the active set. It stops when the online component reports
                // an error or returns anything other than exactly one image.
                List<Representation> randomList = new List<Representation>(1);
                while (informativeList.Count < countInformative)
                {
                    randomList.Clear();
                    IError error = m_interfaceComponent.OnlineComponent.GetRandomImages(m_sessionId, randomList);
                    if (error.Code != 0 || randomList.Count != 1)
                        break;

                    Representation r = randomList[0];
                    if (!m_activeSet.Contains(r))
                    {
                        r.UserData[m_informationGuid] = float.MaxValue;
                        r.UserData[m_bestGuid] = 0.0f;
                        r.UserData[m_exploreGuid] = null;
                        r.UserData[m_iterationGuid] = -1;
                        // An image seen before is shown as its cached instance, which keeps its
                        // feedback; a new one joins the cache, as GetRepresentation does.
                        int index = m_historyList.IndexOf(r);
                        if (index < 0)
                            m_historyList.Add(r);
                        else
                            r = m_historyList[index];
                        informativeList.Add(r);
                    }
                }
            }

            // The best list is only truncated, never padded, so it may hold fewer than countBest
            // images.
            if (bestList.Count > countBest)
            {
                bestList.RemoveRange(countBest, bestList.Count - countBest);
                bestList.Capacity = countBest;
            }

            // Advancing the counter gives feedback set after this search a new stamp, which
            // UpdateState then treats as a change.
            m_iteration++;
        }

        /// <summary>
        /// Asks for simulation settings and returns without any change if that dialog is not
        /// accepted. Simulate ends by calling Done with OK on the progress dialog, so any other
        /// result from that dialog is handled as cancellation.
        /// </summary>
        private void simulateButton_Click(object sender, EventArgs e)
        {
            using (SimulateForm simulateForm = new SimulateForm())
            {
                if (simulateForm.ShowDialog() != DialogResult.OK)
                    return;

                using (ProgressForm progressForm = new ProgressForm("Performing simulations..."))
                {
                    // The simulation runs on a background thread while the progress dialog is
                    // modal. Cancelling signals the thread and waits for it to stop before the
                    // form is shown again. It runs on the form's own session and state, so a new
                    // session follows it either way.
                    Visible = false;
                    ManualResetEvent stopEvent = new ManualResetEvent(false);
                    ThreadStart threadDelegate = new ThreadStart(delegate()
                        {
                            Simulate(simulateForm, progressForm, stopEvent);
                        });
                    Thread thread = new Thread(threadDelegate);
                    // A background thread does not keep the process alive if the application exits
                    // during a run.
                    thread.IsBackground = true;
                    thread.Start();
                    if (progressForm.ShowDialog() != DialogResult.OK)
                    {
                        stopEvent.Set();
                        thread.Join();
                        sessionButton_Click(this, EventArgs.Empty);
                        Visible = true;
                        return;
                    }
                }
            }

            sessionButton_Click(this, EventArgs.Empty);
            Visible = true;
        }

        /// <summary>
        /// Runs on the worker thread. For each category and each test, it draws an initial list
        /// containing a category member, runs the selected methods from that same list, and stores
        /// one precision and recall row per method. After each category it writes that category's
        /// averages and adds them to overall sums, which are written to average.txt at the end.
        /// </summary>
        public void Simulate(SimulateForm simulateForm, ProgressForm progressForm, ManualResetEvent stopEvent)
        {
            m_testMax = simulateForm.TestMax;
            m_iterationMax = simulateForm.IterationMax;
            m_informativeCount = simulateForm.InformativeCount;
            m_bestCount = simulateForm.BestCount;
            m_exploreThreshold = simulateForm.ExploreThreshold;

            // All files of one run share a folder named from this timestamp and the settings, such
            // as "<timestamp> rocchio40" or "<timestamp> explore40-0.7".
            string date = DateTime.Now.ToString("yyMMdd HHmm");
            m_categoryList = m_interfaceComponent.OfflineComponent.CategoryList;

            progressForm.SetText(ProgressForm.ProgressBar.FIRST, "processing classes...");
            progressForm.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            progressForm.SetMaximum(ProgressForm.ProgressBar.FIRST, m_categoryList.Count);
            progressForm.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            progressForm.SetStyle(ProgressForm.ProgressBar.FIRST, ProgressBarStyle.Blocks);
            progressForm.SetText(ProgressForm.ProgressBar.LAST, "");
            progressForm.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            progressForm.SetMaximum(ProgressForm.ProgressBar.LAST, m_testMax);
            progressForm.SetStep(ProgressForm.ProgressBar.LAST, 1);
            progressForm.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);

            // Reused across tests and cleared before every draw.
            List<Representation> initialList = new List<Representation>(m_informativeCount);

            float[] rocchioPrecisionAverage = null;
            float[] rocchioRecallAverage = null;
            float[] explorePrecisionAverage = null;
            float[] exploreRecallAverage = null;
            if (simulateForm.Rocchio)
            {
                rocchioPrecisionAverage = new float[m_iterationMax];
                rocchioRecallAverage = new float[m_iterationMax];
            }
            if (simulateForm.Explore)
            {
                explorePrecisionAverage = new float[m_iterationMax];
                exploreRecallAverage = new float[m_iterationMax];
            }

            for (int classNum = 0; classNum < m_categoryList.Count; classNum++)
            {
                Category category = m_categoryList[classNum];

                progressForm.SetText(ProgressForm.ProgressBar.FIRST, "processing class " + (classNum + 1) + " of " + m_categoryList.Count + "...");
                progressForm.Reset(ProgressForm.ProgressBar.LAST);
                progressForm.SetText(ProgressForm.ProgressBar.LAST, "");

                // A fresh result grid for each category, starting at test row 0.
                if (simulateForm.Rocchio)
                    m_rocchio = new SimulateResult(m_testMax, m_iterationMax);
                if (simulateForm.Explore)
                    m_explore = new SimulateResult(m_testMax, m_iterationMax);

                for (int testNum = 0; testNum < m_testMax; testNum++)
                {
                    progressForm.SetText(ProgressForm.ProgressBar.LAST, "test " + (testNum + 1) + " of " + m_testMax);

                    bool found;
                    // Draws random initial sets until at least one image belongs to the category.
                    // This loop never ends if no random draw ever contains one.
                    do
                    {
                        found = false;
                        initialList.Clear();
                        GetInitialImages(initialList);
                        foreach (Representation r in initialList)
                        {
                            if (r.Categories.Contains(category))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    while (!found);

                    // Both methods start from the same initial list, so their results are
                    // comparable test by test.
                    if (simulateForm.Rocchio)
                    {
                        SimulateRocchio(category, m_rocchio, initialList);
                        // Cancellation is checked only between simulation runs, so a stop request
                        // waits until the current run finishes.
                        if (stopEvent.WaitOne(0, false))
                            return;
                    }
                    if (simulateForm.Explore)
                    {
                        SimulateExplore(category, m_explore, initialList);
                        if (stopEvent.WaitOne(0, false))
                            return;
                    }
                    // Advances the inner progress bar once per finished test.
                    progressForm.PerformStep(ProgressForm.ProgressBar.LAST);

                    // Advances the test row that the next run writes into m_results.
                    if (simulateForm.Rocchio)
                        m_rocchio.m_test++;
                    if (simulateForm.Explore)
                        m_explore.m_test++;
                }

                // Per-category averages go to the category's name plus .txt in the method's
                // folder, as UTF-16 bytes from Encoding.Unicode with no byte-order mark.
                if (simulateForm.Rocchio)
                {
                    float[] precisionAverage;
                    float[] recallAverage;

                    string data = m_rocchio.CalculatePR(out precisionAverage, out recallAverage);
                    byte[] bytes = Encoding.Unicode.GetBytes(data);
                    m_interfaceComponent.StorageComponent.SaveFile("results\\" + date + " rocchio" + m_informativeCount, category.Name + ".txt", bytes);

                    for (int i = 0; i < m_iterationMax; i++)
                    {
                        rocchioPrecisionAverage[i] += precisionAverage[i];
                        rocchioRecallAverage[i] += recallAverage[i];
                    }
                }

                if (simulateForm.Explore)
                {
                    float[] precisionAverage;
                    float[] recallAverage;

                    string data = m_explore.CalculatePR(out precisionAverage, out recallAverage);
                    byte[] bytes = Encoding.Unicode.GetBytes(data);
                    m_interfaceComponent.StorageComponent.SaveFile("results\\" + date + " explore" + m_informativeCount + "-" + m_exploreThreshold, category.Name + ".txt", bytes);

                    for (int i = 0; i < m_iterationMax; i++)
                    {
                        explorePrecisionAverage[i] += precisionAverage[i];
                        exploreRecallAverage[i] += recallAverage[i];
                    }
                }

                progressForm.PerformStep(ProgressForm.ProgressBar.FIRST);
            }

            if (simulateForm.Rocchio)
            {
                string data = "iteration;precision;recall\r\n";
                for (int i = 0; i < m_iterationMax; i++)
                {
                    // Averages the per-category averages, so every category carries equal weight
                    // regardless of its size.
                    rocchioPrecisionAverage[i] /= m_categoryList.Count;
                    rocchioRecallAverage[i] /= m_categoryList.Count;

                    data += (i + 1) + ";" + rocchioPrecisionAverage[i] + ";" + rocchioRecallAverage[i] + "\r\n";
                }
                byte[] bytes = Encoding.Unicode.GetBytes(data);
                m_interfaceComponent.StorageComponent.SaveFile("results\\" + date + " rocchio" + m_informativeCount, "average.txt", bytes);
            }

            if (simulateForm.Explore)
            {
                string data = "iteration;precision;recall\r\n";
                for (int i = 0; i < m_iterationMax; i++)
                {
                    explorePrecisionAverage[i] /= m_categoryList.Count;
                    exploreRecallAverage[i] /= m_categoryList.Count;

                    data += (i + 1) + ";" + explorePrecisionAverage[i] + ";" + exploreRecallAverage[i] + "\r\n";
                }
                byte[] bytes = Encoding.Unicode.GetBytes(data);
                m_interfaceComponent.StorageComponent.SaveFile("results\\" + date + " explore" + m_informativeCount + "-" + m_exploreThreshold, "average.txt", bytes);
            }

            // Signals the progress dialog with OK, which simulateButton_Click reads as a finished
            // run.
            progressForm.Done(DialogResult.OK);
        }

        /// <summary>
        /// Simulated user for the online component's own ranking. Each iteration it judges unseen
        /// images of the informative list, category members as positive and all others as negative,
        /// sends only this round's examples to GetBetterImages and scores the best list that comes
        /// back. The next informative list is taken from the top of that best list.
        /// </summary>
        private void SimulateRocchio(Category c, SimulateResult sr, List<Representation> initialList)
        {
            List<Representation> posFbSet = new List<Representation>();
            List<Representation> posTempList = new List<Representation>();
            List<Representation> negFbSet = new List<Representation>();
            List<Representation> informList = new List<Representation>(m_informativeCount);
            List<Representation> bestList = new List<Representation>(m_bestCount);

            informList.AddRange(initialList);
            for (sr.m_iteration = 0; sr.m_iteration < m_iterationMax; )
            {
                posTempList.Clear();
                negFbSet.Clear();

                foreach (Representation r in informList)
                {
                    // posFbSet receives both the positive and the negative examples below, so it
                    // holds every image judged so far and no image is judged twice.
                    if (posFbSet.Contains(r))
                        continue;
                    if (r.Categories.Contains(c))
                    {
                        // The test is "greater than", so at most m_positiveFeedbackMax + 1
                        // positive examples are taken per iteration, e.g. 6 when the limit is 5.
                        // The negative limit at the next branch behaves the same way.
                        if (posTempList.Count > m_positiveFeedbackMax)
                            continue;
                        posTempList.Add(r);
                    }
                    else
                    {
                        if (negFbSet.Count > m_negativeFeedbackMax)
                            continue;
                        negFbSet.Add(r);
                    }
                }
                if (posTempList.Count == 0 && negFbSet.Count == 0)
                {
                    // Precondition: this fallback copies the previous iteration's result, so at
                    // iteration 0 it would read index -1 and throw. The caller only passes an
                    // initial list holding at least one image of the category, so iteration 0
                    // always has a positive candidate.
                    sr.m_results[sr.m_test, sr.m_iteration] = new SimulatePR(sr.m_results[sr.m_test, sr.m_iteration - 1]);
                    sr.m_iteration++;
                    continue;
                }

                posFbSet.AddRange(posTempList);
                posFbSet.AddRange(negFbSet);

                bestList.Clear();
                // The result array holds a single list, bestList, which this call fills; it uses
                // the session that GetInitialImages opened for this test.
                m_interfaceComponent.OnlineComponent.GetBetterImages(m_sessionId, posTempList, negFbSet, new List<Representation>[] { bestList });
                int results = 0;

                for (int i = 0; i < m_precisionAtRecall && i < bestList.Count; i++)
                {
                    Representation r = bestList[i];
                    if (r.Categories.Contains(c))
                        results++;
                }
                int resultsTotal = results;

                // Counts the remaining category hits past the precision cutoff; only recall uses
                // them.
                for (int i = m_precisionAtRecall; i < bestList.Count; i++)
                {
                    Representation r = bestList[i];
                    if (r.Categories.Contains(c))
                        resultsTotal++;
                }

                // Precision is hits in the top m_precisionAtRecall (40) divided by 40, even when
                // fewer images were returned. Recall is hits anywhere in the best list divided by
                // the category size; for example, 12 of 30 gives 0.4.
                sr.m_results[sr.m_test, sr.m_iteration++] = new SimulatePR((float)results / m_precisionAtRecall, (float)resultsTotal / c.Count);

                // Full recall ends the run early; the remaining iterations copy the last result.
                if (resultsTotal == c.Count)
                    break;

                informList.Clear();
                // Refills the informative list up to its original capacity (m_informativeCount)
                // from the top of the ranked best list. It relies on GetBetterImages returning at
                // least that many images; otherwise indexing past the end throws.
                for (int i = 0; i < informList.Capacity; i++)
                    informList.Add(bestList[i]);
            }

            // Fills iterations that were not run with the last result, so every cell that
            // CalculatePR averages is set.
            while (sr.m_iteration != m_iterationMax)
            {
                sr.m_results[sr.m_test, sr.m_iteration] = new SimulatePR(sr.m_results[sr.m_test, sr.m_iteration - 1]);
                sr.m_iteration++;
            }
        }

        /// <summary>
        /// Sets r's explore range to the widest one whose share of category c images reaches
        /// m_exploreThreshold, reading each neighbour's categories from the offline component. r's
        /// explore data must already be built; both callers build it just before.
        /// </summary>
        private void FindBestRange(Representation r, Category c)
        {
            ExploreData exploreData = (ExploreData)r.UserData[m_exploreGuid];

            List<Category> tempList = new List<Category>();
            // One flag per explore-list position 0..RangeMax, true when that image belongs to
            // category c.
            bool[] list = new bool[exploreData.RangeMax + 1];

            for (int j = 0; j < exploreData.RangeMax + 1; j++)
            {
                tempList.Clear();
                m_interfaceComponent.OfflineComponent.GetImageCategories(exploreData.ExploreList[j].Identifier, tempList);
                if (tempList.Contains(c))
                    list[j] = true;
            }

            int count = Array.FindAll(list, member => member).Length;
            int i;
            for (i = exploreData.RangeMax; i >= 0; i--)
            {
                // count is the number of category members within the explore list up to i.
                // Walks down from the widest range and stops at the first range whose ratio count
                // / (range + 1) reaches the threshold. For example, with count 10 and threshold
                // 0.7, range 13 gives 10/14 ≈ 0.71 and stops. Each member of the category passed
                // over decrements count. If no range qualifies, i ends at -1 and is passed to
                // ChangeRange as it stands.
                if ((double)count / (i + 1) >= m_exploreThreshold)
                    break;
                if (list[i])
                    count--;
            }
            exploreData.ChangeRange(i);
        }

        /// <summary>
        /// Simulated user for the explore method. Category members not yet given become positive,
        /// with explore data and a range tuned by FindBestRange; other unseen images become
        /// negative with the range their ExploreData starts with. Search then ranks all feedback
        /// given so far. Precision and recall are measured on the best list the same way as in
        /// SimulateRocchio.
        /// </summary>
        private void SimulateExplore(Category c, SimulateResult sr, List<Representation> initialList)
        {
            // Each run starts from an empty active set and state, as a new session does.
            m_activeState = new ActiveState();
            m_activeSet.Clear();
            List<Representation> srcPositive = new List<Representation>();
            List<Representation> destPositive = new List<Representation>();
            List<Representation> srcNegative = new List<Representation>();
            List<Representation> destNegative = new List<Representation>();
            List<Representation> informList = new List<Representation>(m_informativeCount);
            List<Representation> bestList = new List<Representation>(m_bestCount);
            List<Representation> tempNegative = new List<Representation>();

            informList.AddRange(initialList);
            for (sr.m_iteration = 0; sr.m_iteration < m_iterationMax; )
            {
                destPositive.Clear();
                destNegative.Clear();
                tempNegative.Clear();

                foreach (Representation r in informList)
                {
                    if (r.Categories.Contains(c))
                    {
                        // Members already given as positive are set aside for the refresh loop
                        // instead of being given again.
                        if (srcPositive.Contains(r))
                        {
                            tempNegative.Add(r);
                        }
                        else if (destPositive.Count <= m_positiveFeedbackMax)
                        {
                            // Explore data is built with weights from the active set left by the
                            // previous Search, so neighbour order can change from round to round.
                            r.UserData[m_exploreGuid] = GetExploreData(r);
                            r.UserData[m_iterationGuid] = m_iteration;
                            FindBestRange(r, c);
                            destPositive.Add(r);
                        }
                    }
                    else
                    {
                        if (srcNegative.Contains(r))
                            continue;
                        if (destNegative.Count > m_negativeFeedbackMax)
                            continue;
                        r.UserData[m_exploreGuid] = GetExploreData(r);
                        r.UserData[m_iterationGuid] = m_iteration;
                        destNegative.Add(r);
                    }
                }

                // Images of the category that were already given as positive feedback are
                // re-explored only while fewer than m_positiveFeedbackMax new positives exist.
                // They refresh their explore data and range in place but are not added to
                // destPositive.
                for (int j = destPositive.Count; j < m_positiveFeedbackMax && tempNegative.Count > 0; j++)
                {
                    Representation r = tempNegative[0];
                    tempNegative.RemoveAt(0);
                    r.UserData[m_exploreGuid] = GetExploreData(r);
                    // When m_iteration has moved on since this image's last snapshot, the new
                    // stamp makes UpdateState replace that snapshot with the refreshed range at
                    // the next Search.
                    r.UserData[m_iterationGuid] = m_iteration;
                    FindBestRange(r, c);
                }

                if (destPositive.Count == 0 && destNegative.Count == 0)
                {
                    // Copies the previous iteration's result when there is nothing to send back.
                    // Index -1 at iteration 0 is avoided because the caller guarantees the initial
                    // list holds an image of the category.
                    sr.m_results[sr.m_test, sr.m_iteration] = new SimulatePR(sr.m_results[sr.m_test, sr.m_iteration - 1]);
                    sr.m_iteration++;
                    continue;
                }

                // The source lists accumulate all feedback given so far and are passed whole to
                // Search, unlike SimulateRocchio, which sends only the new examples.
                srcPositive.AddRange(destPositive);
                srcNegative.AddRange(destNegative);

                // Search refills informList in place with the next round's images and fills
                // bestList for scoring.
                Search(srcPositive, srcNegative, informList, bestList);

                int results = 0;

                for (int i = 0; i < m_precisionAtRecall && i < bestList.Count; i++)
                {
                    Representation r = bestList[i];
                    if (r.Categories.Contains(c))
                        results++;
                }
                int resultsTotal = results;

                for (int i = m_precisionAtRecall; i < bestList.Count; i++)
                {
                    Representation r = bestList[i];
                    if (r.Categories.Contains(c))
                        resultsTotal++;
                }

                sr.m_results[sr.m_test, sr.m_iteration++] = new SimulatePR((float)results / m_precisionAtRecall, (float)resultsTotal / c.Count);

                if (resultsTotal == c.Count)
                    break;
            }

            while (sr.m_iteration != m_iterationMax)
            {
                sr.m_results[sr.m_test, sr.m_iteration] = new SimulatePR(sr.m_results[sr.m_test, sr.m_iteration - 1]);
                sr.m_iteration++;
            }
        }

        /// <summary>
        /// The tab bitmaps are not in the components container, so they are disposed by separate
        /// calls along with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                foreach (Bitmap bitmap in new Bitmap[] { m_informativeNormalBitmap, m_informativeActiveBitmap, m_informativeDisabledBitmap, m_bestNormalBitmap, m_bestActiveBitmap, m_bestDisabledBitmap })
                    bitmap.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and registers the controls with initial values; the constructor then overrides
        /// their sizes, their positions and the client size.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExploreForm));
            this.sessionButton = new System.Windows.Forms.Button();
            this.bannerBox = new System.Windows.Forms.PictureBox();
            this.searchButton = new System.Windows.Forms.Button();
            this.informativeBox = new System.Windows.Forms.PictureBox();
            this.bestBox = new System.Windows.Forms.PictureBox();
            this.thumbnailListView = new ThumbnailListView();
            this.moreInformativeButton = new System.Windows.Forms.Button();
            this.simulateButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.informativeBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bestBox)).BeginInit();
            this.SuspendLayout();
            // 
            // sessionButton
            // 
            this.sessionButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.sessionButton.Location = new System.Drawing.Point(12, 12);
            this.sessionButton.Name = "sessionButton";
            this.sessionButton.Size = new System.Drawing.Size(75, 57);
            this.sessionButton.TabIndex = 0;
            this.sessionButton.Text = "New Session";
            this.sessionButton.UseVisualStyleBackColor = true;
            this.sessionButton.Click += new System.EventHandler(this.sessionButton_Click);
            // 
            // bannerBox
            // 
            this.bannerBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bannerBox.BackgroundImage")));
            this.bannerBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bannerBox.ErrorImage = null;
            this.bannerBox.InitialImage = null;
            this.bannerBox.Location = new System.Drawing.Point(218, 12);
            this.bannerBox.Name = "bannerBox";
            this.bannerBox.Size = new System.Drawing.Size(343, 57);
            this.bannerBox.TabIndex = 1;
            this.bannerBox.TabStop = false;
            // 
            // searchButton
            // 
            this.searchButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.searchButton.Location = new System.Drawing.Point(232, 373);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(86, 42);
            this.searchButton.TabIndex = 4;
            this.searchButton.Text = "Search!";
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // 
            // informativeBox
            // 
            this.informativeBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.informativeBox.ErrorImage = null;
            this.informativeBox.InitialImage = null;
            this.informativeBox.Location = new System.Drawing.Point(18, 75);
            this.informativeBox.Name = "informativeBox";
            this.informativeBox.Size = new System.Drawing.Size(133, 21);
            this.informativeBox.TabIndex = 7;
            this.informativeBox.TabStop = false;
            this.informativeBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.informativeBox_MouseClick);
            // 
            // bestBox
            // 
            this.bestBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bestBox.ErrorImage = null;
            this.bestBox.InitialImage = null;
            this.bestBox.Location = new System.Drawing.Point(391, 75);
            this.bestBox.Name = "bestBox";
            this.bestBox.Size = new System.Drawing.Size(133, 21);
            this.bestBox.TabIndex = 9;
            this.bestBox.TabStop = false;
            this.bestBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.bestBox_MouseClick);
            // 
            // thumbnailListView
            // 
            this.thumbnailListView.BackColor = System.Drawing.Color.LightSteelBlue;
            this.thumbnailListView.Location = new System.Drawing.Point(18, 95);
            this.thumbnailListView.Margin = new System.Windows.Forms.Padding(5);
            this.thumbnailListView.Name = "thumbnailListView";
            this.thumbnailListView.Scrollable = false;
            this.thumbnailListView.Size = new System.Drawing.Size(133, 260);
            this.thumbnailListView.TabIndex = 2;
            this.thumbnailListView.UseCompatibleStateImageBehavior = false;
            // 
            // moreInformativeButton
            // 
            this.moreInformativeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.moreInformativeButton.Location = new System.Drawing.Point(93, 12);
            this.moreInformativeButton.Name = "moreInformativeButton";
            this.moreInformativeButton.Size = new System.Drawing.Size(75, 57);
            this.moreInformativeButton.TabIndex = 10;
            this.moreInformativeButton.Text = "More Informative Thumnails";
            this.moreInformativeButton.UseVisualStyleBackColor = true;
            this.moreInformativeButton.Click += new System.EventHandler(this.moreInformativeButton_Click);
            // 
            // simulateButton
            // 
            this.simulateButton.Location = new System.Drawing.Point(18, 391);
            this.simulateButton.Name = "simulateButton";
            this.simulateButton.Size = new System.Drawing.Size(75, 23);
            this.simulateButton.TabIndex = 11;
            this.simulateButton.Text = "Simulate";
            this.simulateButton.UseVisualStyleBackColor = true;
            this.simulateButton.Click += new System.EventHandler(this.simulateButton_Click);
            // 
            // ExploreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(573, 424);
            this.Controls.Add(this.simulateButton);
            this.Controls.Add(this.moreInformativeButton);
            this.Controls.Add(this.bestBox);
            this.Controls.Add(this.informativeBox);
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.thumbnailListView);
            this.Controls.Add(this.bannerBox);
            this.Controls.Add(this.sessionButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ExploreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ELLAREX TaldeRo: Content-Based Image Retrieval";
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.informativeBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bestBox)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
