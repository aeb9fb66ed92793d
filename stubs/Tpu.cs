// Stand-in for the maker's panel framework library: the interfaces between the shell, its plug-ins
// and automation clients, the panel's keys and the skin.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Data;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Threading;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    public enum enumKeys
    {
        None,
        EnterOk,
        EnterEscape,
        TeachStartPanel,
        Up,
        Down,
        Left,
        Right,
        F1,
        F2,
        F3,
        F4
    }

    public enum enumIndicatorType
    {
        None,
        Information,
        Warning,
        Waiting
    }

    public enum enumIndicatorText
    {
        Loading,
        Saving,
        Connecting,
        PleaseWait
    }

    public class TpuKeyEventArgs : EventArgs
    {
        private enumKeys m_KeyData;

        public TpuKeyEventArgs(enumKeys keyData)
        {
            m_KeyData = keyData;
        }

        public enumKeys KeyData
        {
            get { return m_KeyData; }
            set { m_KeyData = value; }
        }

        public override string ToString()
        {
            return m_KeyData.ToString();
        }
    }

    public interface ITpuStartup
    {
        void Trace(string message);
        void Trace(string message, string message2);
        void SetProgress(int percentage);
        ITpuApplication TpuApplication { get; }
    }

    public interface ITpuPlugIn
    {
        void Initialize(ITpuApplication application);
    }

    public interface ITpuInizializer
    {
        string Description { get; }
        void Initialize(ITpuStartup startup);
    }

    public interface ITpuApplication
    {
        bool ScreenSave { get; set; }
        object Hardware { get; }
        DataManager DataManager { get; }
        Language Language { get; set; }
        ArrayList Screens { get; }
        WorkerThread WorkerThread { get; }
        TpuWindowBase ActiveScreen { get; }
        TpuWindowBase ActiveChildScreen { get; }
        IEnumerable DataObjects { get; }
        ITpuStartup TpuStartup { get; }

        bool TpuKeyPressed(enumKeys tpuKey);
        void TpuKeyChar(TpuKeyEventArgs tpuKey);
        void TpuKeyDown(TpuKeyEventArgs tpuKey);
        void TpuKeyUp(TpuKeyEventArgs tpuKey);
        bool ActivateScreen(int index);
        Resources.Resources LoadResources(object consumingObject);
        void ShowMenu();
        void ChildWindowChanged(object tpuWindow);
        T GetObject<T>(string type);
        T GetObject<T>(string type, string assembly);
        void TpuFinishWindow(TpuWindowBase tpuWindow);
        void TpuHideMessage();
        void TpuShowMessage(string message);
        void TpuShowMessage(string message, enumIndicatorType type);
        void TpuSetProgress(int progress);
        void TpuShowWaitingMessage(enumIndicatorText type);
        void TpuShow(TpuWindowBase tpuWindow);
        void TpuShow(TpuWindowBase tpuWindow, string xml);
        void SetShortcutMenu(TpuShortcutBar.TpuShortcutMenu menu);
        void UpdateShortcutMenu();
        void AddPlugIn(ITpuPlugIn iTpuPlugIn);
    }

    public interface ITpuAutomation
    {
        event Handler<TpuKeyEventArgs> OnTpuKeyDown;
        event Handler<TpuKeyEventArgs> OnTpuKeyChar;
        event Handler<TpuKeyEventArgs> OnTpuKeyUp;
        event Handler<string> OnScreenDumpXml;
        event Handler<TpuWindowBase> OnWindowActivated;
        event Handler<TpuPopupBase> OnPopupActivated;
        event Handler<Bitmap> OnScreenDump;

        void TpuKey(TpuKeyEventArgs key);
        void RequestScreenDumpXml();
        void RequestScreenDump();
        void SetInfoText(string text);
        IEnumerable<KeyValuePair<string, int>> GetKeyPressData();
        Bitmap GenerateScreenDump();
        void SetMenuUas(IMenuUas menuUas);
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Skin
{
    /// <summary>
    /// The colours the panel's controls paint with, read from a Skin element of Tpu.xml
    /// (Name, BackColor, ForeColor, SelectionColor as HTML colours).
    /// </summary>
    public class Skin
    {
        #region member-variables
        private string m_Name = "Default";
        private Color m_BackColor = Color.WhiteSmoke;
        private Color m_ForeColor = Color.Black;
        private Color m_SelectionColor = Color.SteelBlue;
        #endregion

        public Skin()
        {
        }

        public Skin(XmlElement xSkin)
        {
            m_Name = xSkin.GetAttribute("Name");
            m_BackColor = ReadColor(xSkin, "BackColor", m_BackColor);
            m_ForeColor = ReadColor(xSkin, "ForeColor", m_ForeColor);
            m_SelectionColor = ReadColor(xSkin, "SelectionColor", m_SelectionColor);
        }

        private static Color ReadColor(XmlElement xSkin, string name, Color color)
        {
            return xSkin.HasAttribute(name) ? ColorTranslator.FromHtml(xSkin.GetAttribute(name)) : color;
        }

        public string Name { get { return m_Name; } }
        public Color BackColor { get { return m_BackColor; } }
        public Color ForeColor { get { return m_ForeColor; } }
        public Color SelectionColor { get { return m_SelectionColor; } }
    }
}
