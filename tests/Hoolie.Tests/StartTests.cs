/*
 * Checks that Bar.Start brings up a visible HoolieUI that is 334 by 76, matches its background
 * image size and has a shaping region. It also checks that the recognizer is in the InGrammar
 * state, the reco state is On and the tray icon is shown with the text "Speech is On".
 */
using System.Drawing;
using System.Speech.Recognition;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheShapedBarListeningAndOn()
        {
            HoolieUI bar = Bar.Start();
            Bar.Invoke(() =>
            {
                Assert.Equal(new Size(334, 76), bar.Size);
                Assert.Equal(bar.BackgroundImage.Size, bar.Size);
                Assert.NotNull(bar.Region);
                Assert.True(bar.Visible);
                Assert.Equal(RecognizerState.InGrammar, Common.GetRecognizer().State);
                Assert.Equal(HoolieUI.RecoState.On, HoolieUI.CurRecoState);
                NotifyIcon trayIcon = (NotifyIcon)Bar.Field(typeof(HoolieUI), "trayIcon");
                Assert.Equal("Speech is On", trayIcon.Text);
                Assert.True(trayIcon.Visible);
            });
        }
    }
}
