/*
 * Loads the shipped Tpu.xml into the Panel harness and checks that startup leaves the menu visible
 * and active, with "Menu" in the title bar.
 */
using System;
using System.IO;
using DRAVEVIO.Robotics.Paint.TPU.Controls.Internal;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using Xunit;

namespace TPU.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShippedConfigurationShowsTheMenuWithItsNameInTheTitleBar()
        {
            string shipped = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shipped", "Tpu.xml"));
            // The configuration is the file shipped in the output folder, read as is.
            using (Panel panel = new Panel(shipped, false))
            {
                Assert.IsType<TpuWndMain>(panel.App.ActiveScreen);
                Assert.True(panel.App.ActiveScreen.Visible);
                Assert.Equal("Menu", panel.Find<TpuWndTitleBar>().Text);
            }
        }
    }
}
