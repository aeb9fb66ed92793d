/*
 * Starts the TPU application for real and checks the dump file it writes in
 * Persistent/TpuDump.txt. The first test runs Main in-process on a separate thread, waits for the
 * visible FrmMain and closes it. The second copies the whole output folder, configures
 * CrashingPlugIn as a startup plug-in and runs TPU.exe under mono as a child process. Both delete
 * any old dump first, so the assertions only see text from their own run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using Xunit;

namespace TPU.Tests
{
    /// <summary>
    /// Throws on a background thread a moment after the frame has started.
    /// </summary>
    public class CrashingPlugIn : ITpuPlugIn
    {
        public void Initialize(ITpuApplication application)
        {
            // The thread waits two seconds so the exception comes after startup has finished, and
            // nothing catches it, so it escapes the thread as unhandled.
            Thread thread = new Thread(delegate()
            {
                Thread.Sleep(2000);
                throw new InvalidOperationException("crash from a background thread");
            });
            // As a background thread it never holds the process open by itself; the process ends
            // through the unhandled exception.
            thread.IsBackground = true;
            thread.Start();
        }
    }

    public class LogDumpTests
    {
        [Fact]
        public void ClosingTheFrameDumpsTheLog()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Overwrites Resources/Tpu.xml with the shipped configuration, so this run does not
            // start with a configuration left behind by another test.
            File.Copy(Path.Combine(folder, "Shipped", "Tpu.xml"), Path.Combine(folder, "Resources", "Tpu.xml"), true);
            string dump = Path.Combine(folder, "Persistent", "TpuDump.txt");
            File.Delete(dump);
            // Main is looked up as a non-public static method and invoked through reflection with
            // no arguments.
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main runs on its own thread so this thread stays free to poll for the form and later
            // wait for Main to return.
            Thread thread = new Thread(delegate() { main.Invoke(null, null); });
            thread.Start();
            FrmMain frame = null;
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms, for up to 20 seconds, until a visible FrmMain shows up in
            // Application.OpenForms.
            while (frame == null && watch.ElapsedMilliseconds < 20000)
            {
                Thread.Sleep(50);
                frame = Application.OpenForms.OfType<FrmMain>().FirstOrDefault(o => o.Visible);
            }
            // BeginInvoke runs Close on the thread that owns the form, without blocking the test
            // thread.
            frame.BeginInvoke(new MethodInvoker(frame.Close));

            // Closing the frame must end Main within 20 seconds; only then is the dump expected to
            // contain the constructor entry.
            Assert.True(thread.Join(20000));
            Assert.Contains("TPU.FrmMain::FrmMain()", File.ReadAllText(dump));
        }

        [Fact]
        public void UnhandledExceptionDumpsTheLogAndResetsThePanel()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tpu-crash-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                // Rebuilds each file's relative path under the temporary folder: with base
                // "/app/bin/" and file "/app/bin/Resources/Tpu.xml", the trimmed base has 8
                // characters, which leaves "/Resources/Tpu.xml".
                string target = folder + file.Substring(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/').Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The configuration keeps Panel.Menu and adds a Startup entry that loads
            // CrashingPlugIn by type and assembly name.
            File.WriteAllText(Path.Combine(folder, "Resources", "Tpu.xml"), "<TPU>" + Panel.Menu + "<Startup><Startup Type=\"TPU.Tests.CrashingPlugIn, TPU.Tests\" /></Startup></TPU>");
            File.Delete(Path.Combine(folder, "Persistent", "TpuDump.txt"));
            ProcessStartInfo start = new ProcessStartInfo("mono", "TPU.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;

            Stopwatch watch = Stopwatch.StartNew();
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(90000));
                Assert.NotEqual(0, process.ExitCode);
            }
            // The run must last between 30 and 90 seconds, so exiting right after the crash two
            // seconds in fails the test.
            Assert.InRange(watch.ElapsedMilliseconds, 30000, 90000);
            string log = File.ReadAllText(Path.Combine(folder, "Persistent", "TpuDump.txt"));
            Assert.Contains("Domain has an unhandled exeption", log);
            Assert.Contains("crash from a background thread", log);
            // The copied folder is removed only when every assertion has passed.
            Directory.Delete(folder, true);
        }
    }
}
