using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using static TaldeRo.RelevanceFeedback.Profile;
using TaldeRo.RelevanceFeedback.Properties;

namespace TaldeRo.RelevanceFeedback
{
	public class BenchmarkForm : Form
	{
		private IError m_error;
		public IError Error { get { return m_error; } }

		private Benchmark m_interfaceComponent;
		private int m_sessionId;
		private List<Representation> m_imageList;
		private ContextMenuStrip m_contextMenu;

		private int m_test;
		private int m_iteration;
		private System.Windows.Forms.Label m_testlabel;
		private System.Windows.Forms.Label m_iterationlabel;

		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button sessionButton;
		private System.Windows.Forms.PictureBox bannerBox;
		private ThumbnailListView imageListView;
		private System.Windows.Forms.Button searchButton;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
				// the session opened in the constructor or by the last starting screen ends with the form
				m_interfaceComponent.OnlineComponent.CloseSession(m_sessionId);
			}
			base.Dispose(disposing);
		}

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
			this.bannerBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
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
			this.imageListView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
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
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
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
			this.Text = "Contoso Vision Group: Content-Based Image Retrieval";
			((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
			this.ResumeLayout(false);

		}

		public BenchmarkForm(Benchmark interfaceComponent)
		{
			m_imageCount = 15;
			m_syntheticCount = 3;
			m_interfaceComponent = interfaceComponent;
			InitializeComponent();

			sessionButton.Size = new System.Drawing.Size(100, 70);
			sessionButton.Location = new System.Drawing.Point(6, 21);
			bannerBox.Size = new System.Drawing.Size(438, 100);
			bannerBox.Location = new System.Drawing.Point(112, 6);
			imageListView.Size = new System.Drawing.Size(554, 365);
			imageListView.Location = new System.Drawing.Point(6, 112);
			searchButton.Size = new System.Drawing.Size(100, 50);
			searchButton.Location = new System.Drawing.Point(233, 483);
            searchButton.Enabled = false;

			this.ClientSize = new System.Drawing.Size(566, 539);
			imageListView.SetIconSpacing(110,122); // The combination of these two settings allows us to view
			// a maximum of 5 images on each row

			// create event handlers for relevance increases/decreases
			imageListView.ThumbnailRelevanceDecreased += new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(ThumbnailRelevanceDecreased);
			imageListView.ThumbnailRelevanceIncreased += new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(ThumbnailRelevanceIncreased);
			imageListView.ThumbnailContextMenu += new ThumbnailListView.ThumbnailContextMenuEventHandler(ThumbnailContextMenu);
			imageListView.SetRelevanceLevels(-1f, 1f);

			// create context menus for requests to set all unlabeled images to positive/negative
			m_contextMenu = new ContextMenuStrip();
			ToolStripMenuItem setAllPositive = new ToolStripMenuItem("Set all unlabeled images to positive");
			setAllPositive.Click += new EventHandler(ContextMenuSetUnlabeledPositive);
			m_contextMenu.Items.Add(setAllPositive);
			ToolStripMenuItem setAllNegative = new ToolStripMenuItem("Set all unlabeled images to negative");
			setAllNegative.Click += new EventHandler(ContextMenuSetUnlabeledNegative);
			m_contextMenu.Items.Add(setAllNegative);

			// call online component to retrieve additional menu items
			List<ToolStripMenuItem>[] onlineMenus = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
			m_interfaceComponent.OnlineComponent.GetMenuItems(onlineMenus);

			// add additional tools if any are returned
			if (onlineMenus[1].Count > 0)
			{
				m_contextMenu.Items.Add(new ToolStripSeparator());
				foreach (ToolStripMenuItem item in onlineMenus[1])
					m_contextMenu.Items.Add(item);
			}

			// call offline component to retrieve additional menu items
			List<ToolStripMenuItem>[] offlineMenus = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
			m_interfaceComponent.OfflineComponent.GetMenuItems(offlineMenus);

			// add additional tools if any are returned
			if (offlineMenus[1].Count > 0)
			{
				m_contextMenu.Items.Add(new ToolStripSeparator());
				foreach (ToolStripMenuItem item in offlineMenus[1])
					m_contextMenu.Items.Add(item);
			}

			// call storage component to retrieve additional menu items
			List<ToolStripMenuItem>[] storageMenus = new List<ToolStripMenuItem>[] { new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>() };
			m_interfaceComponent.StorageComponent.GetMenuItems(storageMenus);

			// add additional tools if any are returned
			if (storageMenus[1].Count > 0)
			{
				m_contextMenu.Items.Add(new ToolStripSeparator());
				foreach (ToolStripMenuItem item in storageMenus[1])
					m_contextMenu.Items.Add(item);
			}

			// create an empty list of thumbnails
			m_imageList = new List<Representation>(m_imageCount);

			// notify online component a new session has started; session-specific data is stored in the online component
			m_interfaceComponent.OnlineComponent.NewSession(out m_sessionId);
			m_test = 1;
			m_iteration = 0;

			
			// create and add the test label
			m_testlabel = new System.Windows.Forms.Label();
			m_testlabel.AutoSize = true;
			m_testlabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			m_testlabel.Location = new System.Drawing.Point(6, 490);
			m_testlabel.Name = "testlabel";
			m_testlabel.Size = new System.Drawing.Size(200, 40);
			m_testlabel.TabIndex = 18;
			m_testlabel.Text = "Initial Screen " + m_test.ToString();
			m_testlabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			m_testlabel.Visible = true;
			this.Controls.Add(this.m_testlabel);
			
			// create and add the iteration label
			m_iterationlabel = new System.Windows.Forms.Label();
			m_iterationlabel.AutoSize = true;
			m_iterationlabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			m_iterationlabel.Location = new System.Drawing.Point(370, 490);
			m_iterationlabel.Name = "iterationlabel";
			m_iterationlabel.Size = new System.Drawing.Size(200, 40);
			m_iterationlabel.TabIndex = 18;
			m_iterationlabel.Text = "";
			m_iterationlabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			m_iterationlabel.Visible = false;
			this.Controls.Add(this.m_iterationlabel);
			
			GetSpecificRandomImages();
			imageListView.SetThumbnails(m_imageList);
			m_error = new Success();
		}
		
		private int m_imageCount;
		private int m_syntheticCount;
		
		// fixed random images so all test users will have the same initial images per initial screen (without the same image twice)
		private void GetSpecificRandomImages()
		{
			List<int> images = new List<int>(m_imageCount);
			Random rand = new Random(m_test);
			for(uint i = 0; i < m_imageCount; ++i)
			{
				int number = 0;
				bool ok = false;
				while(!ok)
				{
					number = rand.Next(3000);
					ok = true;
					foreach(int val in images)
					{
						if(val == number)
						{
							ok = false;
							break;
						}
					}
				}
				images.Add(number);
			}
			Representation repr = null;
			
			for(int i = 0; i < images.Count; i++)
			{
				IError error = m_interfaceComponent.OfflineComponent.GetImageRepresentation(images[i], out repr);
                if(error.Code != 0)
                {
                    m_imageList.Clear();
                    return;
                }
				m_imageList.Add(repr);
			}
		}
		
		// presents a new random sample of images
		private void sessionButton_Click(object sender, EventArgs e)
		{
			// notify online component the session has been closed, allowing it to free any session-specific data
			m_interfaceComponent.OnlineComponent.CloseSession(m_sessionId);
			// notify online component a new session has started, allowing it to allocate memory to store session-specific data
			m_interfaceComponent.OnlineComponent.NewSession(out m_sessionId);

			m_imageList.Clear();
			m_test++;
			m_iteration = 0;
			m_testlabel.Text = "Initial Screen " + m_test.ToString();
			m_iterationlabel.Visible = false;
			
			GetSpecificRandomImages();
            
            // update thumbnails in the user interface
			imageListView.SetThumbnails(m_imageList);
			searchButton.Enabled = false;
		}

		private void searchButton_Click(object sender, EventArgs e)
		{			
			sessionButton.Enabled = false;
			searchButton.Enabled = false;
			this.Update();
			
			List<Representation> positiveList = new List<Representation>();
			List<Representation> negativeList = new List<Representation>();
			
			// create two lists with positively and negatively labeled images
			foreach (Representation r in m_imageList)
			{
				if (r.Relevance > 0)
					positiveList.Add(r);
				else
				if (r.Relevance < 0)
					negativeList.Add(r);
			}
			m_imageList.Clear();
		
			m_iteration++;
			
			// retrieve new search results from online component
			List<Representation> newImageList = new List<Representation>(m_imageCount);
			{
				List<Representation> newSynthesizedImageList;
				IError error;
				int position;
				
				if (m_iteration != 1 && m_iteration % 4 != 0)
				{
					// create a new list for synthesized images
					newSynthesizedImageList = new List<Representation>(m_syntheticCount);
					
					// notify OnlineComponent that a reranking of search results is required with new thumbnail representations
					error = m_interfaceComponent.OnlineComponent.GetBetterImages(m_sessionId, positiveList, negativeList, new List<Representation>[] { newImageList, newSynthesizedImageList });
					if (error.Code != 0)
						MessageBox.Show(error.ToString(), "Search failed", MessageBoxButtons.OK);
					else
					{
						// place the synthesized images at random positions in the list of images
						foreach (Representation r in newSynthesizedImageList)
						{
							position = StaticRandom.Next(m_imageCount - m_syntheticCount);
							newImageList.Insert(position, r);
						}
				
						m_imageList.Clear();
					
						// if the list of images is too long, remove all items too many
						if (newImageList.Count > m_imageCount)
						{
							newImageList.RemoveRange(m_imageCount, newImageList.Count - m_imageCount);
							newImageList.Capacity = m_imageCount;
						}
					}
				}
				else
				{
					// notify OnlineComponent that a reranking of search results is required with new thumbnail representations
					error = m_interfaceComponent.OnlineComponent.GetBetterImages(m_sessionId, positiveList, negativeList, new List<Representation>[] { newImageList });
					if (error.Code != 0)
						MessageBox.Show(error.ToString(), "Search failed", MessageBoxButtons.OK);
				}
			
				m_imageList = newImageList;
			
				// update thumbnails in the user interface
				imageListView.SetThumbnails(m_imageList);
				
				m_iterationlabel.Visible = true;
				m_iterationlabel.Text = "Iteration " + m_iteration.ToString();

				if (m_iteration == 1 || m_iteration % 4 == 0)
				{
					MessageBox.Show("Please fill in the number of images that you think are relevant to your query\nin the appropriate text box (Algorithm = Spades, Initial Screen = " + m_test.ToString() + ", Iteration = " + m_iteration.ToString() + ").", "Checkpoint", MessageBoxButtons.OK);
				}

				// re-enable buttons
				sessionButton.Enabled = true;
				foreach (Representation r in m_imageList)
				{
					if (r.Relevance != 0)
					{
						searchButton.Enabled = true;
						break;
					}
				}
				this.Update();
			}
		}

		private void ThumbnailRelevanceDecreased(Representation r)
		{
			if (r.Relevance > 0)
				r.Relevance = 0;
			else
				if (r.Relevance == 0)
					r.Relevance = -1;
			
			if (r.Relevance == 0)
			{
				bool ok = false;
				foreach (Representation ri in m_imageList)
				{
					if (ri.Relevance != 0)
					{
						ok = true;
						break;
					}
				}

				searchButton.Enabled = ok;
			}
			else
				searchButton.Enabled = true;
			
			this.Update();
		}
		
		private void ThumbnailRelevanceIncreased(Representation r)
		{
			if (r.Relevance < 0)
				r.Relevance = 0;
			else
				if (r.Relevance == 0)
					r.Relevance = 1;
		
			if (r.Relevance == 0)
			{
				bool ok = false;
				foreach (Representation ri in m_imageList)
				{
					if (ri.Relevance != 0)
					{
						ok = true;
						break;
					}
				}
				searchButton.Enabled = ok;
			}
			else
				searchButton.Enabled = true;
		
			this.Update();
		}

		private void ThumbnailOriginal(Representation r)
		{
			// retrieve original RGB image from OfflineComponent
			Bitmap bitmap;
			IError error = m_interfaceComponent.OfflineComponent.GetImageOriginal(r.Identifier, out bitmap);
			if (error.Code != 0)
			{
				MessageBox.Show(error.ToString(), "View image failed", MessageBoxButtons.OK);
				return;
			}
			using (ImageForm imageForm = new ImageForm(bitmap))
			{
				imageForm.Text = "Original image (" + r.Identifier + ")";
				imageForm.ShowDialog();
			}
			bitmap.Dispose();
		}

		private void ThumbnailContextMenu(Representation r, int x, int y)
		{
			m_contextMenu.Tag = r;

			// retrieve View Image from m_contextMenu, then adapt enabled-status
			foreach (ToolStripItem item in m_contextMenu.Items)
			{
				if (item.Text == "View image")
				{
					item.Enabled = (r != null);
					break;
				}
			}


			// open the context menu near the location of mouseclick
			m_contextMenu.Show(imageListView, x, y);
		}

		private void ContextMenuSetUnlabeledPositive(object sender, EventArgs e)
		{
			foreach (Representation r in m_imageList)
				if (r.Relevance == 0)
					r.Relevance += 1;

			// force ImageListView to refresh thumbnail labeling
			imageListView.Invalidate();
			searchButton.Enabled = true;
			this.Update();
		}

		private void ContextMenuSetUnlabeledNegative(object sender, EventArgs e)
		{
			foreach (Representation r in m_imageList)
				if (r.Relevance == 0)
					r.Relevance -= 1;
			
			// force ImageListView to refresh thumbnail labeling
			imageListView.Invalidate();
			searchButton.Enabled = true;
			this.Update();
		}
		
		
	}
}
