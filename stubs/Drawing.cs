// Stand-in for the maker's drawing library: gradient fills, measuring of wrapped text, cached GDI
// objects and the screen dump of a control, on System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Paint.Drawing
{
    public enum FillDirection
    {
        LeftToRight,
        TopToBottom
    }

    public static class GdiProxy
    {
        public static readonly Pen BlackPen = new Pen(Color.Black);
        public static readonly Brush BlackBrush = new SolidBrush(Color.Black);
    }

    public class DrawEventArgs : EventArgs
    {
        private readonly Graphics m_Graphics;

        public DrawEventArgs(Graphics graphics)
        {
            m_Graphics = graphics;
        }

        public Graphics Graphics
        {
            get { return m_Graphics; }
        }
    }

    public static class Drawing
    {
        public static void GradientFill(Graphics g, Rectangle rect, Color from, Color to, FillDirection direction)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            LinearGradientMode mode = direction == FillDirection.LeftToRight ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical;
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, from, to, mode))
            {
                g.FillRectangle(brush, rect);
            }
        }

        /// <summary>
        /// Size of the text wrapped to the rectangle's width, at most the rectangle's size.
        /// </summary>
        public static Size MeasureStringEx(Graphics g, string text, Font font, Rectangle rect)
        {
            SizeF size = g.MeasureString(text, font, rect.Width);
            return new Size(Math.Min(rect.Width, (int)Math.Ceiling(size.Width)), Math.Min(rect.Height, (int)Math.Ceiling(size.Height)));
        }

        /// <summary>
        /// The rectangle of the control's client area as it is shown on the screen.
        /// </summary>
        public static Bitmap ScreenDump(IntPtr handle, Rectangle rect)
        {
            Control control = Control.FromHandle(handle);
            Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(control.PointToScreen(rect.Location), Point.Empty, rect.Size);
            }
            return bitmap;
        }
    }
}
