namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Fades a form's opacity in five timer ticks without moving it. The fade starts only when a
    /// Start method is called.
    /// </summary>
    internal class Fade : Form
    {
        internal delegate void FadeComplete(bool isFormVisible);

        private const int numFadeTicks = 5;

        private bool                fadeInProgress;
        private System.Windows.Forms.Timer fadeTimer;
        private System.Windows.Forms.Form form;
        private double              opacityTick;
        private double              targetOpacity;
        private double              currentOpacity;

        private FadeComplete        fadeCompleteCallback;
        
        internal Fade(
                Form     formToFade, 
                int      durationMilliseconds, 
                double   targetOpacity, 
                FadeComplete callback
                )
        {
            form = formToFade  ;
            fadeCompleteCallback = callback;
            currentOpacity = form.Opacity;
            this.targetOpacity = targetOpacity;
            // The form is made visible before any fade so that a fade-in from low opacity is
            // visible.
            formToFade .Visible = true;

            fadeTimer = new System.Windows.Forms.Timer();
            // For example, 200 ms gives a 40 ms interval. A duration under 5 ms gives 0, which the
            // Timer property rejects.
            fadeTimer.Interval = durationMilliseconds / numFadeTicks;

            // This is signed. For example, fading from 0 to 1 gives 0.2 per tick.
            opacityTick = (targetOpacity - currentOpacity) /
                (double)numFadeTicks;
        }

        ~Fade()
        {
            if (fadeTimer != null)
            {
                fadeTimer.Stop();
                fadeTimer.Dispose();
                fadeTimer = null;
            }
        }

        internal void StartFadeIn()
        {
            // If the form is already at or above the target, the callback fires at once with true.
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
                    // A second start during a running fade sets the target opacity immediately, and
                    // the next tick ends the fade there.
                    form.Opacity = targetOpacity;
                    currentOpacity = targetOpacity;
                }
                else
                {
                    fadeInProgress = true;
                    fadeTimer.Tick += new EventHandler(TimerFadeInTick);
                    fadeTimer.Start();
                }
            }
        }

        internal void StartFadeOut()
        {
            // If the form is already at or below the target, the callback fires at once with
            // false.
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
                    form.Opacity = 0;
                    currentOpacity = 0;
                }
                else
                {
                    fadeInProgress = true;
                    fadeTimer.Tick += new EventHandler(TimerFadeOutTick);
                    fadeTimer.Start();
                }
            }
        }

        private void TimerFadeInTick(object obj, EventArgs ea)
        {
            bool isCallback = false;
            
            // The fade animation complete call back is going to reset the progress flag and 
            // pull the instance timer handler. The instance of the timer should not re-trigger 
            // hence moving it before call to animate.
            // All the instance variables are considered here because timer tick might get queued 
            // up again.
            double nextOpacity = currentOpacity + opacityTick;

            // Clamps to the target and detaches the handler so queued ticks cannot run again after
            // completion.
            if (nextOpacity >= targetOpacity)
            {
                fadeTimer.Stop();
                fadeTimer.Tick -= new EventHandler(TimerFadeInTick);
                nextOpacity = targetOpacity;
                fadeInProgress = false;

                isCallback = true;
            }

            form.Opacity = nextOpacity;
            currentOpacity = nextOpacity;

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
            // hence moving it before call to animate.
            // All the instance variables are considered here because timer tick might get queued 
            // up again.
            double nextOpacity = currentOpacity + opacityTick;

            // The fade-out always ends at 0 regardless of targetOpacity. The 0.01 threshold
            // absorbs floating-point drift.
            if (nextOpacity <= 0.01)
            {
                fadeTimer.Stop();
                fadeTimer.Tick -= new EventHandler(TimerFadeOutTick);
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
}
