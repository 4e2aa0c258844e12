/*
 * A ListView that shows each Representation as a thumbnail with a score strip under it, and turns
 * clicks on the strip into relevance events. SetThumbnails stores each Representation in an item's
 * Tag, and DrawItem paints the whole item from it. DrawItem is reached both through OwnerDraw's
 * OnDrawItem and through reflected NM_CUSTOMDRAW notifications handled in WndProc. The "-" and "+"
 * zones are live only while the relevance is inside the bounds from SetRelevanceLevels. Both
 * bounds are zero until that call, so it should come before items are shown. Background erasing is
 * skipped unless m_backgroundDirty or m_paintBackground asks for it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

namespace TaldeRo.RelevanceFeedback
{
    class ThumbnailListView :       System.Windows.Forms.ListView
    {
        public delegate void ThumbnailRelevanceIncreasedEventHandler(Representation r);
        public delegate void ThumbnailRelevanceDecreasedEventHandler(Representation r);
        public delegate void ThumbnailOriginalEventHandler(Representation r);
        /// <summary>
        /// x and y are the client coordinates of the right click, taken straight from
        /// MouseEventArgs.
        /// </summary>
        public delegate void ThumbnailContextMenuEventHandler(Representation r, int x, int y);

        /// <summary>
        /// Every item is drawn as a 96x96 image with a 20 pixel strip below it. The border widths
        /// are also the pen widths for each relevance state.
        /// </summary>
        const int m_thumbnailSize = 96;
        const int m_stripSize = 20;
        const int m_borderNeutral = 2;
        const int m_borderRelevant = 4;
        const int m_borderIrrelevant = 4;

        /// <summary>
        /// Message and notification codes compared in WndProc and ProcessListCustomDraw. The two
        /// notification codes are negative because NMHDR.code is compared as a signed int.
        /// </summary>
        const uint LVM_SETICONSPACING = 0x1035;
        const int WM_ERASEBKGND = 0x14;
        const int WM_NCPAINT = 0x85;
        const int OCM_NOTIFY = 0x204E;
        const int LVN_ITEMCHANGED = -101;
        const int NM_CUSTOMDRAW = -12;
        const int CDDS_PREPAINT = 0x1;
        const int CDDS_ITEMPREPAINT = 0x10001;
        const int CDRF_DODEFAULT = 0x0;
        const int CDRF_SKIPDEFAULT = 0x4;
        const int CDRF_NOTIFYITEMDRAW = 0x20;

        /// <summary>
        /// Serves only to give items their cell size; its images are never drawn.
        /// </summary>
        System.Windows.Forms.ImageList m_thumbnailList = null;
        /// <summary>
        /// Inclusive bounds for relevance; both stay 0 until SetRelevanceLevels succeeds.
        /// </summary>
        float m_relevanceMin;
        float m_relevanceMax;
        /// <summary>
        /// Set when items change or on WM_NCPAINT, and cleared by each ProcessBackground call.
        /// </summary>
        bool m_backgroundDirty;

        #region event_increase
        /// <summary>
        /// The backing delegates are invoked directly by the mouse handlers, each after a null
        /// check.
        /// </summary>
        private ThumbnailRelevanceIncreasedEventHandler _ThumbnailRelevanceIncreased;
        public event ThumbnailRelevanceIncreasedEventHandler ThumbnailRelevanceIncreased
        {
            add { _ThumbnailRelevanceIncreased += value; }
            remove { _ThumbnailRelevanceIncreased -= value; }
        }
        #endregion
        #region event_decrease
        private ThumbnailRelevanceDecreasedEventHandler _ThumbnailRelevanceDecreased;
        public event ThumbnailRelevanceDecreasedEventHandler ThumbnailRelevanceDecreased
        {
            add { _ThumbnailRelevanceDecreased += value; }
            remove { _ThumbnailRelevanceDecreased -= value; }
        }
        #endregion
        #region event_original
        private ThumbnailOriginalEventHandler _ThumbnailOriginal;
        public event ThumbnailOriginalEventHandler ThumbnailOriginal
        {
            add { _ThumbnailOriginal += value; }
            remove { _ThumbnailOriginal -= value; }
        }
        #endregion
        #region event_contextMenu
        private ThumbnailContextMenuEventHandler _ThumbnailContextMenu;
        public event ThumbnailContextMenuEventHandler ThumbnailContextMenu
        {
            add { _ThumbnailContextMenu += value; }
            remove { _ThumbnailContextMenu -= value; }
        }
        #endregion

        /// <summary>
        /// Packs cX into the low word and cY into the high word, each masked to 15 bits. For
        /// example, cX=120 and cY=130 give 0x78 | (0x82 &lt;&lt; 16) = 0x00820078.
        /// </summary>
        public void SetIconSpacing(int cX, int cY)
        {   
            int n = (cX & 0x7FFF) | ((cY & 0x7FFF) << 16);
            // Windows answers with the previous spacing, never zero. Mono ignores the message and
            // answers zero; its large-icon rows are too far apart for the list, so its small-icon
            // layout, with rows as high as the images, is used there.
            if (Win32.SendMessage(this.Handle, LVM_SETICONSPACING, 
                IntPtr.Zero, new IntPtr(n)) == IntPtr.Zero)
            {
                // The fallback reuses the same image list, so cells keep the 96x116 size.
                this.SmallImageList = m_thumbnailList;
                this.View = View.SmallIcon;
            }
        }

        public ThumbnailListView()
        {
            m_thumbnailList = new ImageList();
            // The image list height adds the score strip. This only sizes the item cells, since
            // drawing is done in DrawItem.
            m_thumbnailList.ImageSize = new System.Drawing.Size(m_thumbnailSize, m_thumbnailSize + m_stripSize);
            this.LargeImageList = m_thumbnailList;
            this.DoubleBuffered = true;
            // Mono's ListView sends no custom draw notifications, so items are drawn through
            // OnDrawItem instead.
            this.OwnerDraw = true;
        }

        /// <summary>
        /// DrawItem paints the entire item and DrawDefault is left unset, so no default drawing is
        /// added.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            DrawItem(e.Graphics, e.ItemIndex);
        }

        /// <summary>
        /// Pens, brushes and fonts are created once per control and reused on every draw.
        /// </summary>
        System.Drawing.Pen m_penNeutral = new System.Drawing.Pen(System.Drawing.Color.White, m_borderNeutral);
        System.Drawing.Pen m_penRelevant = new System.Drawing.Pen(System.Drawing.Color.Green, m_borderRelevant);
        System.Drawing.Pen m_penIrrelevant = new System.Drawing.Pen(System.Drawing.Color.Red, m_borderIrrelevant);
        System.Drawing.SolidBrush m_brushNeutral = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
        System.Drawing.SolidBrush m_brushRelevant = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
        System.Drawing.SolidBrush m_brushIrrelevant = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
        System.Drawing.SolidBrush m_brushGray = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
        System.Drawing.Font m_fontNeutral = new System.Drawing.Font("Verdana", 12, System.Drawing.FontStyle.Regular);
        System.Drawing.Font m_fontRelevant = new System.Drawing.Font("Verdana", 12, System.Drawing.FontStyle.Bold);
        System.Drawing.Font m_fontIrrelevant = new System.Drawing.Font("Verdana", 12, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Cleared on LVN_ITEMCHANGED; set again by this list's NM_CUSTOMDRAW or when
        /// ProcessBackground sees the list scroll.
        /// </summary>
        bool m_paintBackground = true;
        /// <summary>
        /// Last seen location of item 0, compared in ProcessBackground to detect scrolling.
        /// </summary>
        System.Drawing.Point m_topItemPos = new System.Drawing.Point(0,0);

        #region Public methods
        /// <summary>
        /// Rejects min &gt; max, returning false and keeping the old bounds; equal bounds are
        /// accepted. With (-3, 3), an item at -3 shows a gray "-" and cannot be decreased.
        /// </summary>
        public bool SetRelevanceLevels(float relevanceMin, float relevanceMax)
        {
            if (relevanceMin > relevanceMax)
                return false;
            m_relevanceMin = relevanceMin;
            m_relevanceMax = relevanceMax;
            return true;
        }

        public void ClearThumbnails()
        {
            this.Items.Clear();
            // Forces the next WM_ERASEBKGND to erase, so old thumbnails do not remain.
            m_backgroundDirty = true;
        }

        public void SetThumbnails(List<Representation> thumbnailList)
        {
            // Clearing comes first, so null or an empty list leaves the view empty.
            this.ClearThumbnails();

            if (thumbnailList == null || thumbnailList.Count == 0)
                return;

            // BeginUpdate and EndUpdate hold off redrawing until all items are added.
            this.BeginUpdate();
            foreach (Representation r in thumbnailList)
            {
                // A blank text, not an empty one, for Mono lays out items without text one to a row.
                ListViewItem item = this.Items.Add(" ");
                // Every other method casts Tag back to Representation, so each item must carry
                // one.
                item.Tag = r;
            }
            this.EndUpdate();

            m_backgroundDirty = true;
        }
        
        #endregion

        #region Draw item
        /// <summary>
        /// Composes the thumbnail and strip into an offscreen 96x116 bitmap, then copies it into
        /// the item's bounds in one DrawImage call.
        /// </summary>
        void DrawItem(System.Drawing.Graphics g, int index)
        {
            ListViewItem item = this.Items[index];
            Representation r = (Representation)item.Tag;

            using (Bitmap image = new Bitmap(m_thumbnailSize, m_thumbnailSize + m_stripSize))
            {
                Graphics im = Graphics.FromImage(image);
                int offsetLeft = m_borderNeutral + 3;
                int offsetMiddle = 33;
                int offsetMiddle2 = 39;
                int offsetRight = m_thumbnailSize - 20;

                // The image is stretched to the 96x96 square whatever its own proportions.
                im.DrawImage(r.Bitmap, 0, 0, m_thumbnailSize, m_thumbnailSize);
                // Negative relevance gets a red border and positive a green one, both 4 pixels
                // wide and inset 2 pixels (a 92x92 rectangle at 2,2). Zero gets a 2 pixel white
                // border at 1,1.
                if (r.Relevance < 0)
                    im.DrawRectangle(m_penIrrelevant, m_borderNeutral, m_borderNeutral, m_thumbnailSize - m_borderNeutral * 2, m_thumbnailSize - m_borderNeutral * 2);
                else if (r.Relevance > 0)
                    im.DrawRectangle(m_penRelevant, m_borderNeutral, m_borderNeutral, m_thumbnailSize - m_borderNeutral * 2, m_thumbnailSize - m_borderNeutral * 2);
                else
                    im.DrawRectangle(m_penNeutral, 1, 1, m_thumbnailSize - 2, m_thumbnailSize - 2);

                // The "-" turns gray at or below the minimum, matching when OnMouseClick allows a
                // decrease.
                if (r.Relevance > m_relevanceMin)
                    im.DrawString("-", m_fontNeutral, m_brushIrrelevant, offsetLeft, m_thumbnailSize);
                else
                    im.DrawString("-", m_fontNeutral, m_brushGray, offsetLeft, m_thumbnailSize);

                // Negative scores start at x=33 and all others at x=39, each on the strip row at
                // y=96.
                if (r.Relevance < 0)
                    im.DrawString("" + r.Relevance, m_fontIrrelevant, m_brushIrrelevant, offsetMiddle, m_thumbnailSize);
                else if (r.Relevance > 0)
                    im.DrawString("" + r.Relevance, m_fontRelevant, m_brushRelevant, offsetMiddle2, m_thumbnailSize);
                else
                    im.DrawString("" + r.Relevance, m_fontNeutral, m_brushNeutral, offsetMiddle2, m_thumbnailSize);

                // The "+" sits at x=76 and turns gray at or above the maximum.
                if (r.Relevance < m_relevanceMax)
                    im.DrawString("+", m_fontNeutral, m_brushRelevant, offsetRight, m_thumbnailSize);
                else
                    im.DrawString("+", m_fontNeutral, m_brushGray, offsetRight, m_thumbnailSize);
                im.Dispose();

                // Centers horizontally inside the item bounds: a 120 pixel wide cell gives an
                // offset of (120-96)/2 = 12.
                g.DrawImage(image, item.Bounds.X + (item.Bounds.Width - m_thumbnailSize) / 2, item.Bounds.Y + m_borderNeutral, m_thumbnailSize, m_thumbnailSize + m_stripSize);
            }
        }
        #endregion

        #region WndProc, mouse handlers and custom draw and other stuff
        /// <summary>
        /// Shows a hand cursor over a zone only when its action is allowed. With Position (10,5),
        /// the strip covers y 101..120, "-" covers x 10..34 and "+" covers x 81..105. Zones are
        /// measured from item.Position, not from the centered drawing offset.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            ListViewItem item = this.GetItemAt(e.X, e.Y);
            if (item != null)
            {
                System.Drawing.Point pos = item.Position;
                int left = pos.X;
                int top = item.Position.Y + m_thumbnailSize;
                int right = left + m_thumbnailSize;
                int bottom = top + m_stripSize;
                Representation r = (Representation)item.Tag;

                if (e.Y >= top && e.Y < bottom
                    && (e.X >= left && e.X < left + 25 && r.Relevance > m_relevanceMin
                        || e.X >= right - 25 && e.X < right && r.Relevance < m_relevanceMax))
                {
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }

            // Runs in every case, so MouseMove subscribers still fire; over empty space the cursor
            // is left unchanged.
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A left click on a strip zone raises the decrease or increase event only when a handler
        /// is attached and the bound allows it. The item is then invalidated so it is redrawn with
        /// whatever relevance the handler left.
        /// </summary>
        protected override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                ListViewItem item = this.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    System.Drawing.Point pos = item.Position;
                    int left = pos.X;
                    int top = item.Position.Y + m_thumbnailSize;
                    int right = left + m_thumbnailSize;
                    int bottom = top + m_stripSize;

                    if (e.Y >= top && e.Y < bottom)
                    {
                        if (e.X >= left && e.X < left + 25 && _ThumbnailRelevanceDecreased != null)
                        {
                            Representation r = (Representation)item.Tag;
                            if (r.Relevance > m_relevanceMin)
                            {
                                _ThumbnailRelevanceDecreased(r);
                                this.Invalidate(item.Bounds);
                            }
                        }
                        else if (e.X >= right - 25 && e.X < right && _ThumbnailRelevanceIncreased != null)
                        {
                            Representation r = (Representation)item.Tag;
                            if (r.Relevance < m_relevanceMax)
                            {
                                _ThumbnailRelevanceIncreased(r);
                                this.Invalidate(item.Bounds);
                            }
                        }
                    }
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && _ThumbnailContextMenu != null)
            {
                ListViewItem item = this.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    Representation r = (Representation)item.Tag;
                    // With a handler attached, a right click over an item passes its
                    // Representation. A right click on empty space passes null, so handlers must
                    // accept null.
                    _ThumbnailContextMenu(r, e.X, e.Y);
                }
                else
                {
                    _ThumbnailContextMenu(null, e.X, e.Y);
                }
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Only a double click on the 96x96 image area raises ThumbnailOriginal; a double click on
        /// the strip does nothing extra.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (_ThumbnailOriginal != null)
            {
                ListViewItem item = this.GetItemAt(e.X, e.Y);
                if (item != null)
                {
                    System.Drawing.Point pos = item.Position;
                    int left = pos.X;
                    int top = item.Position.Y;
                    int right = left + m_thumbnailSize;
                    int bottom = top + m_thumbnailSize;

                    if (e.Y >= top && e.Y < bottom && e.X >= left && e.X < right)
                    {
                        _ThumbnailOriginal((Representation)item.Tag);
                    }
                }

            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// LinkDemand requires code that links to this override to hold unmanaged code permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case WM_NCPAINT:
                    {
                        m_backgroundDirty = true;
                        break;
                    }
                // Returning early skips base handling, so the background is not erased when
                // ProcessBackground says it need not be.
                case WM_ERASEBKGND:
                    {
                        if (ProcessBackground() == false)
                            return;
                        break;
                    }
                // WinForms reflects the parent's WM_NOTIFY back to the control as OCM_NOTIFY, and
                // its lParam starts with an NMHDR.
                case OCM_NOTIFY:
                    {
                        Win32.NMHDR nmhdr = (Win32.NMHDR)m.GetLParam(typeof(Win32.NMHDR));

                        if (nmhdr.code == LVN_ITEMCHANGED)
                        {
                            m_paintBackground = false;
                        }

                        if(nmhdr.hwndFrom.Equals(this.Handle) && nmhdr.code == NM_CUSTOMDRAW)
                        {
                            m_paintBackground = true;
                        }

                        // When custom draw consumed the message, m.Result already carries the
                        // answer and base.WndProc is skipped.
                        if (ProcessListCustomDraw(ref m))
                            return;
                        break;
                    }

            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// At prepaint, asks for per-item notifications without consuming, so base.WndProc still
        /// runs. At item prepaint, draws the item itself and answers CDRF_SKIPDEFAULT. Every other
        /// stage answers CDRF_DODEFAULT.
        /// </summary>
        private bool ProcessListCustomDraw(ref System.Windows.Forms.Message m)
        {
            bool consumed = false;
            Win32.NMCUSTOMDRAW nmcustomdraw = (Win32.NMCUSTOMDRAW)m.GetLParam(typeof(Win32.NMCUSTOMDRAW));

            switch (nmcustomdraw.dwDrawStage)
            {
                case CDDS_PREPAINT:
                    {
                        m.Result = new IntPtr(CDRF_NOTIFYITEMDRAW);
                        break;
                    }
                case CDDS_ITEMPREPAINT:
                    {
                        m.Result = new IntPtr(CDRF_SKIPDEFAULT);

                        if (IsItemVisible((int)nmcustomdraw.dwItemSpec))
                        {
                            // The Graphics wraps the control's DC for this notification and is
                            // disposed in finally, even if DrawItem throws.
                            Graphics g = Graphics.FromHdc(nmcustomdraw.hdc);
                            try
                            {
                                this.DrawItem(g, (int)nmcustomdraw.dwItemSpec);
                                consumed = true;
                            }
                            finally
                            {
                                g.Dispose();
                            }
                        }
                        else
                        {
                            // Items not on screen are still answered with skip default, so nothing
                            // is drawn for them.
                            consumed = true;
                        }

                        break;
                    }
                default:
                    {
                        m.Result = new IntPtr(CDRF_DODEFAULT);
                        break;
                    }
            }
            return consumed;
        }

        /// <summary>
        /// Returns true to erase unless both flags are clear. When they are, a change in item 0's
        /// location, meaning the list scrolled, forces an erase and records the new location. The
        /// dirty flag is cleared every time, while m_paintBackground stays set until the next
        /// LVN_ITEMCHANGED.
        /// </summary>
        private bool ProcessBackground()
        {
            bool paintBackground = true;
            if (!m_backgroundDirty && !m_paintBackground && Items.Count > 0)
            {
                if (!m_topItemPos.Equals(GetItemRect(0).Location))
                {
                    m_topItemPos = GetItemRect(0).Location;
                    m_paintBackground = true;
                }
            }
            if (m_paintBackground == false && m_backgroundDirty == false)
            {
                paintBackground = false;
            }
            m_backgroundDirty = false;
            return paintBackground;
        }

        /// <summary>
        /// An index past the end counts as not visible. Otherwise the item counts as visible only
        /// if its top-left or bottom-right corner lies inside DisplayRectangle, so an item crossing
        /// both edges counts as hidden.
        /// </summary>
        private bool IsItemVisible(int index)
        {
            if (Items.Count <= index)
                return false;

            System.Drawing.Rectangle itemRect = GetItemRect(index);
            System.Drawing.Rectangle displayRectangle = this.DisplayRectangle;

            if (displayRectangle.Contains(itemRect.Left, itemRect.Top) ||
                this.DisplayRectangle.Contains(itemRect.Right, itemRect.Bottom))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
