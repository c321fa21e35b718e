/*
 * Checks the popout that the Correct and Delete buttons open next to the bar: its mode, text, side
 * and bounds. It also checks that the popout follows the bar, opens above when the working area
 * has no room below, and stays hidden while speech sleeps. Tests that open the popout hide it
 * again with FastHideRecoPopout.
 */
using System.Drawing;
using System.Speech.Recognition;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class PopoutTests
    {
        private static UIPopout Popout()
        {
            // recoPopout is read directly as a field of the bar's instance.
            return HoolieUI.Instance.recoPopout;
        }

        private static void Recognize(string text)
        {
            Microphone.Hear(text);
            // Waits until the bar shows the text, so that it is the last recognition when a button
            // is pressed.
            Bar.WaitFor(() => TextFeedback.RecognizedText == text);
        }

        [Fact]
        public void CorrectItShowsTheLastTextBelowAndASecondClickHidesIt()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Invoke(() => bar.MoveWindow(new Point(200, 100), false));
            Recognize("open the file");
            Bar.Click(HoolieUI.HoolieUIShape.RectCorrectButton);
            Assert.Equal(UIPopout.PopoutMode.Alternates, Bar.Invoke(() => bar.PopoutMode));
            // Waits until the popout has grown past one pixel high and its label has text before
            // reading the label.
            Bar.WaitFor(() => Bar.Invoke(() => Popout().Visible && Popout().Height > 1 && !Popout().Controls[0].Text.Equals(string.Empty)));
            Assert.Equal("Correct it:\nopen the file", Bar.Invoke(() => Popout().Controls[0].Text));
            Assert.Equal(UIPopout.PopoutDirection.Below, Popout().Direction);
            // With the bar at (200, 100), the popout opens 76 pixels lower at (200, 176), 334 wide
            // and 60 high.
            Bar.WaitFor(() => Bar.Invoke(() => Popout().Bounds) == new Rectangle(200, 176, 334, 60));

            // A second click on the same button toggles the popout off.
            Bar.Click(HoolieUI.HoolieUIShape.RectCorrectButton);
            Assert.Equal(UIPopout.PopoutMode.Hidden, Bar.Invoke(() => bar.PopoutMode));
            Bar.WaitFor(() => Bar.Invoke(() => !Popout().Visible));

            // Delete opens Spelling mode, with its own heading over the same last text.
            Bar.Click(HoolieUI.HoolieUIShape.RectDeleteButton);
            Assert.Equal(UIPopout.PopoutMode.Spelling, Bar.Invoke(() => bar.PopoutMode));
            Bar.WaitFor(() => Bar.Invoke(() => Popout().Controls[0].Text) == "Delete it:\nopen the file");
            Bar.Invoke(() => bar.FastHideRecoPopout());
        }

        [Fact]
        public void NoPopoutWhileSpeechSleeps()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.Sleep);
            Bar.Click(HoolieUI.HoolieUIShape.RectDeleteButton);
            Assert.Equal(UIPopout.PopoutMode.Hidden, Bar.Invoke(() => bar.PopoutMode));
            Assert.False(Bar.Invoke(() => Popout().Visible));
            Bar.SetMode(ModeSwitch.Modes.On);
        }

        [Fact]
        public void PopoutMovesWithTheBarAndOpensAboveWithoutRoomBelow()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Invoke(() => bar.MoveWindow(new Point(100, 100), false));
            Bar.Click(HoolieUI.HoolieUIShape.RectDeleteButton);
            Bar.WaitFor(() => Bar.Invoke(() => Popout().Bounds) == new Rectangle(100, 176, 334, 60));
            Bar.Invoke(() => bar.MoveWindow(new Point(150, 130), false));
            // Moving the bar by (50, 30) moves the popout by the same amount, so (100, 176)
            // becomes (150, 206).
            Assert.Equal(new Point(150, 206), Bar.Invoke(() => Popout().Location));
            Bar.Invoke(() => bar.FastHideRecoPopout());

            // With the bar 100 pixels above the working area's bottom, a popout 76 pixels below it
            // and 60 high would not fit. It therefore opens above, and its bottom meets the bar's
            // top.
            int top = SystemInformation.WorkingArea.Bottom - 100;
            Bar.Invoke(() => bar.MoveWindow(new Point(100, top), false));
            Bar.Click(HoolieUI.HoolieUIShape.RectDeleteButton);
            Assert.Equal(UIPopout.PopoutDirection.Above, Popout().Direction);
            Bar.WaitFor(() => Bar.Invoke(() => Popout().Bounds) == new Rectangle(100, top - 60, 334, 60));
            Bar.Invoke(() => bar.FastHideRecoPopout());
        }
    }
}
