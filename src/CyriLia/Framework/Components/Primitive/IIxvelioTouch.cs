/*
 * Function hooks a native Android view exposes; AndroidGestureRecognizer subscribes to the
 * intercept and touch hooks.
 */
using Android.Views;
using System;

namespace CyriLia.Framework.Components.Primitive
{
    public interface IIxvelioTouch
    {
        Func<MotionEvent, bool> HandlerInterceptTouchEvent { get; set; }

        Func<MotionEvent, bool> OnDispatchTouchEvent { get; set; }

        Func<MotionEvent, bool> OnTouch { get; set; }
    }
}
