// Stand-in for the maker's panel control library: owner-drawn controls on Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    public enum BorderFrame
    {
        None,
        Single
    }

    /// <summary>
    /// The grant question the shortcut bar asks before a shortcut runs.
    /// </summary>
    public interface IMenuUas
    {
        bool IsGranted(TpuShortcutBar.TpuShortcut shortcut);
    }

    /// <summary>
    /// A control that paints through DoDrawGraphics.
    /// </summary>
    public class TpuControlBase : Control
    {
        #region member-variables
        protected ImageAttributes m_ImageAttributes = new ImageAttributes();
        protected Skin.Skin m_Skin = new Skin.Skin();
        #endregion

        public TpuControlBase()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        #region properties
        protected static string ResourceFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") + "/"; }
        }

        public new bool DoubleBuffered
        {
            get { return base.DoubleBuffered; }
            set { base.DoubleBuffered = value; }
        }

        public bool Transparent { get; set; }

        public virtual bool TpuCanFocus
        {
            get { return false; }
        }

        public bool TpuFocused
        {
            get { return Focused; }
        }
        #endregion

        #region methods
        public virtual void SetSkin(Skin.Skin skin)
        {
            m_Skin = skin;
            BackColor = skin.BackColor;
            ForeColor = skin.ForeColor;
            Invalidate();
        }

        /// <summary>
        /// Invalidates from any thread.
        /// </summary>
        public void TpuInvalidate()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Invalidate));
                return;
            }
            Invalidate();
        }

        protected virtual void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DoDrawGraphics(new DrawEventArgs(e.Graphics), ClientRectangle);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected void DrawText(Graphics g, string text, Rectangle rc, Color color, StringAlignment alignment, StringAlignment lineAlignment)
        {
            using (StringFormat format = new StringFormat())
            using (Brush brush = new SolidBrush(color))
            {
                format.Alignment = alignment;
                format.LineAlignment = lineAlignment;
                g.DrawString(text, Font, brush, rc, format);
            }
        }
        #endregion
    }

    public class TpuLabel : TpuControlBase
    {
        private StringAlignment m_Alignment = StringAlignment.Near;
        private StringAlignment m_LineAlignment = StringAlignment.Near;
        private BorderFrame m_BorderFrame;

        public StringAlignment Alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; Invalidate(); }
        }

        public StringAlignment LineAlignment
        {
            get { return m_LineAlignment; }
            set { m_LineAlignment = value; Invalidate(); }
        }

        public BorderFrame BorderFrame
        {
            get { return m_BorderFrame; }
            set { m_BorderFrame = value; Invalidate(); }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            DrawText(e.Graphics, Text, rcClient, ForeColor, m_Alignment, m_LineAlignment);
            if (m_BorderFrame == BorderFrame.Single)
            {
                e.Graphics.DrawRectangle(GdiProxy.BlackPen, 0, 0, rcClient.Width - 1, rcClient.Height - 1);
            }
        }
    }

    public class TpuPictureBox : TpuControlBase
    {
        private Image m_Image;

        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; Invalidate(); }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            if (m_Image != null)
            {
                e.Graphics.DrawImage(m_Image, rcClient);
            }
        }
    }

    public class TpuProgressBar : TpuControlBase
    {
        private int m_Value;

        /// <summary>
        /// Percentage, 0 to 100.
        /// </summary>
        public int Value
        {
            get { return m_Value; }
            set { m_Value = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            Rectangle rc = new Rectangle(2, 2, (rcClient.Width - 4) * m_Value / 100, rcClient.Height - 4);
            Drawing.Drawing.GradientFill(e.Graphics, rc, Color.DarkGreen, Color.LightGreen, FillDirection.TopToBottom);
            e.Graphics.DrawRectangle(GdiProxy.BlackPen, 1, 1, rcClient.Width - 3, rcClient.Height - 3);
        }
    }

    public class TpuScrollableControlBase : TpuControlBase
    {
        public enum enumScrollBars
        {
            None,
            Vertical,
            Horizontal,
            Both
        }

        public enumScrollBars ScrollBars { get; set; }
    }

    public class TpuListView : TpuScrollableControlBase
    {
        public enum ViewModes
        {
            List,
            Icons
        }

        public int Spacing { get; set; }

        public ViewModes ViewMode { get; set; }
    }

    /// <summary>
    /// A list of text lines with one selected line.
    /// </summary>
    public class TpuListBox : TpuScrollableControlBase
    {
        private const int _LineHeight = 20;
        private readonly List<string> m_Items = new List<string>();
        private int m_SelectedIndex = -1;

        public List<string> Items
        {
            get { return m_Items; }
        }

        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set { m_SelectedIndex = value; Invalidate(); }
        }

        public string SelectedText
        {
            get { return m_SelectedIndex >= 0 && m_SelectedIndex < m_Items.Count ? m_Items[m_SelectedIndex] : string.Empty; }
        }

        public override bool TpuCanFocus
        {
            get { return true; }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            for (int i = 0; i < m_Items.Count; i++)
            {
                Rectangle rc = new Rectangle(0, i * _LineHeight, rcClient.Width, _LineHeight);
                if (i == m_SelectedIndex)
                {
                    using (Brush brush = new SolidBrush(m_Skin.SelectionColor))
                    {
                        e.Graphics.FillRectangle(brush, rc);
                    }
                }
                DrawText(e.Graphics, m_Items[i], rc, i == m_SelectedIndex ? BackColor : ForeColor, StringAlignment.Near, StringAlignment.Center);
            }
        }
    }

    /// <summary>
    /// A table of text cells with one selected cell.
    /// </summary>
    public class TpuGrid : TpuScrollableControlBase
    {
        public class TpuGridItem
        {
            public string Text { get; set; } = string.Empty;
        }

        public class TpuGridItems
        {
            private readonly TpuGridItem[,] m_Items;

            public TpuGridItems(int columns, int rows)
            {
                m_Items = new TpuGridItem[columns, rows];
                for (int column = 0; column < columns; column++)
                {
                    for (int row = 0; row < rows; row++)
                    {
                        m_Items[column, row] = new TpuGridItem();
                    }
                }
            }

            public int Columns
            {
                get { return m_Items.GetLength(0); }
            }

            public int Rows
            {
                get { return m_Items.GetLength(1); }
            }

            public TpuGridItem this[int column, int row]
            {
                get { return m_Items[column, row]; }
            }
        }

        private TpuGridItems m_Items = new TpuGridItems(0, 0);

        public TpuGridItems Items
        {
            get { return m_Items; }
            set { m_Items = value; Invalidate(); }
        }

        public int Row { get; set; }

        public int Column { get; set; }

        public override bool TpuCanFocus
        {
            get { return true; }
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            if (m_Items.Columns == 0 || m_Items.Rows == 0)
            {
                return;
            }
            int width = rcClient.Width / m_Items.Columns;
            int height = rcClient.Height / m_Items.Rows;
            for (int column = 0; column < m_Items.Columns; column++)
            {
                for (int row = 0; row < m_Items.Rows; row++)
                {
                    Rectangle rc = new Rectangle(column * width, row * height, width - 1, height - 1);
                    if (column == Column && row == Row)
                    {
                        using (Brush brush = new SolidBrush(m_Skin.SelectionColor))
                        {
                            e.Graphics.FillRectangle(brush, rc);
                        }
                    }
                    e.Graphics.DrawRectangle(GdiProxy.BlackPen, rc);
                    DrawText(e.Graphics, m_Items[column, row].Text, rc, ForeColor, StringAlignment.Center, StringAlignment.Center);
                }
            }
        }
    }
}
