/*
 * Contract for the shared coordinator of gesture recognizers on Android views. It decides whether
 * touches begin, continue and end gestures, invalidates and removes gestures, and tracks the
 * start, movement and end of the touch as a whole.
 */
using Android.Views;
using CyriLia.Framework.Components.Primitive;
using System;
using System.Threading;
using MvvmCross;
using MvvmCross.ViewModels;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.ViewManager;
using Java.Lang;
using View = Android.Views.View;

namespace CyriLia.Framework.Components.Gestures
{
    public interface IAndroidGestureManager : IDisposable
    {
        SemaphoreSlim HoldEndGesture { get; set; }

        bool HasGestureActive();

        void RegisterOnTouch(View view);

        void UnregisterOnTouch(View view);

        bool IsLastViewToReceiveTouch(View view);

        /// <summary>
        /// AndroidGestureRecognizer calls this on each down and treats the answer as whether the
        /// event is consumed.
        /// </summary>
        bool ShouldBeginTouch(ICoreGestureRecognizer gesture, ICoreGestureTouch touch);

        /// <summary>
        /// Called for each move past the touch slop; false makes the recognizer stop consuming that
        /// move.
        /// </summary>
        bool ShouldBegin(ICoreGestureRecognizer gesture, ICoreGestureTouch touch);

        /// <summary>
        /// Called on each up; its answer is discarded by AndroidGestureRecognizer.
        /// </summary>
        bool ShouldEndGesture(ICoreGestureRecognizer gesture, ICoreGestureTouch touch);

        /// <summary>
        /// Called on cancel and when a recognizer is disposed.
        /// </summary>
        void InvalidateGesture(ICoreGestureRecognizer gesture);

        void RemoveDiscreteGestures();

        void RemoveAllGestures();

        bool GestureMoved(ICoreGestureRecognizer gesture, ICoreGestureTouch touch);

        bool HasActiveGestures { get; }

        void StartGlobalTouch();
        void EndGlobalTouch();

        /// <summary>
        /// Called once per touch, when movement first exceeds the touch slop.
        /// </summary>
        void MoveGlobalTouch();
    }
}
