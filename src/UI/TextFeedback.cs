namespace MS.Internal.Hoolie.UI
{
    using System;

    /// <summary>
    /// The texts the bar shows: feedback on an action in progress, the wording of the current
    /// mode, and what a recognizer last heard. The bar repaints when one of them changes.
    /// </summary>
    internal static class TextFeedback
    {
        internal enum RecognitionType { Success, Failure, Rejected }

        internal delegate void ChangedHandler(object sender, FeedbackEventArgs e);

        internal static event ChangedHandler ActionFeedbackChanged;
        internal static event ChangedHandler InputScopeChanged;
        internal static event ChangedHandler ModeWordingChanged;
        internal static event ChangedHandler TrainingNagChanged;

        private static string actionFeedback;
        private static string recognizedText;
        private static bool lastRecognitionSucceeded = true;

        internal class FeedbackEventArgs : EventArgs
        {
            internal readonly string Text;

            internal FeedbackEventArgs(string text)
            {
                this.Text = text;
            }
        }

        /// <summary>
        /// Feedback on an action in progress, shown before anything else; null when there is none.
        /// </summary>
        internal static string ActionFeedback
        {
            get
            {
                return actionFeedback;
            }
            set
            {
                actionFeedback = value;
                Changed(ActionFeedbackChanged, value);
            }
        }

        /// <summary>
        /// The current mode in words, as the tray shows it: "Speech is On", "Speech is Off" or
        /// "Speech is Sleeping".
        /// </summary>
        internal static string ModeWording
        {
            get { return Common.Strings.strSpeechIs + HoolieUI.CurRecoState.ToString(); }
        }

        internal static string TrainingNag
        {
            get { return string.Empty; }
        }

        internal static string RecognizedText
        {
            get { return recognizedText; }
        }

        internal static bool LastRecognitionSucceeded
        {
            get { return lastRecognitionSucceeded; }
        }

        internal static string WakeUpString
        {
            get { return Common.Strings.strTurningMicrophoneOn; }
        }

        /// <summary>
        /// Records what a recognizer heard and whether it was recognized. The bar shows the text
        /// after a failure, so the change repaints it like the action feedback does.
        /// </summary>
        internal static void WakeUpRecognition(string text, RecognitionType type)
        {
            recognizedText = text;
            lastRecognitionSucceeded = (type == RecognitionType.Success);
            Changed(ActionFeedbackChanged, text);
        }

        private static void Changed(ChangedHandler handler, string text)
        {
            if (handler != null)
            {
                handler(null, new FeedbackEventArgs(text));
            }
        }
    }
}
