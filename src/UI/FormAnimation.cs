using System;
using System.Windows.Forms;
using System.Drawing;

namespace MS.Internal.Hoolie.UI
{
    /// <summary>
    /// Glides a form from one point to another in numAnimationSteps timer ticks. Moves shorter than
    /// cMinFormAnimateDistance on both axes are applied at once, with no timer created.
    /// </summary>
    class FormAnimation
    {
        #region constructors
        internal FormAnimation( Form formToAnimate, Point pointStart, Point pointEnd, AnimationProgress progressCallback, AnimationComplete completionCallback )
        {
            this.form = formToAnimate;
            this.animationCompleteCallback = completionCallback;
            this.animationProgressCallback = progressCallback;
            
            // Animation is a waste of time for little movements.
            if ( (Math.Abs( pointStart.X - pointEnd.X ) < cMinFormAnimateDistance)
                && (Math.Abs( pointStart.Y - pointEnd.Y) < cMinFormAnimateDistance) )
            {
                form.Location = pointEnd;

                // On the short path the completion callback runs synchronously, before the
                // constructor returns, and the progress callback never runs.
                if ( this.animationCompleteCallback != null )
                {
                    this.animationCompleteCallback( pointEnd );
                }

                return;
            }

            this.animationTimer = new Timer();
            // Fire the tick timer every 8 ms so the intermediate steps
            // give a smooth animation and a speedy window move too.
            this.animationTimer.Interval = 8;

            this.currentX = pointStart.X;
            this.currentY = pointStart.Y;

            this.pointTarget = pointEnd;

            // Reused on every tick; Point is a struct, so assigning it to form.Location copies the
            // value.
            this.pointCurrentLocation = new Point( 0, 0 );

            // Integer division truncates toward zero: a 100 px move gives 8 px per step, reaching
            // 96 after 12 steps, so the last tick snaps to the target.
            this.stepX = (pointEnd.X - pointStart.X) / numAnimationSteps;
            this.stepY = (pointEnd.Y - pointStart.Y) / numAnimationSteps;

            this.animationTimer.Tick += new EventHandler( this.PointTimerTick );

            this.animationTimer.Start();
        } // FormAnimation() constructor

        #endregion


        #region destructor

        // If we get destroyed with the animation timer in play, make sure
        // we free it up before release all of our memory references.
        ~FormAnimation()
        {
            if ( this.animationTimer != null )
            {
                this.animationTimer.Stop();
                this.animationTimer.Dispose();
                this.animationTimer = null;
            }
        } // ~FormAnimation() destructor

        #endregion


        #region Timer callbacks

        void PointTimerTick( Object obj, EventArgs ea )
        {
            this.currentX += this.stepX;
            this.currentY += this.stepY;

            // The final tick jumps to pointTarget instead of applying the step, so progress
            // reports steps 1 to 11 only.
            stepCount++;

            // Got to the last tick step and set the window location explicitly to the desired
            // last position because roundoff due to integer arithmetic is inevitable...
            if (stepCount == numAnimationSteps)
            {
                // The timer is stopped but not disposed here; disposal happens only in the
                // finalizer.
                animationTimer.Stop();

                this.form.Location = this.pointTarget;

                if ( this.animationCompleteCallback != null )
                {
                    this.animationCompleteCallback( pointTarget );
                }
            }
            // Keep plugging away at the animation in midsteps...
            else
            {
                this.pointCurrentLocation.X = this.currentX;
                this.pointCurrentLocation.Y = this.currentY;
                this.form.Location = this.pointCurrentLocation;

                if ( this.animationProgressCallback != null )
                {
                    this.animationProgressCallback( this.pointCurrentLocation, this.stepCount, numAnimationSteps );
                }

            }

        } // PointTimerTick() method


        #endregion


        internal delegate void AnimationComplete( Point ptFinal );
        internal delegate void AnimationProgress( Point ptCurrent, Int32 currentStep, Int32 totalSteps );

        #region Private variables & constants

        // Animation occurs in Nsteps (12) at 8 ms intervals
        private const Int32 numAnimationSteps = 12;
        /// <summary>
        /// Not read anywhere in this class; the pace comes from the interval and step count.
        /// </summary>
        private const Int32 animationDuration = 100;

        private const Int32 cMinFormAnimateDistance = 60;

        private Form form = null;

        private System.Windows.Forms.Timer animationTimer = null;

        private AnimationProgress animationProgressCallback;
        private AnimationComplete animationCompleteCallback;

        private Int32 stepY, stepX, currentX, currentY, stepCount;
        private Point pointTarget;

        private Point pointCurrentLocation;
        
        #endregion

    }
}
