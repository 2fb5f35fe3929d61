using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace norriNia.Helpers
{
    /// <summary>
    /// Klasa służąca do przeskalowania kontrolek na formie
    /// </summary>
    public class cResizer
    {
        private Size curSize;
        List<cControl> list = new List<cControl>();
        private double _XF = 1.0;
        private double _YF = 1.0;

        public cResizer(Size curSize)
        {
            this.curSize = curSize;
        }

        public void Add(Control control)
        {
            list.Add(new cControl(control));
        }

        public double XF { get { return _XF; } }
        public double YF { get { return _YF; } }

        public Rectangle Resize(Rectangle r)
        {
            return new Rectangle((int)(r.X * _XF), (int)(r.Y * _YF), (int)(r.Width * _XF), (int)(r.Height * _YF));
        }

        private class cControl
        {
            public Point location;
            public Size size;
            public Control c;

            public cControl(Control c)
            {
                this.c = c;
                this.location = c.Location;
                this.size = c.Size;
            }
        }
    }
}
