namespace MS.Internal.Hoolie
{
    using System.Speech.Recognition;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Windows.Automation;
    using MS.Internal.Hoolie.UI;

    /// <summary>
    /// Used internally by Hoolie for common constants.
    /// </summary>
    public sealed class Common
    {
        /// <summary>
        /// User-facing texts and rule names. The mode menu strings list the current mode first,
        /// followed by the other two.
        /// </summary>
        internal class Strings
        {
            // Strings used to identify which button was pressed
            internal const string ButtonTagAlt                       = "alt";
            internal const string ButtonTagControl                   = "control";
            internal const string ButtonTagDouble                    = "double";
            internal const string ButtonTagLeft                      = "left";
            internal const string ButtonTagRight                     = "right";
            internal const string ButtonTagShift                     = "shift";

            // Strings used to hold important speechphrases
            internal static string GotoSleepRule0;
            internal static string GotoSleepRuleName;
            internal static string WakeupRule0;
            internal static string WakeupRuleName;

            // Strings used for interacting with the user (tip labels and
            // speech recognition messages)
            internal const string strAlreadyListening               = "Already listening";
            internal const string strAlreadySleeping                = "Already sleeping";
            internal const string strCancellingMouseGrid            = "Canceling MouseGrid";
            internal const string strClearingMark                   = "Clearing mark ";
            internal const string strClickingOn                     = " on square ";
            internal const string strClickingOnCapital              = "Clicking on square ";
            internal const string strCorrectItButton                = "Correct it";
            internal const string strDeleteItButton                 = "Delete it";
            internal const string strDraggedTo                      = "Dragged to pixel ";
            internal const string strMarkingDragOrigin              = "Marking drag origin at pixel ";
            internal const string strMarkingSquare                  = "Marking square ";
            internal const string strModeSwitchOff                  = "Off";
            internal const string strModeSwitchOn                   = "On";
            internal const string strModeSwitchSeparator            = "|";
            internal const string strModeSwitchSleep                = "Sleep";
            internal const string strMouseGridPastDepth             = "Reached maximum zoom depth. Please click, mark, or cancel.";
            internal const string strOffModeMenuText                = strModeSwitchOff + " " + strModeSwitchSeparator + 
                                                                        " " + strModeSwitchOn + " " + strModeSwitchSeparator + " " + strModeSwitchSleep;
            internal const string strOnModeMenuText                 = strModeSwitchOn + " " + strModeSwitchSeparator + 
                                                                        " " + strModeSwitchSleep + " " + strModeSwitchSeparator + " " + strModeSwitchOff;
            internal const string strShowingMouseGrid               = "Showing MouseGrid";
            internal const string strShowingSubgrid                 = "Showing MouseGrid for square ";
            internal const string strShuttingDown                   = "Shutting down speech...";
            internal const string strSleepModeMenuText              = strModeSwitchSleep + " " + strModeSwitchSeparator + 
                                                                        " " + strModeSwitchOff + " " + strModeSwitchSeparator + " " + strModeSwitchOn;
            internal const string strSpeechIs                       = "Speech is ";
            internal const string strSpeechIsOn                     = strSpeechIs + strModeSwitchOn;
            internal const string strStartingDrag                   = "Dragging...";
            internal const string strTurningMicrophoneOff           = "Turning microphone off";
            internal const string strTurningMicrophoneOn            = "Turning microphone on";
            internal const string strZoomingIn                      = "Zooming in on square ";

            /// <summary>
            /// Speech phrases for waking the recognizer and putting it to sleep, and the names of
            /// the rules that hold them.
            /// </summary>
            static Strings()
            {
                WakeupRuleName = "WakeUpRule";
                GotoSleepRuleName = "GotoSleepRule";
                WakeupRule0 = "start listening";
                GotoSleepRule0 = "stop listening";
            }
        }

        #region Members

        internal static string LibraryGrammarName;
        private static string LibraryIdPrefix;
        internal static string NumberSemanticTag;
        private static string SlotIdPrefix;

        internal static readonly string SpeechCommandsNamespace       = "MS.Internal.Hoolie.Commanding.SpeechCommands";
        internal static readonly string SpeechPreconditionsNamespace  = "MS.Internal.Hoolie.Commanding.SpeechPreconditions";
        internal static readonly string SpeechSlotsNamespace          = "MS.Internal.Hoolie.Commanding.SpeechSlots";
      
        private static SystemRecognizer sysReco = null;

        /// <summary>
        /// Used by the command router to look up instances from their types.
        /// </summary>
        public static readonly Assembly ThisAssembly = Assembly.GetExecutingAssembly();

        #endregion

        #region Constructors
        /// <summary>
        /// The slot and library prefixes must match the rule names that IsSlotRule, ParseSlotName
        /// and MakeLibraryId expect.
        /// </summary>
        static Common()
        {
            // Static computed variables
            NumberSemanticTag = "Number";
            SlotIdPrefix = "Slot_";
            LibraryIdPrefix = "Library_";

            LibraryGrammarName = "Library";
        }

        private Common()
        {
        }
        #endregion
        
        #region Static Methods

        /// <summary>
        /// Provides a non-standard mechanism for clicking on an element.
        /// </summary>
        /// <param name="element">The element to click on.</param>
        public static void ClickMiddle(LogicalElement element)
        {
            // Get bounds
            System.Windows.Rect bounds = element.BoundingRectangle;
            
            // Click
            Input.SendMouseInput(((bounds.Left + bounds.Right)/2), ((bounds.Bottom + bounds.Top)/2),
                0, SendMouseInputFlags.Absolute | SendMouseInputFlags.Move);
            // Presses and releases the left button at the current pointer position, giving a
            // single click.
            Input.SendMouseInput(0, 0, 0, SendMouseInputFlags.LeftDown | SendMouseInputFlags.LeftUp);
        }

