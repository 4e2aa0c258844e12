using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// This form is only used to view the original image associated with a thumbnail.
	/// Upon closing, its window is disposed.
	/// </summary>
	public class ImageForm : Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(
			// For documentation & completeness:
			bool disposing
		)
		{
			if (disposing && (components != null))
			{
				// --- Destructor's body:
				components.Dispose();
				// --- End of destructor's body.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageForm));
			this.SuspendLayout();
			// 
			// ImageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ImageForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Original image";
			this.ResumeLayout(false);

		}

		#endregion



		/// <summary>
		/// Constructor of class ImageForm.
		/// <para>Inits the new instance of class ImageForm.
		/// The created object adheres to GUI standard GUI-00.</para>
		/// </summary>
		/// <param name="bitmap">Specifies the original bitmap.</param>
		public ImageForm(
			// Parameters taken by the constructor:
			Bitmap bitmap
		)
		{
			// --- Constructor's body:
			// Check designated parameters:
			if (bitmap == null)
			{
				// A missing bitmap is rejected before any window handle or resources are created,
				// so no half-built form is left to dispose.
				throw new ArgumentException();
			}
			// Init components:
			InitializeComponent();
			// Get working area size:
			// No bitmap is larger than this size. Otherwise it should be scaled down to 
			// fit the size, while preserving its aspect ratio.
			Rectangle workingArea = Screen.GetWorkingArea(this);
			// If the bitmap is larger than the working area, then scale it to the maximum size:
			if ((bitmap.Width > workingArea.Width) || (bitmap.Height > workingArea.Height))
			{
				// Compare the current aspect ratio with the required one:
				if ((bitmap.Width * workingArea.Height / workingArea.Width) < bitmap.Height)
				{
					// The max height of the working area is more than enough to get the bitmap
					// resized to the maximum allowed width:
					ClientSize = new Size(bitmap.Width * workingArea.Height / bitmap.Height, workingArea.Height); 
				}
				else
				{
					// The max width of the working area is more than enough to get the bitmap
					// resized to the maximum allowed height:
					ClientSize = new Size(workingArea.Width, bitmap.Height * workingArea.Width / bitmap.Width); 
				}
			}
			else
			{
				// Otherwise, simply resize the window to the bitmap size:
				ClientSize = new Size(bitmap.Width, bitmap.Height);
			}
			// Use the original image as the background image:
			BackgroundImage = bitmap;
			// --- End of constructor's body.
		}
	}
}
