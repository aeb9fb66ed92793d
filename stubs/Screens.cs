// Stand-in for the maker's panel screen library: the window base class, the menu screen, keyboard
// hookups, and the user access system's restrictor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.TPU.Controls;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens
{
    /// <summary>
    /// Decides whether a screen may be used.
    /// </summary>
    public interface ITpuAccessibility
    {
        bool IsAccessible { get; }
    }

    /// <summary>
    /// A screen of the panel, shown between the title bar and the shortcut bar.
    /// </summary>
    public class TpuWindowBase : UserControl
    {
        #region member-variables
        protected ITpuApplication m_Application;
        protected Skin.Skin m_Skin = new Skin.Skin();
        private Image m_Image;
        private TpuWindowBase m_InternalWindow;
        private readonly List<ITpuAccessibility> m_lstAccessibility = new List<ITpuAccessibility>();
        #endregion

        #region events
        public event System.EventHandler<EventArgs<Image>> ImageChanged;
        public event EventHandler<TpuWindowBase, string> TpuWindowTitleChanged;
        #endregion

        #region properties
        public TpuShortcutBar.TpuShortcutMenu Menu { get; set; } = new TpuShortcutBar.TpuShortcutMenu();
        public bool Dismissable { get; set; } = true;
        public int PriorityLevel { get; set; }
        public bool InternalWindow { get; set; }
        public bool ShowingInternalWindow { get; set; }
        public TpuWindowBase TpuParentWindow { get; set; }
        #endregion

        #region virtuals
        public virtual bool Initialize(ITpuApplication application, XmlNode node)
        {
            m_Application = application;
            return true;
        }

        public virtual void SetSkin(Skin.Skin skin)
        {
            m_Skin = skin;
            BackColor = skin.BackColor;
            ForeColor = skin.ForeColor;
        }

        public virtual string GetWindowName()
        {
            return Text;
        }

        public virtual bool TpuKeyDown(TpuKeyEventArgs key)
        {
            return false;
        }

        public virtual bool TpuKeyChar(TpuKeyEventArgs key)
        {
            return false;
        }

        public virtual bool TpuKeyUp(TpuKeyEventArgs key)
        {
            return false;
        }

        public virtual bool TpuCanCloseWindow()
        {
            return true;
        }

        public virtual void OnTpuCommand(TpuShortcutBar.TpuShortcut shortcut)
        {
        }

        public virtual void OnUasNotGranted(TpuShortcutBar.TpuShortcut shortcut)
        {
        }

        /// <summary>
        /// The window is enabled only while every accessibility handler grants it.
        /// </summary>
        public virtual void Activate()
        {
            Enabled = m_lstAccessibility.TrueForAll(delegate(ITpuAccessibility o) { return o.IsAccessible; });
        }

        public virtual void Deactivate()
        {
        }

        public virtual void LoadResources()
        {
        }
        #endregion

        #region methods
        public Image GetImage()
        {
            return m_Image;
        }

        protected void SetImage(Image image)
        {
            m_Image = image;
            if (ImageChanged != null)
            {
                ImageChanged(this, new EventArgs<Image>(image));
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (TpuWindowTitleChanged != null)
            {
                TpuWindowTitleChanged(this, GetWindowName());
            }
        }

        public void AddAccessibilityHandler(ITpuAccessibility accessibility)
        {
            m_lstAccessibility.Add(accessibility);
        }

        /// <summary>
        /// The innermost internal window shown, else this window.
        /// </summary>
        public TpuWindowBase TpuGetActiveChildWindow()
        {
            if (ShowingInternalWindow && m_InternalWindow != null)
            {
                return m_InternalWindow.TpuGetActiveChildWindow();
            }
            return this;
        }

        /// <summary>
        /// Shows a window in this window's place until another window is activated.
        /// </summary>
        protected void ShowInternalWindow(TpuWindowBase window)
        {
            window.InternalWindow = true;
            window.TpuParentWindow = this;
            window.SetSkin(m_Skin);
            m_InternalWindow = window;
            ShowingInternalWindow = true;
            m_Application.ChildWindowChanged(this);
        }
        #endregion
    }

    public class TpuPopupBase : TpuWindowBase
    {
    }

    /// <summary>
    /// Sees the panel's keys before the shortcut bar and the active window; true takes the key.
    /// </summary>
    public class TpuKeyboardHookupBase
    {
        public virtual bool Initialize(ITpuApplication application, XmlNode node)
        {
            return true;
        }

        public virtual bool TpuKeyDown(TpuKeyEventArgs key)
        {
            return false;
        }

        public virtual bool TpuKeyChar(TpuKeyEventArgs key)
        {
            return false;
        }

        public virtual bool TpuKeyUp(TpuKeyEventArgs key)
        {
            return false;
        }
    }

    /// <summary>
    /// The menu: lists the application's screens by window name; Up and Down select, EnterOk
    /// activates the selected screen. The info text shows on the bottom line.
    /// </summary>
    public class TpuWndMain : TpuWindowBase
    {
        private const int _LineHeight = 20;
        private int m_Selected;
        private string m_InfoText = string.Empty;

        public TpuWndMain()
        {
            Text = "Menu";
            DoubleBuffered = true;
        }

        public string InfoText
        {
            get { return m_InfoText; }
            set { m_InfoText = value; Invalidate(); }
        }

        public override bool TpuKeyDown(TpuKeyEventArgs key)
        {
            switch (key.KeyData)
            {
                case enumKeys.Up:
                    m_Selected = Math.Max(0, m_Selected - 1);
                    break;
                case enumKeys.Down:
                    m_Selected = Math.Max(0, Math.Min(m_Application.Screens.Count - 1, m_Selected + 1));
                    break;
                case enumKeys.EnterOk:
                    return m_Application.ActivateScreen(m_Selected);
                default:
                    return false;
            }
            Invalidate();
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_Application == null)
            {
                return;
            }
            int rows = Math.Max(1, Height / _LineHeight - 1);
            int first = Math.Max(0, m_Selected - rows + 1);
            for (int i = first; i < m_Application.Screens.Count && i < first + rows; i++)
            {
                Rectangle rc = new Rectangle(0, (i - first) * _LineHeight, Width, _LineHeight);
                Color color = ForeColor;
                if (i == m_Selected)
                {
                    using (Brush brush = new SolidBrush(m_Skin.SelectionColor))
                    {
                        e.Graphics.FillRectangle(brush, rc);
                    }
                    color = BackColor;
                }
                TextRenderer.DrawText(e.Graphics, ((TpuWindowBase)m_Application.Screens[i]).GetWindowName(), Font, rc, color, TextFormatFlags.VerticalCenter);
            }
            TextRenderer.DrawText(e.Graphics, m_InfoText, Font, new Rectangle(0, Height - _LineHeight, Width, _LineHeight), ForeColor, TextFormatFlags.VerticalCenter);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase
{
    /// <summary>
    /// Stand-in for the user access system's restrictor of a screen to one grant. No user signs in
    /// here, so no grant is held and the screen is never accessible.
    /// </summary>
    public class AccessibilityRestrictorUAS : ITpuAccessibility
    {
        public AccessibilityRestrictorUAS(string grant)
        {
        }

        public bool IsAccessible
        {
            get { return false; }
        }
    }
}
