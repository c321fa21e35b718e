/*
 * Follows an utterance through the bar's recognition stages and mic button images, and checks the
 * audio meter's ring of bars, how audio content events move the stage, and how a level is scaled.
 * Which image the button shows is found by comparing its middle pixel with the same pixel of each
 * embedded image.
 */
using System.Drawing;
using System.Reflection;
using System.Speech.Recognition;
using MS.Internal.Hoolie;
using MS.Internal.Hoolie.UI;
using Xunit;

namespace Hoolie.Tests
{
    public class SpeechTests
    {
        /// <summary>
        /// The middle pixel of the mic button image now shown, and of an image of the program's.
        /// </summary>
        internal static Color ButtonColor()
        {
            return Bar.Invoke(() => HoolieUI.HoolieUIResources.ButtonBitmap.GetPixel(30, 30));
        }

        /// <summary>
        /// Loads the named image from the program's manifest resources and disposes of the bitmap
        /// once the pixel is read.
        /// </summary>
        internal static Color ImageColor(string resourceName)
        {
            using (Bitmap image = new Bitmap(typeof(HoolieUI).Assembly.GetManifestResourceStream(resourceName)))
            {
                return image.GetPixel(30, 30);
            }
        }

        /// <summary>
        /// Walks the ring once from DisplayBase, NumAudioBarsInList steps, and reports whether any
        /// bar has a volume above zero.
        /// </summary>
        private static bool MeterMoved()
        {
            AudioBar bar = AudioMeter.DisplayBase;
            for (int i = 0; i < HoolieUI.HoolieUIShape.NumAudioBarsInList; i++, bar = bar.NextElement)
            {
                if (bar.Volume > 0)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void UtteranceWhileOnMovesTheMeterShowsSuccessThenWaitsAgain()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Microphone.Hear("open the file");
            // Both conditions are read in one call on the UI thread, so the stage and the meter
            // are seen at the same moment.
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoStage == HoolieUI.RecoStage.MidUtterance && MeterMoved()));
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoStage == HoolieUI.RecoStage.Recognition));
            // A recognition shows the success image. Once the stage is back to waiting, the button
            // returns to the On image.
            Assert.Equal(ImageColor("Success_Normal.png"), ButtonColor());
            Assert.Equal("open the file", TextFeedback.RecognizedText);
            Assert.True(TextFeedback.LastRecognitionSucceeded);
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoStage == HoolieUI.RecoStage.WaitingForCommand));
            Assert.Equal(ImageColor("On_Normal.png"), ButtonColor());
        }

        [Fact]
        public void UtteranceWithNoWordsShowsFailureAndTheHeardText()
        {
            Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            // An utterance with no words is rejected, yet its trimmed text is still shown.
            Microphone.Hear("...");
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoStage == HoolieUI.RecoStage.Recognition));
            Assert.Equal(ImageColor("Failure_Normal.png"), ButtonColor());
            Assert.Equal("...", TextFeedback.RecognizedText);
            Assert.False(TextFeedback.LastRecognitionSucceeded);
            Bar.WaitFor(() => Bar.Invoke(() => HoolieUI.CurRecoStage == HoolieUI.RecoStage.WaitingForCommand));
        }

        [Fact]
        public void MeterRingWrapsOntoTheDisplayBase()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Invoke(() =>
            {
                // The handler is called directly on the UI thread, so every step below runs in
                // order with no recognizer event in between.
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Speech));
                AudioBar first = AudioMeter.DisplayBase;
                // Each update writes into the bar at DisplayBase and then advances the base. After
                // NumAudioBarsInList updates the base has gone round to first again, and the next
                // update overwrites first's 10 with 30 and moves the base on to first.NextElement.
                AudioMeter.UpdateAudioLevelOn(10);
                for (int i = 1; i < HoolieUI.HoolieUIShape.NumAudioBarsInList; i++)
                {
                    AudioMeter.UpdateAudioLevelOn(20);
                }
                Assert.Same(first, AudioMeter.DisplayBase);
                Assert.Equal(10, first.Volume);
                AudioMeter.UpdateAudioLevelOn(30);
                Assert.Same(first.NextElement, AudioMeter.DisplayBase);
                Assert.Equal(30, first.Volume);
                // Silence moves the stage on from the MidUtterance left by the first call.
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Silence));
            });
        }

        [Fact]
        public void MeterRingFollowsEachNewBarCount()
        {
            Bar.Start();
            // VolumeBarListChangeSize is private and static, so it is found and called by
            // reflection.
            MethodInfo changeSize = typeof(AudioMeter).GetMethod("VolumeBarListChangeSize", BindingFlags.NonPublic | BindingFlags.Static);
            int full = HoolieUI.HoolieUIShape.NumAudioBarsInList;
            Bar.Invoke(() =>
            {
                // Halving the count, then quartering it with integer division, then restoring it
                // checks that the ring both shrinks and grows.
                foreach (int size in new int[] { full / 2, full / 4, full })
                {
                    changeSize.Invoke(null, new object[] { AudioMeter.DisplayBase, size });
                    int length = 1;
                    // Counts the ring by walking from DisplayBase until the walk comes back to it.
                    // length starts at 1 to count DisplayBase itself.
                    for (AudioBar bar = AudioMeter.DisplayBase.NextElement; bar != AudioMeter.DisplayBase; bar = bar.NextElement)
                    {
                        length++;
                    }
                    Assert.Equal(size, length);
                }
                // Called so that later tests do not see the resized ring.
                AudioMeter.Reset();
            });
        }

        [Fact]
        public void AudioContentMovesTheStage()
        {
            HoolieUI bar = Bar.Start();
            Bar.SetMode(ModeSwitch.Modes.On);
            Bar.Invoke(() =>
            {
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Speech));
                Assert.Equal(HoolieUI.RecoStage.MidUtterance, HoolieUI.CurRecoStage);
                Assert.False(bar.IsSpeechIdle);
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Silence));
                Assert.Equal(HoolieUI.RecoStage.Processing, HoolieUI.CurRecoStage);
                // Noise during an utterance returns the stage to MidUtterance but, unlike speech,
                // leaves IsSpeechIdle true.
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Noise));
                Assert.Equal(HoolieUI.RecoStage.MidUtterance, HoolieUI.CurRecoStage);
                Assert.True(bar.IsSpeechIdle);
                bar.speech.AudioContentChanged(null, new AudioContentChangedEventArgs(AudioContent.Stopped));
                Assert.Equal(HoolieUI.RecoStage.WaitingForCommand, HoolieUI.CurRecoStage);
            });
        }

        /// <summary>
        /// Both pairs fit level × 100 / 40 with the fraction dropped: 39 gives 97.5, shown as 97,
        /// and 40 gives 100.
        /// </summary>
        [Theory]
        [InlineData(39, 97)]
        [InlineData(40, 100)]
        public void ScaleVolumeMapsZeroToFortyOntoTheMeter(int level, int scaled)
        {
            Assert.Equal(scaled, AudioMeter.ScaleVolume(level));
        }
    }
}
