/*
 * Shows a borderless, layered popup that paints a translucent green disk with the thumbnails of a
 * shared list of ExploreEntry items, drawing the entry under the mouse at its larger rectangle.
 * Repaint renders everything into m_background and pushes it to the screen with
 * UpdateLayeredWindow; where GetDC is unavailable, it sets a copy as the form's BackgroundImage
 * instead. Escape and Enter close the form with Cancel or OK. Keypad minus and plus, and the mouse
 * wheel, ask the parent ExploreForm to contract or expand the same list in place and then repaint.
 * Mouse moves set the m_mouseover flags that Repaint reads. Closing the form removes the keyboard
 * filter and disposes the drawing objects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace TaldeRo.RelevanceFeedback
{
    public class CircularForm : Form
    {
        /// <summary>
        /// Radius of the disk, which is centred in the bitmap: with 540 and 220 it leaves a margin
        /// of 540/2 - 220 = 50 pixels on each side. The value is read on every Repaint, so a change
        /// takes effect at the next repaint.
        /// </summary>
        public static int m_radius = 220;
        /// <summary>
        /// Form and bitmap size are read only in the constructor, so a change affects only forms
        /// created afterwards.
        /// </summary>
        public static int m_formWidth = 540;
        public static int m_formHeight = 540;

        private const int m_borderNeutral = 1;
        private Pen m_penNeutral = new Pen(Color.White, m_borderNeutral);
        private Font m_fontNeutral = new Font("Verdana", 12, FontStyle.Regular);
        /// <summary>
        /// Alpha 164 of 255 keeps the disk partly see-through over the desktop once the bitmap is
        /// blended with per-pixel alpha in Repaint.
        /// </summary>
        private SolidBrush m_circularBrush = new SolidBrush(Color.FromArgb(164, Color.Green));
        
        private ExploreForm m_parent;
        /// <summary>
        /// This list is shared with the parent: ExploreContract and ExploreExpand change its
        /// entries, and this form reads m_small, m_big and m_center and writes m_mouseover.
        /// </summary>
        private List<ExploreEntry> m_explore;
        private Bitmap m_background;
        private KeyboardHelper m_keyboardHelper;
        /// <summary>
        /// This list is reused and cleared on every mouse move, so no new list is allocated for
        /// each event.
        /// </summary>
        private List<HighlightCandidate> m_highlightCandidates = new List<HighlightCandidate>();
        protected override CreateParams CreateParams
        {
          get
          {
            CreateParams createParams = base.CreateParams;
            // The layered style is what lets UpdateLayeredWindow in Repaint set the window's
            // pixels and per-pixel alpha directly.
            createParams.ExStyle |= 0x00080000; // WS_EX_LAYERED
            return createParams;
          }
        }

        public CircularForm(ExploreForm parent, List<ExploreEntry> explore, int centerX, int centerY)
        {
            m_parent = parent;
            m_explore = explore;
            m_background = new Bitmap(m_formWidth, m_formHeight);
            InitializeComponent();
            ShowInTaskbar = false;
            Size = m_background.Size;
            StartPosition = FormStartPosition.Manual;
            // The form is placed so that (centerX, centerY) is its middle: for example, centerX
            // 800 gives Left 800 - 270 = 530.
            Location = new Point(centerX - (m_formWidth/2), centerY - (m_formHeight/2));
            // Showing the form once creates its handle, which Repaint passes to
            // UpdateLayeredWindow. Hiding it afterwards leaves the first picture already set for
            // when the caller shows the form.
            Show();
            Repaint();
            Hide();
            // Setup global hook for controlling the radial menu while it is shown
            m_keyboardHelper = new KeyboardHelper();
            m_keyboardHelper.Key += new KeyboardHelper.KeyHandler(KeyboardHelper_Key);
            // An application-wide message filter receives keys no matter which control has focus.
            // It stays registered, and keeps this form referenced, until FormClosed removes it.
            Application.AddMessageFilter(m_keyboardHelper);
        }

        /// <summary>
        /// Keys.Subtract and Keys.Add are the numeric keypad keys, so the main-keyboard minus and
        /// plus do nothing. Any key not tested here is ignored.
        /// </summary>
        private void KeyboardHelper_Key(int key, bool ctrl, bool alt, bool shift)
        {
            if(key == (int)Keys.Escape)
            {
                // DialogResult is set before Close so the caller can tell a cancelled exploration
                // from a confirmed one.
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else if(key == (int)Keys.Enter)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else if(key == (int)Keys.Subtract)
            {
                // The parent changes the shared entries in place, so only a repaint is needed to
                // show their new rectangles.
                m_parent.ExploreContract(m_explore);
                Repaint();
            }
            else if(key == (int)Keys.Add)
            {
                m_parent.ExploreExpand(m_explore);
                Repaint();
            }
        }

        private void CircularForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Once the filter is removed, key presses no longer reach KeyboardHelper_Key. Repaint
            // must not run after this step because m_background is disposed.
            Application.RemoveMessageFilter(m_keyboardHelper);
            m_keyboardHelper = null;
            m_background.Dispose();
            m_background = null;
            m_circularBrush.Dispose();
            m_penNeutral.Dispose();
            m_fontNeutral.Dispose();
        }

        /// <summary>
        /// Picks which entry to enlarge. Entry 0 is never considered because the loop starts at 1.
        /// Among entries whose small rectangle contains the pointer, the one whose centre is
        /// nearest wins. If no entry contains the pointer, the previously enlarged entry stays
        /// enlarged while the pointer is still inside its big rectangle; this keeps it from
        /// flickering when the big image covers its neighbours.
        /// </summary>
        private void CircularForm_MouseMove(object sender, MouseEventArgs e)
        {
            int mouseoverindex = -1;
            m_highlightCandidates.Clear();
            // Detect what was bigger last time and what are pontentially the highlight candidates this time
            for(int i = 1; i < m_explore.Count; i++)
            {
                // If several entries are flagged, the index of the last one is kept.
                if(m_explore[i].m_mouseover)
                    mouseoverindex = i;
                if(m_explore[i].m_small.Contains(e.X, e.Y))
                {
                    // This is the Euclidean distance: for pointer (100,100) and centre (103,104),
                    // it is sqrt(9 + 16) = 5.
                    double distance = Math.Pow(Math.Abs(m_explore[i].m_center.X - e.X), 2);
                    distance += Math.Pow(Math.Abs(m_explore[i].m_center.Y - e.Y), 2);
                    distance = Math.Sqrt(distance);
                    m_highlightCandidates.Add(new HighlightCandidate(i, distance));
                }
            }
            if(m_highlightCandidates.Count > 0)
            {
                // There are candidates; figure out the real highlight item out of all candidates
                if(m_highlightCandidates.Count > 1)
                    m_highlightCandidates.Sort();
                // The previous highlight is cleared only when a different entry wins, so at most
                // one entry stays flagged.
                if(mouseoverindex != -1 && m_highlightCandidates[0].index != mouseoverindex)
                    m_explore[mouseoverindex].m_mouseover = false;
                m_explore[m_highlightCandidates[0].index].m_mouseover = true;
                Repaint();
            }
            else if(mouseoverindex != -1)
            {
                // There are no candidates; shrink the highlight item, if there is one
                if(m_explore[mouseoverindex].m_big.Contains(e.X, e.Y))
                    return;
                m_explore[mouseoverindex].m_mouseover = false;
                Repaint();
            }
        }

        /// <summary>
        /// A positive delta, from rolling the wheel away from the user, contracts. Zero or a
        /// negative delta expands.
        /// </summary>
        private void CircularForm_MouseWheel(object sender, MouseEventArgs e)
        {
            if(e.Delta > 0)
                m_parent.ExploreContract(m_explore);
            else
                m_parent.ExploreExpand(m_explore);
            Repaint();
        }

        /// <summary>
        /// Pairs an entry index with the pointer's distance from its centre. The ordering is
        /// ascending by distance.
        /// </summary>
        private class HighlightCandidate : IComparable<HighlightCandidate>
        {
            public int index;
            public double distance;

            public HighlightCandidate(int index, double distance)
            {
                this.index = index;
                this.distance = distance;
            }

            public int CompareTo(HighlightCandidate c)
            {
                return distance.CompareTo(c.distance);
            }
        }

        // Draws the graphics directly on the background.
        public void Repaint()
        {
            // Clears to transparent, fills the disk, then draws every unflagged entry at its small
            // rectangle. The flagged entry is drawn last at its big rectangle so that it covers
            // its neighbours. If more than one entry is flagged, only the last one is drawn.
            using(Graphics gx = Graphics.FromImage(m_background))
            {
                gx.Clear(Color.Transparent);
                gx.FillEllipse(m_circularBrush, m_background.Width/2 - m_radius, m_background.Height/2 - m_radius, m_radius*2, m_radius*2);
                ExploreEntry e = null;
                foreach(ExploreEntry ex in m_explore)
                {
                    if(ex.m_mouseover)
                    {
                        e = ex;
                        continue;
                    }
                    gx.DrawImage(ex.m_representation.Bitmap, ex.m_small);
                    gx.DrawRectangle(m_penNeutral, ex.m_small);
                }
                if(e != null)
                {
                    gx.DrawImage(e.m_representation.Bitmap, e.m_big);
                    gx.DrawRectangle(m_penNeutral, e.m_big);
                }
            }
            IntPtr screenDc;
            try
            {
                // GetDC throws EntryPointNotFoundException when the native entry point cannot be
                // found, and control then takes the fallback path.
                screenDc = Win32.GetDC(IntPtr.Zero);
            }
            catch (EntryPointNotFoundException)
            {
                // Without layered windows (Mono), a copy of the picture is shown as the form's
                // background; m_background itself is disposed when the form closes.
                BackgroundImage = (Image)m_background.Clone();
                Invalidate();
                return;
            }
            IntPtr memoryDc = Win32.CreateCompatibleDC(screenDc);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr hOldBitmap = IntPtr.Zero;
            try
            {
                // GetHbitmap converts the GDI+ bitmap into a GDI bitmap that can be selected into
                // the memory DC used as the blend source.
                hBitmap = m_background.GetHbitmap(Color.FromArgb(0));
                // The DC's previous bitmap is kept so it can be selected back before hBitmap is
                // deleted.
                hOldBitmap = Win32.SelectObject(memoryDc, hBitmap);
                Win32.SIZE size = new Win32.SIZE(m_background.Width, m_background.Height);
                Win32.POINT pointSource = new Win32.POINT(0, 0);
                // The current Left and Top are passed so the window keeps its position while its
                // contents are replaced.
                Win32.POINT topPos = new Win32.POINT(Left, Top);
                Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
                blend.BlendOp = 0;
                blend.BlendFlags = 0;
                // A constant alpha of 255 together with AC_SRC_ALPHA means that only each pixel's
                // own alpha decides its transparency.
                blend.SourceConstantAlpha = 255;
                blend.AlphaFormat = Win32.AC_SRC_ALPHA;
                Win32.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memoryDc, ref pointSource, 2, ref blend, 2);
            }
            finally
            {
                // Cleanup runs even if a step above throws. If GetHbitmap failed, hBitmap is still
                // zero, so nothing is selected back or deleted.
                Win32.ReleaseDC(IntPtr.Zero, screenDc);
                if(hBitmap != IntPtr.Zero)
                {
                    Win32.SelectObject(memoryDc, hOldBitmap);
                    Win32.DeleteObject(hBitmap);
                }
                Win32.DeleteDC(memoryDc);
            }
            Invalidate();
        }

        /// <summary>
        /// Builds a path from four arcs with diameter d, placed clockwise from the top-left corner,
        /// and strokes it. For x 0, width 100 and d 20, the top-right arc's box starts at x 80. It
        /// uses only its arguments and disposes the path after drawing.
        /// </summary>
        public static void DrawRoundedRectangle(Graphics g, int x, int y, int width, int height, int d, Pen p)
        {
            // Create a rounded rectangle as a path.

            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            // angle 180 degree, 90 degrees sweep
            path.AddArc(x, y, d, d, 180, 90);

            // angle 270 degree, 90 degrees sweep
            path.AddArc(x + width - d, y, d, d, 270, 90);

            // angle 0 degree, 90 degrees sweep
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);

            // angle 90 degree, 90 degrees sweep
            path.AddArc(x, y + height - d, d, d, 90, 90);

            // close the curve
            path.AddLine(x, y + height - d, x, y + d / 2);

            g.DrawPath(p, path);
            path.Dispose();

        }

        /// <summary>
        /// Uses the same four-arc path as DrawRoundedRectangle but fills it with the brush instead
        /// of stroking it.
        /// </summary>
        public static void FillRoundedRectangle(Graphics g, int x, int y, int width, int height, int d, Brush b)
        {
            // Create a rounded rectangle as a path.
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

            // angle 180 degree, 90 degrees sweep
            path.AddArc(x, y, d, d, 180, 90);

            // angle 270 degree, 90 degrees sweep
            path.AddArc(x + width - d, y, d, d, 270, 90);

            // angle 0 degree, 90 degrees sweep
            path.AddArc(x + width - d, y + height - d, d, d, 0, 90);

            // angle 90 degree, 90 degrees sweep
            path.AddArc(x, y + height - d, d, d, 90, 90);

            // close the curve
            path.AddLine(x, y + height - d, x, y + d / 2);

            g.FillPath(b, path);
            path.Dispose();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CircularForm));
           this.SuspendLayout();
           // 
           // CircularForm
           // 
           this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
           this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
           this.BackgroundImageLayout = ImageLayout.Stretch;
           this.ClientSize = new System.Drawing.Size(284, 264);
           this.DoubleBuffered = true;
           this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
           this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
           this.Name = "CircularForm";
           this.StartPosition = FormStartPosition.CenterParent;
           this.FormClosed += new FormClosedEventHandler(CircularForm_FormClosed);
           this.MouseWheel += new MouseEventHandler(CircularForm_MouseWheel);
           this.MouseMove += new MouseEventHandler(CircularForm_MouseMove);
           this.ResumeLayout(false);

        }
        #endregion
    }
}
