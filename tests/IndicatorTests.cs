/*
 * Checks the message indicator, which the application drives through TpuShowMessage,
 * TpuShowWaitingMessage and TpuSetProgress. The tests cover where the indicator sits against the
 * shortcut bar, how it grows for long text, which message types dismiss themselves, and how
 * progress is clamped and reset. Both controls are found in the panel's control tree by type.
 * Their state is read right after each call, so the calls are expected to take effect on the
 * calling thread.
 */
using System.Diagnostics;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using Xunit;

namespace TPU.Tests
{
    public class IndicatorTests
    {
        [Fact]
        public void MessageShowsAboveTheShortcutBarAndHides()
        {
            using (Panel panel = new Panel(""))
            {
                TpuIndicator indicator = panel.Find<TpuIndicator>();
                TpuShortcutBar bar = panel.Find<TpuShortcutBar>();
                panel.App.TpuShowMessage("Hello");
                Assert.Equal("Hello", indicator.Text);
                // A one-line message gives an indicator 24 pixels high whose bottom is one pixel
                // below the bar's top, so the two overlap by one row.
                Assert.Equal(24, indicator.Height);
                Assert.Equal(bar.Top + 1, indicator.Bottom);

                panel.App.TpuShowMessage("A message long enough to be wrapped over several lines of the indicator", enumIndicatorType.Warning);
                // Wrapped text makes the indicator taller while its bottom stays put, so it grows
                // upward.
                Assert.True(indicator.Height > 24);
                Assert.Equal(bar.Top + 1, indicator.Bottom);

                // An empty message clears the text and moves the indicator's top to the bar's top.
                panel.App.TpuShowMessage("");
                Assert.Equal("", indicator.Text);
                Assert.Equal(bar.Top, indicator.Top);
            }
        }

        [Fact]
        public void TypedMessageDismissesItselfAndWaitingMessageStays()
        {
            using (Panel panel = new Panel(""))
            {
                TpuIndicator indicator = panel.Find<TpuIndicator>();
                panel.App.TpuShowMessage("Done", enumIndicatorType.Information);
                Stopwatch watch = Stopwatch.StartNew();
                // Pumps in 50 ms steps for at most 10 s until the text clears. An Information
                // message must not clear before 2500 ms; a clear at, say, 3000 ms passes the range
                // check below.
                while (indicator.Text.Length > 0 && watch.ElapsedMilliseconds < 10000)
                {
                    Panel.Pump(50);
                }
                Assert.Equal("", indicator.Text);
                Assert.InRange(watch.ElapsedMilliseconds, 2500, 10000);

                // A Waiting message must still show after 4 s of pumping, which is longer than the
                // Information message was allowed to take.
                panel.App.TpuShowMessage("Busy", enumIndicatorType.Waiting);
                Panel.Pump(4000);
                Assert.Equal("Busy", indicator.Text);
            }
        }

        [Fact]
        public void WaitingMessageShowsTheEnglishText()
        {
            using (Panel panel = new Panel(""))
            {
                panel.App.TpuShowWaitingMessage(enumIndicatorText.Connecting);
                // The shown text comes from the English resources for Connecting, not from the
                // enum name.
                Assert.Equal("Connecting to the robot...", panel.Find<TpuIndicator>().Text);
            }
        }

        [Fact]
        public void ProgressIsClampedAndClearedByTypedMessages()
        {
            using (Panel panel = new Panel(""))
            {
                TpuIndicator indicator = panel.Find<TpuIndicator>();
                panel.App.TpuShowMessage("Copying", enumIndicatorType.Waiting);
                panel.App.TpuSetProgress(150);
                // 150 is clamped to 100.
                Assert.Equal(100, indicator.Progress);
                panel.App.TpuSetProgress(-5);
                // A negative value gives -1 rather than 0.
                Assert.Equal(-1, indicator.Progress);

                panel.App.TpuSetProgress(30);
                panel.App.TpuShowMessage("Still copying");
                // A message without a type keeps the progress of 30, while a typed one
                // (Information here) resets it to -1.
                Assert.Equal(30, indicator.Progress);
                panel.App.TpuShowMessage("Copied", enumIndicatorType.Information);
                Assert.Equal(-1, indicator.Progress);
            }
        }
    }
}
