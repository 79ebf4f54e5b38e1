// Stand-in for the Android host's touch dispatch in a view group (ViewGroup.dispatchTouchEvent), which the paged reader
// needs: its pager turns on a drag that starts over the page's views, and a page's hotspot takes a tap at its place in the
// scaled page. A down goes to the visible child under it, in the child's own coordinates (through its place, scroll and
// scale); the child that takes the down gets the rest of the touch. A group may intercept the touch unless a child asked
// it not to (RequestDisallowInterceptTouchEvent); the child that had it then gets a cancel.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    internal static class TouchPass
    {
        internal static bool Dispatch(ViewGroup group, MotionEvent e, List<View> children, Func<MotionEvent, bool> handleHere)
        {
            var action = e.ActionMasked;
            if (action == MotionEventActions.Down)
            {
                group.TouchTarget = null;
                group.DisallowIntercept = false;
            }
            var intercepted = action == MotionEventActions.Down || group.TouchTarget != null
                ? !group.DisallowIntercept && group.OnInterceptTouchEvent(e)
                : true;
            if (intercepted)
            {
                if (group.TouchTarget != null)
                {
                    var cancel = MotionEvent.Obtain(e);
                    cancel.Action = MotionEventActions.Cancel;
                    ToChild(group, group.TouchTarget, cancel);
                    group.TouchTarget = null;
                }
                return handleHere(e);
            }
            if (action == MotionEventActions.Down)
            {
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    // A child in a window is hit where it was laid out (a view of no size is never hit); out of a window, a child
                    // not laid out takes any point.
                    if (child.Visibility != ViewStates.Visible || (child.IsAttachedToWindow || child.Width > 0 && child.Height > 0) && !Under(group, child, e)) continue;
                    if (ToChild(group, child, e))
                    {
                        group.TouchTarget = child;
                        return true;
                    }
                }
                return handleHere(e);
            }
            var target = group.TouchTarget;
            if (action == MotionEventActions.Up || action == MotionEventActions.Cancel) group.TouchTarget = null;
            return target.Parent == group ? ToChild(group, target, e) : handleHere(e);
        }

        private static float LocalX(ViewGroup group, View child, float x) => (x + group.ScrollX - child.Left - child.TranslationX - child.PivotX) / (child.ScaleX == 0 ? 1 : child.ScaleX) + child.PivotX;

        private static float LocalY(ViewGroup group, View child, float y) => (y + group.ScrollY - child.Top - child.TranslationY - child.PivotY) / (child.ScaleY == 0 ? 1 : child.ScaleY) + child.PivotY;

        private static bool Under(ViewGroup group, View child, MotionEvent e)
        {
            float x = LocalX(group, child, e.GetX()), y = LocalY(group, child, e.GetY());
            return x >= 0 && y >= 0 && x < child.Width && y < child.Height;
        }

        private static bool ToChild(ViewGroup group, View child, MotionEvent e) =>
            child.DispatchTouchEvent(e.Map(x => LocalX(group, child, x), y => LocalY(group, child, y)));
    }
}
