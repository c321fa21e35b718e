/*
 * Exercises the helpers in Common against a running bar: clicking an automation element,
 * describing a recognition result, turning names into speakable text and handing out the shared
 * recognizer.
 */
using System.Drawing;
using System.Speech.Recognition;
using System.Windows.Automation;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ClickMiddleClicksTheElement()
        {
            Bar.Start();
            Form form = null;
            Button button = null;
            bool clicked = false;
            Bar.Invoke(() =>
            {
                form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(40, 560, 600, 300) };
                button = new Button { Dock = DockStyle.Fill, Text = "Click me" };
                button.Click += delegate { clicked = true; };
                form.Controls.Add(button);
                form.Show();
            });
            // The handle is taken only once the button is created and visible, so the middle of
            // its screen bounds lies on the button.
            Bar.WaitFor(() => Bar.Invoke(() => button.IsHandleCreated && button.Visible));
            LogicalElement element = LogicalElement.FromHandle(Bar.Invoke(() => button.Handle));
            // Called from the test thread. The click handler then runs on the bar's thread and
            // sets clicked, which the next line polls for.
            Common.ClickMiddle(element);
            Bar.WaitFor(() => clicked);
            Bar.Invoke(() => form.Close());
        }

        [Fact]
        public void RecoInfoNamesTheWakeUpRuleAndSaysDictationHasNone()
        {
            Bar.Start();
            string info = null;
            RecognitionEventHandler record = delegate(object sender, RecognitionEventArgs e) { info = Common.RecoInfo(e); };

            LocalRecognizer wakeUpListener = (LocalRecognizer)Bar.Field(typeof(ModeSwitch), "localRecognizer");
            wakeUpListener.Recognition += record;
            Bar.SetMode(ModeSwitch.Modes.Sleep);
            Microphone.Hear("start listening");
            Bar.WaitFor(() => info != null);
            // Unsubscribed here so that a later wake-up recognition cannot overwrite info.
            wakeUpListener.Recognition -= record;
            Assert.Equal("Text=(start listening) Result.Rule.Name=(WakeUpRule) SML=<SML text=\"start listening\"><WakeUpRule>start listening</WakeUpRule></SML>", info);

            // The wake-up phrase turns speech on. Dictation is heard only once the shared
            // recognizer is listening, so the test waits for On first.
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoState == HoolieUI.RecoState.On));
            info = null;
            Common.GetRecognizer().RecognitionAll += record;
            Microphone.Hear("hello");
            Bar.WaitFor(() => info != null);
            Common.GetRecognizer().RecognitionAll -= record;
            // A result with no rule is described by its text alone, and the two trailing spaces
            // are part of the expected string.
            Assert.Equal("Text=(hello) has no rule.  ", info);
        }

        /// <summary>
        /// A tab and everything after it are dropped. Outer spaces are trimmed while inner ones
        /// stay. Periods stay only when allowed, and the exclamation mark goes.
        /// </summary>
        [Theory]
        [InlineData("Save\tCtrl+S", false, "Save")]
        [InlineData(" read.me  now! ", true, "read.me  now")]
        [InlineData("read.me", false, "readme")]
        public void MakeIntoSpeakableNameKeepsLettersDigitsAndSpaces(string name, bool allowPeriods, string speakable)
        {
            Assert.Equal(speakable, Common.MakeIntoSpeakableName(name, allowPeriods));
        }

        [Fact]
        public void GetRecognizerGivesOneInstance()
        {
            // The bar creates the recognizer on its UI thread, where the recognizer raises its events.
            Bar.Start();
            Assert.NotNull(Common.GetRecognizer());
            Assert.Same(Common.GetRecognizer(), Common.GetRecognizer());
        }
    }
}
