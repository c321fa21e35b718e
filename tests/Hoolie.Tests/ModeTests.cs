/*
 * Walks the bar through On, Sleep and Off by several routes: the mode menu, the closed mode text,
 * the mic and close buttons, the recognizer's own state change, and a queued switch. Each test
 * checks the shown state, the tray and feedback text, and which recognizer is listening. Tests
 * that leave the bar hidden or asleep set On again so that later tests start from it.
 */
using System.Speech.Recognition;
using System.Windows.Forms;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class ModeTests
    {
        internal static string TrayText()
        {
            // trayIcon is a private field read by reflection, and its Text is read on the UI
            // thread.
            return Bar.Invoke(() => ((NotifyIcon)Bar.Field(typeof(HoolieUI), "trayIcon")).Text);
        }

        private static LocalRecognizer WakeUpListener()
        {
            return (LocalRecognizer)Bar.Field(typeof(ModeSwitch), "localRecognizer");
        }

        private static void WaitForState(HoolieUI.RecoState state)
        {
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoState == state));
        }

        [Fact]
        public void ModeMenuSleepThenMicButtonWakesToOnAfterTheTimer()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Click(HoolieUI.HoolieUIShape.RectModeButton);
            Assert.True(Bar.Invoke(() => HoolieUI.Instance.IsModeSwitchMenuActive));
            Bar.Click(HoolieUI.HoolieUIShape.RectModeMenuSleep);
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));
            Assert.Equal("Speech is Sleeping", TrayText());
            Assert.Equal("Speech is Sleeping", TextFeedback.ModeWording);

            Bar.Click(HoolieUI.HoolieUIShape.RectMicButton);
            Assert.Equal("Turning microphone on", TextFeedback.ActionFeedback);
            // Waking is delayed: the feedback appears at once, but the state stays Sleeping until
            // the timer fires.
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));
            WaitForState(HoolieUI.RecoState.On);
            // The action feedback is cleared once the switch has completed.
            Assert.Null(TextFeedback.ActionFeedback);
            Assert.Equal("Speech is On", TrayText());
            Assert.Equal(RecognizerState.InGrammar, Common.GetRecognizer().State);
        }

        [Fact]
        public void SleepWakesOnStartListeningAndShowsWhatElseItHeard()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.Sleep);
            Microphone.Hear("hello there");
            // The sleep meter moves while the words play, before any result arrives.
            Bar.WaitFor(() => AudioMeter.SleepBars.Volume > 0);
            Bar.WaitFor(() => TextFeedback.RecognizedText == "hello there");
            Assert.False(TextFeedback.LastRecognitionSucceeded);
            // Once the rejected phrase is shown, the meter is back at zero and the bar is still
            // asleep.
            Assert.Equal(0, AudioMeter.SleepBars.Volume);
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));

            // Case and spacing differ from the wake-up phrase, yet it still matches, because the
            // wake-up listener compares words ignoring case and spacing.
            Microphone.Hear("Start  Listening");
            WaitForState(HoolieUI.RecoState.On);
            Assert.True(TextFeedback.LastRecognitionSucceeded);
        }

        [Fact]
        public void ClosedModeTextCyclesOnSleepOffOn()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            // Each click on the closed mode text moves On to Sleep, then Sleep to Off, at once.
            // The move from Off to On is waited for because waking goes through the timer.
            Bar.Click(HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed);
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));
            Bar.Click(HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed);
            Assert.Equal(HoolieUI.RecoState.Off, Bar.Invoke(() => HoolieUI.CurRecoState));
            Assert.Equal("Speech is Off", TrayText());
            Bar.Click(HoolieUI.HoolieUIShape.RectModeSwitchMenuClosed);
            WaitForState(HoolieUI.RecoState.On);
        }

        [Fact]
        public void CloseButtonHidesTheBarAndTurnsSpeechOff()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Click(HoolieUI.HoolieUIShape.RectCloseButton);
            Assert.Equal(ModeSwitch.Modes.Off, ModeSwitch.CurrentMode);
            Bar.WaitFor(() => Bar.Invoke(() => !bar.Visible));
            // Shows the bar again and turns speech back on, so later tests find it visible and On.
            Bar.Invoke(() => bar.ShowMicrophoneBar(true, false));
            Bar.SetMode(ModeSwitch.Modes.On);
        }

        [Fact]
        public void RecognizerStoppingWhileOnPutsTheBarToSleep()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            // Setting State on the UI thread raises StateChanged synchronously, so the bar has
            // already reacted when the next line checks.
            Bar.Invoke(() => Common.GetRecognizer().State = RecognizerState.Stopped);
            Assert.Equal(HoolieUI.RecoState.Sleeping, Bar.Invoke(() => HoolieUI.CurRecoState));
            // Going to sleep hands listening to the wake-up recognizer.
            Assert.Equal(RecognizerState.InGrammar, WakeUpListener().State);
            Bar.SetMode(ModeSwitch.Modes.On);
        }

        [Fact]
        public void AQueuedModeBecomesTheCurrentModeWhenItsTimerFires()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            // Passing false queues the switch rather than applying it, so the mode stays On until
            // the timer fires.
            Bar.Invoke(() => ModeSwitch.SwitchModes(ModeSwitch.Modes.Sleep, false));
            Assert.Equal(ModeSwitch.Modes.On, ModeSwitch.CurrentMode);
            WaitForState(HoolieUI.RecoState.Sleeping);
            Assert.Equal(ModeSwitch.Modes.Sleep, ModeSwitch.CurrentMode);
            Bar.SetMode(ModeSwitch.Modes.On);
        }

        [Fact]
        public void EachModeSetsTheRecognizers()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.Sleep);
            Assert.Equal(RecognizerState.Stopped, Common.GetRecognizer().State);
            Assert.Equal(RecognizerState.InGrammar, WakeUpListener().State);
            Bar.SetMode(ModeSwitch.Modes.Off);
            Assert.Equal(RecognizerState.Stopped, Common.GetRecognizer().State);
            Assert.Equal(RecognizerState.Stopped, WakeUpListener().State);
            Bar.SetMode(ModeSwitch.Modes.On);
            Assert.Equal(RecognizerState.InGrammar, Common.GetRecognizer().State);
            // A null Category leaves both dictation and commands active.
            Assert.Null(Common.GetRecognizer().Category);
            Assert.Equal(RecognizerState.Stopped, WakeUpListener().State);
        }
    }
}
