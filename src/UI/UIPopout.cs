namespace MS.Internal.Hoolie.UI
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The correction popout attached to the bar: "Correct it" opens it for alternates and "Delete
    /// it" for spelling, each showing the last recognized text. It opens below the bar, or above
    /// it when the working area has no room below.
    /// </summary>
    internal class UIPopout : Form
    {
        internal enum PopoutMode { Hidden, Alternates, Spelling }

        internal enum PopoutDirection { Below = 0, Above = 1 }

        private const int cPopoutHeight = 60;

        private HoolieUI owner;
        private FormResizeAnimation animation;
        private Label textLabel;
        private PopoutMode mode;
        private PopoutDirection direction;
        private bool showRecognitionResults;

        internal UIPopout(HoolieUI owner)
        {
            this.owner = owner;
            this.mode = PopoutMode.Hidden;
            base.FormBorderStyle = FormBorderStyle.None;
            base.ShowInTaskbar = false;
            base.TopMost = true;
            base.StartPosition = FormStartPosition.Manual;
            this.BackColor = Color.FromArgb(0x33, 0x3b, 0x44);
            this.Text = "Speech Correction";
            this.textLabel = new Label();
            this.textLabel.Dock = DockStyle.Fill;
            this.textLabel.ForeColor = Color.FromArgb(0xdd, 0xdd, 0xdd);
            this.textLabel.Font = new Font(HoolieUI.TextFontName, 10f, FontStyle.Regular);
            base.Controls.Add(this.textLabel);
            this.animation = new FormResizeAnimation(this, new FormResizeAnimation.AnimationComplete(this.AnimationComplete));
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        internal PopoutDirection Direction
        {
            get { return this.direction; }
        }

        internal PopoutMode Mode
        {
            get { return this.mode; }
        }

        /// <summary>
        /// The popout opens only while this is set; turning it off hides it at once.
        /// </summary>
        internal bool ShowRecognitionResults
        {
            get
            {
                return this.showRecognitionResults;
            }
            set
            {
                this.showRecognitionResults = value;
                if (!value)
                {
                    this.FastHidePopout();
                }
            }
        }

        /// <summary>
        /// Opens the popout for the mode, growing it out of the bar's edge, with the mode's title
        /// and the last recognized text.
        /// </summary>
        internal void ShowPopout(PopoutMode newMode)
        {
            if (!this.showRecognitionResults)
            {
                return;
            }
            string title = (newMode == PopoutMode.Alternates) ? Common.Strings.strCorrectItButton : Common.Strings.strDeleteItButton;
            this.textLabel.Text = title + ":\n" + TextFeedback.RecognizedText;
            this.mode = newMode;
            Rectangle workingArea = SystemInformation.WorkingArea;
            this.direction = (this.owner.Bottom + cPopoutHeight > workingArea.Bottom) ? PopoutDirection.Above : PopoutDirection.Below;
            Rectangle rectOpen = this.OpenBounds(this.owner.Location);
            base.Bounds = this.ClosedBounds(rectOpen);
            this.animation.Start(rectOpen, true);
        }

        /// <summary>
        /// Shrinks the popout back into the bar's edge and hides it.
        /// </summary>
        internal void HidePopout()
        {
            this.mode = PopoutMode.Hidden;
            if (base.Visible)
            {
                this.animation.Start(this.ClosedBounds(base.Bounds), true);
            }
        }

        internal void FastHidePopout()
        {
            this.animation.Stop();
            this.mode = PopoutMode.Hidden;
            base.Visible = false;
        }

        /// <summary>
        /// Keeps the popout attached to the bar at its new location.
        /// </summary>
        internal void MovePopout(Point ptBarLocation)
        {
            Rectangle rectOpen = this.OpenBounds(ptBarLocation);
            if (this.animation.IsAnimating)
            {
                this.animation.UpdatePosition(this.ClosedBounds(rectOpen).Location);
            }
            else if (base.Visible)
            {
                base.Location = rectOpen.Location;
            }
        }

        private Rectangle OpenBounds(Point ptBarLocation)
        {
            int top = (this.direction == PopoutDirection.Below) ? (ptBarLocation.Y + this.owner.Height) : (ptBarLocation.Y - cPopoutHeight);
            return new Rectangle(ptBarLocation.X, top, this.owner.Width, cPopoutHeight);
        }

        /// <summary>
        /// The open bounds shrunk to a line on the edge that touches the bar.
        /// </summary>
        private Rectangle ClosedBounds(Rectangle rectOpen)
        {
            int top = (this.direction == PopoutDirection.Below) ? rectOpen.Top : (rectOpen.Bottom - 1);
            return new Rectangle(rectOpen.Left, top, rectOpen.Width, 1);
        }

        private void AnimationComplete(Rectangle finalBounds)
        {
            if (this.mode == PopoutMode.Hidden)
            {
                base.Visible = false;
            }
            else
            {
                // The bar may have moved while the popout was growing.
                base.Location = this.OpenBounds(this.owner.Location).Location;
            }
        }
    }
}
