// Stand-in for the panel's hardware library. Win32.Hardware is the desktop hardware: the PC keys of
// the main form are the panel's keys, and persistent storage is the folder Persistent beside the exe.
// PxTPU and Joystick are plain stand-ins for the panel device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using DRAVEVIO.Robotics.Paint.IO.FileServices.Local;

namespace DRAVEVIO.Robotics.Paint.TPU.Hardware
{
    /// <summary>
    /// Which panel keys are held down.
    /// </summary>
    public class Keyboard
    {
        private readonly List<enumKeys> m_lstPressed = new List<enumKeys>();

        public bool IsKeypressed(enumKeys key)
        {
            lock (m_lstPressed)
            {
                return m_lstPressed.Contains(key);
            }
        }

        internal void SetKeypressed(enumKeys key, bool pressed)
        {
            lock (m_lstPressed)
            {
                m_lstPressed.Remove(key);
                if (pressed)
                {
                    m_lstPressed.Add(key);
                }
            }
        }
    }

    public class Hardware
    {
        private readonly Keyboard m_Keyboard = new Keyboard();

        public virtual void Initialize(ITpuApplication application)
        {
        }

        public object Display { get; protected set; }
        public global::DRAVEVIO.Robotics.Paint.TPU.Hardware.Joystick.Joystick Joystick { get; protected set; }
        public FileServices PersistentFileSystem { get; protected set; }

        public Keyboard Keyboard
        {
            get { return m_Keyboard; }
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Hardware.Win32
{
    /// <summary>
    /// Desktop hardware: F1-F4 are the soft keys, Enter is EnterOk, Escape is EnterEscape, F5 is
    /// TeachStartPanel, and the arrow keys are the panel's arrows. A key down gives TpuKeyDown and
    /// TpuKeyChar, a key up gives TpuKeyUp.
    /// </summary>
    public class Hardware : global::DRAVEVIO.Robotics.Paint.TPU.Hardware.Hardware, IMessageFilter, IDisposable
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private ITpuApplication m_Application;
        private Form m_Form;

        public Hardware()
        {
            PersistentFileSystem = new LocalFileServices(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Persistent"));
        }

        public override void Initialize(ITpuApplication application)
        {
            m_Application = application;
            m_Form = application as Form;
            Application.AddMessageFilter(this);
        }

        private static enumKeys Map(Keys key)
        {
            switch (key)
            {
                case Keys.F1: return enumKeys.F1;
                case Keys.F2: return enumKeys.F2;
                case Keys.F3: return enumKeys.F3;
                case Keys.F4: return enumKeys.F4;
                case Keys.F5: return enumKeys.TeachStartPanel;
                case Keys.Enter: return enumKeys.EnterOk;
                case Keys.Escape: return enumKeys.EnterEscape;
                case Keys.Up: return enumKeys.Up;
                case Keys.Down: return enumKeys.Down;
                case Keys.Left: return enumKeys.Left;
                case Keys.Right: return enumKeys.Right;
            }
            return enumKeys.None;
        }

        /// <summary>
        /// Takes the mapped keys sent to the main form or its controls.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP)
            {
                return false;
            }
            Control control = Control.FromHandle(m.HWnd);
            enumKeys key = Map((Keys)(m.WParam.ToInt64() & 0xFFFF));
            if (control == null || control.TopLevelControl != m_Form || key == enumKeys.None)
            {
                return false;
            }
            Keyboard.SetKeypressed(key, m.Msg == WM_KEYDOWN);
            if (m.Msg == WM_KEYDOWN)
            {
                m_Application.TpuKeyDown(new TpuKeyEventArgs(key));
                m_Application.TpuKeyChar(new TpuKeyEventArgs(key));
            }
            else
            {
                m_Application.TpuKeyUp(new TpuKeyEventArgs(key));
            }
            return true;
        }

        public void Dispose()
        {
            Application.RemoveMessageFilter(this);
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Hardware.PxTPU
{
    public class Hardware : global::DRAVEVIO.Robotics.Paint.TPU.Hardware.Hardware
    {
        public Hardware()
        {
            Display = new Display();
            Joystick = new Joystick.Joystick();
        }

        /// <summary>
        /// Resets the panel: the process is killed at once, as the reset cuts it off.
        /// </summary>
        public void Reset()
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }

    public class Display
    {
        private int m_BackLight = 5;

        public int GetBackLight()
        {
            return m_BackLight;
        }

        public void SetBackLight(int level)
        {
            m_BackLight = level;
        }
    }
}

namespace DRAVEVIO.Robotics.Paint.TPU.Hardware.Joystick
{
    public enum JoystickEventType
    {
        Moved
    }

    public class Joystick
    {
#pragma warning disable 67
        public event Handler<Joystick, JoystickEventType> JoystickEvent;
#pragma warning restore 67
    }
}
