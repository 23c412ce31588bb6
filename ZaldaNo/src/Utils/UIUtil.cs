/*
 * Fits and places controls against the primary screen's working area: ScaleDown shrinks a form's
 * direct children to fit it, and the button helpers size a button to its image, then centre it
 * through AlignControl.
 */
using LORRANIASccanvis.Controls;
using System.Windows.Forms;
using System.Drawing;

namespace ZaldaNo.Utils
{
    class UIUtil
    {

        public const int ALIGN_HORIZONTALLY = 1;

        /// <summary>
        /// Only direct children are scaled; the form itself and nested controls are not resized
        /// here.
        /// </summary>
        public static void ScaleDown(Form frm)
        {

            int w = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            int h = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            if (w < frm.Width)
            {

                foreach (Control c in frm.Controls)
                {
                    // Multiplying before dividing keeps integer precision: width 200, form 1600,
                    // screen 1280 gives 160.
                    c.Width = c.Width * w / frm.Width;
                    c.Left = c.Left * w / frm.Width;
                }

            }

            if (h < frm.Height)
            {

                foreach (Control c in frm.Controls)
                {
                    c.Height = c.Height * h / frm.Height;
                    c.Top = c.Top * h / frm.Height;
                }

            }

        }

        public static Point AlignControl(Control pControl, int type, Point paddingPoint)
        {

            int w = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            int h = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            
            Point ret = new Point();

            // Any type other than ALIGN_HORIZONTALLY leaves the returned point at (0, 0).
            switch (type)
            {
		           
                case ALIGN_HORIZONTALLY:
                    // Centres on the screen, not the parent: screen 1280, width 100, padding 10
                    // gives 600.
                    ret.X = w / 2 - pControl.Width / 2 + paddingPoint.X;
                    ret.Y = paddingPoint.Y;
                    break;
            }	
		
            return ret;

        }

        public static ImageButton CreateImageButton(Image pImg)
        {
            ImageButton btn = new ImageButton();

            btn.Image = pImg;
            btn.Size = new Size(btn.Image.Width+2, btn.Image.Height+2);

            return btn;
        }

        public static ImageButton CreateCenterImageButton(Control.ControlCollection cc, Image pImg, int paddingX, int paddingY)
        {
            ImageButton btn = CreateImageButton(pImg);

            // The button is sized from its image first, since AlignControl reads its width.
            btn.Location = AlignControl(btn, ALIGN_HORIZONTALLY, new Point(paddingX, paddingY));

            cc.Add(btn);

            return btn;

        }

    }
}
