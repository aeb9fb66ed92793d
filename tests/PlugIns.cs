/*
 * Test doubles that the frame loads by type name from the XML configurations, such as
 * "TPU.Tests.ScreenA", or that tests create directly. They write down what the frame does with
 * them, in instance lists or in static fields, because instances created by the application can
 * only be reached through those fields. TestScreen records commands, refusals, keys and
 * deactivations and makes protected window operations public. The plug-in, preload, initializer
 * and hookup types record which application, thread or startup window they were given.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens;

namespace TPU.Tests
{
    /// <summary>
    /// A screen that records what the frame does with it; its shortcut 7 sits on the first soft key.
    /// </summary>
    public class TestScreen : TpuWindowBase
    {
        /// <summary>
        /// Entries are kept in the order they happened, and tests compare that order exactly.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public XmlNode Node;
        public bool CanClose = true;

        public TestScreen()
        {
            // Name and Text come from the runtime type, so ScreenA shows "ScreenA" in the title
            // bar and is counted under that name.
            Name = GetType().Name;
            Text = GetType().Name;
            // As the first shortcut, ID 7 sits on F1.
            Menu.Shortcuts.Add(new TpuShortcutBar.TpuShortcut(7, "Go"));
        }

        public override bool Initialize(ITpuApplication application, XmlNode node)
        {
            // Keeps the configuration node so tests can read its attributes, then lets the base
            // class go on initializing.
            Node = node;
            return base.Initialize(application, node);
        }

        public override void OnTpuCommand(TpuShortcutBar.TpuShortcut shortcut)
        {
            Calls.Add("command " + shortcut.ID);
        }

        public override void OnUasNotGranted(TpuShortcutBar.TpuShortcut shortcut)
        {
            Calls.Add("refused " + shortcut.ID);
        }

        public override bool TpuKeyDown(TpuKeyEventArgs key)
        {
            Calls.Add("down " + key);
            // Returning false leaves the key untaken, so the frame goes on handling it after it
            // has been recorded.
            return false;
        }

        public override void Deactivate()
        {
            Calls.Add("deactivate");
        }

        public override bool TpuCanCloseWindow()
        {
            return CanClose;
        }

        public void ShowInternal(TpuWindowBase window)
        {
            ShowInternalWindow(window);
        }

        public void ChangeImage(System.Drawing.Image image)
        {
            SetImage(image);
        }
    }

    public class ScreenA : TestScreen
    {
    }

    public class ScreenB : TestScreen
    {
    }

    public class RefusingScreen : TestScreen
    {
        /// <summary>
        /// Refuses initialization without calling the base, for tests where a screen fails to
        /// start.
        /// </summary>
        public override bool Initialize(ITpuApplication application, XmlNode node)
        {
            return false;
        }
    }

    /// <summary>
    /// A list box with "two" selected and a 2x2 grid with cell (0, 1) "c" selected.
    /// </summary>
    public class DumpScreen : TpuWindowBase
    {
        public readonly TpuGrid Grid = new TpuGrid();

        public DumpScreen()
        {
            TpuListBox list = new TpuListBox();
            list.Items.AddRange(new[] { "one", "two" });
            list.SelectedIndex = 1;
            // A 2 x 2 grid with the text "c" in cell [0, 1] and Row set to 1.
            Grid.Items = new TpuGrid.TpuGridItems(2, 2);
            Grid.Items[0, 1].Text = "c";
            Grid.Row = 1;
            Controls.Add(list);
            Controls.Add(Grid);
        }
    }

    public class MenuUas : IMenuUas
    {
        public bool Grant;

        public bool IsGranted(TpuShortcutBar.TpuShortcut shortcut)
        {
            return Grant;
        }
    }

    public class Preload
    {
        /// <summary>
        /// Holds the most recently constructed instance, so tests can reach one the application
        /// created.
        /// </summary>
        public static Preload Last;
        /// <summary>
        /// The field initializer runs on the constructing thread and records whether that was a
        /// thread-pool thread.
        /// </summary>
        public readonly bool OnThreadPool = Thread.CurrentThread.IsThreadPoolThread;

        public Preload()
        {
            Last = this;
        }
    }

    /// <summary>
    /// Reads the startup window's second line while it runs.
    /// </summary>
    public class Initializer : ITpuInizializer
    {
        public static ITpuStartup Startup;
        public static string SecondLine;

        public string Description
        {
            get { return "Test initializer"; }
        }

        public void Initialize(ITpuStartup startup)
        {
            Startup = startup;
            // Takes the startup window as a Form and finds lblMessage2 among its direct controls;
            // [0] throws if the label is missing.
            Control label = ((Form)startup).Controls.Find("lblMessage2", false)[0];
            // Waits 300 ms so the startup window can update its second line before it is read.
            Thread.Sleep(300);
            // Invoke reads Text on the thread that owns the label.
            SecondLine = (string)label.Invoke(new Func<string>(delegate() { return label.Text; }));
        }
    }

    public class DataPlugIn : ITpuPlugIn, IDisposable
    {
        public ITpuApplication Application;
        public bool Disposed;

        public void Initialize(ITpuApplication application)
        {
            Application = application;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// Records the keys it sees and takes Left.
    /// </summary>
    public class Hookup : TpuKeyboardHookupBase
    {
        /// <summary>
        /// Static and shared by all hookups, so entries from every instance pile up in one list.
        /// </summary>
        public static readonly List<string> Keys = new List<string>();

        public override bool TpuKeyDown(TpuKeyEventArgs key)
        {
            // The runtime type name tells entries of Hookup and RefusedHookup apart.
            Keys.Add(GetType().Name + " " + key);
            // Only Left is taken; every other key goes on to the rest of the frame.
            return key.KeyData == enumKeys.Left;
        }
    }

    public class RefusedHookup : Hookup
    {
        public override bool Initialize(ITpuApplication application, XmlNode node)
        {
            return false;
        }
    }

    /// <summary>
    /// Works both as a screen and as a plug-in; Last and PlugInApplication are set only when the
    /// plug-in Initialize runs.
    /// </summary>
    public class StartupScreen : TestScreen, ITpuPlugIn
    {
        public static StartupScreen Last;
        public ITpuApplication PlugInApplication;

        public void Initialize(ITpuApplication application)
        {
            PlugInApplication = application;
            Last = this;
        }
    }
}
