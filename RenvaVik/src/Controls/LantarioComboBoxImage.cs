/*
 * Owner-draws a combo box so each entry can show an image, a bold mark and its own text color.
 * LantarioComboBoxImageItem carries those settings, and OnDrawItem reads them for each entry. The
 * image comes either straight from the item or, by ImageIndex, from the shared ImageList. Entries
 * of any other type are drawn as their ToString text, indented by the ImageList image width so
 * that all texts line up in one column.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RenvaVik.Controls
{
    /// <summary>
    /// Implementacja kontrolki Lantario.ComboBox
    /// </summary>
    public class LantarioComboBoxImage : ComboBox
    {
        /// <summary>
        /// Created empty, so the image width used for indenting text is the ImageList default until
        /// a list is assigned.
        /// </summary>
        private ImageList imageList = new ImageList();

        public LantarioComboBoxImage()
        {
            // OwnerDrawFixed makes the control call OnDrawItem for each entry, with one row height
            // for all of them.
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        #region Własciwości

        /// <summary>
        /// Właściwość służąca do przypisywania ImageList, z kórej
        /// używane będą obrazki
        /// </summary>
        public ImageList ImageList
        {
            get { return imageList; }
            set { imageList = value; }
        }
        #endregion Własciwości

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            // An index below zero means no list entry is being drawn; the control's current Text
            // is shown instead, with the same indent.
            if (e.Index < 0)
            {
                e.Graphics.DrawString(this.Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + imageList.ImageSize.Width, e.Bounds.Top);
            }
            else
            {
                // The exact type is compared, so an object of a class derived from
                // LantarioComboBoxImageItem takes the plain ToString branch.
                if (this.Items[e.Index].GetType() == typeof(LantarioComboBoxImageItem))
                {
                    LantarioComboBoxImageItem item = (LantarioComboBoxImageItem)(this.Items[e.Index]);
                    // Transparent is the item's marker for having no color of its own, so the
                    // combo's foreground color is used instead.
                    Color color = (item.ForeColor != Color.FromKnownColor(KnownColor.Transparent)) ? item.ForeColor : e.ForeColor;
                    Font font = item.Mark ? new Font(e.Font, FontStyle.Bold) : e.Font;
                    // A directly assigned image takes priority over ImageIndex. It is drawn at its
                    // own size, and the text starts after that image's width rather than the
                    // ImageList width.
                    if (item.image != null)
                    {
                        e.Graphics.DrawImage(item.image, e.Bounds.Left, e.Bounds.Top, item.image.Width, item.image.Height);

                        e.Graphics.DrawString(item.Text, font, new SolidBrush(color), e.Bounds.Left + item.image.Width, e.Bounds.Top);
                    }
                    else
                        if (item.ImageIndex != -1 && item.ImageIndex < this.ImageList.Images.Count)
                        {
                            ImageList.Draw(e.Graphics, e.Bounds.Left, e.Bounds.Top, item.ImageIndex);
                            e.Graphics.DrawString(item.Text, font, new SolidBrush(color), e.Bounds.Left + imageList.ImageSize.Width, e.Bounds.Top);
                        }
                        else
                        {
                            e.Graphics.DrawString(item.Text, font, new SolidBrush(color), e.Bounds.Left + imageList.ImageSize.Width, e.Bounds.Top);
                        }
                }
                else
                {
                    e.Graphics.DrawString(this.Items[e.Index].ToString(), e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + imageList.ImageSize.Width, e.Bounds.Top);
                }
            }
            // Background and focus rectangle were drawn first, so the image and text lie on top of
            // them.
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// Element kontrolki Lantario.ComboBox
    /// </summary>
    public class LantarioComboBoxImageItem
    {
        private string text;
        /// <summary>
        /// -1 means no ImageList picture for this item.
        /// </summary>
        private int imageindex = -1;
        private bool mark;
        /// <summary>
        /// Transparent stands for using the combo box's own foreground color.
        /// </summary>
        private Color forecolor = Color.FromKnownColor(KnownColor.Transparent);
        /// <summary>
        /// Kept for the caller's own data; drawing never reads it.
        /// </summary>
        private object tag;
        private Image _image;

        public LantarioComboBoxImageItem()
        {
        }
        public LantarioComboBoxImageItem(string Text)
        {
            text = Text;
        }
        public LantarioComboBoxImageItem(string Text, int ImageIndex)
        {
            text = Text;
            imageindex = ImageIndex;
        }

        public LantarioComboBoxImageItem(string Text, Image image)
        {
            this.text = Text;
            this._image = image;
        }

        public LantarioComboBoxImageItem(string Text, Image image, object Tag)
        {
            this.text = Text;
            this._image = image;
            this.tag = Tag;
        }

        public LantarioComboBoxImageItem(string Text, int ImageIndex, object Tag)
        {
            text = Text;
            imageindex = ImageIndex;
            this.tag = Tag;
        }

        public LantarioComboBoxImageItem(string Text, int ImageIndex, bool Mark)
        {
            text = Text;
            imageindex = ImageIndex;
            this.mark = Mark;
        }

        public LantarioComboBoxImageItem(string Text, int ImageIndex, bool Mark, Color ForeColor)
        {
            text = Text;
            imageindex = ImageIndex;
            this.mark = Mark;
            this.forecolor = ForeColor;
        }

        public LantarioComboBoxImageItem(string Text, int ImageIndex, bool Mark, Color ForeColor, object Tag)
        {
            text = Text;
            imageindex = ImageIndex;
            this.mark = Mark;
            this.forecolor = ForeColor;
            this.tag = Tag;
        }


        public Color ForeColor
        {
            get { return forecolor; }
            set { forecolor = value; }
        }

        public Image image
        {
            get { return _image; }

            set { _image = value; }
        }

        public int ImageIndex
        {
            get { return imageindex; }
            set { imageindex = value; }
        }

        public bool Mark
        {
            get { return mark; }
            set { mark = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Returning the text keeps whatever the combo box shows through ToString in line with what
        /// OnDrawItem draws.
        /// </summary>
        public override string ToString()
        {
            return text;
        }
    }

}
