/*
 * A dialog for relevance-feedback image retrieval. On construction it opens a session with the
 * online component, fetches random images and shows them as thumbnails. The user marks thumbnails
 * up or down, and the form keeps each marked Representation in a positive or negative list. Search
 * sends both lists and the session id to GetBetterImages, shows the result and rebuilds the lists
 * from the returned relevances. The session id is shared state: each new session first closes the
 * one before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Profile = TaldeRo.RelevanceFeedback.Profile;
using TaldeRo.RelevanceFeedback.Properties;
namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Standard Interface component
	/// </summary>
	public class StandardForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used only as the initial capacity of the retrieved list.
		/// </summary>
		private const int	m_listDisplay = 20;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button sessionButton;
		private System.Windows.Forms.PictureBox bannerBox;
		private System.Windows.Forms.Button searchButton;
		private TaldeRo.RelevanceFeedback.ThumbnailListView thumbnailListView;
		private System.Windows.Forms.Button simulateButton;

		/// <summary>
		/// Supplies the online, offline and storage components used for sessions, searches, menu
		/// items and original images.
		/// </summary>
		private Standard					m_interfaceComponent;
		private List<Representation>		m_retrievedList;
		/// <summary>
		/// Positive holds items whose Relevance is above zero and negative holds those below it;
		/// the relevance handlers and the search rebuild keep both in step with Relevance.
		/// </summary>
		private List<Representation>		m_positiveFeedbackSet;
		private List<Representation>		m_negativeFeedbackSet;
		/// <summary>
		/// Shared by all thumbnails; its Tag carries the thumbnail last right-clicked, which
		/// ContextMenuViewImage reads back.
		/// </summary>
		private ContextMenuStrip			m_contextMenu;

		protected override void Dispose(bool disposing)
		{
			if (disposing)     {  if(components!=null)components.Dispose(); }
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StandardForm));
            this.sessionButton = new System.Windows.Forms.Button();
            this.bannerBox = new System.Windows.Forms.PictureBox();
            this.searchButton = new System.Windows.Forms.Button();
            this.thumbnailListView = new TaldeRo.RelevanceFeedback.ThumbnailListView();
            this.simulateButton = new System.Windows.Forms.Button();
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
            // StandardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(573, 424);
            this.Controls.Add(this.simulateButton);
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.thumbnailListView);
            this.Controls.Add(this.bannerBox);
            this.Controls.Add(this.sessionButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "StandardForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Northwind Vision Group: Content-Based Image Retrieval";
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
            this.ResumeLayout(false);

		} // InitializeComponent

		/// <summary>
		/// m_error keeps the result of the constructor's initial fetch; m_success is the value
		/// GetInitialImages returns when its fetch succeeds.
		/// </summary>
		private IError	m_error		= new Success();
		private IError	m_success	= new Success();
		/// <summary>
		/// -1 means no session is open, so GetInitialImages has nothing to close.
		/// </summary>
		private int		m_sessionId	= -1;
		public IError Error	{ get{return m_error;} }
   
		public StandardForm(Standard interfaceComponent)
		{
			m_interfaceComponent= interfaceComponent;

			// Must run before the lines below, which replace the designer's sizes and positions.
			InitializeComponent();

			// Lay out the controls for the interface
			sessionButton.Size = new Size(75,70);
			sessionButton.Location = new Point(6,6);
			bannerBox.Size = new Size(382,70);
			bannerBox.Location = new Point(178,6);

			thumbnailListView.Size = new Size(554,490);
			thumbnailListView.Location = new Point(6,82);

			searchButton.Size = new Size(100,50);
			searchButton.Location = new Point(233,578);
			searchButton.Enabled = false;
			simulateButton.Size = new Size(100,30);
			simulateButton.Location = new Point(6,598);
			simulateButton.Visible = false; 
		
			ClientSize = new Size(566,634);

			thumbnailListView.SetIconSpacing(110,122);
			thumbnailListView.ThumbnailRelevanceDecreased	+= new ThumbnailListView.ThumbnailRelevanceDecreasedEventHandler(ThumbnailRelevanceDecreased);
			thumbnailListView.ThumbnailRelevanceIncreased	+= new ThumbnailListView.ThumbnailRelevanceIncreasedEventHandler(ThumbnailRelevanceIncreased);
			thumbnailListView.ThumbnailOriginal				+= new ThumbnailListView.ThumbnailOriginalEventHandler(ThumbnailOriginal);
			thumbnailListView.ThumbnailContextMenu			+= new ThumbnailListView.ThumbnailContextMenuEventHandler(ThumbnailContextMenu);
			// Levels -1 to 1 match the three states that the increase and decrease handlers step
			// through.
			thumbnailListView.SetRelevanceLevels(-1,1);

			m_contextMenu						= new ContextMenuStrip();
			ToolStripMenuItem viewImageItem		= new ToolStripMenuItem("View image");
			viewImageItem.Click					+= new EventHandler(ContextMenuViewImage);
			m_contextMenu.Items.Add(viewImageItem);
			
			// Each component fills three lists, but only index 1 goes into this menu, behind a
			// separator and only when it has items. The menu order is View image, then online,
			// offline and storage items.
			List<ToolStripMenuItem>[] itemList	= {new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>()};
			m_interfaceComponent.OnlineComponent.GetMenuItems(itemList);
			if(itemList[1].Count > 0)
			{
				m_contextMenu.Items.Add(new ToolStripSeparator());
				foreach(ToolStripMenuItem item in itemList[1])
				{
					m_contextMenu.Items.Add(item);
				}
			}
			// offline Components
			{	
				List<ToolStripMenuItem>[] itemList2	= {new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>()};
				m_interfaceComponent.OfflineComponent.GetMenuItems(itemList2);
				if(itemList2[1].Count > 0)
				{
					m_contextMenu.Items.Add(new ToolStripSeparator());
					foreach(ToolStripMenuItem item in itemList2[1])
					{
						m_contextMenu.Items.Add(item);
					}
				}
				List<ToolStripMenuItem>[] itemList3	= {new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>(), new List<ToolStripMenuItem>()};
				m_interfaceComponent.StorageComponent.GetMenuItems(itemList3);
				if(itemList3[1].Count > 0)
				{
					m_contextMenu.Items.Add(new ToolStripSeparator());
					foreach(ToolStripMenuItem item in itemList3[1])
					{
						m_contextMenu.Items.Add(item);
					}
				}
			}


			m_retrievedList							= new List<Representation>(m_listDisplay);
			m_positiveFeedbackSet					= new List<Representation>();
			m_negativeFeedbackSet					= new List<Representation>();

			// The thumbnails are set even after a failed fetch, so they show whatever the list
			// holds.
			m_error = GetInitialImages(m_retrievedList);
			thumbnailListView.SetThumbnails(m_retrievedList);

		} // constructor

		private void sessionButton_Click(object sender, System.EventArgs e)
		{
			// Dropping the feedback sets is required because the new session's images replace
			// every thumbnail they pointed to.
			m_retrievedList.Clear();
			m_positiveFeedbackSet.Clear();
			m_negativeFeedbackSet.Clear();

			GetInitialImages(m_retrievedList);
			thumbnailListView.SetThumbnails(m_retrievedList);

			searchButton.Enabled					= false;
		} // sessionButton_Click

		private IError GetInitialImages(List<Representation> list)
		{
			// internal close of the session
			if (m_sessionId != -1 )
			{
				m_interfaceComponent.OnlineComponent.CloseSession(m_sessionId);
			}

			// create a new session
			m_interfaceComponent.OnlineComponent.NewSession(out m_sessionId);
		
			// open a session 
			IError error = m_interfaceComponent.OnlineComponent.GetRandomImages(m_sessionId, list);
			// Any nonzero code is a failure. It is shown here, the constructor also keeps it as the
			// form's error, and a failed fetch shows a short or empty thumbnail list.
			if (error.Code != 0)
			{
				MessageBox.Show(error.ToString(), "New session failed", MessageBoxButtons.OK);
				return error;
			}
					
			return m_success;
		} // getInitialImages
		
		/// <summary>
		/// Steps down one level: 1 becomes 0 and leaves the positive list, 0 becomes -1 and joins
		/// the negative list, and -1 stays. An item at 1 pressed down twice ends at -1, in the
		/// negative list only.
		/// </summary>
		private void ThumbnailRelevanceDecreased(Representation r)
		{
			if(r.Relevance > 0)
			{
				r.Relevance = 0;
				m_positiveFeedbackSet.Remove(r);
			}
			else if(r.Relevance == 0)
			{
				r.Relevance = -1;
				m_negativeFeedbackSet.Add(r);
			}			

			// Search stays enabled only while at least one thumbnail is marked.
			if(m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
			{
				searchButton.Enabled	= true;
			}
			else
			{
				searchButton.Enabled	= false;
			}

			Update();
		} // ThumbnailRelevanceDecreased

		/// <summary>
		/// Mirror of the decrease handler: -1 becomes 0 and leaves the negative list, 0 becomes 1
		/// and joins the positive list, and 1 stays.
		/// </summary>
		private void ThumbnailRelevanceIncreased(Representation r)
		{
			if(r.Relevance < 0)
			{
				r.Relevance = 0;
				m_negativeFeedbackSet.Remove(r);
			}
			else if(r.Relevance == 0)
			{
				r.Relevance = 1;
				m_positiveFeedbackSet.Add(r);
			}

			if(m_positiveFeedbackSet.Count + m_negativeFeedbackSet.Count > 0)
			{
				searchButton.Enabled	= true;
			}
			else
			{
				searchButton.Enabled	= false;
			}

			Update();
		} // ThumbnailRelevanceIncreased

		private void ThumbnailOriginal(Representation r)
		{
			Bitmap bitmapOriginal = null;

			// On failure it returns before opening a window; the bitmap is used only after a
			// successful call.
			IError error = m_interfaceComponent.OfflineComponent.GetImageOriginal(r.Identifier, out bitmapOriginal);
			if (error.Code != 0)
			{
				MessageBox.Show(error.ToString(), "View image failed", MessageBoxButtons.OK);
				return;
			}

			// ShowDialog blocks until the window closes, so the bitmap is disposed only after the
			// form no longer shows it.
			using(ImageForm imageForm = new ImageForm(bitmapOriginal))
			{
				imageForm.Text				= "Original image (" + r.Identifier + ")";
				imageForm.ShowDialog();
			}

			bitmapOriginal.Dispose();
		} // ThumbnailOriginal

		private void ThumbnailContextMenu(Representation r, int x, int y)
		{
			// r can be null, and then View image is disabled below.
			m_contextMenu.Tag				= r;

			foreach(ToolStripItem item in m_contextMenu.Items)
			{
				// Finds the item by its text, which must match the one created in the constructor.
				if(item.Text == "View image")
				{
					item.Enabled			= r != null;
					break;
				}
			}

			m_contextMenu.Show(thumbnailListView, x, y);
		} // ThumbnailContextMenu

		private void ContextMenuViewImage(object sender, EventArgs e)
		{
			Representation r			= (Representation)m_contextMenu.Tag;
			
			ThumbnailOriginal(r);
		} // ContextMenuViewImage

		private void searchButton_Click(object sender, System.EventArgs e)
		{
			// Disabling both buttons and repainting at once shows the busy state before the
			// blocking search call.
			sessionButton.Enabled	= false;
			searchButton.Enabled	= false;
			Update();
			
			// GetBetterImages fills this list, passed as the only element of the array.
			m_retrievedList.Clear();
			IError error;

			error = m_interfaceComponent.OnlineComponent.GetBetterImages(
				m_sessionId, 
				m_positiveFeedbackSet, 
				m_negativeFeedbackSet,
				new List<Representation>[] { m_retrievedList });
			if(error.Code != 0)
			{
				MessageBox.Show(error.ToString(), "Search failed", MessageBoxButtons.OK);
				// Only the session button comes back on; the feedback sets are left as they were.
				sessionButton.Enabled	= true;
				return;
			}

			thumbnailListView.SetThumbnails(m_retrievedList);
			sessionButton.Enabled   = true;

			// Rebuild the feedback sets from the retrieved relevances
			m_positiveFeedbackSet.Clear();
			m_negativeFeedbackSet.Clear();
			// Returned items keep their relevance, so earlier marks carry over. For example,
			// returned relevances 1, 0 and -1 give one positive item and one negative item, and
			// Search is enabled.
			foreach(Representation r in m_retrievedList)
			{
				if(r.Relevance > 0)
				{
					m_positiveFeedbackSet.Add(r);
					searchButton.Enabled	= true;
				}
				else if(r.Relevance < 0)
				{
					m_negativeFeedbackSet.Add(r);
					searchButton.Enabled	= true;
				}
			}

			Update();
		} // searchButton_Click

		private void simulateButton_Click(object sender, System.EventArgs e)
		{
		} // simulateButton_Click
	}
	
}
