// Stand-in for the ImageButton control of the device's control library, which can't be had here: a
// control that draws its Image and is clicked like any control.
using System.Drawing;
using System.Windows.Forms;

namespace LORRANIASccanvis.Controls
{
    public class ImageButton : Control
    {
        private Image image;

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image != null)
                e.Graphics.DrawImage(image, 1, 1);
        }
    }
}
