/*
 * Runs a relevance-feedback image search loop in one window. Construction opens a session through
 * the online component, fills the relevant list with random images and shows them; clicking a
 * thumbnail steps its relevance between -1, 0 and 1 and keeps the positive and negative feedback
 * sets in step with it. The search button sends both sets with the current session id to
 * GetBetterImages, which refills the relevant and informative lists, and the feedback sets are
 * then rebuilt from the returned images' relevance values. The informative strip is revealed by
 * growing the client height from 664 to 794 and hidden by shrinking it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Form displaying images and queries in the Relevance Feedback prototype interface.
    /// </summary>
    public class InformativeForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Designer container released in Dispose; it stays null only if InitializeComponent never
        /// ran.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // Display
        private const int m_relevantDisplay = 20; // number of relevant images to display at one time
        /// <summary>
        /// Both display constants only serve as initial capacities for the lists built in the
        /// constructor; a List grows past them if the online component adds more entries.
        /// </summary>
        private const int m_informativeDisplay = 5; // number of informative images to add

        private System.Windows.Forms.Button sessionButton;
        private System.Windows.Forms.PictureBox bannerBox;

        private ThumbnailListView relevantListView;
        private ThumbnailListView informativeListView;
        private System.Windows.Forms.Button searchButton;

        /// <summary>
        /// Set once in the constructor from GetInitialImages; later session failures in
        /// sessionButton_Click are shown but not stored here.
        /// </summary>
        private IError m_error;
        private Informative m_interfaceComponent;
        /// <summary>
        /// -1 means no session has been opened yet; GetInitialImages relies on this to decide
        /// whether to close a previous one.
        /// </summary>
        private int m_sessionId = -1;
        /// <summary>
        /// Filled by the online component and handed to the relevant list view; the same
        /// Representation objects are what the feedback sets hold.
        /// </summary>
        private List<Representation> m_relevantList;
        private List<Representation> m_informativeList;

        /// <summary>
        /// Holds images the user marked with relevance above 0; the negative set below holds those
        /// below 0, and search is enabled while either is non-empty.
        /// </summary>
        private List<Representation> m_positiveFeedbackSet;
        private List<Representation> m_negativeFeedbackSet;

        /// <summary>
        /// The Tag of each menu carries the Representation that was right-clicked, read back by the
        /// matching "View image" handler.
        /// </summary>
        private ContextMenuStrip m_relevantContextMenu;
        private ContextMenuStrip m_informativeContextMenu;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InformativeForm));
            this.sessionButton = new System.Windows.Forms.Button();
            this.bannerBox = new System.Windows.Forms.PictureBox();
            this.searchButton = new System.Windows.Forms.Button();
            this.informativeListView = new TaldeRo.RelevanceFeedback.ThumbnailListView();
            this.relevantListView = new TaldeRo.RelevanceFeedback.ThumbnailListView();
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).BeginInit();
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
            this.bannerBox.Location = new System.Drawing.Point(111, 12);
            this.bannerBox.Name = "bannerBox";
            this.bannerBox.Size = new System.Drawing.Size(450, 57);
            this.bannerBox.TabIndex = 1;
            this.bannerBox.TabStop = false;
            this.bannerBox.Click += new System.EventHandler(this.bannerBox_Click);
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
            // informativeListView
            // 
            this.informativeListView.BackColor = System.Drawing.Color.LightSteelBlue;
            this.informativeListView.Location = new System.Drawing.Point(15, 421);
            this.informativeListView.Margin = new System.Windows.Forms.Padding(5);
            this.informativeListView.MultiSelect = false;
            this.informativeListView.Name = "informativeListView";
            this.informativeListView.Scrollable = false;
            this.informativeListView.Size = new System.Drawing.Size(543, 80);
            this.informativeListView.TabIndex = 3;
            this.informativeListView.UseCompatibleStateImageBehavior = false;
            // 
            // relevantListView
            // 
            this.relevantListView.BackColor = System.Drawing.Color.LightSteelBlue;
            this.relevantListView.Location = new System.Drawing.Point(18, 95);
            this.relevantListView.Margin = new System.Windows.Forms.Padding(5);
            this.relevantListView.Name = "relevantListView";
            this.relevantListView.Scrollable = false;
            this.relevantListView.Size = new System.Drawing.Size(543, 272);
            this.relevantListView.TabIndex = 2;
            this.relevantListView.UseCompatibleStateImageBehavior = false;
            // 
            // InformativeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(573, 519);
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.informativeListView);
            this.Controls.Add(this.relevantListView);
            this.Controls.Add(this.bannerBox);
            this.Controls.Add(this.sessionButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "InformativeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Example Vision Group: Content-Based Image Retrieval";
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Construction & Destructions

        /// <summary>
        /// Retrieve error status.
        /// </summary>
        public IError Error { get { return m_error; } }

        /// <summary>
        /// A field initializer runs before the constructor body, so this shared success value
        /// already exists when GetInitialImages is called there.
        /// </summary>
        private IError m_success = new Success();

        /// <summary>
        /// Initializes a new instance of the InformativeForm class.
        /// </summary>
        /// <param name="interfaceComponent">User interface profile component.</param>
        public InformativeForm(Informative interfaceComponent)
        {
            // Must be assigned before the menu and image calls further down, which all go through
            // its components.
            m_interfaceComponent = interfaceComponent;

            // Creates the controls that the following lines resize and reposition, so it has to
            // run first.
            InitializeComponent();

            // Things that need to be reinitialized, as visual designer can't handle these new parameters yet...
            sessionButton.Size = new System.Drawing.Size(100, 70);
            sessionButton.Location = new System.Drawing.Point(6, 21);
            bannerBox.Size = new System.Drawing.Size(438, 100);
            bannerBox.Location = new System.Drawing.Point(112, 6);
            relevantListView.Size = new System.Drawing.Size(554, 490);
            relevantListView.Location = new System.Drawing.Point(6, 112);
            searchButton.Size = new System.Drawing.Size(100, 50);
            searchButton.Location = new System.Drawing.Point(233, 608);
            // Search stays disabled until at least one thumbnail has nonzero relevance.
            searchButton.Enabled = false;
            // informative thumbnails
            informativeListView.Size = new System.Drawing.Size(554, 124);
            informativeListView.Location = new System.Drawing.Point(6, 664);
            // The strip is not hidden here, since it lies below the client area anyway: Mono
            // never shows a control that was hidden before the form was first shown.
            // The window height ends at the top of the hidden informative strip (y 664).
            // searchButton_Click enlarges it when the strip is shown.
            this.ClientSize = new System.Drawing.Size(566, 664);

            // Attach
            relevantListView.SetIconSpacing(110, 122); // a bit extra for caption space
            informativeListView.SetIconSpacing(110, 122); // a bit extra for caption space
            // Both list views feed the same relevance handlers, so the feedback sets collect marks
            // from both strips; only the context-menu handler differs per view.
            relevantListView.ThumbnailRelevanceDecreased += new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(this.ThumbnailRelevanceDecreased);
            relevantListView.ThumbnailRelevanceIncreased += new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(this.ThumbnailRelevanceIncreased);
            relevantListView.ThumbnailOriginal += new ThumbnailListView.ThumbnailOriginalEventHandler(this.ThumbnailOriginal);
            relevantListView.ThumbnailContextMenu += new ThumbnailListView.ThumbnailContextMenuEventHandler(this.RelevantContextMenu);
            informativeListView.ThumbnailRelevanceDecreased += new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(this.ThumbnailRelevanceDecreased);
            informativeListView.ThumbnailRelevanceIncreased += new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(this.ThumbnailRelevanceIncreased);
            informativeListView.ThumbnailOriginal += new ThumbnailListView.ThumbnailOriginalEventHandler(this.ThumbnailOriginal);
            informativeListView.ThumbnailContextMenu += new ThumbnailListView.ThumbnailContextMenuEventHandler(this.InformativeContextMenu);
            // The range -1 to 1 matches the only values the relevance handlers assign.
            relevantListView.SetRelevanceLevels(-1.0f, 1.0f);
            informativeListView.SetRelevanceLevels(-1.0f, 1.0f);

            // Context Menus
            m_relevantContextMenu = new ContextMenuStrip();
            m_informativeContextMenu = new ContextMenuStrip();

            // Default content
            ToolStripMenuItem viewOriginal = new ToolStripMenuItem("View image");
            // RelevantContextMenu finds this entry by its text "View image", so renaming it would
            // stop the enable/disable step from reaching it.
            viewOriginal.Click += new EventHandler(RelevantContextMenuViewImage);
            m_relevantContextMenu.Items.Add(viewOriginal);
            viewOriginal = new ToolStripMenuItem("View image");
            viewOriginal.Click += new EventHandler(InformativeContextMenuViewImage);
            m_informativeContextMenu.Items.Add(viewOriginal);

            // Three lists per component: index 1 is appended to the relevant menu, index 2 to the
            // informative menu, and index 0 is not read here. A fresh array is built for each
            // component so earlier items are not added twice.
            List<ToolStripMenuItem>[] profileItems = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
            m_interfaceComponent.OnlineComponent.GetMenuItems(profileItems);
            if (profileItems[1].Count > 0)
            {
                // A separator is added only when the component supplied items, so empty components
                // leave no stray separators.
                m_relevantContextMenu.Items.Add(new ToolStripSeparator());
                foreach (ToolStripMenuItem item in profileItems[1])
                {
                    m_relevantContextMenu.Items.Add(item);
                }
            }
            if (profileItems[2].Count > 0)
            {
                m_informativeContextMenu.Items.Add(new ToolStripSeparator());
                foreach (ToolStripMenuItem item in profileItems[2])
                {
                    m_informativeContextMenu.Items.Add(item);
                }
            }

            {
                profileItems = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
                // Same merge as above for the offline component's items.
                m_interfaceComponent.OfflineComponent.GetMenuItems(profileItems);
                if (profileItems[1].Count > 0)
                {
                    m_relevantContextMenu.Items.Add(new ToolStripSeparator());
                    foreach (ToolStripMenuItem item in profileItems[1])
                    {
                        m_relevantContextMenu.Items.Add(item);
                    }
                }
                if (profileItems[2].Count > 0)
                {
                    m_informativeContextMenu.Items.Add(new ToolStripSeparator());
                    foreach (ToolStripMenuItem item in profileItems[2])
                    {
                        m_informativeContextMenu.Items.Add(item);
                    }
                }

                {
                    profileItems = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
                    // Same merge for the storage component's items, appended after the online and
                    // offline ones.
                    m_interfaceComponent.StorageComponent.GetMenuItems(profileItems);
                    if (profileItems[1].Count > 0)
                    {
                        m_relevantContextMenu.Items.Add(new ToolStripSeparator());
                        foreach (ToolStripMenuItem item in profileItems[1])
                        {
                            m_relevantContextMenu.Items.Add(item);
                        }
                    }
                    if (profileItems[2].Count > 0)
                    {
                        m_informativeContextMenu.Items.Add(new ToolStripSeparator());
                        foreach (ToolStripMenuItem item in profileItems[2])
                        {
                            m_informativeContextMenu.Items.Add(item);
                        }
                    }

                    // Initial set
                    m_relevantList = new List<Representation>(m_relevantDisplay);
                    m_informativeList = new List<Representation>(m_informativeDisplay);
                    m_positiveFeedbackSet = new List<Representation>();
                    m_negativeFeedbackSet = new List<Representation>();
                    // At this point, the interface is open; only the initial images may fail.
                    m_error = GetInitialImages(m_relevantList);
                    relevantListView.SetThumbnails(m_relevantList);
                }
            }
        }

        #endregion

        #region Responses to form events

        /// <summary>
        /// Resets the form to its starting state: all four lists cleared, a new session opened with
        /// fresh random images, the informative strip hidden and search disabled since no feedback
        /// exists.
        /// </summary>
        private void sessionButton_Click(object sender, EventArgs e)
        {
            m_relevantList.Clear();
            m_informativeList.Clear();
            m_positiveFeedbackSet.Clear();
            m_negativeFeedbackSet.Clear();
            GetInitialImages(m_relevantList);
            relevantListView.SetThumbnails(m_relevantList);
            informativeListView.Visible = false;
            searchButton.Enabled = false;

            // Height 664 cuts the window off at the top of the informative strip, hiding it as the
            // constructor does.
            this.ClientSize = new System.Drawing.Size(566, 664);
        }


        /// <summary>
        /// Initializes a new profiling session.
        /// </summary>
        /// <param name="list">Destination list for initial images.</param>
        private IError GetInitialImages(List<Representation> list)
        {
            // m_sessionId starts at -1, so only a later call closes the previous session before
            // NewSession replaces the id.
            if (m_sessionId != -1)
            {
                // Only reached after a session was opened, so the old id is closed before
                // NewSession overwrites it.
                m_interfaceComponent.OnlineComponent.CloseSession(m_sessionId);
            }
            m_interfaceComponent.OnlineComponent.NewSession(out m_sessionId);

            // A failure is shown here, and the constructor also keeps it as the form's error; a
            // failed fetch leaves the list short or empty.
            IError error = m_interfaceComponent.OnlineComponent.GetRandomImages(m_sessionId, list);

            // A Code of 0 means success; anything else is reported and returned to the caller.
            if (error.Code != 0)
            {
                MessageBox.Show(error.ToString(), "New session failed", MessageBoxButtons.OK);
                return error;
            }
            return m_success;
        }

        /// <summary>
        /// Steps relevance down one level. Starting at 1, one click gives 0 and removes the image
        /// from the positive set, a second gives -1 and adds it to the negative set, and further
        /// clicks change nothing.
        /// </summary>
        private void ThumbnailRelevanceDecreased(Representation r)
        {
            if (r.Relevance > 0)
            {
                r.Relevance = 0;
                m_positiveFeedbackSet.Remove(r);
            }
            else if (r.Relevance == 0)
            {
                r.Relevance = -1;
                m_negativeFeedbackSet.Add(r);
            }
            // Search is enabled exactly when some image carries nonzero feedback.
            if (m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
            {
                searchButton.Enabled = true;
            }
            else
            {
                searchButton.Enabled = false;
            }
            // Forces an immediate repaint so the button and thumbnail state show without waiting
            // for the message loop.
            this.Update();
        }

        /// <summary>
        /// Mirror of ThumbnailRelevanceDecreased: -1 goes to 0 leaving the negative set, 0 goes to
        /// 1 joining the positive set, and 1 stays as it is.
        /// </summary>
        private void ThumbnailRelevanceIncreased(Representation r)
        {
            if (r.Relevance < 0)
            {
                r.Relevance = 0;
                m_negativeFeedbackSet.Remove(r);
            }
            else if (r.Relevance == 0)
            {
                r.Relevance = 1;
                m_positiveFeedbackSet.Add(r);
            }
            if (m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
            {
                searchButton.Enabled = true;
            }
            else
            {
                searchButton.Enabled = false;
            }
            this.Update();
        }

        /// <summary>
        /// Fetches the full-size image from the offline component by the thumbnail's identifier and
        /// shows it in a modal dialog; on a nonzero error code it returns before the bitmap is
        /// used.
        /// </summary>
        private void ThumbnailOriginal(Representation r)
        {
            Bitmap image;
            IError error = m_interfaceComponent.OfflineComponent.GetImageOriginal(r.Identifier, out image);
            if (error.Code != 0)
            {
                MessageBox.Show(error.ToString(), "View image failed", MessageBoxButtons.OK);
                return;
            }

            using (ImageForm form = new ImageForm(image))
            {
                form.Text = "Original image (" + r.Identifier + ")";
                form.ShowDialog();
            }
            // The dialog is modal, so the bitmap is no longer displayed when it is disposed here.
            image.Dispose();
        }

        /// <summary>
        /// The Representation is stashed in the menu's Tag before showing it; with a null one the
        /// "View image" entry is disabled, so its handler cannot be chosen for it.
        /// </summary>
        private void RelevantContextMenu(Representation r, int x, int y)
        {
            m_relevantContextMenu.Tag = r;
            foreach (ToolStripItem item in m_relevantContextMenu.Items)
            {
                if (item.Text == "View image")
                {
                    item.Enabled = (r != null);
                    // Stops at the first "View image" entry; profile items with the same text are
                    // left as they are.
                    break;
                }
            }
            // x and y are taken relative to the relevant list view.
            m_relevantContextMenu.Show(relevantListView, x, y);
        }

        /// <summary>
        /// Reads back the Representation stored by RelevantContextMenu when the menu was opened.
        /// </summary>
        private void RelevantContextMenuViewImage(object sender, EventArgs e)
        {
            Representation r = (Representation)m_relevantContextMenu.Tag;
            ThumbnailOriginal(r);
        }

        /// <summary>
        /// Same as RelevantContextMenu, but for the informative strip and its own menu.
        /// </summary>
        private void InformativeContextMenu(Representation r, int x, int y)
        {
            m_informativeContextMenu.Tag = r;
            foreach (ToolStripItem item in m_informativeContextMenu.Items)
            {
                if (item.Text == "View image")
                {
                    item.Enabled = (r != null);
                    break;
                }
            }
            m_informativeContextMenu.Show(informativeListView, x, y);
        }

        /// <summary>
        /// Reads back the Representation stored by InformativeContextMenu.
        /// </summary>
        private void InformativeContextMenuViewImage(object sender, EventArgs e)
        {
            Representation r = (Representation)m_informativeContextMenu.Tag;
            ThumbnailOriginal(r);
        }

        /// <summary>
        /// Sends the current feedback to the online component, shows the returned relevant and
        /// informative images, sizes the window to fit the strip, and rebuilds the feedback sets
        /// from the returned images.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            sessionButton.Enabled = false;
            searchButton.Enabled = false;
            // Both buttons are disabled and repainted before the blocking GetBetterImages call, so
            // neither can be pressed while it runs.
            this.Update();

            // GetBetterImages fills these through the array below, index 0 as relevant and index 1
            // as informative, so they are emptied first.
            m_relevantList.Clear();
            m_informativeList.Clear();

            IError error = m_interfaceComponent.OnlineComponent.GetBetterImages(m_sessionId, m_positiveFeedbackSet, m_negativeFeedbackSet, new List<Representation>[] { m_relevantList, m_informativeList });

            // On failure only the session button is re-enabled; search stays off until a relevance
            // handler finds feedback again.
            if (error.Code != 0)
            {
                MessageBox.Show(error.ToString(), "Search failed", MessageBoxButtons.OK);
                sessionButton.Enabled = true;
                return;
            }

            relevantListView.SetThumbnails(m_relevantList);
            informativeListView.SetThumbnails(m_informativeList);

            // With no informative images the strip stays hidden; otherwise the height 794 is 664
            // plus the strip's 124 plus 6 of margin below it.
            if (m_informativeList.Count == 0)
            {
                informativeListView.Visible = false;
                this.ClientSize = new System.Drawing.Size(566, 664);
            }
            else
            {
                informativeListView.Visible = true;
                this.ClientSize = new System.Drawing.Size(566, 794);
            }
            sessionButton.Enabled = true;

            // New set with all relevant images
            m_positiveFeedbackSet.Clear();
            m_negativeFeedbackSet.Clear();

            foreach (Representation r in m_relevantList)
            {
                if (r.Relevance > 0)
                {
                    m_positiveFeedbackSet.Add(r);
                    searchButton.Enabled = true;
                }
                else if (r.Relevance < 0)
                {
                    m_negativeFeedbackSet.Add(r);
                    searchButton.Enabled = true;
                }
            }
            foreach (Representation r in m_informativeList)
            {
                if (r.Relevance > 0)
                {
                    m_positiveFeedbackSet.Add(r);
                    searchButton.Enabled = true;
                }
                else if (r.Relevance < 0)
                {
                    m_negativeFeedbackSet.Add(r);
                    searchButton.Enabled = true;
                }
            }
            // Repaints at once so the restored buttons and resized window appear immediately.
            this.Update();
        }

        #endregion

        private void bannerBox_Click(object sender, EventArgs e)
        {
        }

    }
}
