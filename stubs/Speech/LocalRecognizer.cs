// Stand-in for System.Speech's in-process recognizer. Between RecognizeAsync and
// StopRecognizeAsync it hears the stand-in microphone: a phrase of a rule of its grammar (case and
// spacing aside) is recognized with that rule, other words are rejected with the heard text, and an
// utterance with no words gives no recognition.
namespace System.Speech.Recognition
{
    using System.Collections.Generic;
    using System.Security;
    using System.Speech.Srgs;
    using System.Threading;

    public class LocalRecognizer
    {
        private readonly SynchronizationContext context;
        private readonly List<SrgsGrammar> grammars = new List<SrgsGrammar>();
        private RecognizerState state = RecognizerState.Stopped;

        public event RecognitionEventHandler Recognition;
        public event RecognitionEventHandler RecognitionRejected;
        public event RecognitionEventHandler NoRecognition;
        public event RecognizeProgressChangedEventHandler RecognizeProgressChanged;

        /// <summary>
        /// Events are raised on the synchronization context of the thread that creates it.
        /// </summary>
        public LocalRecognizer()
        {
            this.context = SynchronizationContext.Current;
            Microphone.Listen(this.Hear);
        }

        public RecognizerState State { get { return this.state; } }

        public void LoadGrammar(SrgsGrammar grammar)
        {
            this.grammars.Add(grammar);
        }

        public void RecognizeAsync()
        {
            this.state = RecognizerState.InGrammar;
        }

        public void StopRecognizeAsync()
        {
            this.state = RecognizerState.Stopped;
        }

        private void Hear(string utterance)
        {
            if (this.state != RecognizerState.InGrammar)
            {
                return;
            }
            string[] words = Microphone.Words(utterance);
            string heard = string.Join(" ", words);
            RecognitionEventHandler handler = this.NoRecognition;
            RecognitionEventArgs args = new RecognitionEventArgs(null, ResultType.Rejected);
            if (words.Length > 0)
            {
                handler = this.RecognitionRejected;
                args = new RecognitionEventArgs(new RecognitionResult(utterance.Trim(), null, null), ResultType.Rejected);
                foreach (SrgsGrammar grammar in this.grammars)
                {
                    foreach (Rule rule in grammar.Rules)
                    {
                        foreach (string phrase in rule.Phrases)
                        {
                            if (string.Equals(string.Join(" ", Microphone.Words(phrase)), heard, StringComparison.OrdinalIgnoreCase))
                            {
                                string text = SecurityElement.Escape(heard);
                                string sml = "<SML text=\"" + text + "\"><" + rule.Name + ">" + text + "</" + rule.Name + "></SML>";
                                handler = this.Recognition;
                                args = new RecognitionEventArgs(new RecognitionResult(heard, new RecognitionRule(rule.Name, heard, new RecognitionRule[0]), sml), ResultType.Recognized);
                            }
                        }
                    }
                }
            }
            Microphone.Play(this.context, words, null,
                delegate(int level)
                {
                    RecognizeProgressChangedEventHandler progress = this.RecognizeProgressChanged;
                    if (progress != null) progress(this, new RecognizeProgressChangedEventArgs(level));
                },
                delegate
                {
                    if (handler != null) handler(this, args);
                });
        }
    }
}
