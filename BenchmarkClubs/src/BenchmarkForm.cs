using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// This main form has two functions.
	/// The first is to display thumbnail imges, of which the user can indicate relevance
	/// to the query. The second function is to view thumbnail images as the original image.
	/// </summary>
	public class BenchmarkForm : Form
	{
		/// <summary>
		/// Error class to indicate reasons of failure.
		/// </summary>
		private IError m_error;

		/// <summary>
		/// Read-only property to access error class to indicate reasons of failure.
		/// Error instances may contain a specific message describing the failure.
		/// </summary>
		public IError Error
		{
			get
			{
				return m_error;
			}
		}



		/// <summary>
		/// Interface component that holds this form.
		/// </summary>
		private Benchmark m_interfaceComponent;

		/// <summary>
		/// List of most relevant images for the current query.
		/// </summary>
		private List<Representation> m_imageList;

		/// <summary>
		/// Context menu that will appear when the user right-clicks with the mouse 
		/// over an image or over a blank area of this window.
		/// </summary>
		private ContextMenuStrip m_contextMenu;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Constructor of class BenchmarkForm.
		/// <para>Inits the new instance of class BenchmarkForm.
		/// The created object adheres to GUI standard GUI-00.</para>
		/// </summary>
		/// <param name="interfaceComponent">Specifies the interface component that holds this form.</param>
		public BenchmarkForm(
			// Parameters taken by the constructor:
			Benchmark interfaceComponent
		)
		{
			// --- Constructor's body:

			session_id = -1;
            // Fifteen starting images per screen; the random draw below relies on this being well
            // under the 3000 index range, or the duplicate-rejection loop would never end.
            m_imageCount = 15;

			m_interfaceComponent = interfaceComponent;

			InitializeComponent();
			
			// Resize buttons:
			sessionButton.Size = new System.Drawing.Size(100, 70);
			sessionButton.Location = new System.Drawing.Point(6, 21);
			bannerBox.Size = new System.Drawing.Size(438, 100);
			bannerBox.Location = new System.Drawing.Point(112, 6);
			imageListView.Size = new System.Drawing.Size(554, 365);
			imageListView.Location = new System.Drawing.Point(6, 112);
			searchButton.Size = new System.Drawing.Size(100, 50);
			searchButton.Location = new System.Drawing.Point(233, 483);
			searchButton.Enabled = false;
			// Resize main window:
			ClientSize = new Size(566, 539);

			// Specify max. icon size:
			imageListView.SetIconSpacing(110, 122);
			// Register event for hitting decrement of thumbnail relevance:
			imageListView.ThumbnailRelevanceDecreased += 
				new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(
				ThumbnailRelevanceDecreased
				);
			// Register event for hitting increment of thumbnail relevance:
			imageListView.ThumbnailRelevanceIncreased +=
				new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(
				ThumbnailRelevanceIncreased
				);
			// Register event for user right-clicking an image or blank window:
			imageListView.ThumbnailContextMenu +=
				new ThumbnailListView.ThumbnailContextMenuEventHandler(
				ThumbnailContextMenu
				);
			// Set allowed relevance levels for scroller:
			imageListView.SetRelevanceLevels(-1.0f, 1.0f);

			// Construct common components of context menu:
			m_contextMenu = new ContextMenuStrip();
			ToolStripMenuItem setAllPositive = new ToolStripMenuItem( "Set all unlabeled images to positive" );
			setAllPositive.Click += new EventHandler( this.ContextMenuSetUnlabeledPositive );
			m_contextMenu.Items.Add( setAllPositive);
			ToolStripMenuItem setAllNegative = new ToolStripMenuItem("Set all unlabeled images to negative");
			setAllNegative.Click += new EventHandler(this.ContextMenuSetUnlabeledNegative);
			m_contextMenu.Items.Add(setAllNegative);
			// Add (dynamically generated) component-specific items to context menu:
			List<ToolStripMenuItem>[] itemList = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
			// Only slot 1 of the three lists returned by each component is used for this context
			// menu; slots 0 and 2 are ignored here.
			m_interfaceComponent.OnlineComponent.GetMenuItems(itemList);
			if (itemList[1].Count > 0)
			{
				// A separator precedes each component's group only when that group is non-empty,
				// so no trailing or doubled separators appear.
				m_contextMenu.Items.Add(new ToolStripSeparator());
				foreach (ToolStripMenuItem t in itemList[1])
				{
					m_contextMenu.Items.Add(t);
				}
			}
			{
				List<ToolStripMenuItem>[] itemList2 = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
				m_interfaceComponent.OfflineComponent.GetMenuItems(itemList2);
				if (itemList2[1].Count > 0)
				{
					m_contextMenu.Items.Add(new ToolStripSeparator());
					foreach (ToolStripMenuItem t in itemList2[1])
					{
						m_contextMenu.Items.Add(t);
					}
				}
				// Add any component-specific items to context menu:
				{
					List<ToolStripMenuItem>[] itemList3 = new List<ToolStripMenuItem>[3] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
					m_interfaceComponent.StorageComponent.GetMenuItems(itemList3);
					if (itemList3[1].Count > 0)
					{
						m_contextMenu.Items.Add(new ToolStripSeparator());
						foreach (ToolStripMenuItem t in itemList3[1])
						{
							m_contextMenu.Items.Add(t);
						}
					}
				}

				// The list must exist before GetSpecificRandomImages fills it and before
				// SetThumbnails receives it.
				m_imageList = new List<Representation>(m_imageCount);


                // The session must be opened before any search, because GetBetterImages is called
                // with this session_id.
                m_interfaceComponent.OnlineComponent.NewSession(out session_id);
                currentTest = 1;
                currentIteration = 0;

                testLabel = new Label();
                testLabel.AutoSize = true;
                testLabel.Font = new Font("Microsoft Sans Serif", 20F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                testLabel.Location = new Point(6, 490);
                testLabel.Name = "testlabel";
                testLabel.Size = new Size(200, 40);
                testLabel.TabIndex = 18;
                testLabel.Text = "Initial Screen " + currentTest.ToString();
                testLabel.TextAlign = ContentAlignment.MiddleLeft;
                testLabel.Visible = true;
                this.Controls.Add(testLabel);

                iterationLabel = new Label();
                iterationLabel.AutoSize = true;
                iterationLabel.Font = new Font("Microsoft Sans Serif", 20F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(0)));
                iterationLabel.Location = new Point(370, 490);
                iterationLabel.Name = "iterationlabel";
                iterationLabel.Size = new Size(200, 40);
                iterationLabel.TabIndex = 18;
                iterationLabel.Text = "";
                iterationLabel.TextAlign = ContentAlignment.MiddleRight;
                iterationLabel.Visible = false;
                this.Controls.Add(iterationLabel);

                
                // Images are drawn with currentTest as the seed, so it has to be set before this
                // call for screen N to show the same images every run.
                this.GetSpecificRandomImages();
				imageListView.SetThumbnails( m_imageList );
				// Error is reported as success even if no images could be loaded; an empty list is
				// the only sign of that.
				m_error = new Success();
			}
			// --- End of constructor's body.
		}

        private int session_id;
        
        private void GetSpecificRandomImages()
        {
            // get images that are spread over all subdirectories:
            List<int> imageIndexList = new List<int>(m_imageCount);

            // set the seed to get always the same random sequence::
            Random rand = new Random(currentTest);

            for (uint i = 0; i < m_imageCount; ++i)
            {
                int randomIndex = 0;
                bool ready = false;
                while (!ready)
                {
                    // Indices are drawn from 0 to 2999; a repeat is rejected and drawn again so
                    // the 15 images are distinct.
                    randomIndex = rand.Next(3000);
                    ready = true;
                    foreach (int imgIndex in imageIndexList)
                    {
                        if (imgIndex == randomIndex)
                        {
                            ready = false;
                            break;
                        }
                    }
                }
                imageIndexList.Add(randomIndex);
            }

            // Images should be shown in a sequential order:
            Representation r = null;
            
            for (int i = 0; i < imageIndexList.Count; ++i)
            {
				// A single failed lookup empties the whole list rather than showing a partial
				// screen.
				IError error = m_interfaceComponent.OfflineComponent.GetImageRepresentation(imageIndexList[i], out r);
				if (error.Code != 0)
				{
					m_imageList.Clear(); // indicates that nothing could be retrieved.
					return;
				}
				m_imageList.Add( r );
			}
        }

        private void sessionButton_Click(object sender, System.EventArgs e)
        {
            // The old session is closed before a new one is opened, so feedback from the previous
            // screen does not carry over.
            m_interfaceComponent.OnlineComponent.CloseSession(session_id);
            m_interfaceComponent.OnlineComponent.NewSession(out session_id);
            m_imageList.Clear();
            
            // Incrementing before GetSpecificRandomImages changes the seed, giving the next
            // reproducible screen.
            currentTest++;
            currentIteration = 0;

            testLabel.Text = "Initial Screen " + currentTest.ToString();
            iterationLabel.Visible = false;

            GetSpecificRandomImages();
            imageListView.SetThumbnails(m_imageList);
            // The new screen has no labels yet, so search stays off until a relevance is set.
            searchButton.Enabled = false;
        }

        private int currentTest;
        private int currentIteration;
        
        private int m_imageCount;
        private Label testLabel;
        private Label iterationLabel;
        private Button sessionButton;
        private PictureBox bannerBox;
        private ThumbnailListView imageListView;
        private Button searchButton;

		private void searchButton_Click(
			// Standard for .NET event handlers:
			object sender,
			// Standard for .NET event handlers:
			EventArgs e
		)
		{
			// --- Event handler body:
			// Disable interaction with window:
			sessionButton.Enabled = false;
			searchButton.Enabled = false;
			// Repaints now so the disabled buttons show during the blocking search call.
			Update(); // forces re-drawing
			// Split the list of thumbnails into a list of 
			// positively relevant thumbnails and 
			// a list of negatively relevant thumbnails:
			List<Representation> positive = new List<Representation>();
			List<Representation> negative = new List<Representation>();
			foreach ( Representation r in m_imageList )
			{
				// Images left at zero relevance go into neither list and are treated as unlabeled.
				if ( r.Relevance > 0.0f )
				{
					positive.Add( r );
				}
				else if ( r.Relevance < 0.0f )
				{
					negative.Add( r );
				}
			}
			// GetBetterImages fills a new list, which replaces the shown one only when the search
			// succeeds.
			List<Representation> found = new List<Representation>( m_imageCount );

			// Search again, considering the new relevance factors:
			IError error = m_interfaceComponent.OnlineComponent.
				GetBetterImages( this.session_id, positive, negative, new List<Representation>[] { found } );
			if( error.Code == 0 )
			{
				// Update thumbnails:
				m_imageList = found;
				imageListView.SetThumbnails( m_imageList );
			}
			else
			{
				MessageBox.Show( error.ToString(), "Search failed", MessageBoxButtons.OK );
			}
            // The iteration counts up even when the search fails.
            currentIteration++;
            iterationLabel.Visible = true;
            iterationLabel.Text = "Iteration " + currentIteration.ToString();

            // The tester is asked to record results after the first round and after every fourth
            // round, e.g. iterations 1, 4, 8, 12.
            if (currentIteration == 1 || (currentIteration % 4 == 0))
            {
                MessageBox.Show("Please fill in the number of images that you think are relevant to your query\n"
                       + "in the appropriate text box (Algorithm = Clubs, Initial Screen = " + currentTest.ToString() + ", Iteration = " + currentIteration.ToString() + ").",
                       "Checkpoint", MessageBoxButtons.OK);
            }

			// Enable interaction with window (again):
			sessionButton.Enabled = true;
			// Search is only re-enabled if returned images already carry a nonzero relevance.
			foreach ( Representation r in m_imageList )
			{
				if ( r.Relevance != 0.0f )
				{
					searchButton.Enabled = true;
					break;
				}
			}
			Update(); // forces re-drawing
			// --- End of event handler body.
		}



		/// <summary>
		/// Event handler for user clicking the 'decrement thumbnail relevance' button.
		/// </summary>
		private void ThumbnailRelevanceDecreased(
			// Parameters taken by the method:
			Representation r
		)
		{
			// --- Method's body:
			// Note: simply calling 'r.Relevance-=1' would result in breaking range check.
			if (r.Relevance > 0.0f)
			{
				r.Relevance = 0.0f;
			}
			else if (r.Relevance == 0.0f)
			{
				r.Relevance = -1.0f;
			}
			// Returning to zero may leave no labeled image at all, so the whole list is rescanned
			// to decide whether search is allowed.
			if (r.Relevance == 0.0f)
			{
				bool anyLabeled = false;
				foreach ( Representation thumb in m_imageList )
				{
					if ( thumb.Relevance != 0.0f )
					{
						anyLabeled = true;
						break;
					}
				}
				searchButton.Enabled = anyLabeled;
			}
			else
			{
				searchButton.Enabled = true;
			}
			Update(); // forces re-drawing
			// --- End of method's body.
		}

		/// <summary>
		/// Event handler for user clicking the 'increment thumbnail relevance' button.
		/// </summary>
		private void ThumbnailRelevanceIncreased(
			// Parameters taken by the method:
			Representation r
		)
		{
			// --- Method's body:
			// Note: simply calling 'thumbnail.Relevance+=1' would result in breaking range check.
			if (r.Relevance < 0.0f)
			{
				r.Relevance = 0.0f;
			}
			else if (r.Relevance == 0.0f)
			{
				r.Relevance = 1.0f;
			}
			if (r.Relevance == 0.0f)
			{
				bool anyLabeled = false;
				foreach ( Representation thumb in m_imageList )
				{
					if ( thumb.Relevance != 0.0f )
					{
						anyLabeled = true;
						break;
					}
				}
				searchButton.Enabled = anyLabeled;
			}
			else
			{
				searchButton.Enabled = true;
			}
			Update(); // forces re-drawing
			// --- End of method's body.
		}

		/// <summary>
		/// Event handler for a user clicking on the 'view original image' button.
		/// </summary>
		private void ThumbnailOriginal(
			// Parameters taken by the method:
			Representation r
		)
		{
			// --- Method's body:
			Bitmap bitmap = null;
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
			// The form only borrows the bitmap as its background; this method owns it and disposes
			// it after the dialog closes.
			bitmap.Dispose();
			// --- End of method's body.
		}

		/// <summary>
		/// Event handler for a user right-clicking on the thumbnail image control and
		/// showing a context menu window.
		/// </summary>
		private void ThumbnailContextMenu(
			// Parameters taken by the method:
			Representation r,
			int x,
			int y
		)
		{
			// --- Method's body:
			m_contextMenu.Tag = r; // null if user right-click on window area rather than on an image.
			foreach (ToolStripItem item in m_contextMenu.Items)
			{
				// The item is found by its exact caption, so renaming that menu text breaks this
				// check.
				if (item.Text == "View image")
				{
					item.Enabled = (r != null);
					break;
				}
			}
			m_contextMenu.Show(imageListView, x, y);
			// --- End of method's body.
		}

		/// <summary>
		/// Event handler for a user selecting the 'Set all unlabeled images to positive' context menu item.
		/// </summary>
		private void ContextMenuSetUnlabeledPositive(
			// Parameters taken by the method:
			object sender,
			EventArgs e
		)
		{
			// --- Method's body:
			foreach ( Representation r in m_imageList )
			{
				// Only unlabeled images are changed, so existing negative labels are kept.
				if ( r.Relevance == 0.0f )
				{
					r.Relevance += 1.0f;
				}
			}
			// Relevance changed outside the list view's own handlers, so it is told to repaint.
			imageListView.Invalidate();
			searchButton.Enabled = true;
			Update(); // forces re-drawing
			// --- End of method's body.
		}
        private void ContextMenuSetUnlabeledNegative(
            // Parameters taken by the method:
            object sender,
            EventArgs e
        )
        {
            // --- Method's body:
            foreach (Representation r in m_imageList)
            {
                // Only unlabeled images are set to -1; existing positive labels are kept.
                if (r.Relevance == 0.0f)
                {
                    r.Relevance -= 1.0f;
                }
            }
            imageListView.Invalidate();
            searchButton.Enabled = true;
            Update(); // forces re-drawing
            // --- End of method's body.
        } 
    
    
    

     
    
    
    
		#region Windows Form Designer generated code
    
    	/// <summary>
    	/// Clean up any resources being used.
    	/// </summary>
    	protected override void Dispose( 
    		// For documentation & completeness:
    		bool disposing
    	)
		{
			if( disposing && (components != null) )
			{
				// --- Destructor's body:
				components.Dispose();
				// --- End of destructor's body.
			}
			base.Dispose( disposing );
		}

    
		/// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BenchmarkForm));
			this.sessionButton = new System.Windows.Forms.Button();
			this.bannerBox = new System.Windows.Forms.PictureBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.imageListView = new TaldeRo.RelevanceFeedback.ThumbnailListView();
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
			this.sessionButton.Text = "Proceed to next initial starting screen";
			this.sessionButton.UseVisualStyleBackColor = true;
			this.sessionButton.Click += new System.EventHandler(this.sessionButton_Click);
			// 
			// bannerBox
			// 
			this.bannerBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
			this.bannerBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bannerBox.BackgroundImage")));
			this.bannerBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.bannerBox.ErrorImage = null;
			this.bannerBox.InitialImage = null;
			this.bannerBox.Location = new System.Drawing.Point(111, 12);
			this.bannerBox.Name = "bannerBox";
			this.bannerBox.Size = new System.Drawing.Size(450, 57);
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
			// imageListView
			// 
			this.imageListView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
			this.imageListView.Location = new System.Drawing.Point(18, 95);
			this.imageListView.Margin = new System.Windows.Forms.Padding(5);
			this.imageListView.Name = "imageListView";
			this.imageListView.Scrollable = false;
			this.imageListView.Size = new System.Drawing.Size(543, 272);
			this.imageListView.TabIndex = 2;
			this.imageListView.UseCompatibleStateImageBehavior = false;
			// 
			// BenchmarkForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
			this.ClientSize = new System.Drawing.Size(573, 519);
			this.Controls.Add(this.searchButton);
			this.Controls.Add(this.imageListView);
			this.Controls.Add(this.bannerBox);
			this.Controls.Add(this.sessionButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "BenchmarkForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ELLAREX TaldeRo: Content-Based Image Retrieval";
			((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
