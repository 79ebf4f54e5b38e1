using Android.Animation;
using Android.Views;
using Android.Views.Animations;

namespace CyriLia.Framework.Components
{
    /// <summary>
    /// A subclass from <see cref="Java.Lang.Object"/> and <see cref="ValueAnimator.IAnimatorUpdateListener"/>
    /// to use during animation routines on container.
    /// </summary>
    public class AndroidUpdateListener : Java.Lang.Object, ValueAnimator.IAnimatorUpdateListener
    {
        /// <summary>
        /// Get or set satrt W container
        /// </summary>
        public int InitW { get; set; }

        /// <summary>
        /// Get or set start H container
        /// </summary>
        public int InitH { get; set; }

        /// <summary>
        /// Get or set end W container
        /// </summary>
        public int EndW { get; set; }

        /// <summary>
        /// Get or set end H container
        /// </summary>
        public int EndH { get; set; }


        public View Target { get; set; }
        public IInterpolator Interpolator { get; set; }

        /// <summary>
        /// Some validations around <paramref name="animation"/> .
        /// </summary>
        public void OnAnimationUpdate(ValueAnimator animation)
        {
            // The interpolated fraction can fall outside 0 to 1 for overshooting interpolators, so
            // sizes can pass beyond the end values.
            float f = this.Interpolator.GetInterpolation(animation.AnimatedFraction);
            ViewGroup.LayoutParams layoutParams;

            try
            {
                // If the target view is gone or its layout params cannot be read, the frame is
                // skipped.
                layoutParams = this.Target.LayoutParameters;
            }
            catch (System.Exception)
            {
                return;
            }

            bool flag = false;
            if (this.InitW != this.EndW)
            {
                // Linear blend, for example InitW 100, EndW 300 and f 0.5 give 200. The cast
                // truncates toward zero.
                float calculatedW = (this.InitW + f * (this.EndW - this.InitW));

                layoutParams.Width = (int)calculatedW;
                flag = true;
            }

            if (this.InitH != this.EndH)
            {
                float calculatedH = (this.InitH + f * (this.EndH - this.InitH));
                layoutParams.Height = (int)calculatedH;
                flag = true;
            }

            // Layout params are reassigned only when a dimension changed, which avoids a relayout
            // on frames with nothing to resize.
            if (flag)
            {
                Target.LayoutParameters = layoutParams;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.Target = null;
        }
    }
}
