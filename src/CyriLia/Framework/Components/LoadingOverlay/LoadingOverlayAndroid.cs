/*
 * Shows a full-screen dimming backdrop with a centered spinner that swallows touches while content
 * loads. The constructor builds both children and immediately starts a 500 ms fade-in.
 * AnimateOutAndRemoveFromSuperview plays the fade-out, and when it ends the handler detaches
 * refView, so a caller must set refView beforehand for the overlay to leave the screen. Dispose
 * releases the children and both animations.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Object = Java.Lang.Object;

namespace CyriLia.Framework.Components.LoadingOverlay
{
    public class LoadingOverlayAndroid : RelativeLayout
    {
        private View ContainerView;
        private ProgressBar ProgressBar;

        private Animation FadeOutAnimation;
        private Animation FadeInAnimation;
        public CyriLia.Framework.Components.Primitive.ICoreView refView;

        public LoadingOverlayAndroid(Context context) : base(context)
        {
            // Children are built before the fade-in starts, so they appear as part of the animated
            // overlay.
            Setup(context);
            ConfigAnimations();
        }

        void Setup(Context ctx)
        {
            ContentDescription = "LoadingOverlay";
            ContainerView = new View(ctx);
            ContainerView.SetBackgroundColor(Color.ParseColor("#000000"));
            // The 70% black backdrop dims the page behind the spinner.
            ContainerView.Alpha = 0.70f;
            SetGravity(GravityFlags.Center);
            // The backdrop is added before the spinner, so it is drawn underneath it.
            AddView(ContainerView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            var progressBarLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // CenterInParent keeps the wrap-content spinner in the middle at any overlay size.
            progressBarLayoutParams.AddRule(LayoutRules.CenterInParent);
            ProgressBar = new ProgressBar(ctx);
            ProgressBar.LayoutParameters = progressBarLayoutParams;
            AddView(ProgressBar);
        }

        /// <summary>
        /// The fade-in applies to the whole layout, spinner included.
        /// </summary>
        void ConfigAnimations()
        {
            // Fade-in goes to 0.7 and holds that value after finishing because FillAfter is set.
            FadeInAnimation = new AlphaAnimation(0f, .7f)
            {
                Interpolator = new AccelerateInterpolator(),
                Duration = 500,
                FillAfter = true,
                FillBefore = true,
                FillEnabled = true
            };
            FadeOutAnimation = new AlphaAnimation(.7f, 0f)
            {
                Interpolator = new AccelerateInterpolator(),
                Duration = 500
            };
            // After fading out, the wrapping core view is detached and released so the overlay
            // leaves the hierarchy.
            EventHandler<Animation.AnimationEndEventArgs> fadeOutFinish = (s, e) =>
            {
               // If refView was never set, nothing is detached and the overlay stays in place
               // after fading.
               this.refView?.RemoveFromSuperView();
               this.refView = null;
            };
            FadeOutAnimation.AnimationEnd += fadeOutFinish;
            StartAnimation(FadeInAnimation);
        }

        public void AnimateOutAndRemoveFromSuperview()
        {
            StartAnimation(FadeOutAnimation);
        }

        /// <summary>
        /// All touches are consumed so the content beneath cannot be used while loading.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Touches that reach the overlay itself are also consumed, so none fall through to
            // views behind it.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed before the child views and animations are released and
            // their fields cleared.
            base.Dispose(disposing);
            ContainerView?.Dispose();
            ContainerView = null;
            ProgressBar?.Dispose();
            ProgressBar = null;
            FadeInAnimation?.Dispose();
            FadeInAnimation = null;
            FadeOutAnimation?.Dispose();
            FadeOutAnimation = null;
        }
    }
}
