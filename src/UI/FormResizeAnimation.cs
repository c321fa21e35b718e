using System;
using System.Windows.Forms;
using System.Drawing;

namespace MS.Internal.Hoolie.UI
{
    /// <summary>
    /// Resizes, and optionally moves, a form over numAnimationSteps ticks of 20 ms. One instance
    /// can be restarted with Start for each new target.
    /// </summary>
    class FormResizeAnimation
    {
        #region constructors

        internal FormResizeAnimation( Form formToAnimate, AnimationComplete completeCallback)
        {
            this.form = formToAnimate;
            this.animationCompleteCallback = completeCallback;
            this.animationTimer = new Timer();

            // Fire the tick timer every 20 ms so the intermediate steps
            // give a smooth animation and a speedy window resize too.
            this.animationTimer.Interval = 20;

            this.animationTimer.Tick += new EventHandler( this.PointTimerTick );

        } // FormResizeAnimation() constructor


        // If we get destroyed with the animation timer in play, make sure
        // we free it up before release all of our memory references.
        ~FormResizeAnimation()
        {
            if ( this.animationTimer != null )
            {
                this.animationTimer.Stop();
                this.animationTimer.Dispose();
                this.animationTimer = null;
            }
        } // ~FormResizeAnimation() destructor


        #endregion


        #region Timer callbacks

        void PointTimerTick( Object obj, EventArgs ea )
        {
            // Counted before the check below, so with 5 steps the fifth tick applies the last
            // truncated step and then snaps to rectTarget.
            this.stepCount++;

            this.currentWidth += this.stepWidth;
            this.currentHeight += this.stepHeight;
            
            // When moving is off, X and Y stay where Start or UpdatePosition left them, so only
            // the size changes.
            if ( this.bMoveFormWhileAnimating)
            {
                this.currentX += this.stepX;
                this.currentY += this.stepY;
            }
            
            // Shows the form on every tick, so a hidden form becomes visible on the first step.
            this.form.Visible = true;

            this.form.Bounds = new Rectangle(
                this.currentX, this.currentY, this.currentWidth, this.currentHeight );

            // Get to the last tick step and set the window bounds to the
            // desired final size rectangle because roundoff due to integer
            // arithmetic is inevitable...
            if (stepCount == numAnimationSteps)
            {
                // Stop clears IsAnimating before the callback, so the callback may call Start
                // again.
                this.Stop();
                this.form.Bounds = this.rectTarget;

                if ( this.animationCompleteCallback != null )
                {
                    this.animationCompleteCallback( this.rectTarget );
                }
            }
        } // PointTimerTick() method

        #endregion

        internal delegate void AnimationComplete( Rectangle finalBounds );

        // INTERNAL METHODS

        #region Internal methods

        internal void Start( Rectangle rectEnd, Boolean bMoveForm )
        {
            this.bMoveFormWhileAnimating = bMoveForm;

            // Resetting the count lets the instance be reused; without it the equality test would
            // never match again.
            this.stepCount = 0;
            this.rectStart = this.form.Bounds;

            this.currentX = this.form.Location.X;
            this.currentY = this.form.Location.Y;

            this.currentWidth = this.form.Width;
            this.currentHeight = this.form.Height;

            this.rectTarget = rectEnd;

            this.stepX = (rectEnd.X - this.rectStart.X) / numAnimationSteps;
            this.stepY = (rectEnd.Y - this.rectStart.Y) / numAnimationSteps;

            this.stepWidth = (rectEnd.Width - this.rectStart.Width) / numAnimationSteps;
            this.stepHeight = (rectEnd.Height - this.rectStart.Height) / numAnimationSteps;

            this.animationTimer.Start();

            this.bAnimationInProgress = true;
        } // Start() method


        internal void Stop()
        {
            // Assumes the timer from the constructor; it is only set to null in the finalizer.
            this.animationTimer.Stop();

            this.bAnimationInProgress = false;
        } // Stop() method


        /// <summary>
        /// Lets the caller shift the origin mid-animation; later ticks add steps from this point,
        /// while the final snap still uses rectTarget.
        /// </summary>
        internal void UpdatePosition( Point newPoint )
        {
            this.currentX = newPoint.X;
            this.currentY = newPoint.Y;
        }


        #endregion

        internal bool IsAnimating
        {
            get
            {
                return this.bAnimationInProgress;
            }
        }


        #region Private variables & constants

        // Animation occurs in Nsteps (5) at 20 ms intervals
        private const Int32 numAnimationSteps = 5;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private const Int32 animationDuration = 100;

        private Form form = null;

        private System.Windows.Forms.Timer animationTimer = null;

        private Int32 stepY, stepX, stepWidth, stepHeight,
            currentX, currentY, currentWidth, currentHeight, stepCount;
        private Rectangle rectStart, rectTarget;

        private Boolean bAnimationInProgress, bMoveFormWhileAnimating;

        private AnimationComplete animationCompleteCallback;
        
        #endregion
    }
}
