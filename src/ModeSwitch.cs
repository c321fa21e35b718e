using System;
using MS.Internal.Hoolie.UI;
using System.Windows.Forms;
using System.Speech.Recognition;
using System.Speech.Srgs;

namespace MS.Internal.Hoolie
{
    /// <summary>
    /// ModeSwitch class. Helper class to help switching between modes.
    /// And holds the wakeup grammar.
    /// </summary>
    class ModeSwitch
    {
        internal enum Modes { On, Off, Sleep };
        /// <summary>
        /// The delay before a mode change that was not asked for by the user is applied, in
        /// milliseconds.
        /// </summary>
        private const int cModeSwitchChangeTimeout = 500; // in ms  
        
        private static SrgsGrammar wakeupGrammar = null;
        private static Rule wakeupRule = null; 

        private static Modes currentMode = Modes.On;
        /// <summary>
        /// This holds the mode waiting on the timer; it is applied only if it still differs from
        /// currentMode when the timer fires.
        /// </summary>
        private static Modes queuedMode = Modes.On;
        private static bool bModeSwitchTimerRunning = false;
        private static Timer modeSwitchTimer;
        private static LocalRecognizer localRecognizer;


        static ModeSwitch()
        {
        }

        /// <summary>
        /// Sets up the mode switch timer and the wake-up listener, and follows the system
        /// recognizer's state.
        /// </summary>
        internal static void Initialize()
        {
            modeSwitchTimer = new Timer();
            modeSwitchTimer.Interval = cModeSwitchChangeTimeout;
            modeSwitchTimer.Tick += new EventHandler(ModeSwitchTimeout);

            wakeupRule = new Rule(Common.Strings.WakeupRuleName);
            wakeupRule.Phrases.Add(Common.Strings.WakeupRule0);
            wakeupGrammar = new SrgsGrammar();
            wakeupGrammar.Rules.Add(wakeupRule);

            localRecognizer = new LocalRecognizer();
            localRecognizer.LoadGrammar(wakeupGrammar);
            localRecognizer.Recognition += new RecognitionEventHandler(WakeupRecoEventHandler);
            localRecognizer.RecognitionRejected += new RecognitionEventHandler(RejectedRecoEventHandler);
            localRecognizer.NoRecognition += new RecognitionEventHandler(NoRecoEventHandler);
            localRecognizer.RecognizeProgressChanged += new RecognizeProgressChangedEventHandler(RecognizeProgressChanged);

            Common.GetRecognizer().StateChanged += new RecognizerStateChangedEventHandler(HubStateChangedEventHandler);
        }

        /// <summary>
        /// Controls the local wake-up recognizer, starting it only from Stopped and stopping it
        /// only from InGrammar so repeated calls do nothing.
        /// </summary>
        private static void EnableLocalRecognizer(bool enable)
        {
            if (null != localRecognizer)
            {
                if (enable)
                {
                    if (localRecognizer.State == RecognizerState.Stopped)
                    {
                        localRecognizer.RecognizeAsync();
                    }
                }
                else if (localRecognizer.State == RecognizerState.InGrammar)
                {
                    localRecognizer.StopRecognizeAsync();
                }
            }
        }

        private static void HubStateChangedEventHandler(Object sender, RecognizerStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case RecognizerState.Stopped:
                    // When the main recognizer stops while on, the app goes to Sleep rather than
                    // Off so the wake-up listener keeps running.
                    if (CurrentMode == Modes.On)
                        UpdateModeFromHubEvent(Modes.Sleep);
                    break;
                case RecognizerState.InGrammar:
                    if (CurrentMode != Modes.On)
                        UpdateModeFromHubEvent(Modes.On);
                    break;
            }
        }

        #region Event Handlers

        internal static void NoRecoEventHandler(object sender, RecognitionEventArgs e)
        {
            if (e.Result != null)
                TextFeedback.WakeUpRecognition(e.Result.Text, TextFeedback.RecognitionType.Failure);
            else
                TextFeedback.WakeUpRecognition(string.Empty, TextFeedback.RecognitionType.Failure);
        }

        /// <summary>
        /// Mode of wakeup engine changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void RecoStateChangedEventHandler(object sender, RecognizerStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case RecognizerState.Stopped:
                    if (CurrentMode == Modes.On)
                    {
                        ModeSwitch.SwitchModes(Modes.Sleep, false);
                    }

