// Stand-in for the microphone behind System.Speech: each line typed on the program's standard
// input is one utterance, heard by every recognizer that is listening (InGrammar). Tests call
// Microphone.Hear with the line instead.
namespace System.Speech.Recognition
{
    using System.Collections.Generic;
    using System.Threading;

    public static class Microphone
    {
        /// <summary>
        /// Time between the events of one utterance, in milliseconds.
        /// </summary>
        private const int cEventSpacing = 100;

        private static readonly List<Action<string>> listeners = new List<Action<string>>();

        static Microphone()
        {
            Thread reader = new Thread(ReadStandardInput);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// One utterance, as if it had been spoken into the microphone.
        /// </summary>
        public static void Hear(string utterance)
        {
            Action<string>[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }
            foreach (Action<string> listener in current)
            {
                listener(utterance);
            }
        }

        internal static void Listen(Action<string> listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// The words of an utterance: the pieces between spaces that hold a letter or a digit.
        /// </summary>
        internal static string[] Words(string utterance)
        {
            List<string> words = new List<string>();
            foreach (string piece in utterance.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (char c in piece)
                {
                    if (Char.IsLetterOrDigit(c))
                    {
                        words.Add(piece);
                        break;
                    }
                }
            }
            return words.ToArray();
        }

        /// <summary>
        /// Plays an utterance to a recognizer on the given context, spaced in time: its audio
        /// content (when content is given), one progress event a word with a level computed from
        /// the word, silence (level 0), then the result.
        /// </summary>
        internal static void Play(SynchronizationContext context, string[] words, Action<AudioContent> content, Action<int> progress, Action result)
        {
            Thread player = new Thread(delegate()
            {
                if (content != null)
                {
                    Raise(context, delegate { content((words.Length > 0) ? AudioContent.Speech : AudioContent.Noise); });
                }
                foreach (string word in words)
                {
                    int level = Math.Min(100, word.Length * 8);
                    Raise(context, delegate { progress(level); });
                }
                if (content != null)
                {
                    Raise(context, delegate { content(AudioContent.Silence); });
                }
                Raise(context, delegate { progress(0); });
                Raise(context, result);
            });
            player.IsBackground = true;
            player.Start();
        }

        private static void Raise(SynchronizationContext context, Action action)
        {
            Thread.Sleep(cEventSpacing);
            if (context != null)
            {
                context.Post(delegate { action(); }, null);
            }
            else
            {
                action();
            }
        }

        private static void ReadStandardInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Hear(line);
            }
        }
    }
}
