/*
 * A Button that draws its Image itself, centred on the button and then moved by
 * AdjustImageLocation, so a picture can be set off from the caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenvaVik.Controls
{
    public class XPButton : Button
    {
        private Point _adjustImageLocation = Point.Empty;
        private Image _image;

        /// <summary>
        /// Przesunięcie obrazka względem środka przycisku
        /// </summary>
        public Point AdjustImageLocation
        {
            get { return _adjustImageLocation; }
            set { _adjustImageLocation = value; Invalidate(); }
        }

        /// <summary>
        /// Kept here instead of in the base, so the base paints no image of its own.
        /// </summary>
        public new Image Image
        {
            get { return _image; }
            set { _image = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_image != null)
                e.Graphics.DrawImage(_image, (Width - _image.Width) / 2 + _adjustImageLocation.X,
                    (Height - _image.Height) / 2 + _adjustImageLocation.Y, _image.Width, _image.Height);
        }
    }
}
