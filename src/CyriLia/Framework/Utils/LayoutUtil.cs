/*
 * Maps the app's ICoreViewAnimation onto Android views: one method builds a property animator for
 * it, and the other writes its end value straight into the view. It also runs actions on the
 * current activity's UI thread and turns a flag into a view visibility.
 */
using Android.Animation;
using Android.App;
using Android.Views;
using CyriLia.Framework.Components.Primitive;
using System;

namespace CyriLia.Framework.Utils
{
    public class LayoutUtil
    {
        /// <summary>
        /// Only Alpha, AxisX and AxisY map to a view property; any other type gives null, so
        /// callers must check before starting it.
        /// </summary>
        public static ObjectAnimator CovertToAnimator(global::Android.Views.View view, ICoreViewAnimation animation)
        {
            var val = animation.FloatValue;

            switch (animation.Type)
            {
                case CoreViewAnimationType.Alpha:
                    return ObjectAnimator.OfFloat(view, "Alpha", val);
                case CoreViewAnimationType.AxisX:
                    return ObjectAnimator.OfFloat(view, "TranslationX", val);
                case CoreViewAnimationType.AxisY:
                    return ObjectAnimator.OfFloat(view, "TranslationY", val);
                default:
                    return null;
            }
        }

        /// <summary>
        /// For axis moves, the final position is kept in the layout margin instead of as
        /// translation. Example: val 10 with TranslationX 5 sets LeftMargin 15 and resets
        /// TranslationX to 0. The int cast truncates the float sum.
        /// </summary>
        public static void ApplyAnimation(global::Android.Views.View view, ICoreViewAnimation animation)
        {
            var val = animation.FloatValue;

            switch (animation.Type)
            {
                case CoreViewAnimationType.Alpha:
                    view.Alpha = val;
                    break;
                case CoreViewAnimationType.AxisX:
                    // Params that aren't margin params are copied into a new MarginLayoutParams,
                    // since only that type carries margins.
                    var layoutParams = view.LayoutParameters as ViewGroup.MarginLayoutParams
                        ?? new ViewGroup.MarginLayoutParams(view.LayoutParameters);
                    layoutParams.LeftMargin = (int)(val + view.TranslationX);
                    view.LayoutParameters = layoutParams;
                    view.TranslationX = 0;
                    break;
                case CoreViewAnimationType.AxisY:
                    var layoutParams2 = view.LayoutParameters as ViewGroup.MarginLayoutParams
                        ?? new ViewGroup.MarginLayoutParams(view.LayoutParameters);
                    layoutParams2.TopMargin = (int)(val + view.TranslationY);
                    view.LayoutParameters = layoutParams2;
                    view.TranslationY = 0;
                    break;
            }
        }

        public static void ExecuteInUI(Action action)
        {
            // With no current activity, the action is dropped without running.
            IxvelioApplication.CurrentActivity?.RunOnUiThread(action);
        }

        public static ViewStates Convert(bool status)
        {
            // false maps to Gone, so the view also gives up its space in the layout.
            if (!status) return ViewStates.Gone;

            return ViewStates.Visible;
        }
    }
}
