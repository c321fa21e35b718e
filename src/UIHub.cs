using System.Speech.Recognition;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// The hub as the bar drives it: starts the system recognizer and sets its state when the user
    /// switches modes.
    /// </summary>
    internal class UIHub : Hub
    {
        /// <summary>
        /// Starts the recognizer listening in the category of the user's on mode.
        /// </summary>
        internal static void Initialize()
        {
            SetState(RecognizerState.InGrammar);
        }

        /// <summary>
        /// InGrammar listens in the category of the user's on mode; any other state is replaced by
        /// the state of the user's off mode.
        /// </summary>
        internal static void SetState(RecognizerState state)
        {
            SystemRecognizer recognizer = Common.GetRecognizer();
            isUSS4off = (state != RecognizerState.InGrammar);
            if (isUSS4off)
            {
                userState = Hub.USS4offState(Hub.USS4off);
            }
            else
            {
                userState = state;
                userCategory = Hub.USS4onCategory(Hub.USS4on);
                recognizer.Category = userCategory;
            }
            recognizer.State = userState;
        }
    }
}
