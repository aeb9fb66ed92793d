// Stand-in for the maker's panel control library: the shortcut bar of four soft keys and the frame's
// title bar.
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>
    /// Shows the shortcuts of its menu in four 80-pixel slots, one for each soft key F1 to F4.
    /// </summary>
    public class TpuShortcutBar : TpuControlBase
    {
        #region nested types
        public class TpuShortcut
        {
            private readonly int m_ID;
            private readonly string m_Text;

            public TpuShortcut(int id, string text)
            {
                m_ID = id;
                m_Text = text;
            }

            public int ID { get { return m_ID; } }
            public string Text { get { return m_Text; } }
        }

        /// <summary>
        /// The shortcuts of one window; the index in Shortcuts is the slot, null leaves it empty.
        /// </summary>
        public class TpuShortcutMenu
        {
            private readonly List<TpuShortcut> m_Shortcuts = new List<TpuShortcut>();

            public bool Enabled { get; set; } = true;
            public bool Selected { get; set; }
            public bool Visible { get; set; } = true;
            public TpuShortcutBar TpuShortcutBar { get; set; }

            public List<TpuShortcut> Shortcuts
            {
                get { return m_Shortcuts; }
            }
        }
        #endregion

        #region member-variables
        private const int _SlotWidth = 80;
        private TpuShortcutMenu m_Menu;
        private IMenuUas m_MenuUas;
        #endregion

        public event EventHandler<TpuShortcutMenu, TpuShortcut> OnCommand;
        public event EventHandler<TpuShortcutMenu, TpuShortcut> OnUasNotGranted;

        public TpuShortcutMenu Menu
        {
            get { return m_Menu; }
            set { m_Menu = value; TpuInvalidate(); }
        }

        public void SetMenuUas(IMenuUas menuUas)
        {
            m_MenuUas = menuUas;
        }

        /// <summary>
        /// The shortcut a soft key stands for, while the bar and its menu are enabled and shown.
        /// </summary>
        private TpuShortcut GetShortcut(TpuKeyEventArgs key)
        {
            int slot = key.KeyData - enumKeys.F1;
            if (slot < 0 || slot > 3 || !Enabled || m_Menu == null || !m_Menu.Enabled || !m_Menu.Visible || slot >= m_Menu.Shortcuts.Count)
            {
                return null;
            }
            return m_Menu.Shortcuts[slot];
        }

        /// <summary>
        /// A soft key with a shortcut runs it, or reports it as not granted; the key is taken.
        /// </summary>
        public bool OnTpuKeyDown(TpuKeyEventArgs key)
        {
            TpuShortcut shortcut = GetShortcut(key);
            if (shortcut == null)
            {
                return false;
            }
            if (m_MenuUas != null && !m_MenuUas.IsGranted(shortcut))
            {
                if (OnUasNotGranted != null)
                {
                    OnUasNotGranted(m_Menu, shortcut);
                }
            }
            else if (OnCommand != null)
            {
                OnCommand(m_Menu, shortcut);
            }
            return true;
        }

        public bool OnTpuKeyChar(TpuKeyEventArgs key)
        {
            return GetShortcut(key) != null;
        }

        public bool OnTpuKeyUp(TpuKeyEventArgs key)
        {
            return GetShortcut(key) != null;
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            bool enabled = Enabled && m_Menu != null && m_Menu.Enabled;
            for (int slot = 0; slot < 4; slot++)
            {
                Rectangle rc = new Rectangle(slot * _SlotWidth, 0, _SlotWidth - 1, rcClient.Height - 1);
                e.Graphics.DrawRectangle(GdiProxy.BlackPen, rc);
                if (m_Menu != null && m_Menu.Visible && slot < m_Menu.Shortcuts.Count && m_Menu.Shortcuts[slot] != null)
                {
                    DrawText(e.Graphics, m_Menu.Shortcuts[slot].Text, rc, enabled ? ForeColor : Color.Gray, StringAlignment.Center, StringAlignment.Center);
                }
            }
        }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Controls.Internal
{
    /// <summary>
    /// The frame's title bar: the active window's image and name.
    /// </summary>
    public class TpuWndTitleBar : TpuControlBase
    {
        private Image m_Image;

        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; TpuInvalidate(); }
        }

        public TpuShortcutBar.TpuShortcutMenu Menu { get; set; }

        /// <summary>
        /// The desktop title bar takes nothing from its configuration node.
        /// </summary>
        public void Initialize(ITpuApplication application, XmlNode node)
        {
        }

        protected override void DoDrawGraphics(DrawEventArgs e, Rectangle rcClient)
        {
            Rectangle rc = rcClient;
            if (m_Image != null)
            {
                e.Graphics.DrawImage(m_Image, new Rectangle(2, 2, rc.Height - 4, rc.Height - 4));
                rc.X += rc.Height;
                rc.Width -= rc.Height;
            }
            DrawText(e.Graphics, Text, rc, ForeColor, StringAlignment.Near, StringAlignment.Center);
            e.Graphics.DrawLine(GdiProxy.BlackPen, 0, rcClient.Bottom - 1, rcClient.Right, rcClient.Bottom - 1);
        }
    }
}
