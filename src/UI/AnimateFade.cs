namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Moves a form in a straight line while fading its opacity, using one WinForms timer that
    /// ticks on the UI thread.
    /// </summary>
    internal class AnimateFade 
    {
        internal delegate void AnimateFadeComplete(bool isFormVisible);

        /// <summary>
        /// Both the motion and the fade are split into this many timer ticks.
        /// </summary>
        private const int numAnimationSteps = 10;

        private Point pointTarget;
        private Point pointCurrentLocation;

        private bool fadeInProgress;

        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Form form;

        private double opacityTick;
        private double targetOpacity;
        private double currentOpacity;

        private int stepCount;
        private int stepX;
        private int stepY;
        private int currentX;
        private int currentY;

        private AnimateFadeComplete fadeCompleteCallback;
        
        /// <summary>
        /// Makes the form visible at once so a fade-in starts from its current opacity. Nothing
        /// starts until a Start method is called.
        /// </summary>
        internal AnimateFade(
                Form     formToFade, 
                int      durationMilliseconds, 
                double   targetOpacity, 
                Point    pointStart, 
                Point    pointEnd, 
                AnimateFadeComplete callback
                )
        {
            form = formToFade  ;
            formToFade .Visible = true;
            fadeCompleteCallback = callback;
            currentOpacity = form.Opacity;
            this.targetOpacity = targetOpacity;
            currentX = pointStart.X;
            currentY = pointStart.Y;
            pointTarget = pointEnd;
            pointCurrentLocation = new Point();

            // The integer step truncates toward zero. For example, 0 to 95 gives a step of 9, so
            // 10 steps reach 90. The last step snaps to pointEnd to make up the remainder.
            stepX = (int)((float)(pointEnd.X - pointStart.X) / (float)numAnimationSteps);
            stepY = (int)((float)(pointEnd.Y - pointStart.Y) / (float)numAnimationSteps);

            timer = new System.Windows.Forms.Timer();
            // For example, 250 ms gives a 25 ms interval. A duration under 10 ms gives 0, which
            // the Timer property rejects.
            timer.Interval = (int)((float)durationMilliseconds / (float)numAnimationSteps);

            // This is signed: positive when fading in and negative when fading out. Each tick adds
            // it to currentOpacity.
            opacityTick = (float)(targetOpacity - currentOpacity) /
                (float)numAnimationSteps;
        }

        /// <summary>
        /// Moves the form one step along the line. On step numAnimationSteps it lands exactly on
        /// pointTarget, and later ticks leave the location alone.
        /// </summary>
        private void AnimateTick()
        {
            currentX += stepX;
            currentY += stepY;

            stepCount++;
            if (stepCount > numAnimationSteps) { return; }
            else if (stepCount == numAnimationSteps)
            {
                form.Location = pointTarget;
                return;
            }

            pointCurrentLocation.X = currentX;
            pointCurrentLocation.Y = currentY;

            form.Location = pointCurrentLocation;
        }

        /// <summary>
        /// The finalizer stops and releases the timer only when the instance is collected. Nothing
        /// else here disposes it.
        /// </summary>
        ~AnimateFade()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// If the form is already at or above the target, the callback fires at once with true and
        /// no timer runs.
        /// </summary>
        internal void StartAnimateFadeIn()
        {
            if (currentOpacity >= targetOpacity)
            {
                if (fadeCompleteCallback != null)
                {
                    fadeCompleteCallback(true);
                }
            }
            else
            {
                if (fadeInProgress)
                {
                    // A second start during a running fade jumps straight to the target opacity.
                    // It does not attach another Tick handler.
                    form.Opacity = targetOpacity;
                }
                else
                {
                    fadeInProgress = true;
                    timer.Tick += new EventHandler(TimerFadeInTick);
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Mirrors StartAnimateFadeIn. If the form is already at or below the target, the callback
        /// fires at once with false.
        /// </summary>
        internal void StartAnimateFadeOut()
        {
            if (currentOpacity <= targetOpacity)
            {
                if (fadeCompleteCallback != null)
                {
                    fadeCompleteCallback(false);
                }
            }
            else
            {
                if (fadeInProgress)
                {
                    // A second start during a running fade sets opacity to 0 immediately.
                    form.Opacity = 0;
                }
                else
                {
                    fadeInProgress = true;
                    timer.Tick += new EventHandler(TimerFadeOutTick);
                    timer.Start();
                }
            }
        }

        private void TimerFadeInTick(object obj, EventArgs ea)
        {
            bool isCallback = false;
            
            // The fade animation complete call back is going to reset the progress flag and 
            // pull the instance timer handler. The instance of the timer should not re-trigger 
            // hence moving it before call to AnimateTick.
            // All the instance variables are considered here because timer tick might get queued 
            // up again.
            AnimateTick();

            // The first tick that reaches or passes the target clamps to it. This absorbs rounding
            // from opacityTick.
            double nextOpacity = currentOpacity + opacityTick;

            if (nextOpacity >= targetOpacity)
            {
                timer.Stop();
                // Removes the handler so a tick that is already queued cannot run this method
                // again after completion.
                timer.Tick -= new EventHandler(TimerFadeInTick);
                nextOpacity = targetOpacity;
                fadeInProgress = false;

                isCallback = true;
            }

            form.Opacity = nextOpacity;
            currentOpacity = nextOpacity;

            // The callback runs last, after the opacity and flag are final, so it may start a new
            // fade on this form.
            if (isCallback && fadeCompleteCallback != null)
            {
                fadeCompleteCallback(true);
            }
        }

        private void TimerFadeOutTick(object obj, EventArgs ea)
        {
            bool isCallback = false;
            
            // The fade animation complete call back is going to reset the progress flag and 
            // pull the instance timer handler. The instance of the timer should not re-trigger 
            // hence moving it before call to AnimateTick.
            // All the instance variables are considered here because timer tick might get queued 
            // up again.
            AnimateTick();
            
            double nextOpacity = currentOpacity + opacityTick;

            // This compares against 0.01, not targetOpacity, so a fade-out always ends fully
            // transparent.
            if (nextOpacity <= 0.01)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(TimerFadeOutTick);
                nextOpacity = 0;
                fadeInProgress = false;
                isCallback = true;
            }

            if (form != null) form.Opacity = nextOpacity;
            currentOpacity = nextOpacity;

            if (isCallback && fadeCompleteCallback != null)
            {
                fadeCompleteCallback(false);
            }
        }
    }
    
    /// <summary>
    /// Fades the form in to full opacity (1) and starts animating at construction.
    /// </summary>
    internal class AnimateFadeIn : AnimateFade
    {
        internal AnimateFadeIn(
            Form             formToFade, 
            int              durationMilliseconds, 
            Point            ptStart,
            Point            ptEnd,
            AnimateFadeComplete callback
            ) : base(formToFade, durationMilliseconds, 1, ptStart, ptEnd, callback)
        {
            StartAnimateFadeIn();
        }
    }

    /// <summary>
    /// Fades the form out to opacity 0 and starts animating at construction.
    /// </summary>
    internal class AnimateFadeOut : AnimateFade
    {
        internal AnimateFadeOut(
            Form             formToFade, 
            int              durationMilliseconds, 
            Point            ptStart,
            Point            ptEnd,
            AnimateFadeComplete callback
            ) : base(formToFade, durationMilliseconds, 0.0, ptStart,ptEnd, callback)
        {
            StartAnimateFadeOut();
        }
    }
}
