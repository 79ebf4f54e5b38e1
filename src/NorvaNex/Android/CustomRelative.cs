/*
 * Relative layout whose InterceptGestures switch decides who gets touches: when on, each event is
 * passed to RedirectTouchToView and reported as consumed; when off, it is reported as not handled.
 * Dispatch never calls the base implementation.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace NorvaNex.Android
{
    public class CustomRelative : RelativeLayout
    {
        public View RedirectTouchToView { get; set; }
        public bool interceptGesture { get; set; }

        public bool InterceptGestures
        {
            get
            {
                return interceptGesture;
            }
            set
            {
                interceptGesture = value;
                // Setting true asks ancestors not to intercept this gesture; writing
                // interceptGesture directly skips that request.
                RequestDisallowInterceptTouchEvent(InterceptGestures);
            }
        }

        public CustomRelative(Context ctx) : base(ctx)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (InterceptGestures)
            {
                RedirectTouchToView?.DispatchTouchEvent(e);
            }

            // Returning false for a down event tells the parent this view takes no further events
            // of that gesture.
            return InterceptGestures;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!InterceptGestures)
            {
                // Do not receive touch event here. let views touch event work
                return false;
            }

            // To Stop Propagation to Drag Gesture Listener
            return true;
        }
    }
}
