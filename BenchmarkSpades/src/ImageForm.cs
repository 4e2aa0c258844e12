using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace TaldeRo.RelevanceFeedback
{
	public class ImageForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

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

		public ImageForm(Bitmap bitmap)
		{
			if (bitmap == null)
				throw new ArgumentException();

			InitializeComponent();

			Rectangle screen = Screen.GetWorkingArea(this); // get available screen size
			if (bitmap.Width > screen.Width || bitmap.Height > screen.Height)
			{
				if (bitmap.Width * screen.Height / screen.Width < bitmap.Height) // height is dominating
					this.ClientSize = new Size(bitmap.Width * screen.Height / bitmap.Height, screen.Height);
				else // width is dominating
					this.ClientSize = new Size(screen.Width, bitmap.Height * screen.Width / bitmap.Width);
			}
			else
			{
				this.ClientSize = new Size(bitmap.Width, bitmap.Height); // resize window to exact size of image
			}
			this.BackgroundImage = bitmap; // set background of window to bitmap
		}
	}
}
