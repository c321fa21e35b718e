using System.Drawing;
using System.Windows.Forms;

namespace MS.Internal.Hoolie.UI
{
    /// <summary>
    /// Where the bar starts, and how it shows and hides: it fades in moving from its fade-out
    /// point (the corner of the working area by the tray) to its place, and fades out back there.
    /// </summary>
    internal partial class HoolieUI
    {
        private const int cFadeDuration = 250;

        /// <summary>
        /// Runs from the constructor, while Instance is still null. The bar starts where it was
        /// left when that is on the screen, else at the top of the working area.
        /// </summary>
        private void SetStartupPosition()
        {
            Rectangle workingArea = SystemInformation.WorkingArea;
            Point location = Settings.MicUILocation;
            if (location.IsEmpty || !SystemInformation.VirtualScreen.Contains(location))
            {
                location = new Point(workingArea.Left + ((workingArea.Width - base.Width) / 2), workingArea.Top + 25);
            }
            fadeInPoint = location;
            fadeOutPoint = new Point(workingArea.Right - base.Width, workingArea.Bottom - base.Height);
            base.Location = fadeOutPoint;
        }

        /// <summary>
        /// Shows or hides the bar, with the fade or at once; both end in FadeComplete. Hiding
        /// remembers where the bar was, so showing brings it back there.
        /// </summary>
        internal void ShowMicrophoneBar(bool show, bool animate)
        {
            if (show)
            {
                if (animate)
                {
                    new AnimateFadeIn(this, cFadeDuration, fadeOutPoint, fadeInPoint, new AnimateFade.AnimateFadeComplete(this.FadeComplete));
                }
                else
                {
                    base.Location = fadeInPoint;
                    base.Opacity = this.opacityNormal;
                    this.FadeComplete(true);
                }
                this.CheckForEnableRecoPopout();
            }
            else
            {
                this.EnableRecoPopout(false);
                if (base.Visible)
                {
                    fadeInPoint = base.Location;
                }
                if (animate)
                {
                    new AnimateFadeOut(this, cFadeDuration, fadeInPoint, fadeOutPoint, new AnimateFade.AnimateFadeComplete(this.FadeComplete));
                }
                else
                {
                    base.Opacity = 0.0;
                    this.FadeComplete(false);
                }
            }
        }
    }
}
