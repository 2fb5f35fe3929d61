/*
 * Stand-in for the GlacialList list control, which no package registry serves. Written from what
 * RenvaVik.Controls.LantarioGlacialList and its callers use: columns, items with subitems, an
 * image list, a header, optional solid grid lines and a vertical scroll bar that appears when the
 * rows do not fit. It paints all of it itself; there is no selection, editing or sorting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GlacialComponents.Controls
{
    public enum GLControlStyles { Normal, SuperFlat }

    public enum GLGridLineStyles { gridNone, gridSolid }

    public class GLColumn
    {
        public string Text { get; set; }
        public int Width { get; set; }
        public bool CheckBoxes { get; set; }
    }

    public class GLSubItem
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; }
        public int ImageIndex { get; set; } = -1;
        /// <summary>How many columns the subitem covers.</summary>
        public int Span { get; set; } = 1;
    }

    public class GLItem
    {
        public Font Font { get; set; }
        public List<GLSubItem> SubItems { get; } = new List<GLSubItem>();
    }

    public class GLColumnCollection : List<GLColumn>
    {
        public GLColumn Add(string text, int width)
        {
            GLColumn column = new GLColumn { Text = text, Width = width };
            Add(column);
            return column;
        }
    }

    public class GLItemCollection : List<GLItem>
    {
        private readonly GlacialList owner;

        internal GLItemCollection(GlacialList owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds an item with one subitem a column, the first holding the text.
        /// </summary>
        public GLItem Add(string text)
        {
            GLItem item = new GLItem();
            for (int c = 0; c < Math.Max(1, owner.Columns.Count); c++)
                item.SubItems.Add(new GLSubItem());
            item.SubItems[0].Text = text;
            Add(item);
            owner.Invalidate();
            return item;
        }
    }

    public class GlacialList : Control
    {
        protected VScrollBar vPanelScrollBar = new VScrollBar();
        protected HScrollBar hPanelScrollBar = new HScrollBar();

        public GlacialList()
        {
            Columns = new GLColumnCollection();
            Items = new GLItemCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.Window;
            vPanelScrollBar.Dock = DockStyle.Right;
            vPanelScrollBar.Visible = false;
            vPanelScrollBar.ValueChanged += (s, e) => Invalidate();
            hPanelScrollBar.Dock = DockStyle.Bottom;
            hPanelScrollBar.Visible = false;
            Controls.Add(vPanelScrollBar);
            Controls.Add(hPanelScrollBar);
        }

        public GLColumnCollection Columns { get; private set; }
        public GLItemCollection Items { get; private set; }
        public ImageList ImageList { get; set; }
        public int HeaderHeight { get; set; } = 20;
        public GLControlStyles ControlStyle { get; set; }
        public GLGridLineStyles GridLineStyle { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color SelectionColor { get; set; }
        public Color SuperFlatHeaderColor { get; set; } = SystemColors.Control;
        public Color UnfocusedSelectionColor { get; set; }

        private int RowHeight
        {
            get { return Font.Height + 4; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);

            // The scroll bar shows once the rows need more height than the body has.
            int rowsVisible = Math.Max(1, (Height - HeaderHeight) / RowHeight);
            bool scroll = Items.Count > rowsVisible;
            if (vPanelScrollBar.Visible != scroll)
                vPanelScrollBar.Visible = scroll;
            vPanelScrollBar.Maximum = Math.Max(0, Items.Count - 1);
            vPanelScrollBar.LargeChange = rowsVisible;
            int first = scroll ? vPanelScrollBar.Value : 0;

            Color header = ControlStyle == GLControlStyles.SuperFlat ? SuperFlatHeaderColor : SystemColors.Control;
            Pen grid = new Pen(SystemColors.ControlDark);
            int x = 0;
            foreach (GLColumn column in Columns)
            {
                Rectangle r = new Rectangle(x, 0, column.Width, HeaderHeight);
                using (SolidBrush b = new SolidBrush(header))
                    g.FillRectangle(b, r);
                g.DrawRectangle(grid, x, 0, column.Width - 1, HeaderHeight - 1);
                TextRenderer.DrawText(g, column.Text, Font, r, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                x += column.Width;
            }

            int y = HeaderHeight;
            for (int r = first; r < Items.Count && y < Height; r++, y += RowHeight)
            {
                GLItem item = Items[r];
                x = 0;
                for (int c = 0; c < Columns.Count && c < item.SubItems.Count; c++)
                {
                    GLSubItem sub = item.SubItems[c];
                    int width = 0;
                    for (int s = c; s < c + Math.Max(1, sub.Span) && s < Columns.Count; s++)
                        width += Columns[s].Width;
                    Rectangle cell = new Rectangle(x, y, width, RowHeight);
                    if (sub.ImageIndex >= 0 && ImageList != null && sub.ImageIndex < ImageList.Images.Count)
                    {
                        ImageList.Draw(g, cell.X, cell.Y + (RowHeight - ImageList.ImageSize.Height) / 2, sub.ImageIndex);
                        cell.X += ImageList.ImageSize.Width;
                        cell.Width -= ImageList.ImageSize.Width;
                    }
                    TextRenderer.DrawText(g, sub.Text, sub.Font ?? item.Font ?? Font, cell, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    x += width;
                    c += Math.Max(1, sub.Span) - 1;
                }
                if (GridLineStyle == GLGridLineStyles.gridSolid)
                    g.DrawLine(grid, 0, y + RowHeight - 1, x, y + RowHeight - 1);
            }

            if (GridLineStyle == GLGridLineStyles.gridSolid)
            {
                x = 0;
                foreach (GLColumn column in Columns)
                {
                    x += column.Width;
                    g.DrawLine(grid, x - 1, HeaderHeight, x - 1, y);
                }
            }
            grid.Dispose();
            base.OnPaint(e);
        }
    }
}
