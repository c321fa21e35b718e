using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    /// <summary>
    /// Dragging and caret following, driven on the X display: xdotool moves the pointer and the
    /// focus, and the caret-tracking stand-in reports the focused window to the bar.
    /// </summary>
    public class CaretTests : IDisposable
    {
        private readonly List<Process> windows = new List<Process>();

        /// <summary>
        /// Shows a small X window at x, y and gives it the input focus, as switching to another
        /// application would; it is closed when the test ends.
        /// </summary>
        private void FocusWindowAt(int x, int y)
        {
            string title = "caret" + x + "x" + y;
            this.windows.Add(Process.Start("xmessage", "-title " + title + " -geometry +" + x + "+" + y + " " + title));
            Bar.Run("timeout", "10 xdotool search --sync --name ^" + title + "$ windowfocus --sync");
        }

        /// <summary>
        /// Waits for the bar to reach a location, give or take the focused window's border.
        /// </summary>
        private static void WaitForLocation(HoolieUI bar, Point location)
        {
            Bar.WaitFor(() =>
            {
                Point now = Bar.Invoke(() => bar.Location);
                return Math.Abs(now.X - location.X) <= 2 && Math.Abs(now.Y - location.Y) <= 2;
            });
        }

        public void Dispose()
        {
            foreach (Process window in this.windows)
            {
                window.Kill();
            }
            if (Bar.Invoke(() => HoolieUI.Instance.CaretTracker.IsPinned))
            {
                Bar.Click(HoolieUI.HoolieUIShape.RectPinButton);
            }
        }

        [Fact]
        public void PressOnEmptyBarAreaAndMoveDragsTheBar()
        {
            HoolieUI bar = Bar.Start();
            Bar.Click(HoolieUI.HoolieUIShape.RectPinButton);
            Point start = Bar.Invoke(() => bar.Location);
            Bar.Run("xdotool", "mousemove " + (start.X + 210) + " " + (start.Y + 18) + " sleep 0.2 mousedown 1 sleep 0.2 mousemove " + (start.X + 230) + " " + (start.Y + 38) + " sleep 0.2 mousemove " + (start.X + 250) + " " + (start.Y + 58) + " sleep 0.2 mouseup 1");
            WaitForLocation(bar, new Point(start.X + 40, start.Y + 40));
        }

        [Fact]
        public void FocusElsewhereMovesTheBarBesideTheCaretOnTheSideThereIsRoomFor()
        {
            HoolieUI bar = Bar.Start();
            this.FocusWindowAt(600, 400);
            WaitForLocation(bar, new Point(625, 425));

            int right = SystemInformation.WorkingArea.Right - 80;
            this.FocusWindowAt(right, 300);
            WaitForLocation(bar, new Point(right - bar.Width - 25, 325));
        }

        [Fact]
        public void PinnedBarStaysAndUnpinningFollowsAgain()
        {
            HoolieUI bar = Bar.Start();
            this.FocusWindowAt(500, 300);
            WaitForLocation(bar, new Point(525, 325));

            Bar.Click(HoolieUI.HoolieUIShape.RectPinButton);
            Assert.True(Settings.MicPinned);
            this.FocusWindowAt(300, 500);
            Thread.Sleep(500);
            WaitForLocation(bar, new Point(525, 325));

            Bar.Click(HoolieUI.HoolieUIShape.RectPinButton);
            Assert.False(Settings.MicPinned);
            WaitForLocation(bar, new Point(325, 525));
        }
    }
}
