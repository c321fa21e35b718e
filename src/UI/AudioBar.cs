namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// One vertical bar of the audio meter. Bars form a doubly linked ring through nextBarInList
    /// and previousBarInList.
    /// </summary>
    internal class AudioBar
    {
        private const int cAudioBarWidth                = 4;
        /// <summary>
        /// Volume is on a 0 to 100 scale. Above cVolumeLevelRed (50), part of the bar is drawn with
        /// the red-blue gradient.
        /// </summary>
        private const int cMaxVolume                    = 100;
        private const int cStateSeparatorWidth          = 1;
        private const int cVolumeLevelRed               = 50;

        // Solid brush for center volume bar
        private SolidBrush brushVolume;
        
        // Constants used for coloring
        private readonly Color cColorDimmedBlue;
        private readonly Color cColorDimmedRed;
        private readonly Color cColorDimmedVolume;
        private readonly Color cColorNormalBlue;
        private readonly Color cColorNormalRed;
        private readonly Color cColorNormalVolume;

        // Holds the specific color used for painting
        private Color colorGradientBlue;
        private Color colorGradientRed;
        
        // Hold information about this audio bar
        private bool isDimmed;
        private int leftBoundary;
        private int lightWidth;
        private AudioBar nextBarInList;
        private AudioBar previousBarInList;
        private int redTopHeight;
        private int volume;
        private int volumeBarHeight;

        internal AudioBar(bool areLightsDimmed)
        {
            // Normal colors
            cColorNormalRed     = Color.FromArgb(243, 73, 77);
            cColorNormalBlue    = Color.FromArgb(102, 153, 204);
            cColorNormalVolume  = Color.FromArgb(102, 153, 204);

            // Dimmed colors
            cColorDimmedRed     = Color.Crimson;
            cColorDimmedBlue    = Color.DarkBlue;
            cColorDimmedVolume  = Color.FromArgb(150, 235, 233);

            // Set up volume height and red top height
            volumeBarHeight     = HoolieUI.HoolieUIShape.VolumeBarHeight;
            // Height of the bar portion that corresponds to the 50% level. For example, a bar
            // height of 40 gives 20.
            redTopHeight        = (int)((float)volumeBarHeight * ((float)cVolumeLevelRed /
                                                      (float)cMaxVolume));
            leftBoundary        = HoolieUI.HoolieUIShape.BarsLeftBoundary;
            lightWidth          = HoolieUI.HoolieUIShape.LightWidth;
            
            Reset();
            
            // This also initializes brushes.
            DimLights(areLightsDimmed);
        }

        /// <summary>
        /// Disposes the previous brush before creating a new one, so repeated calls do not leave
        /// brushes undisposed.
        /// </summary>
        internal void DimLights(bool dimmed)
        {
            if (brushVolume != null)
            {
                brushVolume.Dispose();
                brushVolume = null;
            }
            // Recreate brushes to hold the proper colors for this light.
            if (dimmed)
            {
                brushVolume = new SolidBrush(cColorDimmedVolume);
                colorGradientRed = cColorDimmedRed;
                colorGradientBlue = cColorDimmedBlue;
            }
            else
            {
                brushVolume = new SolidBrush(cColorNormalVolume);
                colorGradientRed = cColorNormalRed;
                colorGradientBlue = cColorNormalBlue;
            }
            
            isDimmed = dimmed;
        }
         
        /// <summary>
        /// Draws the bar bottom-aligned inside a box volumeBarHeight tall, starting at top.
        /// </summary>
        internal void DrawVolumeBar(Graphics g, int left, int top)
        {
            // If we don't have a valid brush, then volume was undefined
            if (brushVolume == null) return;

            // Clamps the volume to 100 so the bar never exceeds the box.
            volume = Math.Min(volume, cMaxVolume);
            Point pointBar;
            Rectangle rectBar;
            // Volume 0 still draws 1 pixel. For example, with height 41: volume 0 gives 1, volume
            // 50 gives 21, and volume 100 gives 41.
            int barHeight = (((volume * (volumeBarHeight - 1)) / cMaxVolume) + 1);
            int barTopHeight = (top + volumeBarHeight - barHeight);

            // Fill the rect 0-100% (all with solid brush)
            pointBar = new Point(left, barTopHeight);
            rectBar = new Rectangle(left, barTopHeight, cAudioBarWidth, barHeight);
            g.FillRectangle(brushVolume, rectBar);

            // Fill the volume section >50% with gradient brush
            if (volume > cVolumeLevelRed)
            {
                Size size_barTop = new Size(cAudioBarWidth, volumeBarHeight);
                // The gradient spans half the bar height, starting at the bar top, so the red
                // shades into blue within that span.
                Size size_barBottom = new Size(cAudioBarWidth, volumeBarHeight / 2);
                Rectangle rectTop = new  Rectangle(pointBar, size_barTop);
                Rectangle rectBottom = new Rectangle(pointBar, size_barBottom);

                LinearGradientBrush brushVolumeRed =
                    new LinearGradientBrush(
                        rectBottom,
                        colorGradientRed,
                        colorGradientBlue,
                        LinearGradientMode.Vertical);

                Rectangle rectRed =
                    new Rectangle(
                        left,
                        barTopHeight,
                        cAudioBarWidth,
                        (barHeight - redTopHeight)
                    );

                brushVolumeRed.GammaCorrection = true;
                g.FillRectangle(brushVolumeRed, rectRed);

                // A new gradient brush is created on every draw, so it is disposed here right
                // after use.
                brushVolumeRed.Dispose();
            }
        }

        ~AudioBar()
        {
            // Free memory?
            if (brushVolume != null)
            {
                brushVolume.Dispose();
                brushVolume = null;
            }
        }

        /// <summary>
        /// Inserts a new bar right after this one, copying this bar's dimmed state. This requires
        /// nextBarInList to be non-null, as it is in the ring.
        /// </summary>
        internal void NewInsertAfter()
        {
            AudioBar bar = new AudioBar(isDimmed);
            if (bar != null) 
            {
                // Adjust pointers
                bar.nextBarInList = nextBarInList;
                bar.previousBarInList = this;
                nextBarInList.previousBarInList = bar;
                nextBarInList = bar;
            }
        }

        /// <summary>
        /// Unlinks this bar from its neighbours. This bar's own links are left unchanged.
        /// </summary>
        internal void RemoveListItem()
        {
            this.previousBarInList.nextBarInList = this.nextBarInList;
            this.nextBarInList.previousBarInList = this.previousBarInList;
        }

        internal void Reset()
        {
            volume = 0;
        }

        internal int BarWidth
        {
            get { return cAudioBarWidth; }
        }

        internal bool IsDimmed
        {
            get { return isDimmed; }
        }

        internal AudioBar NextElement
        {
            get { return nextBarInList; }
            set { nextBarInList = value; }
        }

        internal AudioBar PreviousElement
        {
            get { return previousBarInList; }
            set { previousBarInList = value; }
        }

        internal int SeparatorWidth
        {
            get { return cStateSeparatorWidth; }
        }

        internal int Volume
        {
            get { return volume; }
            set { volume = value; }
        }
    }
}