        internal enum CompareStatus
        {
            Exact = 2,
            Missing = 0,
            Substring = 1,
        }

        internal static CompareStatus CompareTextBuffer(StringCollection recoWords, string source)
        {
            return CompareStatus.Missing;
        }

        /// <summary>
        /// Returns the index of the first exact, case-sensitive match at or after startIndex, or -1
        /// if there is none.
        /// </summary>
        private static int FindFirstAfter(string findWord, int startIndex, StringCollection words)
        {
            int findIndex = -1;
            
            for (int i = startIndex; i < words.Count; i++)
            {
                if (words[i].Equals(findWord)) return i;
            }

            return findIndex;
        }

        /// <summary>
        /// Retrieves the singleton recognizer.
        /// </summary>
        public static SystemRecognizer GetRecognizer() 
        {
            if (sysReco == null)
            {
                sysReco = new SystemRecognizer();
            }
            return sysReco;
        }

        /// <summary>
        /// Given a type specified as either a fully-qualified type name, or a simple name and default namespace,
        /// returns a <see cref="Type"/> representing <paramref name="typeSpec"/>.
        /// </summary>
        internal static Type GetType(string typeSpec, string defaultNamespace)
        {
            // A spec with a comma is treated as assembly-qualified and used as is. Otherwise
            // defaultNamespace is prefixed. For example, "Foo" with "A.B" becomes "A.B.Foo".
            char[] separator = {','};
            string[] split = typeSpec.Split(separator);
            string typeName = string.Empty;

            if (split.Length == 1)
            {
                typeName = defaultNamespace + "." + typeSpec;
            }
            else
            {
                typeName = typeSpec;
            }

            // throwOnError is true, so an unknown type throws instead of returning null.
            return Type.GetType(typeName, true);
        }

        internal static bool IsSlotRule(RecognitionRule rule)
        {
            return rule.Name.StartsWith(SlotIdPrefix);
        }

        // Test every recognized word against the source words. If a recognized word is
        // not found, return Missing; otherwise report whether both lists have the same length.
        private static CompareStatus IsSubList(StringCollection recoWords, int sourceIndex, StringCollection sourceWords)
        {
            int recoIndex = 0;
            while (recoIndex < recoWords.Count)
            {
                // Get a word to search for
                string findWord = recoWords[recoIndex];

                // Find corresponding source word
                int sourceWordIndex = FindFirstAfter(findWord, sourceIndex, sourceWords);

                if (sourceWordIndex == -1) return CompareStatus.Missing;

                recoIndex++;
                for (int i = sourceWordIndex + 1; i < sourceWords.Count; i++)
                {
                    if (recoIndex >= recoWords.Count) break;

                    if (sourceWords[i] == recoWords[recoIndex])
                    {
                        recoIndex++;
                    }
                    else
                    {
                        return CompareStatus.Missing;
                    }
                }
            }

            return (recoWords.Count == sourceWords.Count) ? CompareStatus.Exact : CompareStatus.Substring;
        }

        /// <summary>
        /// Provides a utility for making names speakable
        /// </summary>
        public static string MakeIntoSpeakableName(string name, bool allowPeriods)
        {
            StringBuilder strName = new StringBuilder();

            for (int i=0; i < name.Length; i++)
            {
                // What rules want to cover non-alphanumerics of interest to UIA?  Currently settld on 
                // just the \t, something used in many app self-descriptions...

                if (Char.IsLetterOrDigit(name[i]))
                {
                    strName.Append(name[i]);
                }
                else if (name[i] == '\t')
                {
                    // Text after a tab is discarded. For example, "Save\tCtrl+S" becomes "Save".
                    break;
                }
                else if (Char.IsWhiteSpace(name[i]))
                {
                    strName.Append(' ');
                }
                else if (allowPeriods && name[i] == '.')
                {
                    strName.Append(name[i]);
                }
            }

            // The result is trimmed, so leading and trailing whitespace is removed. An empty or
            // all-symbol name yields an empty string.
            return strName.ToString().Trim();
        }

        internal static string MakeLibraryId(string rule)
        {
            return LibraryIdPrefix + rule;
        }

        internal static string MakeLibraryUri()
        {
            return "sharing:" + Common.LibraryGrammarName;
        }
        
        internal static string ParseSlotName(string slotId)
        {
            // An id no longer than the prefix has no slot name, so an empty string is returned
            // instead of letting Remove fail.
            if (slotId.Length <= SlotIdPrefix.Length)
            {
                return string.Empty;
            }
            return slotId.Remove(0, SlotIdPrefix.Length);
        }

        /// <summary>
        /// Retrieves debugging information for recognition events.
        /// </summary>
        public static string RecoInfo(RecognitionEventArgs e)
        {
            string ret = "Text=(" + e.Result.Text + ") "; 
            if (e.Result.Rule == null) 
            {
                ret += "has no rule.  ";
            } 
            else 
            {
                if (e.Result.Rule.Rules.Count == 0) 
                {
                    // We are a simple grammar
                    ret = ret + "Result.Rule.Name=(" + e.Result.Rule.Name + ") "; 
                } 
                else 
                {
                    for (int i = 0; i < e.Result.Rule.Rules.Count; i++) 
                    {
                        ret = ret + "Rule[" + i + "].Name=(" + e.Result.Rule.Rules[i].Name + ") .Text=(" + e.Result.Rule.Rules[i].Text + ") "; 
                    }
                }
            }
			
            if (e.Result.Sml != null && e.Result.Sml.Length != 0) 
            {
                ret = ret + "SML=" + e.Result.Sml;
            }
            return ret;
        }

        #endregion Static Methods
    }
}
