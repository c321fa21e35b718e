namespace MS.Internal.Hoolie.UI
{
    using System.Drawing;

    /// <summary>
    /// The lights drawn while speech sleeps: HoolieUIShape.NumSleepLights lights in
    /// RectSleepBars, lit from the left in proportion to the audio level the wake-up listener
    /// hears.
    /// </summary>
    internal class SleepBars
    {
        private readonly SolidBrush brushLit = new SolidBrush(Color.FromArgb(102, 153, 204));
        private readonly SolidBrush brushUnlit = new SolidBrush(Color.FromArgb(60, 70, 80));
        private int volume;

        /// <summary>
        /// The level from 0 to 100; a new level repaints the bar.
        /// </summary>
        internal int Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                this.volume = value;
                AudioMeter.InvalidateMeter();
            }
        }

        /// <summary>
        /// Example: 5 lights and volume 50 light the first 3 (50 * 5 / 100 rounded up).
        /// </summary>
        internal void Draw(Graphics g)
        {
            Rectangle rect = HoolieUI.HoolieUIShape.RectSleepBars;
            int numLights = HoolieUI.HoolieUIShape.NumSleepLights;
            int numLit = ((this.volume * numLights) + 99) / 100;
            for (int i = 0; i < numLights; i++)
            {
                Rectangle light = new Rectangle(rect.Left + ((i * rect.Width) / numLights), rect.Top, HoolieUI.HoolieUIShape.LightWidth, rect.Height);
                g.FillRectangle((i < numLit) ? this.brushLit : this.brushUnlit, light);
            }
        }
    }
}
