using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;

namespace TPU.Tests
{
    /// <summary>
    /// The main frame made from a Tpu.xml of the test's own, written beside the test's copy of the exe.
    /// </summary>
    internal sealed class Panel : IDisposable
    {
        public const string Menu = "<MenuScreen Type=\"DRAVEVIO.Robotics.Paint.TPU.Screens.TpuWndMain\" />";

        public readonly FrmMain Frame;

        /// <summary>
        /// The body goes inside the TPU element, after the menu screen.
        /// </summary>
        public Panel(string body) : this(body, true)
        {
        }

        public Panel(string xml, bool wrap)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Tpu.xml"), wrap ? "<TPU>" + Menu + xml + "</TPU>" : xml);
            Frame = new FrmMain();
            Frame.Show();
            Pump(100);
        }

        public ITpuApplication App
        {
            get { return Frame; }
        }

        public ITpuAutomation Automation
        {
            get { return Frame; }
        }

        public T Find<T>() where T : Control
        {
            return Frame.Controls.OfType<T>().First();
        }

        /// <summary>
        /// The keys automation listeners see from now on, as "down Key", "char Key" and "up Key".
        /// </summary>
        public System.Collections.Generic.List<string> RecordKeys()
        {
            System.Collections.Generic.List<string> seen = new System.Collections.Generic.List<string>();
            Automation.OnTpuKeyDown += delegate(TpuKeyEventArgs key) { seen.Add("down " + key); };
            Automation.OnTpuKeyChar += delegate(TpuKeyEventArgs key) { seen.Add("char " + key); };
            Automation.OnTpuKeyUp += delegate(TpuKeyEventArgs key) { seen.Add("up " + key); };
            return seen;
        }

        public void Key(enumKeys key)
        {
            App.TpuKeyDown(new TpuKeyEventArgs(key));
            App.TpuKeyChar(new TpuKeyEventArgs(key));
            App.TpuKeyUp(new TpuKeyEventArgs(key));
        }

        public static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (watch.ElapsedMilliseconds < milliseconds);
        }

        public void Dispose()
        {
            Frame.Dispose();
        }
    }
}
