#region Using directives
using System.IO;
using System;
using System.Windows.Forms;
using System.Threading;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint;
using DRAVEVIO.Robotics.Paint.TPU.Hardware.PxTPU;
using LogNetworkTransport = DRAVEVIO.Robotics.Paint.Log.Network.Transport;
using HW = DRAVEVIO.Robotics.Paint.TPU.Hardware;
using DRAVEVIO.Robotics.Paint.IO.FileServices;
using File = DRAVEVIO.Robotics.Paint.IO.FileServices.File;
using System.Text;
#endregion

namespace DRAVEVIO.Robotics.Paint.TPU
{
    using Log = DRAVEVIO.Robotics.Paint.Logging.Log;

    #region CLASS Program
    /// <summary>
    /// Entry point for the panel application. When the main form exits or the app domain throws an
    /// unhandled exception, the log is written to persistent storage and, on the device, a reset is
    /// scheduled.
    /// </summary>
    internal static class Program
    {

        #region member-variables

        private static ITpuApplication m_iTpuApplication;
        private static LogNetworkTransport _transport;
        #endregion

        #region constructor
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Creates and activates network log transport for TPU
            _transport = LogNetworkTransport.Instance;

            // Catch unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            FrmMain frmMain = null;
            try
            {
                frmMain = new FrmMain();
                m_iTpuApplication = frmMain;
                Application.Run(frmMain);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            // Capture the log as a file to persistent storage
            if (m_iTpuApplication != null)
            {
                // An as-cast that gives null when Hardware is not HW.Hardware; the next line then
                // throws, and nothing here catches it.
                HW.Hardware hardware = m_iTpuApplication.Hardware as HW.Hardware;
                // The same file name is used in the unhandled-exception path, so the most recent
                // dump replaces the earlier one.
                File logDump = hardware.PersistentFileSystem.CreateFile("TpuDump.txt");
                using (StreamWriter outfile = new StreamWriter(logDump.GetWriteStream(), Encoding.UTF8))
                {
                    outfile.Write(_transport.ToString());
                    outfile.Close();
                }
            }

            // Automatic restart if we're not in simulation mode.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // The reset timer runs on its own thread because MessageBox.Show blocks. The
                // device resets after 30 s even if the box is never closed.
                Thread thr = new Thread(new ThreadStart(RestartTimer));
                thr.Start();
                MessageBox.Show(_transport.ToString(), "Main program exception - restarting in 30 seconds...");
            }
        }
        #endregion

        #region private-methods

        ///<SUMMARY>
        /// Event handler for unhandled exceptions in the entire AppDomain
        ///<SUMMARY>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be null, so fall back to the event args text. But the MessageBox
            // call further down still dereferences ExceptionObject.
            if ((e != null) && (e.ExceptionObject != null))
            {
                Log.Msg(Log.Severity.Debug2, sender.ToString() + ": Domain has an unhandled exeption\r\n" + e.ExceptionObject.ToString());
            }
            else
                if (e != null)
                { Log.Msg(Log.Severity.Debug2, sender.ToString() + ": Domain has an unhandled exeption\r\n" + e.ToString()); }

            // Capture the log as a file to persistent storage
            if (m_iTpuApplication != null)
            {
                HW.Hardware hardware = m_iTpuApplication.Hardware as HW.Hardware;
                File logDump = hardware.PersistentFileSystem.CreateFile("TpuDump.txt");
                using (StreamWriter outfile = new StreamWriter(logDump.GetWriteStream(), Encoding.UTF8))
                {
                    outfile.Write(_transport.ToString());
                    outfile.Close();
                }
            }
            // Automatic restart
            Thread thr = new Thread(new ThreadStart(RestartTimer));
            thr.Start();
            MessageBox.Show(e.ExceptionObject.ToString(), "Unhandled exception, restarting in 30 seconds...");
        }

        ///<SUMMARY>
        /// The automatic restart timer, 30 secs
        ///<SUMMARY>
        private static void RestartTimer()
        {
            // The hardware object is created before the sleep, so the reset call does not need to
            // construct anything after the 30 s wait.
            HW.PxTPU.Hardware hardware = new HW.PxTPU.Hardware();
            // We give the restart 30 seconds, to give engineers a chance to read the "restarting"
            // messagebox and if they wish click OK after looking at the log, a consequence of
            // the restart is that the log is destroyed.
            Thread.Sleep(30000);

            // Restart!
            hardware.Reset();
        }
        #endregion
    }
    #endregion
}
