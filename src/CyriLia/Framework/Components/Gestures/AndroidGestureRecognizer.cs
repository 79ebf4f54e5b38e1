/*
 * Connects Android touch events on one native view to the gesture manager for a single
 * cross-platform gesture recognizer. The constructor gets the manager from the MvvmCross IoC
 * container. RegisterDelegate and UnregisterDelegate attach and detach handlers on the view's
 * IIxvelioTouch hooks, and the owning recognizer calls OnViewWillChange before it swaps its view
 * and OnViewChanged after, so the handlers move with the view. On each down, InterceptOnTouch
 * records the start point, loads the touch slop once and begins the touch. OnTouch then holds back
 * moves until they pass the slop, and sends up and cancel to the manager to end or invalidate the
 * gesture.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using static System.GC;

namespace CyriLia.Framework.Components.Gestures
{
    public class AndroidGestureRecognizer : IDisposable
    {
        /// <summary>
        /// When true, TouchDown refuses to begin a touch; TouchUp resets it to false at the end of
        /// every gesture.
        /// </summary>
        private bool ignoreGesture;

        private ICoreGestureRecognizer Gesture { get; set; }

        private bool InitializedGestures { get; set; }

        /// <summary>
        /// Holds the DownTime of the last event that OnTouch did not consume; -1 until that first
        /// happens.
        /// </summary>
        private long ignoreInDown = -1;

        public AndroidGestureRecognizer(ICoreGestureRecognizer gesture)
        {
            // Resolved once at construction, so IAndroidGestureManager must be registered in the
            // container before any recognizer is created.
            GestureManager = Mvx.IoCProvider.Resolve<IAndroidGestureManager>();
            Gesture = gesture;
        }

        private IAndroidGestureManager GestureManager { get; set; }

        /// <summary>
        /// Read through the recognizer on every access, not cached; null when the recognizer has no
        /// view or has been disposed.
        /// </summary>
        public Android.Views.View View { get => Gesture.View?.NativeView<Android.Views.View>(); }

        #region Gesture Recognizer

        /// <summary>
        /// Must run while the old view is still set, so the handlers come off that view rather than
        /// off the new one.
        /// </summary>
        public void OnViewWillChange()
        {
            UnregisterDelegate();
        }

        public void OnViewChanged()
        {
            RegisterDelegate();
        }

        private void RegisterDelegate()
        {
            // A view that does not implement IIxvelioTouch gets no handlers, so this gesture never
            // sees its events.
            var nativeView = View as IIxvelioTouch;
            if (nativeView == null)
                return;

            // Delegates combine with +=, so calling this twice without UnregisterDelegate in
            // between would run each handler twice per event.
            nativeView.HandlerInterceptTouchEvent += InterceptOnTouch;
            nativeView.OnTouch += OnTouch;
        }

        private void UnregisterDelegate()
        {
            var nativeView = View as IIxvelioTouch;
            if (nativeView == null)
                return;

            nativeView.HandlerInterceptTouchEvent -= InterceptOnTouch;
            nativeView.OnTouch -= OnTouch;
        }
        #endregion

        /// <summary>
        /// IsMoving turns true once the current touch has moved beyond TouchSlop since the last
        /// down, and stays true until the next down.
        /// </summary>
        private bool IsMoving { get; set; }
        /// <summary>
        /// Stays 0 until the first down loads the device's scaled touch slop.
        /// </summary>
        private int TouchSlop { get; set; }
        /// <summary>
        /// Set on down and reset to -1 on any up or cancel; while it is -1, OnTouch skips the slop
        /// test.
        /// </summary>
        private int pointerIndex { get; set; }

        /// <summary>
        /// Returns whether the event is consumed. Down and move results come from the manager,
        /// moves inside the slop are consumed silently, and up and cancel always return false.
        /// </summary>
        private bool OnTouch(MotionEvent motionEvent)
        {
            var view = Gesture?.View;
            var motion = motionEvent;
            var result = false;
            // Masking removes the pointer-index bits, so a PointerDown from any finger matches the
            // case below.
            switch (motion.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                case MotionEventActions.PointerDown:
                    {
                        // A down reaching this handler begins the touch again, after
                        // InterceptOnTouch has already called TouchDown for the same event.
                        IsMoving = false;
                        result = TouchDown(motion);
                        break;
                    }
                case MotionEventActions.Move:
                    {
                        if (!IsMoving)
                        {
                            if (pointerIndex != -1)
                            {
                                int pointerId = motion.FindPointerIndex(pointerIndex);
                                if (pointerId != -1)
                                {
                                    // Example: slop 24, down at (100,100), move to (110,130); the
                                    // y distance 30 exceeds 24, so IsMoving turns true.
                                    float x = Math.Abs(motion.GetX(pointerId) - initX);
                                    float y = Math.Abs(motion.GetY(pointerId) - initY);
                                    if (x > TouchSlop || y > TouchSlop)
                                    {
                                        IsMoving = true;
                                        // Called only on the change from still to moving, so at
                                        // most once per touch.
                                        GestureManager.MoveGlobalTouch();
                                    }
                                }
                            }
                        }

                        if (IsMoving)
                        {
                            result = TouchMove(motion);
                        }
                        else
                        {
                            // Moves inside the slop are consumed without reaching the manager, so
                            // small jitter does not start a drag.
                            result = true;
                        }
                        break;
                    }

                case MotionEventActions.Cancel:
                    // result stays false here, so the cancel's DownTime is stored in ignoreInDown.
                    GestureManager.InvalidateGesture(Gesture);
                    break;
                case MotionEventActions.Up:
                    {
                        // The manager's answer from ShouldEndGesture is discarded; an up always
                        // leaves result false.
                        TouchUp(motion);
                        break;
                    }
            }
            if (!result)
                ignoreInDown = motion.DownTime;

            return result;
        }

        /// <summary>
        /// Always returns false, so it only watches the event stream. It sets up per-touch state on
        /// downs and disables the slop test once any pointer lifts.
        /// </summary>
        private bool InterceptOnTouch(MotionEvent motionEvent)
        {
            MotionEventActions action = motionEvent.Action & MotionEventActions.Mask;
            if (action == MotionEventActions.Down || action == MotionEventActions.PointerDown) 
            {
                // The slop is loaded lazily because it needs the view's Context, which requires
                // Gesture.View to be set at the first down.
                if (TouchSlop == 0)
                {
                    ViewConfiguration configuration = ViewConfiguration.Get(Gesture.View.NativeView<Android.Views.View>().Context);
                    TouchSlop = configuration.ScaledTouchSlop;
                }

                // GetX/GetY without an index read the first pointer, in view-local coordinates, as
                // the start point for the slop test.
                initX = motionEvent.GetX();
                initY = motionEvent.GetY();
                pointerIndex = motionEvent.FindPointerIndex(0);
                IsMoving = false;
                // The result is ignored here; OnTouch returns the result that counts.
                TouchDown(motionEvent);
            }

            switch (action)
            {
                case MotionEventActions.Up:
                case MotionEventActions.PointerUp:
                case MotionEventActions.Pointer2Up:
                case MotionEventActions.Cancel:
                    {
                        // With pointerIndex at -1, later moves that have not yet crossed the slop
                        // are consumed without ever setting IsMoving.
                        pointerIndex = -1;
                        break;
                    }
            }

            return false;
        }
        public float initX { get; set; }
        public float initY { get; set; }

        private bool TouchUp(MotionEvent e)
        {
            ignoreGesture = false;
            var motion = new AndroidTouchManipulation(e);
            // Clears ignoreGesture before wrapping the event, then lets the manager decide how the
            // gesture ends.
            return GestureManager.ShouldEndGesture(Gesture, motion);
        }

        private bool TouchDown(MotionEvent e)
        {
            if (ignoreGesture)
                return false;

            var motion = new AndroidTouchManipulation(e);
            // Returns false without asking the manager while ignoreGesture is set.
            return GestureManager.ShouldBeginTouch(Gesture, motion);
        }

        private bool TouchMove(MotionEvent e)
        {
            var motion = new AndroidTouchManipulation(e);
            // Returns the manager's ShouldBegin answer unchanged.
            if (GestureManager.ShouldBegin(Gesture, motion) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Order matters: handlers come off first while Gesture is still set, because View reads
        /// through Gesture. The gesture is then invalidated, and only after that is the reference
        /// dropped.
        /// </summary>
        public void Dispose()
        {
            UnregisterDelegate();
            GestureManager.InvalidateGesture(Gesture);
            Gesture = null;
            Dispose(true);
        }

        /// <summary>
        /// Override hook for subclasses; it runs after the base cleanup above and does nothing by
        /// default.
        /// </summary>
        public virtual void Dispose(bool disposing) { }
    }
}
