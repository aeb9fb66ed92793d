/*
 * Drives a panel built from a Tpu.xml fragment through its automation interface and its
 * application services, and checks the results. The automation side covers injected keys, XML and
 * bitmap screen dumps and the info text; the application side covers plug-ins, objects looked up
 * by type name, resources and the language. Each test builds its Panel inside a using block, so
 * the panel is disposed even when an assertion fails. The dumps are collected through events, and
 * each test reads a dump right after requesting it. These tests therefore expect the dump events
 * to fire before the request call returns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using DRAVEVIO.Robotics.Paint.Resources;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using Xunit;
using HW = DRAVEVIO.Robotics.Paint.TPU.Hardware;

namespace TPU.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// The active skin is Blue, whose back colour is AliceBlue, and the screens are ScreenA and
        /// then ScreenB. ScreenDumpIsTheFrameAsPainted reads that AliceBlue back from a pixel of
        /// the active screen.
        /// </summary>
        private const string TwoScreens = "<Skins><ActiveSkin ref=\"Blue\" /><Skin Name=\"Blue\" BackColor=\"AliceBlue\" /></Skins>" +
            "<Screens><Screen Type=\"TPU.Tests.ScreenA\" /><Screen Type=\"TPU.Tests.ScreenB\" /></Screens>";

        /// <summary>
        /// XmlDocument.LoadXml is used directly as the event handler, so each delivered dump string
        /// replaces the whole document. The handler is removed right after the request, so a later
        /// dump of the same panel can't reload a document that was already returned.
        /// </summary>
        private static XmlDocument Dump(Panel panel)
        {
            XmlDocument doc = new XmlDocument();
            panel.Automation.OnScreenDumpXml += doc.LoadXml;
            panel.Automation.RequestScreenDumpXml();
            panel.Automation.OnScreenDumpXml -= doc.LoadXml;
            return doc;
        }

        [Fact]
        public void InjectedKeysDriveThePanelAndTheDumpShowsIt()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                // Every key event is recorded as its kind followed by the key name. The activation
                // handler added next writes into the same list, so the list shows how the
                // activation is ordered against the key events.
                List<string> seen = panel.RecordKeys();
                panel.Automation.OnWindowActivated += delegate(TpuWindowBase window) { seen.Add("activated " + window.Name); };
                panel.Automation.TpuKey(new TpuKeyEventArgs(enumKeys.Down));
                panel.Automation.TpuKey(new TpuKeyEventArgs(enumKeys.EnterOk));
                // Each injected key is expected as down, then char, then up. After Down, EnterOk
                // activates ScreenB while its key-down is handled, so the activation entry sits
                // between down EnterOk and char EnterOk.
                Assert.Equal(new[] { "down Down", "char Down", "up Down", "down EnterOk", "activated ScreenB", "char EnterOk", "up EnterOk" }, seen);

                XmlElement root = Dump(panel).DocumentElement;
                Assert.Equal("FrmMain", root.GetAttribute("Name"));
                // Bounds is written in Rectangle.ToString form. ScreenB starts 24 pixels down and
                // ends at 216 (24 + 192), inside the 240-pixel-high frame that
                // ScreenDumpIsTheFrameAsPainted asserts.
                Assert.Equal("{X=0,Y=24,Width=320,Height=192}", ((XmlElement)root.SelectSingleNode("Control[@Name='ScreenB']")).GetAttribute("Bounds"));
                XmlElement title = (XmlElement)root.SelectSingleNode("Control[@Name='tpuWndTitleBar']");
                Assert.Equal("ScreenB", title.GetAttribute("Text"));
                // Boolean properties are dumped as bool.ToString text, so the value is "False"
                // with a capital F. The title bar's text follows the active screen's name.
                Assert.Equal("False", title.GetAttribute("TpuCanFocus"));
                Assert.Equal("DRAVEVIO.Robotics.Paint.TPU.Controls.Internal.TpuWndTitleBar", title.GetAttribute("Type"));
            }
        }

        [Fact]
        public void DumpHoldsListBoxAndGridSelections()
        {
            using (Panel panel = new Panel(""))
            {
                DumpScreen screen = new DumpScreen();
                panel.App.TpuShow(screen);
                XmlElement root = Dump(panel).DocumentElement;
                // Control-specific values are dumped as attributes named type_property. The XPath
                // therefore finds the list box by its attribute rather than by the control's name.
                Assert.Equal("two", root.SelectSingleNode("//Control/@TpuListBox_SelectedText").Value);
                XmlElement grid = (XmlElement)root.SelectSingleNode("//Control[@TpuGrid_Row]");
                // DumpScreen is expected to select row 1, column 0 of its grid, and the dump adds
                // the text of that cell, "c".
                Assert.Equal("1", grid.GetAttribute("TpuGrid_Row"));
                Assert.Equal("0", grid.GetAttribute("TpuGrid_Column"));
                Assert.Equal("c", grid.GetAttribute("TpuGrid_SelectedItem_Text"));

                // TpuGrid.Row is a plain auto-property with no range check and no Invalidate, so 2
                // is stored exactly as given. The next dump is expected to carry no selected-item
                // text for that position.
                screen.Grid.Row = 2;
                grid = (XmlElement)Dump(panel).SelectSingleNode("//Control[@TpuGrid_Row]");
                Assert.False(grid.HasAttribute("TpuGrid_SelectedItem_Text"));
            }
        }

        [Fact]
        public void ScreenDumpIsTheFrameAsPainted()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                // The warning is shown and the panel is pumped for 300 ms before dumping, so the
                // indicator is part of the frame compared below.
                panel.App.TpuShowMessage("Warning", enumIndicatorType.Warning);
                Panel.Pump(300);
                Bitmap requested = null;
                // The handler fills requested only if OnScreenDump fires before RequestScreenDump
                // returns. Otherwise requested stays null and the Size check below throws.
                panel.Automation.OnScreenDump += delegate(Bitmap bitmap) { requested = bitmap; };
                panel.Automation.RequestScreenDump();
                Bitmap dump = panel.Automation.GenerateScreenDump();

                Assert.Equal(new Size(320, 240), dump.Size);
                Assert.Equal(new Size(320, 240), requested.Size);
                // Pixel (300,100) lies on the active screen and must show the Blue skin's
                // AliceBlue. Pixel (200,200) is expected in the warning colour 255,235,235, from
                // the indicator that IndicatorTests places just above the shortcut bar.
                Assert.Equal(Color.AliceBlue.ToArgb(), dump.GetPixel(300, 100).ToArgb());
                Assert.Equal(Color.FromArgb(255, 235, 235).ToArgb(), dump.GetPixel(200, 200).ToArgb());
            }
        }

        [Fact]
        public void InfoTextShowsOnTheMenu()
        {
            using (Panel panel = new Panel(""))
            {
                panel.Automation.SetInfoText("Robot 1 ready");
                // With an empty configuration, the active screen is expected to be a TpuWndMain;
                // the cast throws if it is anything else.
                Assert.Equal("Robot 1 ready", ((TpuWndMain)panel.App.ActiveScreen).InfoText);
            }
        }

        [Fact]
        public void PlugInServicesOfTheApplication()
        {
            using (Panel panel = new Panel(""))
            {
                ITpuApplication app = panel.App;
                DataPlugIn plugIn = new DataPlugIn();
                // AddPlugIn is expected to call Initialize with the application and to list the
                // plug-in in DataObjects. DataObjects is a non-generic IEnumerable, so it is cast
                // to object before Contains.
                app.AddPlugIn(plugIn);
                Assert.Same(app, plugIn.Application);
                Assert.Contains(plugIn, app.DataObjects.Cast<object>());

                // Asking for the Win32 hardware type by its name must give back the very object
                // that the Hardware property returns, not a new instance.
                Assert.Same(app.Hardware, app.GetObject<HW.Hardware>("DRAVEVIO.Robotics.Paint.TPU.Hardware.Win32.Hardware"));
                // A string consumer is keyed by that string, and the TPU resources hold English
                // text for Saving. The test object is keyed by its assembly's name, which has no
                // such entry, so GetString falls back to the enum value's own name.
                Assert.Equal("Saving, please wait...", app.LoadResources("TPU").GetString(enumIndicatorText.Saving));
                Assert.Equal("Saving", app.LoadResources(this).GetString(enumIndicatorText.Saving));

                // Setting the application's language must reach the static ResourceManager
                // singleton. That singleton is shared by every test in the run, so English is set
                // back at the end.
                Language english = app.Language;
                Assert.Equal("en", english.ID);
                Language other = new Language(english.Source, "de", "Deutsch", "", "");
                app.Language = other;
                Assert.Same(other, ResourceManager.Instance.Language);
                app.Language = english;
            }
        }
    }
}
