/*
 * Shows a bitmap as the stretched background of a window sized to the image, shrunk with its
 * aspect ratio kept when it exceeds the screen's working area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class ImageForm : Form
    {
        public ImageForm(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentException();
            }

            InitializeComponent();
            
            Rectangle workingArea = Screen.GetWorkingArea(this);
            if (bitmap.Width > workingArea.Width || bitmap.Height > workingArea.Height)
            {
                // Compares aspect ratios in integer maths to find the limiting side: 1000x2000 on
                // a 1600x900 area gives 562 < 2000, so the height is 900 and the width
                // 1000*900/2000 = 450.
                if (bitmap.Width * workingArea.Height / workingArea.Width < bitmap.Height)
                {
                    this.ClientSize = new Size(bitmap.Width * workingArea.Height / bitmap.Height, workingArea.Height);
                }
                else
                {
                    this.ClientSize = new Size(workingArea.Width, bitmap.Height * workingArea.Width / bitmap.Width);
                }
            }
            else
            {
                this.ClientSize = new Size(bitmap.Width, bitmap.Height);
            }

            this.BackgroundImage = bitmap;
        }
    }
}