                    break;

                case RecognizerState.InGrammar:
                    if (CurrentMode != Modes.On)
                    {
                        HoolieUI.Instance.WakeUpUI();
                    }
                    break;
            }
        }

        internal static void RejectedRecoEventHandler(object sender, RecognitionEventArgs e)
        {
            // e.Result is used without a null check here, unlike NoRecoEventHandler.
            TextFeedback.WakeUpRecognition(e.Result.Text, TextFeedback.RecognitionType.Rejected);
        }


        internal static void RecognizeProgressChanged(object sender, RecognizeProgressChangedEventArgs e)
        {
            AudioMeter.UpdateAudioLevel(e.AudioLevel);
        }
        /// <summary>
        /// Wakeup event arrived
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal static void WakeupRecoEventHandler(object sender, RecognitionEventArgs e)
        {
            TextFeedback.WakeUpRecognition(e.Result.Text, TextFeedback.RecognitionType.Success);
            HoolieUI.Instance.WakeUpUI();
        }

        #endregion Event Handlers

        /// <summary>
        /// Apply the queued mode once the mode switch timer elapses
        /// </summary>
        /// <param name="obj"></param>
        private static void ModeSwitchTimeout(object obj, EventArgs ea)
        {
            // The timer fires once per queued change, so it is stopped before anything else.
            StopModeSwitchTimer();

            if (queuedMode != currentMode)
            {
                currentMode = queuedMode;
                SetUIMode(queuedMode);
            }

            
        }

        private static void SetUIMode(Modes mode)
        {
            switch (mode)
            {
                case Modes.On:
                    HoolieUI.UpdateUIState(HoolieUI.RecoState.On);
                    // The wake-up listener runs only in Sleep and is stopped in On and Off, so two
                    // recognizers never listen at once.
                    EnableLocalRecognizer(false);
                    break;

                case Modes.Off:
                    HoolieUI.UpdateUIState(HoolieUI.RecoState.Off);
                    EnableLocalRecognizer(false);
                    break;

                case Modes.Sleep:
                    HoolieUI.UpdateUIState(HoolieUI.RecoState.Sleeping);
                    EnableLocalRecognizer(true);
                    break;
            }
        }

        private static void StopModeSwitchTimer()
        {
            if (bModeSwitchTimerRunning)
            {
                modeSwitchTimer.Stop();
                bModeSwitchTimerRunning = false;
            }
        }

        /// <summary>
        /// Set current mode, and also trigger change in UI
        /// </summary>
        /// <param name="mode"></param>
        internal static void SwitchModes(Modes mode, bool onUserCommand)
        {           

            // Start the 'will change' timer (state doesn't change unless a voice command is issued)
            if (!onUserCommand)
            {
                // Changes not asked for by the user are only queued and applied after the timeout,
                // so quick state flips collapse into the last one.
                StopModeSwitchTimer();
                queuedMode = mode;
                // modeSwitchTimer is set up by Initialize.
                modeSwitchTimer.Start();
                bModeSwitchTimerRunning = true;
                return;
            }

            // Remember the current mode
            StopModeSwitchTimer();
            // A user command applies at once and cancels any queued change first.
            currentMode = mode;

            // State of the recognizer changed
            // If triggered by a voice command, Hub is setting state in UI..
            if (onUserCommand)
            {
                switch (mode)
                {
                    case Modes.On:
                        UIHub.SetState(RecognizerState.InGrammar);
                        break;
                    case Modes.Off:
                    case Modes.Sleep:
                        UIHub.SetState(RecognizerState.Stopped);
                        break;
                }
            }

            SetUIMode(mode);
        }

        /// <summary>
        /// Change triggered from the Recognizer States UI
        /// </summary>
        /// <param name="mode">New State of the recognizer</param>
        internal static void UpdateModeFromHubEvent(Modes mode)
        {
            // The hub already holds this state, so only the UI and the local recognizer are
            // updated and the hub is not set again.
            ModeSwitch.currentMode = mode;
            SetUIMode(mode);
        }


        /// <summary>
        /// Read only property exposed to UI which holds the current mode.
        /// </summary>
        internal static Modes CurrentMode
        {
            get { return currentMode; }                
        }
    }
}
