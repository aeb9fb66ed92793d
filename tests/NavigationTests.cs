/*
 * Drives the frame through the Panel harness by key presses and direct calls, and checks which
 * screen is active, the title bar and the calls each test screen recorded. The tests cover menu
 * selection, refusals to close, the title bar tracking the active window, windows shown with
 * TpuShow, the queueing of non-dismissable windows by priority, internal windows, the screen saver
 * and desktop keys passed through the Win32 message filter. ShortcutBarTests checks the soft keys:
 * F1 runs the active window's shortcut and counts it in the key-press data, and an IMenuUas can
 * refuse the shortcut.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using Xunit;
using Win32Hardware = DRAVEVIO.Robotics.Paint.TPU.Hardware.Win32.Hardware;

namespace TPU.Tests
{
    public class NavigationTests
    {
        /// <summary>
        /// ScreenA is listed first, so it is Screens[0] and the first menu entry; ScreenB is
        /// Screens[1].
        /// </summary>
        private const string TwoScreens = "<Screens><Screen Type=\"TPU.Tests.ScreenA\" /><Screen Type=\"TPU.Tests.ScreenB\" /></Screens>";

        [Fact]
        public void MenuActivatesTheChosenScreenAndEscapeGoesBack()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                TpuWndTitleBar title = panel.Find<TpuWndTitleBar>();
                // The test expects the menu cursor to start on ScreenA, so one Down followed by
                // EnterOk opens ScreenB.
                panel.Key(enumKeys.Down);
                panel.Key(enumKeys.EnterOk);
                ScreenB screen = (ScreenB)panel.App.ActiveScreen;
                Assert.Equal("ScreenB", title.Text);
                Assert.Contains(screen, panel.Frame.Controls.Cast<Control>());

                // With CanClose false, TpuCanCloseWindow refuses, so Escape reaches the screen's
                // TpuKeyDown but ScreenB stays active.
                screen.CanClose = false;
                panel.Key(enumKeys.EnterEscape);
                Assert.Same(screen, panel.App.ActiveScreen);
                Assert.Contains("down EnterEscape", screen.Calls);

                screen.CanClose = true;
                // Once the screen can close, TeachStartPanel brings back the menu, TpuWndMain, and
                // the title returns to "Menu".
                panel.Key(enumKeys.TeachStartPanel);
                Assert.IsType<TpuWndMain>(panel.App.ActiveScreen);
                Assert.Equal("Menu", title.Text);

                // One Up from ScreenB's entry selects ScreenA, so the menu is expected to keep its
                // cursor where it was.
                panel.Key(enumKeys.Up);
                panel.Key(enumKeys.EnterOk);
                Assert.IsType<ScreenA>(panel.App.ActiveScreen);
                // Finishing a screen that was opened from the menu goes back to the menu.
                panel.App.TpuFinishWindow(panel.App.ActiveScreen);
                Assert.IsType<TpuWndMain>(panel.App.ActiveScreen);
            }
        }

        [Fact]
        public void TitleBarFollowsTheActiveWindowsTitleAndImage()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                TpuWndTitleBar title = panel.Find<TpuWndTitleBar>();
                ScreenA screen = (ScreenA)panel.App.Screens[0];
                Bitmap image = new Bitmap(16, 16);
                // The screen is activated before it changes, so the title bar must pick up changes
                // to the already active window, not just its state at activation.
                panel.App.ActivateScreen(0);
                screen.Text = "Renamed";
                screen.ChangeImage(image);
                Assert.Equal("Renamed", title.Text);
                Assert.Same(image, title.Image);
            }
        }

        [Fact]
        public void TpuShowInitializesTheWindowWithItsXml()
        {
            using (Panel panel = new Panel(""))
            {
                TestScreen window = new TestScreen();
                // The XML string reaches TestScreen.Initialize as a node, and TestScreen keeps it
                // in Node, where the attribute is read.
                panel.App.TpuShow(window, "<Config Value=\"3\" />");
                Assert.Same(window, panel.App.ActiveScreen);
                Assert.Equal("3", window.Node.Attributes["Value"].Value);
            }
        }

        [Fact]
        public void NonDismissableWindowKeepsItsPlaceAndQueuesRequests()
        {
            using (Panel panel = new Panel(""))
            {
                TestScreen first = new TestScreen { Dismissable = false, PriorityLevel = 2 };
                TestScreen same = new TestScreen { Dismissable = false, PriorityLevel = 2 };
                TestScreen higher = new TestScreen { Dismissable = false, PriorityLevel = 3 };
                panel.App.TpuShow(first);
                // ShowMenu does not displace a non-dismissable window; "same" has equal priority
                // 2, so it is queued and "first" stays active.
                panel.App.ShowMenu();
                panel.App.TpuShow(same);
                Assert.Same(first, panel.App.ActiveScreen);

                // Priority 3 beats 2, so "higher" takes over even though "first" is
                // non-dismissable.
                panel.App.TpuShow(higher);
                Assert.Same(higher, panel.App.ActiveScreen);

                higher.Dismissable = true;
                // Each window is made dismissable before it is finished; "same" comes back before
                // "first", so the queued request takes precedence over the window it was waiting
                // behind.
                panel.App.TpuFinishWindow(higher);
                Assert.Same(same, panel.App.ActiveScreen);
                same.Dismissable = true;
                panel.App.TpuFinishWindow(same);
                Assert.Same(first, panel.App.ActiveScreen);
            }
        }

        [Fact]
        public void QueuedWindowIsNotOverriddenByTheLastMainWindow()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                TestScreen blocking = new TestScreen { Dismissable = false };
                TestScreen queued = new TestScreen();
                panel.App.ActivateScreen(0);
                // "blocking" covers ScreenA, and "queued" has to wait behind it.
                panel.App.TpuShow(blocking);
                panel.App.TpuShow(queued);
                Assert.Same(blocking, panel.App.ActiveScreen);

                blocking.Dismissable = true;
                // When "blocking" finishes, the queued window comes next, not ScreenA; only after
                // "queued" finishes does ScreenA, the last main window, return.
                panel.App.TpuFinishWindow(blocking);
                Assert.Same(queued, panel.App.ActiveScreen);
                panel.App.TpuFinishWindow(queued);
                Assert.IsType<ScreenA>(panel.App.ActiveScreen);
            }
        }

        [Fact]
        public void InternalWindowShowsInPlaceAndIsUnwoundWhenAnotherWindowActivates()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                ScreenA screen = (ScreenA)panel.App.Screens[0];
                TestScreen inner = new TestScreen { Text = "Inner" };
                panel.App.ActivateScreen(0);
                // The internal window becomes the active child while ScreenA stays the active
                // screen; the title bar and the keys follow the child.
                screen.ShowInternal(inner);
                Assert.Same(inner, panel.App.ActiveChildScreen);
                Assert.Same(screen, panel.App.ActiveScreen);
                Assert.Equal("Inner", panel.Find<TpuWndTitleBar>().Text);
                panel.Key(enumKeys.Down);
                Assert.Contains("down Down", inner.Calls);

                // Opening the menu deactivates both the internal window and its host and clears
                // both internal-window flags.
                panel.App.ShowMenu();
                Assert.Contains("deactivate", inner.Calls);
                Assert.Contains("deactivate", screen.Calls);
                Assert.False(inner.InternalWindow);
                Assert.False(screen.ShowingInternalWindow);
                Assert.IsType<TpuWndMain>(panel.App.ActiveChildScreen);
            }
        }

        [Fact]
        public void AfterTheScreenSaverDimmedTheWakeUpKeyIsSwallowed()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                // RecordKeys returns the list of key events seen after this point, so the first
                // assertion checks that nothing arrived.
                List<string> seen = panel.RecordKeys();
                panel.App.ScreenSave = true;
                // The first key while the screen saver is on only clears ScreenSave and produces
                // no event.
                panel.Key(enumKeys.Down);
                Assert.Empty(seen);
                Assert.False(panel.App.ScreenSave);

                panel.Key(enumKeys.Down);
                // A normal key yields three events in order: down, char, up.
                Assert.Equal(new[] { "down Down", "char Down", "up Down" }, seen);

                panel.App.ScreenSave = true;
                // ScreenSave is set again, and the test still expects EnterOk to open ScreenB, the
                // entry the second Down moved to.
                panel.Key(enumKeys.EnterOk);
                Assert.IsType<ScreenB>(panel.App.ActiveScreen);
            }
        }

        [Fact]
        public void DesktopKeysReachThePanelAsItsKeys()
        {
            using (Panel panel = new Panel(TwoScreens))
            {
                // The harness hardware is the Win32 implementation, tested here through its
                // IMessageFilter face.
                IMessageFilter hardware = (Win32Hardware)panel.App.Hardware;
                panel.App.ActivateScreen(0);
                // Down and up messages for Escape, plus a down message for A, all addressed to the
                // frame's handle.
                Message down = Message.Create(panel.Frame.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
                Message up = Message.Create(panel.Frame.Handle, 0x101, (IntPtr)Keys.Escape, IntPtr.Zero);
                Message other = Message.Create(panel.Frame.Handle, 0x100, (IntPtr)Keys.A, IntPtr.Zero);

                // PreFilterMessage returns true when it takes a message: Escape is held as
                // EnterEscape while down and takes ScreenA back to the menu; after the up message
                // it is no longer pressed, and A is not taken.
                Assert.True(hardware.PreFilterMessage(ref down));
                Assert.True(panel.App.TpuKeyPressed(enumKeys.EnterEscape));
                Assert.IsType<TpuWndMain>(panel.App.ActiveScreen);
                Assert.True(hardware.PreFilterMessage(ref up));
                Assert.False(panel.App.TpuKeyPressed(enumKeys.EnterEscape));
                Assert.False(hardware.PreFilterMessage(ref other));
            }
        }
    }

    public class ShortcutBarTests
    {
        [Fact]
        public void SoftKeyRunsTheWindowsCommandAndCountsIt()
        {
            using (Panel panel = new Panel("<Screens><Screen Type=\"TPU.Tests.ScreenA\" /></Screens>"))
            {
                ScreenA screen = (ScreenA)panel.App.Screens[0];
                panel.App.ActivateScreen(0);
                // F1 is the first soft key, so it runs shortcut 7 that TestScreen adds; each run
                // is counted under "ScreenA.7", from the window name and the shortcut ID.
                panel.Key(enumKeys.F1);
                panel.Key(enumKeys.F1);
                Assert.Equal(new[] { "command 7", "command 7" }, screen.Calls);
                Assert.Contains(new KeyValuePair<string, int>("ScreenA.7", 2), panel.Automation.GetKeyPressData());

                // F2 has no shortcut, so it arrives as a plain key in TpuKeyDown.
                panel.Key(enumKeys.F2);
                Assert.Contains("down F2", screen.Calls);

                TpuShortcutBar.TpuShortcutMenu menu = new TpuShortcutBar.TpuShortcutMenu();
                menu.Shortcuts.Add(new TpuShortcutBar.TpuShortcut(9, "Other"));
                // The menu set here replaces the screen's own menu, so F1 runs shortcut 9; the
                // test expects UpdateShortcutMenu to bring back shortcut 7.
                panel.App.SetShortcutMenu(menu);
                panel.Key(enumKeys.F1);
                panel.App.UpdateShortcutMenu();
                panel.Key(enumKeys.F1);
                // Skip(3) drops "command 7", "command 7" and "down F2" from the first part of the
                // test.
                Assert.Equal(new[] { "command 9", "command 7" }, screen.Calls.Skip(3));
            }
        }

        [Fact]
        public void ShortcutNotGrantedGoesToOnUasNotGranted()
        {
            using (Panel panel = new Panel("<Screens><Screen Type=\"TPU.Tests.ScreenA\" /></Screens>"))
            {
                ScreenA screen = (ScreenA)panel.App.Screens[0];
                MenuUas uas = new MenuUas();
                panel.App.ActivateScreen(0);
                panel.Automation.SetMenuUas(uas);
                // While Grant is false, F1 goes to OnUasNotGranted; only the granted press runs
                // the command and is counted, so the count is 1.
                panel.Key(enumKeys.F1);
                uas.Grant = true;
                panel.Key(enumKeys.F1);
                Assert.Equal(new[] { "refused 7", "command 7" }, screen.Calls);
                Assert.Contains(new KeyValuePair<string, int>("ScreenA.7", 1), panel.Automation.GetKeyPressData());
            }
        }
    }
}
