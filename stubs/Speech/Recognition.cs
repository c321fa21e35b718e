// Stand-in for System.Speech.Recognition (the pre-release shape that Hoolie calls): the states,
// results and event arguments of a recognizer. Only the members Hoolie uses are here.
namespace System.Speech.Recognition
{
    using System.Collections.ObjectModel;

    public enum RecognizerState { Stopped, InGrammar }

    public enum AudioContent { Stopped = 0, Silence = 1, Noise = 2, Speech = 3 }

    public enum ResultType { Recognized = 1, FalseRecognition = 2, Rejected = 3, RecognizedOther = 4 }

    /// <summary>
    /// What a recognizer listens for: a SystemRecognizer's Command or Dictation, or null for both.
    /// </summary>
    public sealed class Category
    {
        internal Category()
        {
        }
    }

    /// <summary>
    /// The rule of a grammar that matched, with the text it matched and its child rules.
    /// </summary>
    public class RecognitionRule
    {
        private readonly string name;
        private readonly string text;
        private readonly ReadOnlyCollection<RecognitionRule> rules;

        public RecognitionRule(string name, string text, RecognitionRule[] rules)
        {
            this.name = name;
            this.text = text;
            this.rules = new ReadOnlyCollection<RecognitionRule>(rules);
        }

        public string Name { get { return this.name; } }

        public string Text { get { return this.text; } }

        public ReadOnlyCollection<RecognitionRule> Rules { get { return this.rules; } }
    }

    /// <summary>
    /// What a recognizer heard: the text, the rule it matched (null for dictation) and its
    /// semantic markup (null when no rule matched).
    /// </summary>
    public class RecognitionResult
    {
        private readonly string text;
        private readonly RecognitionRule rule;
        private readonly string sml;

        public RecognitionResult(string text, RecognitionRule rule, string sml)
        {
            this.text = text;
            this.rule = rule;
            this.sml = sml;
        }

        public string Text { get { return this.text; } }

        public RecognitionRule Rule { get { return this.rule; } }

        public string Sml { get { return this.sml; } }
    }

    public class RecognitionEventArgs : EventArgs
    {
        private readonly RecognitionResult result;
        private readonly ResultType resultType;

        public RecognitionEventArgs(RecognitionResult result, ResultType resultType)
        {
            this.result = result;
            this.resultType = resultType;
        }

        public RecognitionResult Result { get { return this.result; } }

        public ResultType ResultType { get { return this.resultType; } }
    }

    public class AudioContentChangedEventArgs : EventArgs
    {
        private readonly AudioContent content;

        public AudioContentChangedEventArgs(AudioContent content)
        {
            this.content = content;
        }

        public AudioContent Content { get { return this.content; } }
    }

    public class RecognizeProgressChangedEventArgs : EventArgs
    {
        private readonly int audioLevel;

        public RecognizeProgressChangedEventArgs(int audioLevel)
        {
            this.audioLevel = audioLevel;
        }

        public int AudioLevel { get { return this.audioLevel; } }
    }

    public class RecognizerStateChangedEventArgs : EventArgs
    {
        private readonly RecognizerState state;

        public RecognizerStateChangedEventArgs(RecognizerState state)
        {
            this.state = state;
        }

        public RecognizerState State { get { return this.state; } }
    }

    public delegate void RecognitionEventHandler(object sender, RecognitionEventArgs e);

    public delegate void AudioContentChangedEventHandler(object sender, AudioContentChangedEventArgs e);

    public delegate void RecognizeProgressChangedEventHandler(object sender, RecognizeProgressChangedEventArgs e);

    public delegate void RecognizerStateChangedEventHandler(object sender, RecognizerStateChangedEventArgs e);
}
