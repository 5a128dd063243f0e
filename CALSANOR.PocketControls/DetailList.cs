/*
 * Draws a scrollable, owner-painted grid of rows from an IList data source, with one cell per
 * ListColumn, and raises events when a row is activated or deleted. OnPaint renders into an
 * off-screen bitmap. PaintList walks the rows from topIndex until the control height is filled,
 * and PaintItem draws each cell's text from a DataRow or DataRowView. The scroll bar's value is
 * the first visible row, so scrolling only updates topIndex and repaints. Resizing drops the
 * cached bitmap and the per-column clip regions so they are rebuilt at the new size. Mouse down
 * selects the row under the pointer, and opening the context menu replays that step with the last
 * pressed point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Data;

namespace CALSANOR.PocketControls
{
    public class DetailList : Control
    {
        #region Fields

        /// <summary>
        /// Off-screen buffer sized to the control; created on the first paint and set back to null
        /// by OnResize so it is recreated at the new size.
        /// </summary>
        private Bitmap bitmap = null;
        private object dataSource = null;
        private ListColumn[] columns = null;
        /// <summary>
        /// Pixel height of every row; EnsureVisible, OnMouseDown and SetScrollBar divide by it, so
        /// it must not be zero.
        /// </summary>
        private int rowHeight = 12;
        /// <summary>
        /// Index of the first painted row, kept equal to the scroll bar's value by
        /// vScrollBar_ValueChanged.
        /// </summary>
        private int topIndex = 0;
        /// <summary>
        /// -1 means no row is selected.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Brush for selectedColor, created on the first paint that shows a selection and disposed
        /// when the color changes.
        /// </summary>
        private Brush selectedBrush = null;
        private Color selectedColor = Color.LightSteelBlue;
        private VScrollBar vScrollBar = null;
        /// <summary>
        /// Point of the last mouse down, replayed when the context menu opens.
        /// </summary>
        private Point lastHover;

        #endregion


        #region Constructors

        /// <summary>
        /// The Delete menu's Popup handler first reselects the row at the last pressed point, so
        /// ItemDelete is raised with SelectedIndex on the row that was pressed.
        /// </summary>
        public DetailList()
        {
            this.InitializeComponent();

            this.vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);

            MenuItem deleteMenu = new MenuItem();
            deleteMenu.Text = "Delete";
            deleteMenu.Click += new EventHandler(this.deleteMenu_Click);

            this.ContextMenu = new ContextMenu();
            this.ContextMenu.MenuItems.Add(deleteMenu);
            this.ContextMenu.Popup += new EventHandler(this.ContextMenu_Popup);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this neither repaints nor resizes the scroll range; the next PaintList does
        /// both. Only an IList is drawn, and any other value paints an empty list.
        /// </summary>
        public object DataSource
        {
            get { return this.dataSource; }
            set { this.dataSource = value; }
        }

        public int RowHeight
        {
            get { return rowHeight; }
            set 
            {
                this.rowHeight = value;
                // SetScrollBar rewrites the range and LargeChange only when the row count has
                // changed.
                this.SetScrollBar();
            }
        }

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set
            {
                // Stored without range checks; Invalidate repaints the highlight.
                this.selectedIndex = value;
                this.Invalidate();
            }
        }

        public Color SelectedColor
        {
            get { return this.selectedColor; }
            set 
            {
                this.selectedColor = value;
                if (this.selectedBrush != null)
                {
                    this.selectedBrush.Dispose();
                }
                // The next paint creates a brush in the new color; no repaint is requested here.
                this.selectedBrush = null;
            }
        }

        public void EnsureVisible(int rowIndex)
        {
            this.SetScrollBar();
            // Centers the row in the view: with Height 120 and rowHeight 12, row 20 becomes top
            // row 15, and row 3 clamps to 0. The value must not exceed the scroll bar's Maximum,
            // or the scroll bar rejects it. ValueChanged then updates topIndex and repaints.
            this.vScrollBar.Value = Math.Max(0, rowIndex - (this.Height / this.rowHeight / 2));
        }

        public ListColumn[] Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }

        #endregion

        #region Event Handlers

        private void InitializeComponent()
        {
            this.vScrollBar = new VScrollBar();
            this.Controls.Add(this.vScrollBar);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.bitmap == null)
            {
                this.bitmap = new Bitmap(this.Width, this.Height);
            }

            // The whole list is drawn on the bitmap and copied to the screen in one DrawImage.
            Graphics graphics = Graphics.FromImage(this.bitmap);
            graphics.Clip = new Region(new Rectangle(0, 0, this.Width, this.Height));

            try
            {
                graphics.Clear(this.BackColor);
                this.PaintList(graphics);
            }
            finally
            {
                graphics.Dispose();
                e.Graphics.DrawImage(this.bitmap, 0, 0);
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Background erase is skipped because OnPaint fills every pixel from the bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        #endregion
        
        #region Private Methods

        private void PaintList(Graphics graphics)
        {
            // Nothing is drawn until both columns and an IList source are set.
            if ((this.columns != null)
                && (this.dataSource is IList))
            {
                // Refreshed on each paint so rows added to the list extend the scroll range.
                this.SetScrollBar();

                Brush brush = new SolidBrush(base.ForeColor);
                // Saved so the per-column clipping can be undone afterwards.
                Region originalRegion = graphics.Clip;

                IList list = (IList)this.dataSource;

                int top = 0;
                for (int i = this.topIndex; i < list.Count; i++)
                {
                    object row = list[i];

                    // Cells start two pixels in, and each column is followed by a one-pixel gap:
                    // widths 40 and 60 place the columns at x=2 and x=43.
                    int left = 2;

                    foreach (ListColumn column in this.columns)
                    {
                        if (column.region == null)
                        {
                            // The region spans the full control height at the column's x position
                            // and is reused for every row until a resize clears it, which keeps
                            // long text inside its column.
                            column.region = new Region(new Rectangle(left, 0, column.Width, this.Height));
                        }

                        graphics.Clip = column.region;

                        if (i == this.selectedIndex)
                        {
                            if (this.selectedBrush == null)
                            {
                                this.selectedBrush = new SolidBrush(this.selectedColor);
                            }

                            graphics.FillRectangle(this.selectedBrush, new Rectangle(left, top, column.Width, this.rowHeight));
                        }

                        PaintItem(row, column, graphics, new Point(left, top), this.Font, brush);

                        left += column.Width + 1;
                    }

                    top += this.rowHeight;

                    // Stops once the next row would start at or below the bottom edge, so a partly
                    // visible last row is still drawn.
                    if (top >= this.Height)
                    {
                        break;
                    }
                }

                graphics.Clip = originalRegion;
                brush.Dispose();
            }
        }

        /// <summary>
        /// Draws a cell only for DataRow or DataRowView rows; any other row draws nothing and
        /// returns 0. Otherwise it returns the measured text height.
        /// </summary>
        protected virtual int PaintItem(object row, ListColumn column, Graphics graphics, Point location, Font font, Brush brush)
        {
            int returnValue = 0;

            DataRow dataRow = row is DataRow ? (DataRow)row : (row is DataRowView ? ((DataRowView)row).Row : null);

            if (dataRow != null)
            {
                // get value
                object value = dataRow[column.DisplayMember];

                // format if applicable
                if (column.Format != null)
                {
                    // The Format handler receives the raw value with string as the target type and
                    // may replace Value.
                    ConvertEventArgs args = new ConvertEventArgs(value, typeof(string));
                    column.Format(this, args);
                    value = args.Value;
                }

                string text = value.ToString();

                SizeF size = graphics.MeasureString(text, this.Font);

                if (column.Alignment != HorizontalAlignment.Left)
                {
                    int offset = 0;
                    switch (column.Alignment)
                    {
                        case HorizontalAlignment.Right:
                            // Column width 60 with text 20 wide gives offset 40 for Right and 20
                            // for Center; text wider than the column gives a negative offset, and
                            // the column region clips it.
                            offset = column.Width - (int)size.Width;
                            break;
                        case HorizontalAlignment.Center:
                            offset = (column.Width - (int)size.Width) / 2;
                            break;
                    }

                    location.X += offset;
                }

                returnValue = (int)size.Height;

                graphics.DrawString(text, font, brush, location.X, location.Y);
            }

            return returnValue;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Pins the scroll bar to the right edge at full height.
            this.vScrollBar.Location = new Point(this.Width - this.vScrollBar.Width + 1, 0);
            this.vScrollBar.Size = new Size(this.vScrollBar.Width, Height);

            // The bitmap and column regions were sized from the old Width and Height, so they are
            // dropped and rebuilt on the next paint.
            this.bitmap = null;
            if (this.columns != null)
            {
                foreach (ListColumn column in this.columns) column.region = null;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.lastHover = new Point(e.X, e.Y);
            // if down on a item, make it selected
            if (e.X < this.vScrollBar.Left)
            {
                // With topIndex 5 and rowHeight 12, y=30 maps to row 7; a row past the end of the
                // list clears the selection to -1.
                int index = this.topIndex + e.Y / this.rowHeight;
                this.SelectedIndex = (this.dataSource is IList && index < ((IList)this.dataSource).Count) ? index : -1;
                // Refresh paints immediately rather than waiting for the queued invalidation.
                this.Refresh();
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Any left release in the list area raises ItemActivate, even when no row is selected.
            if (e.Button == MouseButtons.Left && e.X < this.vScrollBar.Left)
            {
                OnItemActivate(EventArgs.Empty);
            }
        }

        private void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            this.topIndex = this.vScrollBar.Value;
            // Only the list area left of the scroll bar is repainted.
            this.Invalidate(new Rectangle(0, 0, this.vScrollBar.Left, this.Height));
        }

        private void deleteMenu_Click(object sender, EventArgs e)
        {
            OnItemDelete(EventArgs.Empty);
        }
        
        private void SetScrollBar()
        {
            if (this.dataSource is IList)
            {
                IList list = (IList)this.dataSource;
                // Maximum is Count-1 (0 for an empty list), so the scroll value equals the top row
                // index.
                int max = Math.Max(0, list.Count - 1);

                if (this.vScrollBar.Maximum != max)
                {
                    this.vScrollBar.Minimum = 0;
                    this.vScrollBar.Maximum = max;
                    // One less than the visible rows: Height 120 and rowHeight 12 give 9.
                    this.vScrollBar.LargeChange = this.Height / this.RowHeight - 1;
                }
            }
        }

        #endregion

        #region Events

        public event System.EventHandler ItemActivate;
        public event System.EventHandler ItemDelete;

        protected virtual void OnItemActivate(System.EventArgs e)
        {
            if (ItemActivate != null)
                ItemActivate(this, e);
        }

        protected virtual void OnItemDelete(System.EventArgs e)
        {
            if (ItemDelete != null)
                ItemDelete(this, e);
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Replays the last mouse down as a right-button press so the selection matches the row
            // pressed before the menu opened.
            this.OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, this.lastHover.X, this.lastHover.Y, 0));
        }
        #endregion
    }
}
