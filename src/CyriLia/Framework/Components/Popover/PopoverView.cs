/*
 * Lays a transparent layer over the whole of a view group and places a frame holding the content
 * next to an anchor rectangle, on a side chosen from the allowed arrow directions. Showing
 * detaches any earlier placement, computes the frame's margins with FramePosition, adds the layer
 * to the group and lays it out at once. Dismissing removes the layer, after a fade if animated. A
 * dismissing flag stops repeated dismisses while the fade runs. The content size must be known
 * before showing, since it alone sizes the frame.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace CyriLia.Framework.Components.Popover
{
    /// <summary>
    /// A popover: the content view shown in a frame next to a rectangle of a view group, on a
    /// transparent layer over the whole group; a touch outside the frame dismisses it. The arrow
    /// direction tells where the frame sits: arrow up puts it below the rectangle, down above it,
    /// left to its right and right to its left.
    /// </summary>
    public class PopoverView : FrameLayout
    {
        /// <summary>
        /// Each direction is its own bit so they combine with |; Any is all four bits, value 15.
        /// </summary>
        public const int PopoverArrowDirectionUp = 1 << 0;
        public const int PopoverArrowDirectionDown = 1 << 1;
        public const int PopoverArrowDirectionLeft = 1 << 2;
        public const int PopoverArrowDirectionRight = 1 << 3;
        public const int PopoverArrowDirectionAny = PopoverArrowDirectionUp | PopoverArrowDirectionDown | PopoverArrowDirectionLeft | PopoverArrowDirectionRight;

        /// <summary>
        /// Milliseconds, used for both the fade in and the fade out.
        /// </summary>
        private const long AnimationDuration = 200;

        private readonly FrameLayout popoverFrame;
        /// <summary>
        /// Width in X, height in Y; FramePosition needs it to place and clamp the frame.
        /// </summary>
        private Point contentSize;
        /// <summary>
        /// True from the start of a dismiss until RemoveFromGroup runs, including the whole fade
        /// out.
        /// </summary>
        private bool dismissing;

        public event Action PopoverWillShow;
        public event Action PopoverDidShow;
        public event Action PopoverWillDismiss;
        public event Action PopoverDidDismiss;

        /// <summary>
        /// The view the popover shows.
        /// </summary>
        public View ContentView { get; private set; }

        /// <summary>
        /// Stays true during the fade out, since the layer is only detached at its end.
        /// </summary>
        public bool IsShowing => Parent != null;

        public PopoverView(Context context, View origin) : base(context)
        {
            ContentView = origin;
            // A clickable frame consumes touches inside it, so they do not reach the layer's
            // OnTouchEvent, which dismisses.
            popoverFrame = new FrameLayout(context) { Clickable = true };
            // Only positive sizes are taken: MatchParent (-1), WrapContent (-2) or missing params
            // give 0, e.g. width -1 and height 300 give (0, 300).
            contentSize = new Point(origin?.LayoutParameters?.Width > 0 ? origin.LayoutParameters.Width : 0,
                origin?.LayoutParameters?.Height > 0 ? origin.LayoutParameters.Height : 0);

            // A view can have only one parent, so the content is detached from any earlier one
            // before it fills the frame.
            if (origin != null)
            {
                (origin.Parent as ViewGroup)?.RemoveView(origin);
                popoverFrame.AddView(origin, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
            }

            AddView(popoverFrame, new LayoutParams(contentSize.X, contentSize.Y));
        }

        /// <summary>
        /// The size of the content, in pixels.
        /// </summary>
        public void setContentSizeForViewInPopover(Point size)
        {
            contentSize = new Point(size.X, size.Y);
            // Reusing the frame's existing params keeps its margins; the next show replaces them
            // anyway.
            var layoutParams = popoverFrame.LayoutParameters as MarginLayoutParams ?? new LayoutParams(size.X, size.Y);
            layoutParams.Width = size.X;
            layoutParams.Height = size.Y;
            popoverFrame.LayoutParameters = layoutParams;
        }

        /// <summary>
        /// Shows the popover over group next to originRect (in the group's coordinates), on the
        /// first side allowed by arrowDirections where the content fits.
        /// </summary>
        public void ShowPopoverFromRectInViewGroup(ViewGroup group, Rect originRect, int arrowDirections, bool animated)
        {
            // Without a group or rectangle nothing happens and no event is raised.
            if (group == null || originRect == null)
                return;

            // No known direction bit means all are allowed, e.g. 0 or 16 become 15.
            if ((arrowDirections & PopoverArrowDirectionAny) == 0)
                arrowDirections = PopoverArrowDirectionAny;

            PopoverWillShow?.Invoke();

            (Parent as ViewGroup)?.RemoveView(this);
            // Detaching first lets a popover that is already shown be shown again elsewhere.
            dismissing = false;

            var position = FramePosition(group, originRect, arrowDirections);
            var frameParams = new LayoutParams(contentSize.X, contentSize.Y) { LeftMargin = position.X, TopMargin = position.Y };
            popoverFrame.LayoutParameters = frameParams;

            group.AddView(this, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            // Laying out by hand gives the layer, frame and content their bounds now, not at the
            // next layout pass.
            Layout(0, 0, group.Width, group.Height);
            popoverFrame.Layout(position.X, position.Y, position.X + contentSize.X, position.Y + contentSize.Y);
            ContentView?.Layout(0, 0, contentSize.X, contentSize.Y);

            if (!animated)
            {
                PopoverDidShow?.Invoke();
                return;
            }

            Alpha = 0;
            // Starts fully transparent; PopoverDidShow is raised only when the fade ends.
            Animate().Alpha(1).SetDuration(AnimationDuration).WithEndAction(new Java.Lang.Runnable(() => PopoverDidShow?.Invoke())).Start();
        }

        /// <summary>
        /// Example: rect (100,200)-(300,260), content 200x100, group 1080x1920, Any allowed:
        /// centerX is 100, and 260+100 fits, so the frame goes below at (100,260).
        /// </summary>
        private Point FramePosition(ViewGroup group, Rect rect, int arrowDirections)
        {
            int width = contentSize.X;
            int height = contentSize.Y;
            int centerX = (rect.Left + rect.Right) / 2 - width / 2;
            int centerY = (rect.Top + rect.Bottom) / 2 - height / 2;

            Point below = new Point(centerX, rect.Bottom);
            Point above = new Point(centerX, rect.Top - height);
            Point right = new Point(rect.Right, centerY);
            Point left = new Point(rect.Left - width, centerY);

            Point chosen = null;
            // Allowed sides are tried in the order below, above, right, left; the first where the
            // whole content fits wins.
            if ((arrowDirections & PopoverArrowDirectionUp) != 0 && rect.Bottom + height <= group.Height)
                chosen = below;
            else if ((arrowDirections & PopoverArrowDirectionDown) != 0 && rect.Top - height >= 0)
                chosen = above;
            else if ((arrowDirections & PopoverArrowDirectionLeft) != 0 && rect.Right + width <= group.Width)
                chosen = right;
            else if ((arrowDirections & PopoverArrowDirectionRight) != 0 && rect.Left - width >= 0)
                chosen = left;

            // If no side fits, the first allowed side is used anyway. With only Up, rect bottom
            // 1900 and height 100 in a 1920 group, Y is 1900, then clamped to 1820, which covers
            // the rect.
            if (chosen == null)
            {
                if ((arrowDirections & PopoverArrowDirectionUp) != 0) chosen = below;
                else if ((arrowDirections & PopoverArrowDirectionDown) != 0) chosen = above;
                else if ((arrowDirections & PopoverArrowDirectionLeft) != 0) chosen = right;
                else chosen = left;
            }

            // Kept inside the group.
            chosen.X = Math.Max(0, Math.Min(chosen.X, group.Width - width));
            // Content larger than the group makes the upper bound negative, and Max then pins the
            // frame to the left or top edge.
            chosen.Y = Math.Max(0, Math.Min(chosen.Y, group.Height - height));
            return chosen;
        }

        public void DissmissPopover(bool animated)
        {
            // Repeated calls, such as several touches during the fade, raise the dismiss events
            // only once.
            if (!IsShowing || dismissing)
                return;

            dismissing = true;
            PopoverWillDismiss?.Invoke();

            if (!animated)
            {
                RemoveFromGroup();
                return;
            }

            Animate().Alpha(0).SetDuration(AnimationDuration).WithEndAction(new Java.Lang.Runnable(RemoveFromGroup)).Start();
        }

        private void RemoveFromGroup()
        {
            (Parent as ViewGroup)?.RemoveView(this);
            // The fade out leaves Alpha at 0, and a later non-animated show does not set it, so it
            // is reset here.
            Alpha = 1;
            dismissing = false;
            PopoverDidDismiss?.Invoke();
        }

        /// <summary>
        /// A touch that reaches the layer fell outside the frame: it dismisses the popover.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Only the Up ends a gesture, so one tap dismisses once. Returning true for the Down
            // makes the layer receive the rest of the gesture.
            if (e.ActionMasked == MotionEventActions.Up)
                DissmissPopover(true);

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (Parent as ViewGroup)?.RemoveView(this);
                // Clearing the events lets subscribers go with the view.
                PopoverWillShow = null;
                PopoverDidShow = null;
                PopoverWillDismiss = null;
                PopoverDidDismiss = null;
            }

            base.Dispose(disposing);
        }
    }
}
