/*
 * Loads panels from Tpu.xml strings and checks what each section does. The first test uses every
 * section: preloads, skins, initializers, data plug-ins, title bar, screens, keyboard hookups and
 * startup. The other tests cover failures: a screen that fails to initialize is replaced by its
 * BackupType, and an ApplicationGrant disables a screen together with its shortcut bar. A missing
 * active skin falls back to the default, wrong or unknown types are logged while the rest still
 * load, and a hookup that fails to initialize gets no keys. Helper types record what happened in
 * static fields, so a test clears the fields it reads before it builds a panel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using Xunit;
using Transport = DRAVEVIO.Robotics.Paint.Log.Network.Transport;

namespace TPU.Tests
{
    public class LoadingTests
    {
        /// <summary>
        /// ActiveSkin points to the second skin, so the AliceBlue asserted below proves the
        /// reference is followed rather than the first skin being taken.
        /// </summary>
        private const string Skins = "<Skins><ActiveSkin ref=\"Blue\" /><Skin Name=\"Red\" BackColor=\"Red\" /><Skin Name=\"Blue\" BackColor=\"AliceBlue\" /></Skins>";

        [Fact]
        public void EverySectionOfTpuXmlLoads()
        {
            // Hookup.Keys is static and shared with HookupWhoseInitializeFailsGetsNoKeys, so it is
            // cleared before this panel is built.
            Hookup.Keys.Clear();
            // ScreenB is named as "type, assembly" while ScreenA has no assembly, and both forms
            // are expected to load in the order listed.
            string xml = "<Preloads><Preload Type=\"TPU.Tests.Preload\" /></Preloads>" + Skins +
                "<Initializers><Initializer Type=\"TPU.Tests.Initializer\" Assembly=\"TPU.Tests\" /></Initializers>" +
                "<Data><Data Type=\"TPU.Tests.DataPlugIn\" /></Data><TitleBar />" +
                "<Screens><Screen Type=\"TPU.Tests.ScreenA\" /><Screen Type=\"TPU.Tests.ScreenB, TPU.Tests\" /></Screens>" +
                "<Keyboard><Hookups><Hookup Type=\"TPU.Tests.Hookup\" /></Hookups></Keyboard>" +
                "<Startup><Startup Type=\"TPU.Tests.StartupScreen\" /></Startup>";
            using (Panel panel = new Panel(xml))
            {
                ITpuApplication app = panel.App;
                Assert.Equal(new[] { "ScreenA", "ScreenB" }, app.Screens.Cast<TpuWindowBase>().Select(o => o.Name));
                // AliceBlue is expected on a screen other than the first, on the active screen and
                // on the title bar, so the active skin reaches every window.
                Assert.Equal(Color.AliceBlue, ((TpuWindowBase)app.Screens[1]).BackColor);
                Assert.Equal(Color.AliceBlue, app.ActiveScreen.BackColor);
                Assert.Equal(Color.AliceBlue, panel.Find<TpuWndTitleBar>().BackColor);

                // The initializer is expected to receive a startup object whose application is
                // this panel's application.
                Assert.Same(app, Initializer.Startup.TpuApplication);
                Assert.Equal("Test initializer", Initializer.SecondLine);

                // Single throws unless DataObjects holds exactly one item, so the one Data entry
                // must give exactly one object.
                DataPlugIn data = (DataPlugIn)app.DataObjects.Cast<object>().Single();
                Assert.Same(app, data.Application);

                // The preload is expected to run on the thread pool rather than on the test
                // thread, so the test waits up to 100 × 20 ms = 2 s for it to appear.
                for (int i = 0; i < 100 && Preload.Last == null; i++)
                {
                    Thread.Sleep(20);
                }
                Assert.True(Preload.Last.OnThreadPool);
                // The preloaded object is expected to be registered in the DataManager under its
                // type name.
                Assert.Same(Preload.Last, app.DataManager.GetObject("TPU.Tests.Preload"));

                Assert.Same(app, StartupScreen.Last.PlugInApplication);
                Assert.NotNull(StartupScreen.Last.Node);

                // One Down must reach the configured hookup exactly once.
                panel.Key(enumKeys.Down);
                Assert.Equal(new[] { "Hookup Down" }, Hookup.Keys);

                // Closing the frame is expected to dispose the data plug-ins.
                panel.Frame.Close();
                Assert.True(data.Disposed);
            }
        }

        [Fact]
        public void ScreenThatFailsInitializeIsReplacedByItsBackupType()
        {
            // RefusingScreen fails to initialize. Its BackupType, ScreenB, is built from the same
            // XML node, so the Extra attribute reaches ScreenB too.
            using (Panel panel = new Panel("<Screens><Screen Type=\"TPU.Tests.RefusingScreen\" BackupType=\"TPU.Tests.ScreenB\" Extra=\"1\" /></Screens>"))
            {
                ScreenB screen = (ScreenB)panel.App.Screens.Cast<object>().Single();
                Assert.Equal("1", screen.Node.Attributes["Extra"].Value);
            }
        }

        [Fact]
        public void ScreenWithApplicationGrantShowsDisabledWithItsShortcutBar()
        {
            using (Panel panel = new Panel("<Screens><Screen Type=\"TPU.Tests.ScreenA\" ApplicationGrant=\"Admin\" /></Screens>"))
            {
                ScreenA screen = (ScreenA)panel.App.Screens[0];
                // ActivateScreen still reports success even though the grant disables the screen
                // and its shortcut bar.
                Assert.True(panel.App.ActivateScreen(0));
                Assert.False(screen.Enabled);
                Assert.False(panel.Find<TpuShortcutBar>().Enabled);

                // F1 must not reach the disabled screen, so "command 7" must not appear among its
                // recorded calls.
                panel.Key(enumKeys.F1);
                Assert.DoesNotContain("command 7", screen.Calls);
            }
        }

        [Fact]
        public void MissingActiveSkinFallsBackToTheDefaultSkin()
        {
            // There is no ActiveSkin element, so even the one Red skin is not used, and the screen
            // keeps the default WhiteSmoke.
            using (Panel panel = new Panel("<Skins><Skin Name=\"Red\" BackColor=\"Red\" /></Skins><Screens><Screen Type=\"TPU.Tests.ScreenA\" /></Screens>"))
            {
                Assert.Equal(Color.WhiteSmoke, ((TpuWindowBase)panel.App.Screens[0]).BackColor);
            }
        }

        [Fact]
        public void WrongAndUnknownTypesAreLoggedAndTheRestStillLoad()
        {
            // Initializer.Startup is static and is set by EverySectionOfTpuXmlLoads, so it is
            // reset here. Only then does NotNull below prove that this panel ran the initializer.
            Initializer.Startup = null;
            Transport transport = Transport.Instance;
            // ScreenA listed as an initializer and the unknown type Nothing listed as a screen
            // must be logged. The real Initializer and ScreenA listed after them must still load.
            string xml = "<Initializers><Initializer Type=\"TPU.Tests.ScreenA\" /><Initializer Type=\"TPU.Tests.Initializer\" /></Initializers>" +
                "<Screens><Screen Type=\"TPU.Tests.Nothing\" /><Screen Type=\"TPU.Tests.ScreenA\" /></Screens>";
            using (Panel panel = new Panel(xml))
            {
                Assert.NotNull(Initializer.Startup);
                Assert.IsType<ScreenA>(panel.App.Screens.Cast<object>().Single());
                // The logged text is read back from the shared Transport instance as its ToString.
                Assert.Contains("Can't create instance of 'TPU.Tests.ScreenA'", transport.ToString());
                Assert.Contains("type 'TPU.Tests.Nothing' not found", transport.ToString());
            }
        }

        [Fact]
        public void HookupWhoseInitializeFailsGetsNoKeys()
        {
            Hookup.Keys.Clear();
            // RefusedHookup comes first and fails to initialize. Only the Hookup after it may
            // record Left.
            using (Panel panel = new Panel("<Keyboard><Hookups><Hookup Type=\"TPU.Tests.RefusedHookup\" /><Hookup Type=\"TPU.Tests.Hookup\" /></Hookups></Keyboard>"))
            {
                panel.Key(enumKeys.Left);
                Assert.Equal(new[] { "Hookup Left" }, Hookup.Keys);
            }
        }
    }
}
