/*
 * Displays Representation thumbnails in an owner-drawn ListView, each with a strip below holding
 * "-", the relevance value and "+". Items hold only their Representation in Tag. DrawItem composes
 * each item off-screen, and both OnDrawItem and the custom-draw notifications handled in WndProc
 * route to it. Clicks on the ends of the strip raise ThumbnailRelevanceDecreased or
 * ThumbnailRelevanceIncreased, but only while the value lies inside the bounds given to
 * SetRelevanceLevels. A double-click raises ThumbnailExplore with screen coordinates and greys the
 * thumbnails while the handler runs. Background erasing is skipped unless the background is marked
 * dirty, requested, or the list has scrolled, which limits flicker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    class ThumbnailListView : ListView
    {
        /// <summary>
        /// Each item image is m_thumbnailSize wide and m_thumbnailSize + m_stripSize tall, which is
        /// 96 by 116 with the current values.
        /// </summary>
        public static int m_thumbnailSize = 96;
        const int m_stripSize = 20;
        const int m_borderNeutral = 2;
        const int m_borderRelevant = 4;
        const int m_borderIrrelevant = 4;
        /// <summary>
        /// The grey overlay fades in from m_alphamin to m_alphamax in steps of 10, which takes 20
        /// ticks.
        /// </summary>
        const int m_alphamin = 0;
        const int m_alphamax = 200;

        private ImageList m_thumbnailList;
        private Pen m_penNeutral = new Pen(Color.White, m_borderNeutral);
        private Pen m_penRelevant = new Pen(Color.Green, m_borderRelevant);
        private Pen m_penIrrelevant = new Pen(Color.Red, m_borderIrrelevant);
        private SolidBrush m_brushNeutral = new SolidBrush(Color.Blue);
        private SolidBrush m_brushRelevant = new SolidBrush(Color.Green);
        private SolidBrush m_brushIrrelevant = new SolidBrush(Color.Red);
        private SolidBrush m_brushGray = new SolidBrush(Color.Gray);
        private Font m_fontNeutral = new Font("Verdana", 12, FontStyle.Regular);
        private Font m_fontRelevant = new Font("Verdana", 12, FontStyle.Bold);
        private Font m_fontIrrelevant = new Font("Verdana", 12, FontStyle.Bold);
        /// <summary>
        /// Both bounds start at 0. Until SetRelevanceLevels is called, a relevance of 0 shows both
        /// "-" and "+" in grey, and clicks on them do nothing.
        /// </summary>
        private float m_relevanceMin;
        private float m_relevanceMax;
        /// <summary>
        /// m_paintBackground and m_backgroundDirty decide in ProcessBackground whether
        /// WM_ERASEBKGND may erase the background.
        /// </summary>
        private bool m_paintBackground = true;
        private bool m_backgroundDirty = false;
        /// <summary>
        /// The last seen location of item 0. A change means the list scrolled, which forces an
        /// erase.
        /// </summary>
        private Point m_topItemPos = new Point(0, 0);
        private Timer m_fadetimer = new Timer();
        /// <summary>
        /// -1 means no overlay. Any other value is the alpha of the grey fill that DrawItem lays
        /// over each thumbnail.
        /// </summary>
        private int m_alpha = -1;

        public ThumbnailListView()
        {
            m_thumbnailList = new ImageList();
            // The image list only gives the items their size in the layout. No images are added to
            // it.
            m_thumbnailList.ImageSize = new System.Drawing.Size(m_thumbnailSize, m_thumbnailSize + m_stripSize);
            LargeImageList = m_thumbnailList;
            DoubleBuffered = true;
            // With a 10 ms interval, the fade takes about 20 ticks, nominally 200 ms.
            m_fadetimer.Interval = 10;
            m_fadetimer.Tick += new EventHandler(m_fadetimer_Tick);
            // Mono's ListView sends no custom draw notifications, so items are drawn through
            // OnDrawItem instead.
            OwnerDraw = true;
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            DrawItem(e.Graphics, e.ItemIndex);
        }

        /// <summary>
        /// Returns false and keeps the old bounds when min is greater than max. Equal bounds are
        /// accepted.
        /// </summary>
        public bool SetRelevanceLevels(float relevanceMin, float relevanceMax)
        {
            if(relevanceMin > relevanceMax)
                return false;
            m_relevanceMin = relevanceMin;
            m_relevanceMax = relevanceMax;
            return true;
        }

        public void ClearThumbnails()
        {
            Items.Clear();
            // Marking the background dirty lets the next erase wipe the old thumbnails.
            m_backgroundDirty = true;
        }

        /// <summary>
        /// Replaces all items. A null or empty list just leaves the view cleared.
        /// </summary>
        public void SetThumbnails(List<Representation> thumbnailList)
        {
            ClearThumbnails();
            if(thumbnailList == null || thumbnailList.Count == 0)
                return;
            // BeginUpdate and EndUpdate suppress redrawing while the items are added one by one.
            BeginUpdate();
            foreach(Representation r in thumbnailList)
            {
                // Items carry no image index; everything is painted from the Representation in
                // Tag. A blank text, not an empty one, for Mono lays out items without text one
                // to a row.
                ListViewItem item = Items.Add(" ");
                item.Tag = r;
            }
            EndUpdate();
            m_backgroundDirty = true;
        }

        public void FadeToGray()
        {
            // Restarting sets the alpha back to m_alphamin even if a fade is already running.
            m_alpha = m_alphamin;
            m_fadetimer.Start();
        }

        public void FadeToColor()
        {
            m_fadetimer.Stop();
            // The value -1 tells DrawItem to skip the overlay.
            m_alpha = -1;
            Invalidate();
        }

        private void m_fadetimer_Tick(object sender, EventArgs e)
        {
            m_alpha += 10;
            // The equality test works because the alpha starts at 0 and grows by 10, so it lands
            // exactly on 200.
            if(m_alpha == m_alphamax)
                m_fadetimer.Stop();
            Invalidate();
        }       

        // Draws the item (thumbnail and relevance feedback strip) with index 'index' using graphics object 'g'.
        private void DrawItem(Graphics g, int index)
        {
            ListViewItem item = Items[index];
            Representation r = (Representation)item.Tag;
            using(Image image = new Bitmap(m_thumbnailSize, m_thumbnailSize + m_stripSize))
            {
                Graphics imageg = Graphics.FromImage(image);
                // Compute text positions
                int margin = 5;
                // offsetMiddle is 48 - 15 = 33, which leaves room for a minus sign on negative
                // values. offsetMiddle2 is 48 - 9 = 39, and offsetRight is 96 - 20 = 76.
                int offsetMiddle = (m_thumbnailSize / 2) - (margin * 3);
                int offsetMiddle2 = (m_thumbnailSize / 2) - 9;
                int offsetRight = m_thumbnailSize - m_stripSize;
                // Draw thumbnail image
                imageg.DrawImage(r.Bitmap, 0,0, m_thumbnailSize, m_thumbnailSize);
                // Draw outer rectangle
                if(r.Relevance < 0)
                    imageg.DrawRectangle(m_penIrrelevant, m_borderRelevant / 2, m_borderRelevant / 2, m_thumbnailSize - m_borderRelevant, m_thumbnailSize - m_borderRelevant);
                else if(r.Relevance > 0)
                    imageg.DrawRectangle(m_penRelevant, m_borderRelevant / 2, m_borderRelevant / 2, m_thumbnailSize - m_borderRelevant, m_thumbnailSize - m_borderRelevant);
                else
                    imageg.DrawRectangle(m_penNeutral, m_borderNeutral / 2, m_borderNeutral / 2, m_thumbnailSize - m_borderNeutral, m_thumbnailSize - m_borderNeutral);
                // Draw - and +
                if(r.Relevance > m_relevanceMin)
                    imageg.DrawString("-", m_fontNeutral, m_brushIrrelevant, margin, m_thumbnailSize);
                else
                    imageg.DrawString("-", m_fontNeutral, m_brushGray, margin, m_thumbnailSize);
                // Draw relevance number
                if(r.Relevance < 0)
                    imageg.DrawString(r.Relevance.ToString(), m_fontIrrelevant, m_brushIrrelevant, offsetMiddle, m_thumbnailSize);
                else if(r.Relevance > 0)
                    imageg.DrawString(r.Relevance.ToString(), m_fontRelevant, m_brushRelevant, offsetMiddle2, m_thumbnailSize);
                else
                    imageg.DrawString(r.Relevance.ToString(), m_fontNeutral, m_brushNeutral, offsetMiddle2, m_thumbnailSize);
                // A grey sign marks a value already at its bound, where OnMouseClick ignores the
                // click.
                if(r.Relevance < m_relevanceMax)
                    imageg.DrawString("+", m_fontNeutral, m_brushRelevant, offsetRight, m_thumbnailSize);
                else
                    imageg.DrawString("+", m_fontNeutral, m_brushGray, offsetRight, m_thumbnailSize);
                // If the alpha value is between 0 and 255 (threshold for nonopaqueness), draw gray rectangle with opacity alpha
                if(m_alpha != -1)
                {
                    // Only the thumbnail square is greyed; the strip is left as it is.
                    Color mycolor = Color.FromArgb(m_alpha, Color.Gray);
                    SolidBrush mybrush = new SolidBrush(mycolor);
                    imageg.FillRectangle(mybrush, 0, 0, m_thumbnailSize, m_thumbnailSize);
                    mybrush.Dispose();
                }
                imageg.Dispose();
                // Draw the image
                g.DrawImage(image, item.Bounds.X + ((item.Bounds.Width - m_thumbnailSize) / 2), item.Bounds.Y + m_borderNeutral, m_thumbnailSize, m_thumbnailSize + m_stripSize);
            }
        }

        /// <summary>
        /// Shows the hand cursor only over the 25-pixel zones at either end of the strip, and only
        /// where a click would change the relevance. For Position (10,0), the strip spans y 96 to
        /// 115, the "-" zone spans x 10 to 34, and the "+" zone spans x 81 to 105.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            ListViewItem item = GetItemAt(e.X, e.Y);
            if(item != null)
            {
                int itemX = item.Position.X;
                int itemY = item.Position.Y + m_thumbnailSize;
                int itemXMax = itemX + m_thumbnailSize;
                int itemYMax = itemY + m_stripSize;
                Representation r = (Representation)item.Tag;
                if((e.Y >= itemY) && (e.Y < itemYMax) && ((e.X >= itemX && e.X < itemX + 25 && r.Relevance > m_relevanceMin) || (e.X >= itemXMax - 25 && e.X < itemXMax && r.Relevance < m_relevanceMax)))
                    Cursor = Cursors.Hand;
                else
                    Cursor = Cursors.Arrow;
            }
            base.OnMouseMove(e);
        }

        public delegate void ThumbnailRelevanceIncreasedEventHandler(Representation r);
        public event ThumbnailRelevanceIncreasedEventHandler ThumbnailRelevanceIncreased;

        public delegate void ThumbnailRelevanceDecreasedEventHandler(Representation r);
        public event ThumbnailRelevanceDecreasedEventHandler ThumbnailRelevanceDecreased;

        public delegate void ThumbnailExploreEventHandler(Representation r, int x, int y);
        public event ThumbnailExploreEventHandler ThumbnailExplore;

        public delegate void ThumbnailContextMenuEventHandler(Representation r, int x, int y);
        public event ThumbnailContextMenuEventHandler ThumbnailContextMenu;

        /// <summary>
        /// A left click uses the same zones as OnMouseMove. An event is raised only when it has a
        /// subscriber and the value is within bounds, and then the item is redrawn. A right click
        /// passes the item's Representation, or null when the click is on empty space, with client
        /// coordinates.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Left)
            {
                ListViewItem item = GetItemAt(e.X, e.Y);
                if(item != null)
                {
                    int itemX = item.Position.X;
                    int itemY = item.Position.Y + m_thumbnailSize;
                    int itemXMax = itemX + m_thumbnailSize;
                    int itemYMax = itemY + m_stripSize;
                    if((e.Y >= itemY) && (e.Y < itemYMax))
                    {
                        if((e.X >= itemX) && (e.X < itemX + 25) && (ThumbnailRelevanceDecreased != null))
                        {
                            Representation r = (Representation)item.Tag;
                            if(r.Relevance > m_relevanceMin)
                            {
                                ThumbnailRelevanceDecreased(r);
                                Invalidate(item.Bounds);
                            }
                        }
                        else if((e.X >= itemXMax - 25) && (e.X < itemXMax) && (ThumbnailRelevanceIncreased != null))
                        {
                            Representation r = (Representation)item.Tag;
                            if(r.Relevance < m_relevanceMax)
                            {
                                ThumbnailRelevanceIncreased(r);
                                Invalidate(item.Bounds);
                            }
                        }
                    }
                }
            }
            else if(e.Button == MouseButtons.Right)
            {
                ListViewItem item = GetItemAt(e.X, e.Y);
                if(item != null)
                {
                    Representation r = (Representation)item.Tag;
                    ThumbnailContextMenu(r, e.X, e.Y);
                }
                else
                {
                    ThumbnailContextMenu(null, e.X, e.Y);
                }
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Reacts only to double-clicks inside the thumbnail square, not the strip. The overlay is
        /// applied before the handler runs and removed when it returns.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if(ThumbnailExplore != null)
            {
                ListViewItem item = GetItemAt(e.X, e.Y);
                if(item != null)
                {
                    int itemX = item.Position.X;
                    int itemY = item.Position.Y;
                    int itemXMax = itemX + m_thumbnailSize;
                    int itemYMax = itemY + m_thumbnailSize;
                    if((e.Y >= itemY) && (e.Y < itemYMax) && (e.X >= itemX) && (e.X < itemXMax))
                    {
                        FadeToGray();
                        // The thumbnail's centre is converted to screen coordinates so the handler
                        // can place a window around that point.
                        Point p = PointToScreen(new Point((itemX + m_thumbnailSize / 2), (itemY + m_thumbnailSize / 2)));
                        // Explore from the center of the thumbnail
                        ThumbnailExplore((Representation)item.Tag, p.X, p.Y);
                        FadeToColor();
                    }
                }
            }
            base.OnMouseDoubleClick(e);
        }

        #region Custom Drawing

        // This method does the LVM_SETICONSPACING businiess
        public void SetIconSpacing(int cX, int cY)
        {
            // Packs cX into the low word and cY into the high word, each masked to 15 bits. For
            // example, cX 120 and cY 130 give 0x00820078.
            int param = cX & 0x7FFF;
            param |= (cY & 0x7FFF) << 16;
            // Windows answers with the previous spacing, never zero; Mono ignores the message and
            // answers zero. Its large-icon rows are too far apart for the list, so there the
            // small-icon layout, with rows as high as the images, is used.
            if (Win32.SendMessage(Handle, 0x1035, IntPtr.Zero, (IntPtr)param) == IntPtr.Zero)
            {
                SmallImageList = m_thumbnailList;
                View = View.SmallIcon;
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // A non-client repaint marks the background dirty so the next erase is allowed.
                case 0x0085: // WM_NCPAINT
                    m_backgroundDirty = true;
                    break;
                // Remove listview background
                case 0x0014: // WM_ERASEBKGND
                    // Returning without calling the base skips the erase.
                    if (!ProcessBackground()) return;
                    break;
                // Here painting happens
                case 0x204E: // OCM_NOTIFY, the WM_NOTIFY reflected to the control
                    // Determine what sent the WM_NOTIFY 
                    Win32.NMHDR nmhdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));
                    // These two tests only set or clear m_paintBackground. ProcessListCustomDraw
                    // is then called for every reflected notification, whatever its code.
                    if (nmhdr.code == -101) m_paintBackground = false;
                    if (nmhdr.hwndFrom.Equals(this.Handle) && nmhdr.code == -12)
                        m_paintBackground = true;
                    // When the notification was handled, the base is skipped so that m.Result
                    // reaches the control unchanged.
                    if (ProcessListCustomDraw(ref m)) return;
                    break;
            }
            base.WndProc(ref m);
        }
        
        /// <summary>
        /// Do custom item drawing
        /// </summary>
        private bool ProcessListCustomDraw(ref System.Windows.Forms.Message m)
        {
            // Returns true when an item was drawn here or skipped as invisible, telling WndProc to
            // bypass the base class. All other stages return false.
            bool result = false;
            Win32.NMCUSTOMDRAW nmcustomdraw = (Win32.NMCUSTOMDRAW)m.GetLParam(typeof(Win32.NMCUSTOMDRAW));
            switch (nmcustomdraw.dwDrawStage)
            {
                case Win32.CustomDrawDrawingStage.PrePaint:
                    m.Result = new IntPtr(Win32.ControlMessages.CDRF_NOTIFYITEMDRAW);
                    break;
                case Win32.CustomDrawDrawingStage.ItemPrePaint:
                    // Default drawing is skipped before the visibility check, so invisible items
                    // are not drawn by the control either.
                    m.Result = new IntPtr(Win32.ControlMessages.CDRF_SKIPDEFAULT);
                    if (IsItemVisible((int)nmcustomdraw.dwItemSpec))
                    {
                        // The Graphics object wraps the control's DC and is disposed even if
                        // DrawItem throws.
                        Graphics gx = Graphics.FromHdc(nmcustomdraw.hdc);
                        try
                        {
                            DrawItem(gx, (int)nmcustomdraw.dwItemSpec);
                            result = true;
                        }
                        finally
                        {
                            gx.Dispose();
                        }
                    }
                    else result = true;
                    break;
                default:
                    m.Result = new IntPtr(Win32.ControlMessages.CDRF_DODEFAULT);
                    break;
            }
            return result;
        }

        // If there is a background drawing do it!
        private bool ProcessBackground()
        {
            // True lets the base class erase the background; false makes WndProc skip the erase.
            bool paintBackground = true;
            // The erase is allowed when the background is dirty, or when m_paintBackground is set,
            // or when item 0 has moved since the last check. For example, item 0 moving from (0,0)
            // to (0,-120) records the new position and permits the erase.
            if (!m_backgroundDirty)
            {
                if (!m_paintBackground)
                {
                    if (Items.Count > 0)
                    {
                        if (!m_topItemPos.Equals(this.GetItemRect(0).Location))
                        {
                            m_topItemPos = this.GetItemRect(0).Location;
                            m_paintBackground = true;
                        }
                    }
                }
            }
            if (!m_paintBackground && !m_backgroundDirty) paintBackground = false;
            // The dirty flag is cleared on every erase, so one dirty mark permits exactly one
            // erase. m_paintBackground stays set until a notification clears it.
            m_backgroundDirty = false;
            return paintBackground;
        }

        private bool IsItemVisible(int index)
        {
            // Indexes at or past the item count count as invisible.
            if (Items.Count <= index) return false;
            Rectangle item = this.GetItemRect(index);
            Rectangle client = this.DisplayRectangle;
            // An item counts as visible when its top-left or bottom-right corner lies in the
            // display rectangle. An item with both corners outside is treated as invisible.
            if (client.Contains(item.Left, item.Top) || this.DisplayRectangle.Contains(item.Right, item.Bottom))  return true;
            return false;
        }
        #endregion
    }
}
