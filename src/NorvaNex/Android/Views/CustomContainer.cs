/*
 * A RelativeLayout that, before each touch dispatch, asks InterceptTouch whether its ancestors
 * should be kept from intercepting the gesture.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace NorvaNex.Android.Views
{
    public class CustomContainer : RelativeLayout
    {
        public System.Func<bool> InterceptTouch { get; set; }

        public CustomContainer(Context context) : base(context)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            var value = InterceptTouch?.Invoke();
            // A null callback or a false result lets parents intercept again.
            RequestDisallowInterceptTouchEvent(value == true);
            return base.DispatchTouchEvent(e);
        }
    }
}
