using System.Speech.Recognition;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// Holds the recognition mode enums and the user's on/off preferences, which are stored in
    /// Settings rather than in this class.
    /// </summary>
    internal class Hub
    {
        internal enum USS4offMode { Off, Sleep, Battery };
        internal enum USS4onMode { Both, Command, Dictation };
        internal enum Reason4OffMode { None, Normal, Typing, InvalidSession, MicrophoneError, Busy, Error } ;

        /// <summary>
        /// Maps an off mode to the recognizer state it uses; unknown values fall through the
        /// default label to Stopped.
        /// </summary>
        internal static RecognizerState USS4offState(USS4offMode uss4State)
        {
            switch (uss4State)
            {
                default:
                case Hub.USS4offMode.Off:
                case Hub.USS4offMode.Sleep:
                    return System.Speech.Recognition.RecognizerState.Stopped;

                case Hub.USS4offMode.Battery:
                    // Both branches give Stopped, so Battery currently behaves like Off whatever
                    // the power source.
                    return (NativeMethods.IsDCPower) ? System.Speech.Recognition.RecognizerState.Stopped : System.Speech.Recognition.RecognizerState.Stopped;
            }
        }

        /// <summary>
        /// Returns the category to listen on for an on mode; null stands for both command and
        /// dictation, and unknown values also give null.
        /// </summary>
        internal static Category USS4onCategory(USS4onMode mode)
        {
            // The recognizer is fetched before the switch even when the Both case does not use it.
            SystemRecognizer recognizer = Common.GetRecognizer();
            switch (mode)
            {
                default:
                case Hub.USS4onMode.Both:
                return null;
                case Hub.USS4onMode.Command:
                return recognizer.Command;
                case Hub.USS4onMode.Dictation:
                return recognizer.Dictation;
            }
        }
       
        internal enum ConditionID
        {
            None,
            VKeyPushed,
            VKeyTapped,
            MicUIPushed,
            MicUITapped,
            DCPowerChange,
            /// <summary>
            /// Max comes last so it equals the number of real conditions and can size per-condition
            /// arrays.
            /// </summary>
            Max
        }

        public Hub()
        {
        }

        internal struct HoolieState
        {
            internal Hub.Reason4OffMode reason4off;
            internal RecognizerState state;
            internal Category category;
            internal bool isUSS4off;
            internal Hub.ConditionID id;
            internal float preference;

            internal HoolieState(Hub.Reason4OffMode reason, RecognizerState st, Category cat, bool isoff, Hub.ConditionID i, float pref)
            {
                this.reason4off = reason;
                this.state = st;
                this.category = cat;
                this.isUSS4off = isoff;
                this.id = i;
                this.preference = pref;
            }
        }

        protected static RecognizerState userState = RecognizerState.InGrammar;
        protected static Category userCategory = null;
        /// <summary>
        /// One preference per ConditionID up to Max: index 0 is None and the other five get 10.
        /// </summary>
        protected static float[] conditionsPref = { 0.0f, 10.0f, 10.0f, 10.0f, 10.0f, 10.0f };
        internal static Hub.Reason4OffMode reason4Off = Hub.Reason4OffMode.None;
        protected static bool isUSS4off = false;

        internal class StateList
        {
            /// <summary>
            /// Starts empty and Add never stores anything, so Pop on this array throws
            /// IndexOutOfRangeException.
            /// </summary>
            static HoolieState[] line = new HoolieState[0];
            internal static void Add(HoolieState item)
            {
            }

            internal static void Remove(HoolieState item)
            {
            }

            internal static HoolieState Pop()
            {
                HoolieState rep = line[0];
                Remove(rep);
                return rep;
            }
        }
        
        #region Public properties
        internal static Hub.Reason4OffMode Reason4Off
        {
            get
            {
                return Hub.reason4Off;
            }
        }

        internal static USS4offMode USS4off
        {
            get
            {
                return Settings.ModeForOff;
            }
            set
            {
                Settings.ModeForOff = value;
            }
        }
        internal static USS4onMode USS4on
        {
            get
            {
                return Settings.ModeForOn;
            }
            set
            {
                Settings.ModeForOn = value;
            }
        }
        #endregion
    }
}
