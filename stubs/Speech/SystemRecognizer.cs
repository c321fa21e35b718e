// Stand-in for System.Speech's shared system recognizer. While its State is InGrammar it hears the
// stand-in microphone: dictation (or both, a null Category) recognizes any words; the command
// category has no grammar loaded here and rejects them; an utterance with no words is rejected.
namespace System.Speech.Recognition
{
    using System.Threading;

    public class SystemRecognizer
    {
        private readonly Category command = new Category();
        private readonly Category dictation = new Category();
        private readonly SynchronizationContext context;
        private Category category;
        private RecognizerState state = RecognizerState.Stopped;

        public event RecognitionEventHandler RecognitionAll;
        public event AudioContentChangedEventHandler AudioContentChanged;
        public event RecognizeProgressChangedEventHandler RecognizeProgressChanged;
        public event RecognizerStateChangedEventHandler StateChanged;

        /// <summary>
        /// Events are raised on the synchronization context of the thread that creates it.
        /// </summary>
        public SystemRecognizer()
        {
            this.context = SynchronizationContext.Current;
            Microphone.Listen(this.Hear);
        }

        public Category Command { get { return this.command; } }

        public Category Dictation { get { return this.dictation; } }

        public Category Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        public RecognizerState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    RecognizerStateChangedEventHandler handler = this.StateChanged;
                    if (handler != null)
                    {
                        handler(this, new RecognizerStateChangedEventArgs(value));
                    }
                }
            }
        }

        private void Hear(string utterance)
        {
            if (this.state != RecognizerState.InGrammar)
            {
                return;
            }
            string[] words = Microphone.Words(utterance);
            ResultType type = ((words.Length > 0) && (this.category != this.command)) ? ResultType.Recognized : ResultType.Rejected;
            RecognitionEventArgs args = new RecognitionEventArgs(new RecognitionResult(utterance.Trim(), null, null), type);
            Microphone.Play(this.context, words,
                delegate(AudioContent content)
                {
                    AudioContentChangedEventHandler handler = this.AudioContentChanged;
                    if (handler != null) handler(this, new AudioContentChangedEventArgs(content));
                },
                delegate(int level)
                {
                    RecognizeProgressChangedEventHandler handler = this.RecognizeProgressChanged;
                    if (handler != null) handler(this, new RecognizeProgressChangedEventArgs(level));
                },
                delegate
                {
                    RecognitionEventHandler handler = this.RecognitionAll;
                    if (handler != null) handler(this, args);
                });
        }
    }
}
