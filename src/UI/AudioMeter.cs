namespace MS.Internal.Hoolie.UI
{
    using System.Windows.Forms;
    using System.Drawing;
    using System;
 
    /// <summary>
    /// Static state for the single audio meter drawn on the HoolieUI form. Bars come from the
    /// AudioBar ring starting at barDisplayBase.
    /// </summary>
    internal class AudioMeter : Form
    {
        private static AudioBar barDisplayBase;
        private static AudioBar barInsert;
        private static bool barsDimmed;
        private static bool isFirstBar;
        private static bool isVisible;
        private static int lastVolume;
        private static Bitmap memoryBitmap;
        private static Rectangle meterRectangle;
        private static bool meterSleeping;
        private static int numAudioBarsInList;
        private static int numValidVolumeBars;
        private static SleepBars sleepBars;

        static AudioMeter()
        {
            isVisible = false;
            meterSleeping = false;
            barsDimmed = false;
        }        
        
        /// <summary>
        /// Builds the ring of NumAudioBarsInList bars, all of them displayed from the base, with
        /// the next volume going into the bar after the base.
        /// </summary>
        internal static void Initialize()
        {
            numAudioBarsInList = HoolieUI.HoolieUIShape.NumAudioBarsInList;
            barDisplayBase = new AudioBar(barsDimmed);
            barDisplayBase.NextElement = barDisplayBase;
            barDisplayBase.PreviousElement = barDisplayBase;
            for (int i = 1; i < numAudioBarsInList; i++)
            {
                barDisplayBase.NewInsertAfter();
            }
            numValidVolumeBars = numAudioBarsInList;
            barInsert = barDisplayBase.NextElement;
            meterRectangle = HoolieUI.HoolieUIShape.RectMeter;
            sleepBars = new SleepBars();
        }

        private static void DeleteLinkedList(AudioBar listHead)
        {
            AudioBar current = listHead;

            listHead.PreviousElement.NextElement = null;

            while (current != null)
            {
                current = current.NextElement;
            }
        }

        internal static void GoToSleep()
        {
            meterSleeping = true;
            Show(false);
        } 
        
        internal static void InvalidateMeter()
        {
            if (HoolieUI.Instance != null)
            {
                HoolieUI.Instance.Invalidate();
            }
        }

        /// <summary>
        /// Draws into an offscreen bitmap and then copies it in one step to avoid flicker. The
        /// bitmap is created and disposed on every paint.
        /// </summary>
        internal static void PaintMeter(Graphics g)
        {
            if (isVisible)
            {
                memoryBitmap = new Bitmap(meterRectangle.Width, meterRectangle.Height, g);

                Graphics gMem = Graphics.FromImage(memoryBitmap);

                AudioBar bar = barDisplayBase;
                for (int i = 0; i < numValidVolumeBars; i++)
                {
                    // Each bar sits at i times (width plus separator). For example, 4 + 1 puts bar
                    // 3 at x = 15.
                    bar.DrawVolumeBar(gMem, i * (bar.BarWidth + bar.SeparatorWidth), 0);
                    bar = bar.NextElement;
                }

                g.DrawImage(memoryBitmap, meterRectangle);

                gMem.Dispose();
                memoryBitmap.Dispose();
                memoryBitmap = null;
            }
        }

        internal static void Reset()
        {
            // Reset volume for all the bars in display
            AudioBar temp = barDisplayBase;
            for (int i = 0; i < numValidVolumeBars; i++)
            {
                temp.Reset();
                temp = temp.NextElement;
            }
            // The next volume will be written into the second bar of the ring.
            barInsert = barDisplayBase.NextElement;
            isFirstBar = false;

            InvalidateMeter();
        }

        /// <summary>
        /// This maps 0 to 39 linearly onto 0 to 97.5, and anything 40 or above to 100. For example,
        /// 20 gives 50.
        /// </summary>
        internal static int ScaleVolume(int volumeToScale)
        {
            if (volumeToScale >= 40) { return 100; }
            
            double scaledVolume;
            scaledVolume = 2.5 * volumeToScale;
            
            return (int)scaledVolume;
        }

        internal static void SetFirstBar()
        {
            isFirstBar = true;
        }

        internal static void Show(bool showMeter)
        {
            // Showing the meter does nothing while it sleeps. Only WakeUp clears the sleeping
            // state.
            if (showMeter && meterSleeping) return;
            
            isVisible = showMeter;
            if (!showMeter)
            {
                // Hiding the meter also clears every bar's volume, so it reappears empty.
                Reset();            
            }

            InvalidateMeter();
        }

        internal static void UpdateAudioLevel(int volume)
        {
            int scaledVolume = ScaleVolume(volume);
            
            // The raw level is scaled first. Off mode ignores it, and sleeping mode sends it to
            // the sleep bars.
            switch (HoolieUI.CurRecoState)
            {
                case HoolieUI.RecoState.On:
                    UpdateAudioLevelOn(scaledVolume);
                    break;

                case HoolieUI.RecoState.Off:
                    // We don't respond to audio updates in Off mode.
                    break;

                case HoolieUI.RecoState.Sleeping:
                    UpdateAudioLevelSleeping(scaledVolume);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// While speech is idle, only the base bar tracks the level, and it repaints only on
        /// change. During a phrase, successive levels fill successive bars around the ring.
        /// </summary>
        internal static void UpdateAudioLevelOn(int newVolume)
        {
            if (HoolieUI.Instance.IsSpeechIdle)
            {
                if (newVolume != lastVolume)
                {
                    // We want to see the volume decrease ASAP, so we don't have to wait until the next
                    // phrase is available for UpdateAudioLevel.
                    barDisplayBase.Volume = newVolume;
                    lastVolume = newVolume;
                    InvalidateMeter();
                }
                return;
            }

            if (isFirstBar)
            {
                // Start of phrase
                barDisplayBase.Volume = newVolume;
                isFirstBar = false;
            }
            else
            {
                // Middle of phrase
                barInsert.Volume = newVolume;
                if (barInsert == barDisplayBase)
                {
                    // Once writing wraps onto the displayed base, the base advances, so the oldest
                    // sample scrolls off.
                    barDisplayBase = barDisplayBase.NextElement;
                }
                barInsert = barInsert.NextElement;
            }

            InvalidateMeter();
        }

        private static void UpdateAudioLevelSleeping(int newVolume)
        {
            sleepBars.Volume = newVolume;
        }
        
        private static void VolumeBarListChangeSize(AudioBar insert, int newBarSize)
        {
            if (numValidVolumeBars != newBarSize)
            {
                if (newBarSize > numValidVolumeBars)
                {
                    VolumeBarListGrow(insert, (newBarSize - numValidVolumeBars));
                }
                else
                {
                    VolumeBarListShrink(insert, (numValidVolumeBars - newBarSize));
                }

                numValidVolumeBars = newBarSize;
            }
        }
        
        private static void VolumeBarListGrow(AudioBar insert, int numBarsToAdd)
        {
            AudioBar temp = insert;

            for (int i = 0; i < numBarsToAdd; i++)
            {
                // Add elements at end of list
                temp.NewInsertAfter();
            }
        }

        private static void VolumeBarListShrink(AudioBar insert, int numBarsToRemove)
        {
            // Removes at most numValidVolumeBars - 1 bars, so at least one bar always remains.
            numBarsToRemove = Math.Min(numBarsToRemove, numValidVolumeBars - 1);
            
            AudioBar temp = insert.NextElement;

            for (int i = 0; i < numBarsToRemove; i++)
            {
                // If the base bar is removed, the base moves to the next bar so drawing never
                // starts from an unlinked bar.
                if (temp == barDisplayBase)
                {
                    barDisplayBase = barDisplayBase.NextElement;
                }
                AudioBar barToRemove = temp;
                temp = temp.NextElement;
                barToRemove.RemoveListItem();
            }
        }

        /// <summary>
        /// Clears the sleeping state before Show(true); otherwise Show would return early.
        /// </summary>
        internal static void WakeUp()
        {  
            meterSleeping = false;
            Show(true);
        }

        internal static AudioBar DisplayBase
        {
            get { return barDisplayBase; }
        }

        internal static bool IsDimmed
        {
            get { return barsDimmed; }
            set {  barsDimmed = value; }
        }

        internal static bool IsSleeping
        {
            get { return meterSleeping; }
        }

        internal static Rectangle Rectangle
        {
            get { return meterRectangle; }
        }

        internal static SleepBars SleepBars
        {
            get { return sleepBars; }
        }
    }
}
