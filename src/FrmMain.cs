/*
 * Hosts the main form of the TPU application. It builds the user interface from Resources\Tpu.xml,
 * tracks which screen and child window are shown, and routes hardware key presses and shortcut
 * commands to them. The constructor first starts a startup log window on its own thread. It then
 * sets up resources, hardware and a backlight screen saver, and runs TpuInitialize, which creates
 * preloads, skins, initializers, data objects, the menu screen, screens, keyboard hookups and
 * startup handlers in that order. Window switching goes through TpuActivateWindow, which can queue
 * a request behind a non-dismissable window, and TpuChildWindowChanged, which swaps the docked
 * child control and rewires its events. Calls from other threads are marshalled with BeginInvoke,
 * and the ITpuAutomation members expose key events, window activations and bitmap or XML screen
 * dumps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.Reflection;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.Data;
using DRAVEVIO.Robotics.Paint.Logging;

using DRAVEVIO.Robotics.Paint.Threading;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using DRAVEVIO.Robotics.Paint.TPU.Hardware;
using DRAVEVIO.Robotics.Paint.Drawing;

namespace DRAVEVIO.Robotics.Paint.TPU
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    public class FrmMain : System.Windows.Forms.Form,
                           DRAVEVIO.Robotics.Paint.TPU.ITpuApplication,
                           DRAVEVIO.Robotics.Paint.TPU.ITpuAutomation
    {
        #region Constants
        /// <summary>
        /// _Border * 80 gives the 320-pixel width given to every screen and docked child, the same
        /// as the 320-pixel client width set in InitializeComponent.
        /// </summary>
        internal const int _Border = 4;
        /// <summary>
        /// Idle ticks before the display dims. The countdown starts at _ScreenSaveDelay2 and dims
        /// when it reaches _ScreenSaveDelay2 - _ScreenSaveDelay1 = 1800 - 120 = 1680, which is
        /// after 120 one-second ticks.
        /// </summary>
        private const int _ScreenSaveDelay1 = 120;
        /// <summary>
        /// Idle ticks before the backlight is switched off: the countdown reaches zero after 1800
        /// one-second ticks.
        /// </summary>
        private const int _ScreenSaveDelay2 = 1800;
        #endregion

        #region Fields
        /// <summary>
        /// Main screens created from /TPU/Screens. Whether an activated or finished window is in
        /// this list decides whether it becomes m_TpuLastMainWindow and whether finishing it
        /// returns to the menu.
        /// </summary>
        public ArrayList m_lstScreens;
        /// <summary>
        /// Fallback screen. EnterEscape, ShowMenu and TpuFinishWindow show it, ActiveScreen and
        /// ActiveChildScreen return it when nothing else is active, and it is never put into the
        /// activation queue.
        /// </summary>
        public TpuWindowBase m_ScreenMenu;
        protected AssemblyManager m_AssemblyManager;
        /// <summary>
        /// Top-level window last passed to TpuChildWindowChanged. The key, command and refusal
        /// handlers treat null here as nothing to dispatch to.
        /// </summary>
        protected TpuWindowBase m_TpuActiveWindow;
        /// <summary>
        /// Control actually docked between the title bar and the shortcut bar, taken from the
        /// active window's TpuGetActiveChildWindow. Its EnabledChanged, ImageChanged and title
        /// events are subscribed while it holds this slot.
        /// </summary>
        protected TpuWindowBase m_TpuActiveChild;
        /// <summary>
        /// Skin named by /TPU/Skins/ActiveSkin, or a default Skin when no entry matches. It is
        /// applied to the bars, to every screen and to each window passed to TpuShow.
        /// </summary>
        public Skin.Skin m_Skin;
        protected DRAVEVIO.Robotics.Paint.Resources.ResourceManager m_ResourceManager;
        protected DRAVEVIO.Robotics.Paint.Data.DataManager m_DataManager;
        private DRAVEVIO.Robotics.Paint.Threading.WorkerThread m_WorkerThread;
        /// <summary>
        /// Most recent window from m_lstScreens that was activated. Activating the menu clears it,
        /// and TpuFinishWindow uses it to return to that screen after a dialog.
        /// </summary>
        private TpuWindowBase m_TpuLastMainWindow;
        /// <summary>
        /// Windows waiting behind a non-dismissable child, at most five, served oldest first by
        /// TpuFinishWindow.
        /// </summary>
        private List<TpuWindowBase> m_lstActivationQueue;
        /// <summary>
        /// Keyboard hookups in file order; each sees a key before the shortcut bar and may consume
        /// it. It stays null if TpuInitialize stops before the hookup section, and the key handlers
        /// check for that.
        /// </summary>
        protected List<TpuKeyboardHookupBase> m_lstKeyboardHookups;
        private List<Skin.Skin> m_lstSkins;
        /// <summary>
        /// Screen-saver countdown in timer ticks. It drops by one per tick until it rests at -1,
        /// and every key or joystick event resets it to _ScreenSaveDelay2.
        /// </summary>
        private int m_ScreenSaveCount;
        /// <summary>
        /// Backlight level restored on wake, read from the display at startup and again just before
        /// dimming; 5 when no display can be queried.
        /// </summary>
        private int m_BackLight;
        private Hardware.PxTPU.Display m_Display;
        /// <summary>
        /// Set by a key down that only wakes the screen saver. It blocks the matching key char and
        /// is cleared by the next key up, so the whole press is swallowed.
        /// </summary>
        private bool bFilterKeyPress;
        /// <summary>
        /// Per-window shortcut command counts keyed as window name, a dot and command ID, filled by
        /// tpuShortcutBar_OnCommand.
        /// </summary>
        private Dictionary<string, int> _keypresses;
        /// <summary>
        /// Startup log window running on its own thread. It is non-null only while the constructor
        /// runs, then closed and cleared.
        /// </summary>
        private FrmLog m_frmLog;
        private bool bScreenSave;
        /// <summary>
        /// Signalled once InitializeHardware has created and initialized the hardware object; stays
        /// unsignalled if that fails.
        /// </summary>
        private ManualResetEvent m_eventHardware;
        private Hardware.Hardware _hardware;
        /// <summary>
        /// Data objects and plug-ins created at startup or passed to AddPlugIn, exposed through
        /// ITpuApplication.DataObjects.
        /// </summary>
        private ArrayList m_lstDataObjects;
        private System.Windows.Forms.Timer timerScreenSave;
        private TpuShortcutBar tpuShortcutBar;
        private TpuWndTitleBar tpuWndTitleBar;
        private TpuIndicator tpuIndicator;
        #endregion

        #region Delegates
        private delegate void TpuKeyEventHandler(TpuKeyEventArgs key);
        /// <summary>
        /// Signature used to marshal TpuShow calls, with their XML string, onto the form's thread.
        /// </summary>
        private delegate void TpuShowEventHandler(TpuWindowBase tpuWindow, string xml);
        #endregion

        /// <summary>
        /// Returns the startup log window, which is null once the constructor has finished.
        /// </summary>
        internal FrmLog FrmLog
        {
            get { return m_frmLog; }
        }

        #region Constructors
        /// <summary>
        /// The order of steps matters. The log window must exist before any Trace call, and the
        /// resource and data managers before InitializeHardware and TpuInitialize. The log window
        /// is closed only after TpuInitialize has used it for traces and progress.
        /// </summary>
        public FrmMain()
        {

            #region Set default config
            // Default backlight level, kept when no display can be queried.
            this.m_BackLight = 5;
            _keypresses = new Dictionary<string, int>();
            #endregion

            // Reading Handle forces the native window to be created, so InvokeRequired and
            // BeginInvoke work for calls arriving from other threads during startup.
            IntPtr p = this.Handle;
            m_frmLog = null;
            InitializeComponent();
            // The log window runs Application.Run on its own background thread, so it has a
            // message loop of its own while this thread builds the rest of the user interface.
            System.Threading.Thread oThread = new System.Threading.Thread(new System.Threading.ThreadStart(_LogWindow));
            oThread.IsBackground = true;
            oThread.Start();

            // Polls every 20 ms until _LogWindow publishes the form; the Trace calls below need
            // the field to be set.
            while (m_frmLog == null)
            {
                System.Threading.Thread.Sleep(20);
            }
            m_frmLog.Trace("Starting TPU");
            // The indicator is given this form as its ITpuApplication.
            tpuIndicator.m_iTpuApplication = this;


            #region Start worker thread
            try
            {
                m_WorkerThread = new WorkerThread();
                m_WorkerThread.EventOnDifferentThread = false;
                m_WorkerThread.Start();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            #endregion

            Log.Msg(Log.Severity.DebugInfo, "TPU.FrmMain::FrmMain()");
            m_eventHardware = new ManualResetEvent(false);
            m_lstActivationQueue = new List<TpuWindowBase>();
            m_lstDataObjects = new ArrayList();
            // On Windows CE the form is borderless, maximized and topmost. On other platforms it
            // keeps the 320x240 client size set in InitializeComponent.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                this.TopMost = true;
            }

            #region Initialize languages

            m_frmLog.Trace("Loading languages");
            m_ResourceManager = ResourceManager.Instance;
            m_ResourceManager.AddResourceSource(new DefaultResourceSource());
            IList<Language> lst = m_ResourceManager.Languages;
            // The first listed language becomes current and resources are reloaded for it. With no
            // languages, the resource manager keeps whatever it had.
            if (lst.Count > 0)
            {
                m_ResourceManager.Language = lst[0];
                m_ResourceManager.ReloadResources();
            }
            #endregion

            m_DataManager = new DataManager();
            m_frmLog.Trace("Initializing hardware");
            InitializeHardware();


            // Backlight control and joystick wake-up are set up only when the PxTPU hardware was
            // loaded. The backlight part additionally needs its Display to be a PxTPU display.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                Hardware.PxTPU.Hardware pxHardware = ((ITpuApplication)this).Hardware as Hardware.PxTPU.Hardware;
                if (pxHardware != null)
                {
                    m_Display = _hardware.Display as Hardware.PxTPU.Display;
                    if (m_Display != null)
                    {
                        m_BackLight = m_Display.GetBackLight();
                        // The countdown gets its start value only here. Elsewhere it starts at 0,
                        // so the first tick logs 'Sleeping' with no display to switch off, and the
                        // counter then rests at -1 until input arrives.
                        m_ScreenSaveCount = _ScreenSaveDelay2;
                    }
                    // Joystick movement counts as user input and resets the screen saver.
                    _hardware.Joystick.JoystickEvent += new Handler<Hardware.Joystick.Joystick, Hardware.Joystick.JoystickEventType>(Joystick_JoystickEvent);
                }
            }

            // The timer interval is 1000 ms, so each screen-saver count is one second.
            timerScreenSave.Enabled = true;
            TpuInitialize();

            // Close is posted to the log window's own thread, which then returns from
            // Application.Run. Clearing the field makes TpuStartup and FrmLog return null from now
            // on.
            m_frmLog.BeginInvoke(new Handler(m_frmLog.Close));
            m_frmLog = null;
        }


        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Called for every key and joystick event. A count below 1680 means the dim step has
        /// already run: after 200 idle ticks the count is 1600, so the backlight goes back to
        /// m_BackLight and ScreenSave is cleared. In every case the countdown restarts at 1800.
        /// </summary>
        void TickUserInteraction()
        {
            try
            {
                if (m_ScreenSaveCount < _ScreenSaveDelay2 - _ScreenSaveDelay1)
                {
                    Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::TickUserInteraction(): Waking up");
                    if (m_Display != null)
                    {
                        m_Display.SetBackLight(m_BackLight);
                    }
                    ((ITpuApplication)this).ScreenSave = false;
                    Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::TickUserInteraction(): Waking up, ScreenSave = false");
                }
                m_ScreenSaveCount = _ScreenSaveDelay2;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Joystick input only resets the screen saver; it is not routed to any window.
        /// </summary>
        void Joystick_JoystickEvent(Hardware.Joystick.Joystick sender, Hardware.Joystick.JoystickEventType value)
        {
            try
            {
                TickUserInteraction();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Thread body for the startup log window. Application.Run blocks here until the
        /// constructor posts Close to the form.
        /// </summary>
        private void _LogWindow()
        {
            // The handle is created before the window is published: Trace posts with BeginInvoke.
            FrmLog frmLog = new FrmLog();
            IntPtr p = frmLog.Handle;
            frmLog.TpuApplication = this;
            m_frmLog = frmLog;
            Application.Run(frmLog);
        }

        /// <summary>
        /// Mirrors the docked child's Enabled state on the shortcut bar, so its commands are
        /// unavailable while the child is disabled. With no docked child the bar is re-enabled.
        /// </summary>
        private void tpuActiveChildWindow_EnabledChanged(object sender, EventArgs e)
        {
            if (null == this.m_TpuActiveChild)
            {
                this.tpuShortcutBar.Enabled = true;
                this.tpuShortcutBar.Invalidate();
                return;
            }
            this.tpuShortcutBar.Enabled = this.m_TpuActiveChild.Enabled;
            this.tpuShortcutBar.Invalidate();

        }

        /// <summary>
        /// Marshals to the form thread, then offers the key in a fixed order: automation listeners,
        /// which never consume it, then each keyboard hookup until one returns true, then the
        /// shortcut bar, then the docked child's innermost active window. The key char of a press
        /// swallowed by the screen saver is dropped.
        /// </summary>
        public void TpuKeyChar(TpuKeyEventArgs key)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new TpuKeyEventHandler(TpuKeyChar), new object[] { key });
                return;
            }
            try
            {
                if (this.bFilterKeyPress)
                {
                    return;
                }
                try
                {
                    // Automation listeners see every key that is not filtered. An exception from a
                    // listener is logged and dispatch continues.
                    if (this.m_OnTpuKeyChar != null)
                    {
                        m_OnTpuKeyChar(key);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                if (m_lstKeyboardHookups != null)
                {
                    // The first hookup that returns true consumes the key, so later hookups, the
                    // shortcut bar and the window never see it.
                    foreach (TpuKeyboardHookupBase o in m_lstKeyboardHookups)
                    {
                        if (o.TpuKeyChar(key))
                        {
                            return;
                        }
                    }
                }



                if (this.tpuShortcutBar.OnTpuKeyChar(key))
                {
                    return;
                }
                if (null == this.m_TpuActiveWindow)
                {
                    return;
                }

                // The key goes to the innermost active window of the docked child, not to the
                // top-level window.
                TpuWindowBase window = this.m_TpuActiveChild.TpuGetActiveChildWindow();
                if (null == window)
                {
                    return;
                }
                if (window.TpuKeyChar(key))
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Same dispatch chain as TpuKeyChar, preceded by the screen-saver check. If no receiver
        /// consumes the key, EnterEscape and TeachStartPanel get default handling at the end.
        /// </summary>
        public void TpuKeyDown(TpuKeyEventArgs key)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new TpuKeyEventHandler(TpuKeyDown), new object[] { key });
                return;
            }
            try
            {
                // While dimmed, any key other than EnterOk only wakes the display. A cursor key
                // sets the filter, TickUserInteraction restores the backlight, and the rest of
                // that press is dropped. EnterOk wakes the display and is still dispatched.
                if (((ITpuApplication)this).ScreenSave && key.KeyData != enumKeys.EnterOk)
                {
                    Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::TpuKeyDown(...): Filtering key ='" + key.ToString() + "'");
                    bFilterKeyPress = true;
                }
                // Runs before the filter check, so even a swallowed key resets the countdown.
                TickUserInteraction();

                if (bFilterKeyPress)
                {
                    return;
                }
                try
                {
                    if (this.m_OnTpuKeyDown != null)
                    {
                        m_OnTpuKeyDown(key);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                if (m_lstKeyboardHookups != null)
                {
                    foreach (TpuKeyboardHookupBase o in m_lstKeyboardHookups)
                    {
                        if (o.TpuKeyDown(key))
                        {
                            return;
                        }
                    }
                }

                if (this.tpuShortcutBar.OnTpuKeyDown(key))
                {
                    return;
                }

                if (null == this.m_TpuActiveWindow)
                {
                    return;
                }
                TpuWindowBase window = this.m_TpuActiveChild.TpuGetActiveChildWindow();
                if (null == window)
                {
                    return;
                }
                if (window.TpuKeyDown(key))
                {
                    return;
                }
                // An unconsumed EnterEscape or TeachStartPanel returns to the menu, but only if
                // the window agrees through TpuCanCloseWindow. Keys arriving through
                // ITpuApplication already have TeachStartPanel rewritten to EnterEscape, so the
                // TeachStartPanel case is reached only through direct or automation calls.
                switch (key.KeyData)
                {
                    case enumKeys.EnterEscape:
                        {
                            if (this.TpuCanCloseWindow(window))
                            {
                                this.TpuActivateWindow(this.m_ScreenMenu);
                            }
                        }
                        break;
                    case enumKeys.TeachStartPanel:
                        {

                            if (this.TpuCanCloseWindow(window))
                            {
                                this.TpuActivateWindow(this.m_ScreenMenu);
                            }

                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// A null window counts as closable, and so does a window whose own check throws. The
        /// exception is logged and does not keep the window open.
        /// </summary>
        private bool TpuCanCloseWindow(TpuWindowBase window)
        {
            if (null == window)
            {
                return true;
            }
            try
            {
                return window.TpuCanCloseWindow();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            return true;
        }

        /// <summary>
        /// Ends a key press. If the press was swallowed by the screen saver, the filter is cleared
        /// here and this key up is dropped too; otherwise the same chain as TpuKeyChar runs.
        /// </summary>
        public void TpuKeyUp(TpuKeyEventArgs key)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new TpuKeyEventHandler(TpuKeyUp), new object[] { key });
                return;
            }
            try
            {
                TickUserInteraction();
                if (this.bFilterKeyPress)
                {
                    this.bFilterKeyPress = false;
                    return;
                }
                try
                {
                    if (this.m_OnTpuKeyUp != null)
                    {
                        m_OnTpuKeyUp(key);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                if (m_lstKeyboardHookups != null)
                {
                    foreach (TpuKeyboardHookupBase o in m_lstKeyboardHookups)
                    {
                        if (o.TpuKeyUp(key))
                        {
                            return;
                        }
                    }
                }


                if (this.tpuShortcutBar.OnTpuKeyUp(key))
                {
                    return;
                }

                if (null == this.m_TpuActiveWindow)
                {
                    return;
                }

                TpuWindowBase window = this.m_TpuActiveChild.TpuGetActiveChildWindow();
                if (null == window)
                {
                    return;
                }
                if (window.TpuKeyUp(key))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion Private methods
        #region Public properties
        /// <summary>
        /// Set when the display dims and cleared on wake; TpuKeyDown reads it to decide whether a
        /// key only wakes the screen.
        /// </summary>
        bool ITpuApplication.ScreenSave
        {
            set { this.bScreenSave = value; }
            get { return this.bScreenSave; }
        }
        #endregion Public properties
        #region Public methods

        /// <summary>
        /// Asks the hardware keyboard whether the key is held right now, so it depends on
        /// InitializeHardware having produced a hardware object.
        /// </summary>
        bool ITpuApplication.TpuKeyPressed(enumKeys tpuKey)
        {
            return _hardware.Keyboard.IsKeypressed(tpuKey);
        }

        /// <summary>
        /// Entry point for other components. TeachStartPanel is rewritten to EnterEscape on the
        /// passed args object itself before dispatch, so the caller's object changes as well.
        /// </summary>
        void ITpuApplication.TpuKeyChar(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (tpuKey.KeyData == enumKeys.TeachStartPanel)
                {
                    tpuKey.KeyData = enumKeys.EnterEscape;
                }
                TpuKeyChar(tpuKey);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Same remapping as for key char, so the down, char and up of one press carry the same
        /// KeyData.
        /// </summary>
        void ITpuApplication.TpuKeyDown(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (tpuKey.KeyData == enumKeys.TeachStartPanel)
                {
                    tpuKey.KeyData = enumKeys.EnterEscape;
                }
                TpuKeyDown(tpuKey);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        void ITpuApplication.TpuKeyUp(TpuKeyEventArgs tpuKey)
        {
            try
            {
                if (tpuKey.KeyData == enumKeys.TeachStartPanel)
                {
                    tpuKey.KeyData = enumKeys.EnterEscape;
                }
                TpuKeyUp(tpuKey);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Picks the hardware implementation by platform: the PxTPU type on Windows CE, the Win32
        /// type elsewhere. It is created by name through the data manager and initialized with this
        /// form. If creation returns null, _hardware stays null and m_eventHardware is never set.
        /// </summary>
        private void InitializeHardware()
        {
            try
            {
                Log.Msg(Log.Severity.DebugInfo, "Initializing Hardware...");
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    _hardware = m_DataManager.GetObject<Hardware.Hardware>("DRAVEVIO.Robotics.Paint.TPU.Hardware.PxTPU.Hardware");
                }
                else
                {
                    _hardware = m_DataManager.GetObject<Hardware.Hardware>("DRAVEVIO.Robotics.Paint.TPU.Hardware.Win32.Hardware");
                }
                if (_hardware == null)
                {
                    Log.Msg(Log.Severity.Error, "Error initializing Hardware (m_Hardware==null)");
                    return;
                }
                _hardware.Initialize(this);
                Log.Msg(Log.Severity.DebugInfo, "Initializing Hardware... done");
                m_eventHardware.Set();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #region ITpuApplication Members

        /// <summary>
        /// Returned as object; callers cast it to the platform implementation, as the constructor
        /// does for PxTPU.
        /// </summary>
        object ITpuApplication.Hardware
        {
            get { return this._hardware; }
        }

        DRAVEVIO.Robotics.Paint.Data.DataManager ITpuApplication.DataManager
        {
            get { return this.m_DataManager; }
        }

        /// <summary>
        /// Without a resource manager, the setter does nothing and the getter returns null. An
        /// exception from changing the language is logged, not thrown.
        /// </summary>
        DRAVEVIO.Robotics.Paint.Resources.Language ITpuApplication.Language
        {
            set
            {
                try
                {
                    if (this.m_ResourceManager == null)
                    {
                        return;
                    }
                    this.m_ResourceManager.Language = value;

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            get
            {
                if (this.m_ResourceManager == null)
                {
                    return null;
                }
                return this.m_ResourceManager.Language;
            }
        }
        /// <summary>
        /// Pushes the resource manager's font onto the menu, every screen and the three bars, and
        /// refreshes the shortcut menu from the active screen. All of this is skipped when no font
        /// is set. The title text of the active window is refreshed either way.
        /// </summary>
        private void ApplyResources()
        {
            try
            {
                if (this.m_ResourceManager.Font != null)
                {
                    if (null != this.m_ScreenMenu)
                    {
                        this.m_ScreenMenu.Font = this.m_ResourceManager.Font;
                    }
                    foreach (TpuWindowBase o in this.m_lstScreens)
                    {
                        o.Font = this.m_ResourceManager.Font;
                    }
                    this.tpuShortcutBar.Font = this.m_ResourceManager.Font;
                    this.tpuWndTitleBar.Font = this.m_ResourceManager.Font;
                    this.tpuIndicator.Font = this.m_ResourceManager.Font;

                    if (null != ((ITpuApplication)this).ActiveScreen)
                    {
                        this.tpuShortcutBar.Menu = ((ITpuApplication)this).ActiveScreen.Menu;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            if (null != this.m_TpuActiveWindow)
            {
                this.tpuWndTitleBar.Text = this.m_TpuActiveWindow.GetWindowName();
            }
        }


        /// <summary>
        /// Marshals to the form thread. The given menu is shown as it is, whichever window it
        /// belongs to.
        /// </summary>
        public void SetShortcutMenu(TpuShortcutBar.TpuShortcutMenu menu)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler<TpuShortcutBar.TpuShortcutMenu>(SetShortcutMenu), new object[] { menu });
                    return;
                }

                this.tpuShortcutBar.Menu = menu;
                this.tpuShortcutBar.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        /// <summary>
        /// The docked child's menu takes priority. Only with no docked child is the active screen's
        /// menu used, which is the menu screen's when nothing is active.
        /// </summary>
        public void UpdateShortcutMenu()
        {
            try
            {
                if (null != this.tpuShortcutBar)
                {
                    if (InvokeRequired)
                    {
                        BeginInvoke(new Handler(this.UpdateShortcutMenu));
                        return;
                    }

                    TpuWindowBase tpuWindow = ((ITpuApplication)this).ActiveScreen;

                    if (null != m_TpuActiveChild)
                    {
                        this.tpuShortcutBar.Menu = m_TpuActiveChild.Menu;
                        return;
                    }
                    else if (null != tpuWindow)
                    {
                        this.tpuShortcutBar.Menu = tpuWindow.Menu;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        ArrayList ITpuApplication.Screens
        {
            get
            {
                return this.m_lstScreens;
            }
        }


        /// <summary>
        /// Index into m_lstScreens; an index at or past the end returns false. Otherwise the result
        /// comes from TpuActivateWindow, which is also false when the request was only queued.
        /// </summary>
        bool ITpuApplication.ActivateScreen(int index)
        {
            if (this.m_lstScreens.Count <= index)
            {
                return false;
            }
            return this.TpuActivateWindow((TpuWindowBase)this.m_lstScreens[index]);
        }

        /// <summary>
        /// Returns null when the resource manager is missing.
        /// </summary>
        DRAVEVIO.Robotics.Paint.Resources.Resources ITpuApplication.LoadResources(object consumingObject)
        {
            if (this.m_ResourceManager == null)
            {
                return null;
            }
            return this.m_ResourceManager.LoadResources(consumingObject);
        }

        void ITpuApplication.ShowMenu()
        {
            this.TpuActivateWindow(this.m_ScreenMenu);
        }

        /// <summary>
        /// Ignores null and anything that is not a TpuWindowBase. Otherwise it re-docks that
        /// window's current active child directly, without the queue and priority checks of
        /// TpuActivateWindow.
        /// </summary>
        void ITpuApplication.ChildWindowChanged(object tpuWindow)
        {
            if (tpuWindow == null)
            {
                return;
            }

            if ((tpuWindow is TpuWindowBase) == false)
            {
                Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::ITpuApplication.ChildWindowChanged(): tpuWindow is not a TpuWindowBase type");
                return;
            }
            this.TpuChildWindowChanged((TpuWindowBase)tpuWindow);
        }

        T ITpuApplication.GetObject<T>(string type)
        {
            return this.m_DataManager.GetObject<T>(type);
        }

        T ITpuApplication.GetObject<T>(string type, string assembly)
        {
            return m_DataManager.GetObject<T>(type, assembly);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        DRAVEVIO.Robotics.Paint.Threading.WorkerThread ITpuApplication.WorkerThread
        {
            get
            {
                return this.m_WorkerThread;
            }
        }

        /// <summary>
        /// Falls back to the menu screen when no window is active, so callers get a non-null window
        /// once the menu exists.
        /// </summary>
        TpuWindowBase ITpuApplication.ActiveScreen
        {
            get
            {
                if (null != this.m_TpuActiveWindow)
                {
                    return this.m_TpuActiveWindow;
                }
                return this.m_ScreenMenu;
            }
        }

        TpuWindowBase ITpuApplication.ActiveChildScreen
        {
            get
            {
                if (null != this.m_TpuActiveChild)
                {
                    return this.m_TpuActiveChild;
                }
                return this.m_ScreenMenu;
            }
        }

        /// <summary>
        /// Decides what follows when a window finishes. A queued window wins: with queue [A, B], A
        /// is removed and shown while B waits. With an empty queue, the menu is shown if the
        /// finished window is a main screen, is the last main window itself, or no last main window
        /// exists. Finishing any other window, such as a dialog over a main screen, returns to the
        /// last main window.
        /// </summary>
        void ITpuApplication.TpuFinishWindow(TpuWindowBase tpuWindow)
        {
            if (this.m_lstActivationQueue.Count > 0)
            {
                TpuWindowBase newWindow = this.m_lstActivationQueue[0];
                this.m_lstActivationQueue.Remove(newWindow);
                this.TpuShow(newWindow);
                return;
            }
            else if (-1 != this.m_lstScreens.IndexOf(tpuWindow) || null == this.m_TpuLastMainWindow || this.m_TpuLastMainWindow == tpuWindow)
            {
                // default to menu screen
                ((ITpuApplication)this).ShowMenu();
                return;
            }

            // activate last non dismissable window
            if (this.m_TpuLastMainWindow != null)
            {
                this.TpuShow(this.m_TpuLastMainWindow);
                return;
            }

            // default to menu screen
            this.TpuShow(this.m_ScreenMenu);
        }

        System.Collections.IEnumerable ITpuApplication.DataObjects
        {
            get { return this.m_lstDataObjects; }
        }


        /// <summary>
        /// Non-null only during construction, while the startup log window exists.
        /// </summary>
        ITpuStartup ITpuApplication.TpuStartup
        {
            get
            {
                return this.m_frmLog;
            }
        }


        #endregion ITpuApplication Members
        #region Protected methods
        /// <summary>
        /// Folder of the executing assembly's manifest module; TpuInitialize appends
        /// \Resources\Tpu.xml to it.
        /// </summary>
        protected string GetApplicationFolder()
        {
            string sApplication = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
            sApplication = Path.GetDirectoryName(sApplication);
            return sApplication;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Swaps the docked child. It unsubscribes from the old child and cancels pending worker
        /// jobs, resolves the new window's innermost active child, then shows it, subscribes to its
        /// events and assigns its menu. Finally it lays the child out between the title and
        /// shortcut bars. A window with no active child sends the user to the menu instead.
        /// </summary>
        private void TpuChildWindowChanged(TpuWindowBase tpuWindow)
        {
            try
            {
                try
                {
                    if (this.m_TpuActiveChild != null)
                    {
                        this.m_TpuActiveChild.EnabledChanged -= new EventHandler(tpuActiveChildWindow_EnabledChanged);
                        this.m_TpuActiveChild.ImageChanged -= new System.EventHandler<EventArgs<Image>>(m_TpuActiveChild_ImageChanged);
                        this.m_TpuActiveChild.TpuWindowTitleChanged -= new EventHandler<TpuWindowBase, string>(m_TpuActiveChild_TpuWindowTitleChanged);
                        // Pending worker-thread jobs are cancelled whenever a docked child is
                        // replaced; errors while detaching are ignored.
                        this.m_WorkerThread.CancelAll();
                    }
                }
                catch
                {
                }

                TpuWindowBase tpuActiveChildWindow = tpuWindow.TpuGetActiveChildWindow();
                if (null == tpuActiveChildWindow)
                {
                    ((ITpuApplication)this).ShowMenu();
                    return;
                }
                this.tpuWndTitleBar.Text = tpuActiveChildWindow.GetWindowName();
                try
                {
                    tpuWndTitleBar.Image = tpuActiveChildWindow.GetImage();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                try
                {
                    tpuActiveChildWindow.SendToBack();
                    tpuActiveChildWindow.Show();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    tpuActiveChildWindow.EnabledChanged += new EventHandler(tpuActiveChildWindow_EnabledChanged);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    tpuActiveChildWindow.ImageChanged += new System.EventHandler<EventArgs<Image>>(m_TpuActiveChild_ImageChanged);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    tpuActiveChildWindow.TpuWindowTitleChanged += new EventHandler<TpuWindowBase, string>(m_TpuActiveChild_TpuWindowTitleChanged);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                try
                {
                    // Activate is skipped while the child is showing an internal window.
                    if (tpuActiveChildWindow.ShowingInternalWindow == false)
                    {
                        tpuActiveChildWindow.Activate();
                    }

                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                this.tpuShortcutBar.Menu = tpuActiveChildWindow.Menu;
                if (tpuActiveChildWindow.Menu == null)
                {
                    Log.Msg(Log.Severity.Error, this.GetType().ToString() + "::TpuChildWindowChanged(...): No menu for " + tpuActiveChildWindow.GetType().ToString());
                }
                else
                {
                    tpuActiveChildWindow.Menu.TpuShortcutBar = this.tpuShortcutBar;
                }

                // The new child is added before the old one is removed, and added again
                // afterwards. When old and new are the same control, Remove takes it out and the
                // second Add puts it back.
                this.Controls.Add(tpuActiveChildWindow);

                if (this.m_TpuActiveChild != null)
                {
                    this.Controls.Remove(this.m_TpuActiveChild);
                    this.m_TpuActiveChild = null;
                }
                this.m_TpuActiveWindow = tpuWindow;
                this.m_TpuActiveChild = tpuActiveChildWindow;
                // Geometry comes from the bars. With the layout from InitializeComponent the title
                // bar ends at 24 and the shortcut bar starts at 216, so the child gets top 24,
                // height 192 and width 4 * 80 = 320.
                this.m_TpuActiveChild.Top = this.tpuWndTitleBar.Bottom;
                this.m_TpuActiveChild.Height = this.tpuShortcutBar.Top - this.tpuWndTitleBar.Bottom;
                this.m_TpuActiveChild.Left = 0;
                this.m_TpuActiveChild.Width = FrmMain._Border * 80;
                this.Controls.Add(this.m_TpuActiveChild);
                // Z-order puts the child above the other windows, the indicator above the child
                // and the shortcut bar on top, so messages and the bar stay visible.
                this.m_TpuActiveChild.BringToFront();
                this.tpuIndicator.BringToFront();
                this.tpuShortcutBar.BringToFront();
                // The shortcut bar takes the child's Enabled state right away; later changes
                // arrive through tpuActiveChildWindow_EnabledChanged.
                this.tpuShortcutBar.Enabled = this.m_TpuActiveChild.Enabled;
                try
                {
                    if (this.m_OnWindowActivated != null)
                    {
                        // Listeners receive the top-level window passed in, not the child that was
                        // docked.
                        this.m_OnWindowActivated(tpuWindow);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Keeps the title bar text in step with the docked child's title.
        /// </summary>
        private void m_TpuActiveChild_TpuWindowTitleChanged(TpuWindowBase sender, string value)
        {
            try
            {
                this.tpuWndTitleBar.Text = value;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Keeps the title bar image in step with the docked child's image.
        /// </summary>
        private void m_TpuActiveChild_ImageChanged(object sender, EventArgs<Image> e)
        {
            try
            {
                tpuWndTitleBar.Image = e.Value;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Returns false for null or for a request that had to be queued. Returns true when the
        /// window was already active or has now been switched to.
        /// </summary>
        protected bool TpuActivateWindow(TpuWindowBase tpuWindow)
        {
            if (null == tpuWindow)
            {
                return false;
            }
            if (this.m_TpuActiveWindow == tpuWindow)
            {
                return true;
            }
            // Forces the window's native handle before it is queued or docked.
            IntPtr p = tpuWindow.Handle;
            // A non-dismissable docked child blocks replacement. The request is queued when the
            // new window is dismissable or its PriorityLevel is not higher: with the current level
            // at 2 and a new level of 2, the window is queued and false is returned. A
            // non-dismissable window at level 3 instead queues the current child and takes over.
            if ((null != this.m_TpuActiveChild) && (false == this.m_TpuActiveChild.Dismissable))
            {
                if (tpuWindow.Dismissable || this.m_TpuActiveChild.PriorityLevel >= tpuWindow.PriorityLevel)
                {
                    // add new window to queue
                    if (-1 == this.m_lstActivationQueue.IndexOf(tpuWindow) &&
                        this.m_lstActivationQueue.Count < 5 &&
                        tpuWindow != this.m_ScreenMenu)
                    {
                        // Duplicates, the menu screen and requests beyond five queued windows are
                        // not added, but false is still returned.
                        this.m_lstActivationQueue.Add(tpuWindow);
                    }
                    return false;
                }
                // Add current window
                if (-1 == this.m_lstActivationQueue.IndexOf(this.m_TpuActiveChild) &&
                    this.m_lstActivationQueue.Count < 5 &&
                    this.m_TpuActiveChild != this.m_ScreenMenu)
                {
                    // The displaced child is queued, so TpuFinishWindow brings it back once the
                    // higher-priority window finishes.
                    this.m_lstActivationQueue.Add(this.m_TpuActiveChild);
                }
                // Fall through
            }

            // Deactivate all internal windows making us available
            try
            {

                // Walks up from the active child through windows flagged InternalWindow,
                // deactivating each and clearing its flag. It then deactivates the first
                // non-internal parent and clears its ShowingInternalWindow. If the walk runs out
                // of parents, the active child itself takes that role.
                if (this.m_TpuActiveWindow != null)
                {
                    TpuWindowBase tpuParentWindow = this.m_TpuActiveWindow.TpuGetActiveChildWindow();
                    while (null != tpuParentWindow && tpuParentWindow.InternalWindow == true)
                    {
                        tpuParentWindow.Deactivate();
                        tpuParentWindow.InternalWindow = false;
                        tpuParentWindow = tpuParentWindow.TpuParentWindow;
                    }
                    if (null == tpuParentWindow)
                    {
                        tpuParentWindow = this.m_TpuActiveWindow.TpuGetActiveChildWindow();
                    }
                    tpuParentWindow.ShowingInternalWindow = false;
                    tpuParentWindow.Deactivate();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            if (null != tpuWindow && null != tpuWindow.Name && tpuWindow.Name.Length > 0)
            {
                Log.Msg(Log.Severity.DebugInfo, "FrmMain::TpuActivateWindow(...): Activate window " + tpuWindow.Name);
            }

            this.TpuChildWindowChanged(tpuWindow);

            // Only main screens are remembered as the window to return to. Activating the menu
            // forgets it, and other windows leave it unchanged.
            if (-1 != this.m_lstScreens.IndexOf(tpuWindow))
            {
                this.m_TpuLastMainWindow = tpuWindow;
            }
            else if (tpuWindow == this.m_ScreenMenu)
            {
                this.m_TpuLastMainWindow = null;
            }
            return true;
        }


        /// <summary>
        /// Builds the user interface from Tpu.xml in a fixed order, each section catching its own
        /// errors so a bad entry is logged and skipped. Returns false only if the file cannot be
        /// loaded or the menu and screens section fails; hookups and startup handlers are then
        /// never created. It writes to m_frmLog throughout, so the log window must still be alive.
        /// </summary>
        bool TpuInitialize()
        {


            this.m_AssemblyManager = new AssemblyManager();
            m_lstScreens = new ArrayList();

            #region Load Xml file
            XmlDocument xDocument = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xDocument.XmlResolver = null;
            try
            {

                xDocument.Load(GetApplicationFolder() + @"\Resources\Tpu.xml");

            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
            #endregion

            #region Create and initialize all preloads
            m_frmLog.Trace("Executing preloads");
            try
            {
                // Each Preload with a Type is created on the thread pool and not awaited, and its
                // result is discarded. The rest of startup continues alongside these creations.
                XmlNodeList xNodes = xDocument.SelectNodes("/TPU/Preloads/Preload");
                foreach (XmlElement o in xNodes)
                {
                    if (!o.HasAttribute("Type"))
                    {
                        continue;
                    }
                    // Copied into a local on each pass, so each queued delegate reads its own
                    // element.
                    XmlElement xPreload = o;
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        try
                        {
                            this.m_DataManager.GetObject(xPreload.GetAttribute("Type"));
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            #endregion

            #region Initialize skins
            try
            {
                this.m_lstSkins = new List<Skin.Skin>();

                // A missing ActiveSkin node throws here, leaving the list empty and falling
                // through to the default skin below. When several skins share the active name, the
                // last one wins.
                string sSkin = xDocument.SelectSingleNode("/TPU/Skins/ActiveSkin").Attributes["ref"].Value;

                foreach (XmlNode oSkin in xDocument.SelectNodes("/TPU/Skins/Skin"))
                {
                    Skin.Skin skin = new Skin.Skin(oSkin as XmlElement);
                    if (skin.Name == sSkin)
                    {
                        this.m_Skin = skin;
                    }
                    this.m_lstSkins.Add(skin);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            if (this.m_Skin == null)
            {
                this.m_Skin = new Skin.Skin();
            }
            // The bars get the skin before any screen is created.
            this.tpuShortcutBar.SetSkin(this.m_Skin);
            this.tpuWndTitleBar.SetSkin(this.m_Skin);
            #endregion

            #region Initializers
            m_frmLog.Trace("Executing initializers");
            try
            {
                // Initializers may name an assembly. Each one that implements ITpuInizializer runs
                // synchronously with the log window as its progress target. Progress is set to 0
                // before the loop and -1 after it, with no per-item step here.
                XmlNodeList initializers = xDocument.SelectNodes("/TPU/Initializers/Initializer");
                m_frmLog.SetProgress(0);
                foreach (XmlElement xNode in initializers)
                {
                    if (!xNode.HasAttribute("Type"))
                    {
                        continue;
                    }

                    try
                    {
                        Object oInitializer;
                        if (xNode.HasAttribute("Assembly"))
                        {
                            oInitializer = this.m_DataManager.GetObject(
                                        xNode.GetAttribute("Type"),
                                        xNode.GetAttribute("Assembly"));
                        }
                        else
                        {
                            oInitializer = this.m_DataManager.GetObject(xNode.GetAttribute("Type"));
                        }
                        ITpuInizializer initializer = oInitializer as ITpuInizializer;
                        if (initializer != null)
                        {

                            m_frmLog.Trace("Executing", initializer.Description);
                            initializer.Initialize(this.m_frmLog);
                        }
                        else
                        {
                            Log.Msg(Log.Severity.Error, this.GetType().ToString() + "::TpuInitialize(): Can't create instance of '" + xNode.GetAttribute("Type") + "'");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            m_frmLog.SetProgress(-1);
            #endregion

            #region Load data objects
            m_frmLog.Trace("Initializing data objects");
            XmlNode oDataNode = null;
            try
            {
                // Data objects are created in file order. ITpuPlugIn instances are initialized
                // with this form, and every non-null result is kept in m_lstDataObjects.
                XmlNodeList xNodes = xDocument.SelectNodes("/TPU/Data/Data");
                int iMax = xNodes.Count;
                m_frmLog.SetProgress(0);
                int i = 0;
                foreach (XmlElement xNode in xNodes)
                {
                    try
                    {
                        if (xNode.HasAttribute("Type"))
                        {

                            Object oData = this.m_DataManager.GetObject(xNode.Attributes["Type"].Value);
                            Control o = oData as Control;
                            if (o != null)
                            {
                                // Reading Handle creates each control's native window on the
                                // form's thread.
                                IntPtr p = o.Handle;
                            }
                            m_frmLog.Trace("Initializing data object", oData.GetType().Name);
                            ITpuPlugIn tpuPlugIn = oData as ITpuPlugIn;

                            if (tpuPlugIn != null)
                            {
                                tpuPlugIn.Initialize(this);
                            }
                            if (oData != null)
                            {
                                m_lstDataObjects.Add(oData);
                            }
                        }
                        // Progress uses the count before incrementing, so 4 entries report 0, 25,
                        // 50 and 75. Entries without Type still advance it, and an empty list
                        // never reaches the division.
                        m_frmLog.SetProgress((i++ * 100) / iMax);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            m_frmLog.SetProgress(-1);
            #endregion

            #region Initialize TPU title
            m_frmLog.Trace("Initializing title bar");
            oDataNode = null;
            try
            {
                // A missing TitleBar node passes null to the title bar's Initialize.
                oDataNode = xDocument.SelectSingleNode("/TPU/TitleBar");
                this.tpuWndTitleBar.Initialize(this, oDataNode);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            #endregion


            #region Create and initialize TPU menu screen
            // Menu Window
            m_frmLog.Trace("Initializing menu");
            XmlNode xMenuScreenNode = null;
            try
            {
                xMenuScreenNode = xDocument.SelectSingleNode("/TPU/MenuScreen");
                // The menu is created, laid out, skinned and added here, but its Initialize runs
                // only after all screens exist. A missing MenuScreen node or Type attribute throws
                // into the outer catch, and TpuInitialize returns false.
                this.m_ScreenMenu = (TpuWindowBase)this.m_AssemblyManager.CreateInstance(xMenuScreenNode.Attributes["Type"].Value);
                this.m_ScreenMenu.Top = this.tpuWndTitleBar.Bottom;
                this.m_ScreenMenu.Height = this.tpuShortcutBar.Top - this.tpuWndTitleBar.Bottom;
                this.m_ScreenMenu.Left = 0;
                this.m_ScreenMenu.Width = FrmMain._Border * 80;
                try
                {
                    m_ScreenMenu.SetSkin(this.m_Skin);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                this.Controls.Add(this.m_ScreenMenu);
                #endregion

                #region Create and initialize TPU screens
                // Initialize all screens
                XmlNodeList xScreenNodes = xDocument.SelectNodes("/TPU/Screens/Screen");
                if (xScreenNodes == null)
                {
                    return false;
                }
                string sType = "";
                m_frmLog.Trace("Initializing screens");
                int iScreenMax = xScreenNodes.Count;
                m_frmLog.SetProgress(0);
                int iScreen = 0;
                foreach (XmlNode xScreenNode in xScreenNodes)
                {
                    try
                    {
                        try
                        {
                            // Kept in sType, outside the loop, so the error message below names
                            // the type that failed.
                            sType = xScreenNode.Attributes["Type"].Value;
                            Object oScreen = this.m_AssemblyManager.CreateInstance(sType);
                            TpuWindowBase screen = oScreen as TpuWindowBase;
                            if (screen != null)
                            {
                                m_frmLog.Trace("Initializing screen", screen.GetType().Name);
                                screen.Top = this.tpuWndTitleBar.Bottom;
                                screen.Height = this.tpuShortcutBar.Top - this.tpuWndTitleBar.Bottom;
                                screen.Left = 0;
                                screen.Width = FrmMain._Border * 80;
                                screen.SetSkin(this.m_Skin);
                                XmlElement xElement = xScreenNode as XmlElement;
                                // An ApplicationGrant attribute attaches an accessibility
                                // restrictor built from the grant string. If the restrictor cannot
                                // be created, the screen is kept without one.
                                if ((xElement != null) && xElement.HasAttribute("ApplicationGrant"))
                                {
                                    string sGrant = xScreenNode.Attributes["ApplicationGrant"].Value;
                                    ITpuAccessibility accessibility = this.m_AssemblyManager.CreateInstanceWithParameters("DRAVEVIO.Robotics.Paint.TPU.Screens.RobotBase.AccessibilityRestrictorUAS", new object[] { sGrant }) as ITpuAccessibility;
                                    if (accessibility != null)
                                    {
                                        screen.AddAccessibilityHandler(accessibility);
                                    }
                                }
                                IntPtr p = screen.Handle;
                                // A screen whose Initialize returns false is dropped. A BackupType
                                // attribute then gets one attempt with the same node and the same
                                // layout, without the ApplicationGrant restrictor.
                                if (screen.Initialize(this, xScreenNode))
                                {
                                    this.m_lstScreens.Add(screen);
                                }
                                else
                                {
                                    // Trying backup screen
                                    xElement = xScreenNode as XmlElement;
                                    if ((xElement != null) && xElement.HasAttribute("BackupType"))
                                    {
                                        sType = xScreenNode.Attributes["BackupType"].Value;

                                        oScreen = this.m_AssemblyManager.CreateInstance(sType);
                                        screen = oScreen as TpuWindowBase;
                                        if (screen != null)
                                        {
                                            Log.Msg(Log.Severity.DebugInfo, "Initializing backup screen " + sType);
                                            m_frmLog.Trace("Initializing screen", screen.GetType().Name);
                                            Log.Msg(Log.Severity.DebugInfo, "Initializing backup screen " + sType);
                                            screen.Top = this.tpuWndTitleBar.Bottom;
                                            screen.Height = this.tpuShortcutBar.Top - this.tpuWndTitleBar.Bottom;
                                            screen.Left = 0;
                                            screen.Width = FrmMain._Border * 80;
                                            screen.SetSkin(this.m_Skin);
                                            p = screen.Handle;
                                            if (screen.Initialize(this, xScreenNode))
                                            {
                                                this.m_lstScreens.Add(screen);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.Msg(Log.Severity.Error, "Initializing screen " + sType + " failed. Failed to get instance of type TpuWindowBase.");
                            }
                            // Same 0-based progress as above, so two screens report 0 and 50. A
                            // screen that throws skips its progress step.
                            m_frmLog.SetProgress((iScreen++ * 100) / iScreenMax);
                        }
                        catch (Exception)
                        {
                            Log.Msg(Log.Severity.Error, "FrmMain::TpuInitialize(): Exception at initializing screen " + sType);
                        }
                    }
                    catch
                    {
                    }
                    // Runs once per screen node, so fonts, the shortcut menu and the title are
                    // reapplied after every screen. ActiveScreen falls back to the menu screen
                    // while no window is active.
                    if (this.m_ResourceManager.Font != null)
                    {
                        this.m_ScreenMenu.Font = this.m_ResourceManager.Font;
                        foreach (TpuWindowBase o in this.m_lstScreens)
                        {
                            o.Font = this.m_ResourceManager.Font;
                        }
                        this.tpuShortcutBar.Font = this.m_ResourceManager.Font;
                        this.tpuWndTitleBar.Font = this.m_ResourceManager.Font;
                        this.tpuIndicator.Font = this.m_ResourceManager.Font;

                        this.tpuShortcutBar.Menu = ((ITpuApplication)this).ActiveScreen.Menu;
                    }
                    if (null != this.m_TpuActiveWindow)
                    {
                        this.tpuWndTitleBar.Text = this.m_TpuActiveWindow.GetWindowName();
                    }
                }
                m_frmLog.SetProgress(-1);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }

            try
            {
                // The menu is initialized with its own XML node once every screen has been
                // created.
                this.m_ScreenMenu.Initialize(this, xMenuScreenNode);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            try
            {
                // Startup ends on the menu unless something during initialization has already
                // activated a window.
                if (this.m_TpuActiveWindow == null)
                {
                    this.TpuActivateWindow(this.m_ScreenMenu);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            #endregion

            #region Create and initialize keyboard hookups
            m_frmLog.Trace("Initializing keyboard hookups");
            try
            {
                // The list is created before any hookup, so key dispatch no longer sees null. A
                // Type that is not a TpuKeyboardHookupBase throws at the cast and is logged for
                // that entry. A hookup whose Initialize returns false is left out.
                this.m_lstKeyboardHookups = new List<TpuKeyboardHookupBase>();
                XmlNodeList xNodes = xDocument.SelectNodes("/TPU/Keyboard/Hookups/Hookup");
                int iMax = xNodes.Count;
                m_frmLog.SetProgress(0);
                int i = 0;
                foreach (XmlElement xNode in xNodes)
                {
                    try
                    {
                        if (xNode.HasAttribute("Type"))
                        {
                            TpuKeyboardHookupBase oHookup = (TpuKeyboardHookupBase)this.m_AssemblyManager.CreateInstance(xNode.Attributes["Type"].Value);
                            if (oHookup != null && oHookup.Initialize(this, xNode))
                            {
                                this.m_lstKeyboardHookups.Add(oHookup);
                            }
                        }
                        m_frmLog.SetProgress((i++ * 100) / iMax);
                    }
                    catch (Exception)
                    {
                        Log.Msg(Log.Severity.Error, "DRAVEVIO.Robotics.Paint.TPU.FrmMain::TpuInitialize(): Exception at initializing keyboard hookup.");
                    }
                }
                m_frmLog.SetProgress(-1);
            }
            catch (Exception)
            {
                Log.Msg(Log.Severity.Error, "DRAVEVIO.Robotics.Paint.TPU.FrmMain::TpuInitialize(): Exception at initializing");
            }

            #endregion

            #region Create and initialize TPU startup handlers
            m_frmLog.Trace("Initializing startup handlers");
            try
            {
                // Startup handlers may be windows, plug-ins or both. Windows are initialized with
                // their node but not activated here, plug-ins get Initialize(this), and no list of
                // them is kept.
                XmlNodeList xNodes = xDocument.SelectNodes("/TPU/Startup/Startup");
                int iMax = xNodes.Count;
                m_frmLog.SetProgress(0);
                int i = 0;
                foreach (XmlElement xNode in xNodes)
                {
                    try
                    {
                        if (xNode.HasAttribute("Type"))
                        {
                            Object oStartup = this.m_AssemblyManager.CreateInstance(xNode.Attributes["Type"].Value);
                            TpuWindowBase window = oStartup as TpuWindowBase;
                            if (window != null)
                            {
                                window.Initialize(this, xNode);
                            }
                            ITpuPlugIn p = oStartup as ITpuPlugIn;
                            if (p != null)
                            {
                                p.Initialize(this);
                            }
                        }
                        m_frmLog.SetProgress((i++ * 100) / iMax);
                    }
                    catch (Exception)
                    {
                        Log.Msg(Log.Severity.Error, "DRAVEVIO.Robotics.Paint.TPU.FrmMain::TpuInitialize(): Exception at initializing Startup.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            m_frmLog.SetProgress(-1);
            #endregion
            return true;
        }

        /// <summary>
        /// Marshals to the form thread and shows the window with no XML configuration node.
        /// </summary>
        public void TpuShow(TpuWindowBase tpuWindow)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new TpuShowEventHandler(this.TpuShowInternal), new object[] { tpuWindow, "" });
                    return;
                }
                this.TpuShowInternal(tpuWindow, "");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        /// <summary>
        /// Variant that passes an XML configuration string. An empty string means no configuration
        /// node.
        /// </summary>
        public void TpuShow(TpuWindowBase tpuWindow, string xml)
        {

            if (InvokeRequired)
            {
                BeginInvoke(new TpuShowEventHandler(this.TpuShowInternal), new object[] { tpuWindow, xml });
                return;
            }
            this.TpuShowInternal(tpuWindow, xml);
        }

        /// <summary>
        /// Parses xml and uses its document element as the configuration node; empty or unparsable
        /// XML gives null. The window is re-skinned and re-initialized on every show, then
        /// activated, which may only queue it.
        /// </summary>
        private void TpuShowInternal(TpuWindowBase tpuWindow, string xml)
        {
            IntPtr p = Handle;
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the form thread has run the call.
                Invoke(new Handler<TpuWindowBase, string>(this.TpuShowInternal), new object[] { tpuWindow, xml });
                return;
            }

            // Create Xml from string xml
            XmlNode node = null;
            try
            {
                if (xml.Length > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(xml);
                    node = doc.SelectSingleNode("/*");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            try
            {
                tpuWindow.SetSkin(this.m_Skin);
                tpuWindow.Initialize(this, node);
                this.TpuActivateWindow(tpuWindow);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// After the form closes, the screen list is emptied, the data manager is disposed and
        /// cleared, and Application.Exit tells the message loops to end.
        /// </summary>
        private void FrmMain_Closed(object sender, EventArgs e)
        {
            m_lstScreens.Clear();
            ((IDisposable)m_DataManager).Dispose();
            m_DataManager = null;
            Application.Exit();
        }

        /// <summary>
        /// Shortcut commands go to the innermost active window of the docked child. Each command is
        /// then counted by window name and command ID: the first command 3 from a window named Jobs
        /// creates the key Jobs.3 with count 1.
        /// </summary>
        private void tpuShortcutBar_OnCommand(TpuShortcutBar.TpuShortcutMenu sender, TpuShortcutBar.TpuShortcut value)
        {
            try
            {
                if (null == this.m_TpuActiveWindow)
                {
                    return;
                }
                TpuWindowBase window = this.m_TpuActiveChild.TpuGetActiveChildWindow();
                if (null == window)
                {
                    return;
                }
                window.OnTpuCommand(value);
                try
                {
                    string key = window.Name + "." + value.ID;
                    if (!_keypresses.ContainsKey(key))
                    {
                        _keypresses.Add(key, 0);
                    }
                    _keypresses[key] = _keypresses[key] + 1;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }
        /// <summary>
        /// Reports a command refused by the access check to the same window that would have
        /// received it.
        /// </summary>
        private void tpuShortcutBar_OnUasNotGranted(TpuShortcutBar.TpuShortcutMenu sender, TpuShortcutBar.TpuShortcut value)
        {
            try
            {
                if (null == this.m_TpuActiveWindow)
                {
                    return;
                }
                TpuWindowBase window = this.m_TpuActiveChild.TpuGetActiveChildWindow();
                if (null == window)
                {
                    return;
                }
                window.OnUasNotGranted(value);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }

        /// <summary>
        /// Runs every second. At 1680 the current backlight is saved, ScreenSave is set and the
        /// display dims to level 3; at 0 the backlight goes off. The counter then rests at -1, so
        /// the off step runs once and only input through TickUserInteraction restarts it. Without a
        /// display, only the ScreenSave flag changes.
        /// </summary>
        private void timerScreenSave_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.m_ScreenSaveCount == 0)
                {
                    Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::timerScreenSave_Tick(): Sleeping");
                    if (m_Display != null)
                    {
                        m_Display.SetBackLight(0);
                    }
                }
                else if (this.m_ScreenSaveCount == _ScreenSaveDelay2 - _ScreenSaveDelay1)
                {
                    Log.Msg(Log.Severity.DebugInfo, this.GetType().ToString() + "::timerScreenSave_Tick(): Dim");
                    ((ITpuApplication)this).ScreenSave = true;
                    if (m_Display != null)
                    {
                        m_BackLight = m_Display.GetBackLight();
                        m_Display.SetBackLight(3);
                    }
                }
                if (m_ScreenSaveCount >= 0)
                {
                    --m_ScreenSaveCount;
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        /// <summary>
        /// Reloads resources on every screen and on the menu, ignoring failures for each window. It
        /// then refreshes the active window's title.
        /// </summary>
        protected void LoadResources()
        {
            foreach (TpuWindowBase o in this.m_lstScreens)
            {
                try
                {
                    o.LoadResources();
                }
                catch
                {
                }
            }

            try
            {
                this.m_ScreenMenu.LoadResources();
            }
            catch
            {
            }

            if (null != this.m_TpuActiveWindow)
            {
                this.tpuWndTitleBar.Text = this.m_TpuActiveWindow.GetWindowName();
            }
        }




        #endregion
        #region Private Delegates & Methods
        // TPU Hide Status
        private delegate void TpuHideMessageEventHandler();
        /// <summary>
        /// Hides the message by moving the indicator back to the shortcut bar's top, where the bar
        /// in front covers it, and clearing progress and text.
        /// </summary>
        public void TpuHideMessage()
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new TpuHideMessageEventHandler(TpuHideMessage));
                    return;
                }
                tpuIndicator.Top = tpuShortcutBar.Top;
                tpuIndicator.Progress = -1;
                tpuIndicator.Text = "";
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        // TPU Information Message
        private delegate void TpuShowMessageEventHandler(string message);
        /// <summary>
        /// Sizes the indicator to fit the text. It measures within the indicator's width minus 28
        /// and a height of 160, adds 4 and keeps at least 24. Text measuring 30 high gives height
        /// 34, and with the bar at 216 the top becomes 216 - 34 + 1 = 183, overlapping the bar by
        /// one pixel. An empty message hides the indicator instead.
        /// </summary>
        public void TpuShowMessage(String message)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new TpuShowMessageEventHandler(TpuShowMessage), new object[] { message });
                    return;
                }

                if (message.Length == 0)
                {
                    this.TpuHideMessage();
                    return;
                }

                Rectangle rcClient = this.tpuIndicator.ClientRectangle;
                rcClient.Width -= 28;
                rcClient.Height = 160;
                Graphics gr = this.CreateGraphics();

                int iHeight = Drawing.Drawing.MeasureStringEx(gr, message, this.tpuIndicator.Font, rcClient).Height;

                tpuIndicator.Height = Math.Max(iHeight + 4, 24);
                gr.Dispose();
                // The indicator goes above the windows and the shortcut bar above the indicator,
                // so the bar covers the overlapping pixel row.
                tpuIndicator.BringToFront();
                this.tpuShortcutBar.BringToFront();
                tpuIndicator.Top = tpuShortcutBar.Top - tpuIndicator.Height + 1;
                tpuIndicator.Text = message;
                this.tpuIndicator.IndicatorType = enumIndicatorType.None;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }


        // Show Progress
        public void TpuSetProgress(int progress)
        {
            // Marshals to the form thread. -1 is the value the other methods use to clear the
            // progress display.
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler<int>(TpuSetProgress), new object[] { progress });
                    return;
                }

                this.tpuIndicator.Progress = progress;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        // Show TPU Waiting Message
        public void TpuShowWaitingMessage(enumIndicatorText type)
        {
            // The text for the indicator type is looked up in the TPU resources on the calling
            // thread; only the display call is marshalled.
            string sMessage = this.m_ResourceManager.LoadResources("TPU").GetString(type);

            this.TpuShowMessage(sMessage, enumIndicatorType.None);
        }

        // Show general message
        private delegate void TpuShowMessageEventHandler2(string message, enumIndicatorType type);
        /// <summary>
        /// Like the one-argument overload but with an indicator type. Z-order is left as it is, and
        /// any type other than None clears the progress display before the indicator is repainted.
        /// </summary>
        public void TpuShowMessage(String message, enumIndicatorType type)
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new TpuShowMessageEventHandler2(TpuShowMessage), new object[] { message, type });
                    return;
                }
                if (message.Length == 0)
                {
                    this.TpuHideMessage();
                    return;
                }

                Rectangle rcClient = this.tpuIndicator.ClientRectangle;
                rcClient.Width -= 28;
                rcClient.Height = 160;
                Graphics gr = this.CreateGraphics();

                int iHeight = Drawing.Drawing.MeasureStringEx(gr, message, this.tpuIndicator.Font, rcClient).Height;

                tpuIndicator.Height = Math.Max(iHeight + 4, 24);
                gr.Dispose();
                tpuIndicator.Top = tpuShortcutBar.Top - tpuIndicator.Height + 1;
                tpuIndicator.Text = message;
                this.tpuIndicator.IndicatorType = type;
                if (type != enumIndicatorType.None)
                {
                    this.tpuIndicator.Progress = -1;
                }
                this.tpuIndicator.TpuInvalidate();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

        }

        #endregion

        /// <summary>
        /// A plug-in whose Initialize throws is logged and not added to the data objects.
        /// </summary>
        public void AddPlugIn(ITpuPlugIn iTpuPlugIn)
        {
            try
            {
                iTpuPlugIn.Initialize(this);
                m_lstDataObjects.Add(iTpuPlugIn);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        #endregion Public methods

        #region ITpuAutomation Members

        /// <summary>
        /// Private backing delegate maintained by the explicit accessors below; TpuKeyDown raises
        /// it for every key that is not filtered.
        /// </summary>
        private event Handler<TpuKeyEventArgs> m_OnTpuKeyDown;
        event Handler<TpuKeyEventArgs> ITpuAutomation.OnTpuKeyDown
        {
            add
            {
                m_OnTpuKeyDown = (Handler<TpuKeyEventArgs>)Delegate.Combine(m_OnTpuKeyDown, value);
            }
            remove
            {
                m_OnTpuKeyDown = (Handler<TpuKeyEventArgs>)Delegate.Remove(m_OnTpuKeyDown, value);
            }
        }

        /// <summary>
        /// Backing delegate for OnTpuKeyChar, raised by TpuKeyChar for every key that is not
        /// filtered.
        /// </summary>
        private event Handler<TpuKeyEventArgs> m_OnTpuKeyChar;
        event Handler<TpuKeyEventArgs> ITpuAutomation.OnTpuKeyChar
        {
            add
            {
                m_OnTpuKeyChar = (Handler<TpuKeyEventArgs>)Delegate.Combine(m_OnTpuKeyChar, value);
            }
            remove
            {
                m_OnTpuKeyChar = (Handler<TpuKeyEventArgs>)Delegate.Remove(m_OnTpuKeyChar, value);
            }
        }

        /// <summary>
        /// Backing delegate for OnTpuKeyUp, raised by TpuKeyUp except for the key up that ends a
        /// swallowed press.
        /// </summary>
        private event Handler<TpuKeyEventArgs> m_OnTpuKeyUp;
        event Handler<TpuKeyEventArgs> ITpuAutomation.OnTpuKeyUp
        {
            add
            {
                m_OnTpuKeyUp = (Handler<TpuKeyEventArgs>)Delegate.Combine(m_OnTpuKeyUp, value);
            }
            remove
            {
                m_OnTpuKeyUp = (Handler<TpuKeyEventArgs>)Delegate.Remove(m_OnTpuKeyUp, value);
            }
        }

        /// <summary>
        /// Simulates a full press by calling down, char and up in that order. These go straight to
        /// the public handlers, so TeachStartPanel is not remapped, and each call may itself be
        /// queued to the form thread.
        /// </summary>
        void ITpuAutomation.TpuKey(TpuKeyEventArgs key)
        {
            TpuKeyDown(key);
            TpuKeyChar(key);
            TpuKeyUp(key);
        }

        /// <summary>
        /// Writes one XML element per control, recursively. Every control gets Name, Type, Text and
        /// Bounds; TpuControlBase adds focus flags, list boxes add their selected text, and grids
        /// add the cursor row, column and cell text. Each child control becomes a nested Control
        /// element.
        /// </summary>
        private void CreateScreenDumpXml(Control control, XmlElement xCurrent, XmlDocument xDocument)
        {
            if (control == null || xCurrent == null)
            {
                return;
            }

            XmlAttribute attrib = xDocument.CreateAttribute("Name");
            attrib.Value = control.Name;
            xCurrent.Attributes.Append(attrib);


            attrib = xDocument.CreateAttribute("Type");
            attrib.Value = control.GetType().ToString();
            xCurrent.Attributes.Append(attrib);

            attrib = xDocument.CreateAttribute("Text");
            attrib.Value = control.Text;
            xCurrent.Attributes.Append(attrib);


            attrib = xDocument.CreateAttribute("Bounds");
            attrib.Value = control.Bounds.ToString();
            xCurrent.Attributes.Append(attrib);

            TpuControlBase tpuControl = control as TpuControlBase;
            if (tpuControl != null)
            {
                attrib = xDocument.CreateAttribute("TpuCanFocus");
                attrib.Value = tpuControl.TpuCanFocus.ToString();
                xCurrent.Attributes.Append(attrib);

                attrib = xDocument.CreateAttribute("TpuFocused");
                attrib.Value = tpuControl.TpuFocused.ToString();
                xCurrent.Attributes.Append(attrib);

                TpuListBox tpuListBox = tpuControl as TpuListBox;
                if (tpuListBox != null)
                {
                    try
                    {
                        attrib = xDocument.CreateAttribute("TpuListBox_SelectedText");
                        attrib.Value = tpuListBox.SelectedText.ToString();
                        xCurrent.Attributes.Append(attrib);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }

                TpuGrid tpuGrid = tpuControl as TpuGrid;
                if (tpuGrid != null)
                {
                    try
                    {
                        attrib = xDocument.CreateAttribute("TpuGrid_Row");
                        attrib.Value = tpuGrid.Row.ToString();
                        xCurrent.Attributes.Append(attrib);

                        attrib = xDocument.CreateAttribute("TpuGrid_Column");
                        attrib.Value = tpuGrid.Column.ToString();
                        xCurrent.Attributes.Append(attrib);

                        // Cell text is read only when the cursor lies inside the grid; Items is
                        // indexed column first.
                        if (tpuGrid.Row < tpuGrid.Items.Rows && tpuGrid.Column < tpuGrid.Items.Columns)
                        {
                            attrib = xDocument.CreateAttribute("TpuGrid_SelectedItem_Text");
                            attrib.Value = tpuGrid.Items[tpuGrid.Column, tpuGrid.Row].Text;
                            xCurrent.Attributes.Append(attrib);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
            }


            foreach (Control o in control.Controls)
            {
                XmlElement xChildElement = xDocument.CreateElement("Control");
                xCurrent.AppendChild(xChildElement);

                CreateScreenDumpXml(o, xChildElement, xDocument);
            }
        }



        /// <summary>
        /// Marshals to the form thread and dumps the whole form under a TpuScreenDump root. The
        /// serialized XML goes to OnScreenDumpXml listeners; with no listeners the tree is built
        /// and discarded.
        /// </summary>
        public void RequestScreenDumpXml()
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler(RequestScreenDumpXml));
                    return;
                }

                XmlDocument doc = new XmlDocument();


                XmlElement root = doc.CreateElement("TpuScreenDump");
                doc.AppendChild(root);

                CreateScreenDumpXml(this, root, doc);

                if (this.m_OnScreenDumpXml != null)
                {
                    this.m_OnScreenDumpXml(doc.InnerXml);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
        private event Handler<string> m_OnScreenDumpXml;
        event Handler<string> ITpuAutomation.OnScreenDumpXml
        {
            add
            {
                m_OnScreenDumpXml = (Handler<string>)Delegate.Combine(m_OnScreenDumpXml, value);
            }
            remove
            {
                m_OnScreenDumpXml = (Handler<string>)Delegate.Remove(m_OnScreenDumpXml, value);
            }
        }

        private event Handler<TpuWindowBase> m_OnWindowActivated;
        event Handler<TpuWindowBase> ITpuAutomation.OnWindowActivated
        {
            add
            {
                m_OnWindowActivated = (Handler<TpuWindowBase>)Delegate.Combine(m_OnWindowActivated, value);
            }
            remove
            {
                m_OnWindowActivated = (Handler<TpuWindowBase>)Delegate.Remove(m_OnWindowActivated, value);
            }
        }

        private event Handler<TpuPopupBase> m_OnPopupActivated;
        event Handler<TpuPopupBase> ITpuAutomation.OnPopupActivated
        {
            add
            {
                m_OnPopupActivated = (Handler<TpuPopupBase>)Delegate.Combine(m_OnPopupActivated, value);
            }
            remove
            {
                m_OnPopupActivated = (Handler<TpuPopupBase>)Delegate.Remove(m_OnPopupActivated, value);
            }
        }

        private event Handler<Bitmap> m_OnScreenDump;
        event Handler<Bitmap> ITpuAutomation.OnScreenDump
        {
            add
            {
                m_OnScreenDump = (Handler<Bitmap>)Delegate.Combine(m_OnScreenDump, value);
            }
            remove
            {
                m_OnScreenDump = (Handler<Bitmap>)Delegate.Remove(m_OnScreenDump, value);
            }
        }

        /// <summary>
        /// Marshals to the form thread and captures the client area only when a listener exists.
        /// </summary>
        public void RequestScreenDump()
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Handler(RequestScreenDump));
                    return;
                }

                if (this.m_OnScreenDump != null)
                {
                    this.m_OnScreenDump(Drawing.Drawing.ScreenDump(this.Handle, this.ClientRectangle));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Applies only when the menu screen is a TpuWndMain; errors from setting the text are
        /// ignored.
        /// </summary>
        public void SetInfoText(string text)
        {
            TpuWndMain window = this.m_ScreenMenu as TpuWndMain;
            if (window == null)
            {
                return;
            }
            try
            {
                window.InfoText = text;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the live dictionary, so later commands keep changing what the caller enumerates.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> GetKeyPressData()
        {
            return _keypresses;
        }

        /// <summary>
        /// Unlike RequestScreenDump, this captures on the calling thread and returns the bitmap
        /// directly.
        /// </summary>
        public Bitmap GenerateScreenDump()
        {
            return Drawing.Drawing.ScreenDump(this.Handle, this.ClientRectangle);
        }

        public void SetMenuUas(IMenuUas menuUas)
        {
            tpuShortcutBar.SetMenuUas(menuUas);
        }


        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Layout for a 320x240 client: title bar from 0 to 24 at the top, shortcut bar and
        /// indicator sharing the bottom strip at 216, and the screen-saver timer at 1000 ms. The
        /// positions of the title bar and shortcut bar feed every screen's geometry.
        /// </summary>
        private void InitializeComponent()
        {
            TpuShortcutBar.TpuShortcutMenu tpuShortcutMenu1 = new TpuShortcutBar.TpuShortcutMenu();
            this.timerScreenSave = new System.Windows.Forms.Timer();
            this.tpuShortcutBar = new TpuShortcutBar();
            this.tpuWndTitleBar = new TpuWndTitleBar();
            this.tpuIndicator = new TpuIndicator();
            this.SuspendLayout();
            // 
            // timerScreenSave
            // 
            this.timerScreenSave.Interval = 1000;
            this.timerScreenSave.Tick += new System.EventHandler(this.timerScreenSave_Tick);
            // 
            // tpuShortcutBar
            // 
            this.tpuShortcutBar.DoubleBuffered = true;
            this.tpuShortcutBar.Location = new System.Drawing.Point(0, 216);
            tpuShortcutMenu1.Enabled = true;
            tpuShortcutMenu1.Selected = false;
            tpuShortcutMenu1.Visible = true;
            this.tpuShortcutBar.Menu = tpuShortcutMenu1;
            this.tpuShortcutBar.Name = "tpuShortcutBar";
            this.tpuShortcutBar.Size = new System.Drawing.Size(320, 24);
            this.tpuShortcutBar.TabIndex = 2;
            this.tpuShortcutBar.Text = "";
            this.tpuShortcutBar.Transparent = false;
            this.tpuShortcutBar.OnCommand += new EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut>(this.tpuShortcutBar_OnCommand);
            this.tpuShortcutBar.OnUasNotGranted += new EventHandler<TpuShortcutBar.TpuShortcutMenu, TpuShortcutBar.TpuShortcut>(this.tpuShortcutBar_OnUasNotGranted);
            // 
            // tpuWndTitleBar
            // 
            this.tpuWndTitleBar.BackColor = System.Drawing.Color.White;
            this.tpuWndTitleBar.Image = null;
            this.tpuWndTitleBar.Location = new System.Drawing.Point(0, 0);
            this.tpuWndTitleBar.Menu = null;
            this.tpuWndTitleBar.Name = "tpuWndTitleBar";
            this.tpuWndTitleBar.Size = new System.Drawing.Size(320, 24);
            this.tpuWndTitleBar.TabIndex = 1;
            // 
            // tpuIndicator
            // 
            this.tpuIndicator.BackColor = System.Drawing.Color.LemonChiffon;
            this.tpuIndicator.DoubleBuffered = true;
            this.tpuIndicator.Location = new System.Drawing.Point(0, 216);
            this.tpuIndicator.Name = "tpuIndicator";
            this.tpuIndicator.Size = new System.Drawing.Size(320, 24);
            this.tpuIndicator.TabIndex = 3;
            this.tpuIndicator.Transparent = false;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(320, 240);
            this.ControlBox = false;
            this.Controls.Add(this.tpuWndTitleBar);
            this.Controls.Add(this.tpuShortcutBar);
            this.Controls.Add(this.tpuIndicator);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.Text = "TPU";
            this.Closed += new System.EventHandler(this.FrmMain_Closed);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Stops the worker thread before the form's own disposal. DoJob is cleared before Stop,
        /// and nulling the field makes a second Dispose skip this block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_WorkerThread != null)
            {
                m_WorkerThread.DoJob = false;
                m_WorkerThread.Stop();
                m_WorkerThread.Dispose();
                m_WorkerThread = null;
            }
            base.Dispose(disposing);
        }
    }
}
