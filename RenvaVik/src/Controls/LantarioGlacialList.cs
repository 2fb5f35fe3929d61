/*
 * Extends a GlacialList with a flat look, automatic column sizing and a centered message drawn
 * when the list has no items. Column sizing runs in InvalidateF, which is called by the
 * AutoWidthColumn setter, by resizes of the control and by visibility changes of vPanelScrollBar.
 * That way widths follow both the content and the space left over. Every column is fitted to its
 * widest text, and the column chosen through AutoWidthColumn then takes whatever width the others
 * leave. OnPaint draws NoDataText over the empty body after the base painting.
 */
using System;
using System.ComponentModel;
using GlacialComponents.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace RenvaVik.Controls
{
    public class LantarioGlacialList : GlacialList
    {
        /// <summary>
        /// Text form of the NoDataFont designer default; the Font object itself is created
        /// separately in _NoDataFont.
        /// </summary>
        private const string DEFAULT_NO_DATA_FONT = "Verdana; 8pt; style=Bold";
        /// <summary>
        /// Index of the column that fills the remaining width. -1, or any index outside the column
        /// range, turns column sizing off, while InvalidateF still repaints.
        /// </summary>
        private int ColumnAuto = -1;
        private string _NoDataText;
        private Color _NoDataFontColor = Color.FromArgb(100, 100, 100);
        private Font _NoDataFont = new Font("verdana", 8f, FontStyle.Bold);
        private System.ComponentModel.IContainer components;

        public LantarioGlacialList()
            : base()
        {
            InitializeComponent();

            this.ControlStyle = GLControlStyles.SuperFlat;
            this.GridLineStyle = GLGridLineStyles.gridSolid;

            this.SelectedTextColor = Color.Black;
            this.SelectionColor = Color.FromArgb(255, 192, 192);
            this.SuperFlatHeaderColor = Color.LightSteelBlue;
            this.UnfocusedSelectionColor = Color.FromArgb(255, 192, 192);

            // Both handlers rerun sizing because the room for the filling column depends on the
            // control width and on whether the vertical scrollbar takes part of it.
            this.SizeChanged += new EventHandler(LantarioGlacialList_SizeChanged);
            vPanelScrollBar.VisibleChanged += new EventHandler(vPanelScrollBar_VisibleChanged);
        }

        void vPanelScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            InvalidateF();
        }

        void LantarioGlacialList_SizeChanged(object sender, EventArgs e)
        {
            InvalidateF();
        }

        public void InvalidateF()
        {
            this.Invalidate();

            // Precondition for the loops below: every item has at least as many subitems as there
            // are columns.
            if (ColumnAuto >= 0 && ColumnAuto < this.Columns.Count)
            {
                int szerokosc_zajeta = 0;

                // A Graphics from a 1x1 bitmap is used only for MeasureString, so measuring does
                // not depend on the control being painted.
                Graphics g = Graphics.FromImage(new Bitmap(1, 1));
                float[] maxy = new float[this.Columns.Count];

                // Header texts, measured in the control font, set the starting minimum for each
                // column.
                for (int c = 0; c < this.Columns.Count; c++)
                {
                    maxy[c] = g.MeasureString(this.Columns[c].Text, this.Font).Width;
                }

                for (int r = 0; r < this.Items.Count; r++)
                {
                    for (int c = 0; c < this.Columns.Count; c++)
                    {
                        // Subitems spanning several columns are skipped, since their text is not
                        // confined to one column's width.
                        if (this.Items[r].SubItems[c].Span == 1)
                        {
                            float szerokosc;
                            // The font is chosen in order: the subitem's own font, then the item's
                            // font, then the control font; the first one that is set is used.
                            if (this.Items[r].SubItems[c].Font != null)
                            {
                                SizeF ssf = g.MeasureString(this.Items[r].SubItems[c].Text, (Font)this.Items[r].SubItems[c].Font);
                                szerokosc = ssf.Width;
                            }
                            else if (this.Items[r].Font != null)
                            {
                                SizeF ssf = g.MeasureString(this.Items[r].SubItems[c].Text, (Font)this.Items[r].Font);
                                szerokosc = ssf.Width;
                            }
                            else
                            {
                                szerokosc = g.MeasureString(this.Items[r].SubItems[c].Text, this.Font).Width;
                            }

                            if (this.Items[r].SubItems[c].ImageIndex >= 0 && this.ImageList != null)
                                szerokosc += this.ImageList.ImageSize.Width;

                            if (szerokosc > maxy[c])
                                maxy[c] = szerokosc;
                        }
                    }
                }

                for (int k = 0; k < this.Columns.Count; k++)
                {
                    // Adds 10 pixels of padding, plus 16 for a checkbox column. The filling column
                    // is measured here too, but its width is replaced below.
                    this.Columns[k].Width = (int)maxy[k] + 10;
                    if (this.Columns[k].CheckBoxes)
                        this.Columns[k].Width += 16;

                    if (k != ColumnAuto)
                        szerokosc_zajeta += this.Columns[k].Width;
                }
                if (ColumnAuto >= 0)
                {
                    // Example: a 400-pixel control, other columns at 100 and 120, and a 17-pixel
                    // scrollbar, when it shows, leave 400 - 220 - 17 - 5 = 158 pixels. The result
                    // is never below 50, even when that makes the columns wider than the control.
                    szerokosc_zajeta = this.Width - szerokosc_zajeta - (vPanelScrollBar.Visible ? vPanelScrollBar.Width : 0) - 5;
                    if (szerokosc_zajeta < 50)
                        szerokosc_zajeta = 50;

                    this.Columns[ColumnAuto].Width = szerokosc_zajeta;
                }

            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The message appears only when the list is empty and NoDataText is neither null nor
            // empty.
            if (this.Items.Count == 0 && !string.IsNullOrEmpty(_NoDataText))
            {
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                // Clears the body from 2 pixels below the header, so only the header stays visible
                // behind the message.
                e.Graphics.FillRectangle(new SolidBrush(this.BackColor), new Rectangle(0, 2 + this.HeaderHeight, this.Width, this.Height - this.HeaderHeight - 2));

                // Centered both ways on the full control rectangle, in NoDataFont and NoDataFontColor.
                e.Graphics.DrawString(_NoDataText, _NoDataFont, new SolidBrush(this._NoDataFontColor), new RectangleF(0, 0, this.Width, this.Height), sf);
            }


        }


        #region Właściwości
        [Browsable(true)]
        [Category("Options")]
        [DefaultValue(typeof(Font), DEFAULT_NO_DATA_FONT)]
        [Description("Czcionka tekstu")]
        public Font NoDataFont
        {
            get { return _NoDataFont; }
            set { _NoDataFont = value; }
        }

        [Browsable(true)]
        [Category("Options")]
        [DefaultValue(typeof(Color), "100; 100; 100")]
        [Description("Kolor tekstu")]
        public Color NoDataFontColor
        {
            get { return _NoDataFontColor; }
            set { _NoDataFontColor = value; }
        }

        public string NoDataText
        {
            get { return _NoDataText; }
            set { _NoDataText = value; }
        }

        public int AutoWidthColumn
        {
            get { return ColumnAuto; }

            set
            {
                // Takes effect at once through InvalidateF. Later changes to items or columns are
                // refitted only when InvalidateF runs again, which the control itself does on
                // resize or on a scrollbar visibility change.
                ColumnAuto = value;
                InvalidateF();
            }
        }
        #endregion Właściwości



        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LantarioGlacialList
            // 
            this.Controls.SetChildIndex(this.vPanelScrollBar, 0);
            this.Controls.SetChildIndex(this.hPanelScrollBar, 0);
            this.ResumeLayout(false);

        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
