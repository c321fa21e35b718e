namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Plays the wave file for a recognition or microphone event through winmm PlaySound. Nothing
    /// plays unless Enabled is set.
    /// </summary>
    internal class AudioFeedback
    {
        /// <summary>
        /// The values index filenameArray, so the enum order and the array order must match.
        /// </summary>
        internal enum SoundType
        {
            Recognition = 0,
            NoRecognition = 1,
            MicOn = 2,
            MicOff = 3,
        }
        
        private const long SND_ALIAS = 0x10000;
        private const long SND_ALIAS_ID = 0x110000;
        private const long SND_ASYNC = 0x1;
        private const long SND_FILENAME = 0x00020000;
        private const long SND_LOOP = 0x8;
        private const long SND_MEMORY = 0x00000004;
        private const long SND_NODEFAULT = 0x00000002;
        private const long SND_NOSTOP = 0x00000010;
        private const long SND_NOWAIT = 0x00002000;
        private const long SND_RESOURCE = 0x00040004;
        private const long SND_SYNC = 0x0;

        /// <summary>
        /// These are bare file names, so they resolve relative to the current search path.
        /// </summary>
        private static string[] filenameArray = new string[] { 
            "SpRec.wav",
            "SpUnrec.wav",
            "SpMicOn.wav",
            "SpMicOff.wav"
        };

        private static bool isEnabled = false;

        [DllImport(@"winmm.dll", CharSet=CharSet.Auto)]
        internal static extern bool PlaySound(string szSound, IntPtr hModule, uint dwSoundType);

        internal static void PlaySoundEvent(SoundType type)
        {
            if (isEnabled)
            {
                string wavFilename = filenameArray[(int)type];

                // The sound plays asynchronously. With SND_NODEFAULT, a missing file plays nothing
                // instead of the system default sound.
                PlaySound(wavFilename, IntPtr.Zero, (uint)(SND_ASYNC | SND_FILENAME | SND_NODEFAULT));
            }
        }

        internal static bool Enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
    }
}
