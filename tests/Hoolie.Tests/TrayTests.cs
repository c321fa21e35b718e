/*
 * Drives the tray menu and the min button of the bar started by Bar.Start, then checks the
 * resulting state. Menu items are fetched by field name from HoolieUI.Instance. Their check marks
 * are read only after the private MenuPopupEventHandler has run. One test walks the mode from On
 * to Off to Sleeping and back to On. The other fades the bar out with the min button and brings it
 * back, first with the Open item and then with the tray double-click handler.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class TrayTests
    {
        /// <summary>
        /// Reads the named MenuItem field from the live HoolieUI.Instance through Bar.Field.
        /// </summary>
        private static MenuItem Item(string name)
        {
            return (MenuItem)Bar.Field(HoolieUI.Instance, name);
        }

        /// <summary>
        /// Opens the tray menu as far as the program sees it (its Popup) and reads the checks.
        /// </summary>
        private static string CheckedItems()
        {
            return Bar.Invoke(() =>
            {
                // Calls the popup handler with a null sender and empty args before reading, so the
                // checks are read as an opening menu would set them.
                typeof(HoolieUI).GetMethod("MenuPopupEventHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(HoolieUI.Instance, new object[] { null, EventArgs.Empty });
                string items = string.Empty;
                foreach (string name in new string[] { "menuItemSpeechOn", "menuItemSpeechOff", "menuItemSpeechSleeping" })
                {
                    // Adds the text of every checked item. With exactly one checked item the
                    // result is just its text, for example "Microphone Off". No checked item gives
                    // an empty string, and two would run together.
                    items += Item(name).Checked ? Item(name).Text : string.Empty;
                }
                return items;
            });
        }

        [Fact]
        public void TrayItemsSwitchModeAndTheCheckFollows()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Assert.Equal("Microphone On", CheckedItems());
            Bar.Invoke(() => Item("menuItemSpeechOff").PerformClick());
            Assert.Equal(HoolieUI.RecoState.Off, Bar.Invoke(() => HoolieUI.CurRecoState));
            Assert.Equal("Microphone Off", CheckedItems());
            Bar.Invoke(() => Item("menuItemSpeechSleeping").PerformClick());
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));
            Assert.Equal("Microphone Sleeping", CheckedItems());
            Bar.Invoke(() => Item("menuItemSpeechOn").PerformClick());
            // Unlike Off and Sleeping, the return to On is waited for rather than asserted at
            // once.
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoState == HoolieUI.RecoState.On));
            Assert.Equal("Microphone On", CheckedItems());
        }

        [Fact]
        public void MinButtonFadesTheBarOutAndTrayOpenAndDoubleClickBringItBack()
        {
            HoolieUI bar = Bar.Start();
            Point location = Bar.Invoke(() => bar.Location);
            Bar.Click(HoolieUI.HoolieUIShape.RectMinButton);
            // The fade is done once the bar is hidden and has moved to fadeOutPoint, and Opacity
            // is then expected to be 0.
            Bar.WaitFor(() => Bar.Invoke(() => !bar.Visible && bar.Location == HoolieUI.fadeOutPoint));
            Assert.Equal(0.0, Bar.Invoke(() => bar.Opacity));

            Bar.Invoke(() => Item("menuItemOpen").PerformClick());
            // The Open item must restore full opacity and the location recorded before the fade.
            Bar.WaitFor(() => Bar.Invoke(() => bar.Visible && bar.Opacity == 1.0 && bar.Location == location));

            // Calls ShowMicrophoneBar with false, false before invoking the static double-click
            // handler, which must then restore the same opacity and location.
            Bar.Invoke(() => bar.ShowMicrophoneBar(false, false));
            MethodInfo doubleClick = typeof(HoolieUI.HoolieUIResources).GetMethod("NotifyIconDoubleClick", BindingFlags.NonPublic | BindingFlags.Static);
            Bar.Invoke(() => doubleClick.Invoke(null, new object[] { null, EventArgs.Empty }));
            Bar.WaitFor(() => Bar.Invoke(() => bar.Visible && bar.Opacity == 1.0 && bar.Location == location));
        }
    }
}
