namespace MS.Internal.Hoolie.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Moves the mouse pointer in 10 timer steps over about 175 ms, then calls the callback.
    /// </summary>
    internal class CursorAnimation 
    {
        internal delegate void AnimationComplete();
        
        private const int animationDuration = 175;
        private const int cMinCursorAnimateDistance = 20;   // Minimum distance on each axis to animate cursor
        private const int numAnimationSteps = 10;

        private Point pointTarget;
        private Point pointCurrentLocation;

        private System.Windows.Forms.Timer animationTimer;

        private int stepCount;
        private int stepX;
        private int stepY;
        private int currentX;
        private int currentY;

        private AnimationComplete animationCompleteCallback;
        
        internal CursorAnimation(Point pointStart, Point pointEnd, AnimationComplete callback)
        {
            animationCompleteCallback = callback;

            // If the move is under 20 pixels on both axes, the pointer jumps at once and the
            // callback runs synchronously inside the constructor.
            if (Math.Abs(pointStart.X - pointEnd.X) < cMinCursorAnimateDistance &&
                Math.Abs(pointStart.Y - pointEnd.Y) < cMinCursorAnimateDistance)
            {
                Cursor.Position = pointEnd;
                if (animationCompleteCallback != null)
                {
                    animationCompleteCallback();
                }
            }
            else
            {
                animationTimer = new System.Windows.Forms.Timer();
                // 175 / 10 gives 17 ms per tick in integer division.
                animationTimer.Interval = animationDuration / numAnimationSteps;

                currentX = pointStart.X;
                currentY = pointStart.Y;
                pointTarget = pointEnd;
                pointCurrentLocation = new Point();

                // The truncated step leaves a remainder, which the final tick covers by jumping to
                // pointTarget.
                stepX = (int)(((float)(pointEnd.X - pointStart.X)) / (float)numAnimationSteps);
                stepY = (int)(((float)(pointEnd.Y - pointStart.Y)) / (float)numAnimationSteps);

                animationTimer.Tick += new EventHandler(PointTimerTick);
                animationTimer.Start();
            }
        }

        /// <summary>
        /// The finalizer releases the timer only if the animated path created one.
        /// </summary>
        ~CursorAnimation()
        {
            if (animationTimer != null)
            {
                animationTimer.Stop();
                animationTimer.Dispose();
                animationTimer = null;
            }
        }

        private void PointTimerTick(object obj, EventArgs ea)
        {
            currentX += stepX;
            currentY += stepY;

            stepCount++;
            
            // The timer stops on the tenth tick. The pointer lands exactly on the target and the
            // callback fires once.
            if (stepCount == numAnimationSteps)
            {
                animationTimer.Stop();
                Cursor.Position = pointTarget;
                
                if (animationCompleteCallback != null)
                {
                    animationCompleteCallback();
                }                
            }
            else
            {
                pointCurrentLocation.X = currentX;
                pointCurrentLocation.Y = currentY;

                Cursor.Position = pointCurrentLocation;
            }
        }
    }
}
