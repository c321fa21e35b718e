/*
 * Checks end to end that exiting from the tray menu saves the pin, the bar's position and the exit
 * time, and that a new process then opens its bar at the saved position.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class ExitTests
    {
        [Fact]
        public void TrayExitSavesPinAndLocationAndTheNextStartOpensThere()
        {
            HoolieUI bar = Bar.Start();
            Bar.Invoke(() => bar.MoveWindow(new Point(300, 420), false));
            Bar.Click(HoolieUI.HoolieUIShape.RectPinButton);
            // The exit menu item is private, so it is fetched by reflection and clicked on the
            // bar's UI thread.
            Bar.Invoke(() => ((MenuItem)Bar.Field(bar, "menuItemExit")).PerformClick());
            Bar.WaitFor(() => bar.IsDisposed);
            Assert.Equal(new Point(300, 420), Settings.MicUILocation);
            Assert.True(Settings.MicPinned);
            Assert.True(DateTime.Now - Settings.LastExited < TimeSpan.FromMinutes(1));

            ProcessStartInfo start = new ProcessStartInfo("mono", "Hoolie.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardInput = true };
            using (Process next = Process.Start(start))
            {
                try
                {
                    string window = Bar.Run("timeout", "20 xdotool search --sync --onlyvisible --name \"^Speech Microphone Bar$\"");
                    // The trailing space in the match keeps a position such as 300,4200 from
                    // passing.
                    Bar.WaitFor(() => Bar.Run("xdotool", "getwindowgeometry " + window).Contains("Position: 300,420 "), 15000);
                }
                finally
                {
                    // This runs even when a wait fails. It ends the second process and puts the
                    // pin and position back to unpinned and Point.Empty for later runs.
                    next.Kill();
                    Settings.MicPinned = false;
                    Settings.MicUILocation = Point.Empty;
                }
            }
        }
    }
}
