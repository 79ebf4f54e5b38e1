/*
 * Wraps one Android MotionEvent as a platform-neutral gesture touch. The constructor keeps the
 * native event and works out all coordinates at once. MasterX and MasterY are the raw screen
 * position, X and Y are the average position of all pointers in view coordinates, and Touches
 * holds one point per pointer. The pan recognizer reads NativeEvent to feed its velocity tracker.
 */
using System.Collections.Generic;
using Android.Views;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using Java.Lang;

namespace CyriLia.Framework.Components.Gestures
{
    public class AndroidTouchManipulation : ICoreGestureTouch
    {
        public int MasterX { get; private set; }

        public int MasterY { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        /// <summary>
        /// Not filled by this class.
        /// </summary>
        public List<ICoreGestureRecognizer> Gestures { get; set; }

        public List<ICorePoint> Touches { get; set; }

        public MotionEvent NativeEvent { get; set; }

        public AndroidTouchManipulation(MotionEvent e)
        {
            NativeEvent = e;
            ProcessEvent(e);
        }

        private void ProcessEvent(MotionEvent motionEvent)
        {
            // The raw coordinates are relative to the screen; the pan recognizer takes its deltas
            // from these.
            MasterX = (int)motionEvent.RawX;
            MasterY = (int)motionEvent.RawY;

            #region Support Mutual Touch
            float totalX = 0, totalY = 0;
            int pointsCount = motionEvent.PointerCount;

            for (int index = 0; index < pointsCount; index++)
            {
                totalX += motionEvent.GetX(index);
                totalY += motionEvent.GetY(index);
            }

            // Example: pointers at (100,200) and (300,400) give X=200, Y=300; the int casts cut
            // off any fraction.
            X = (int)(totalX / pointsCount);
            Y = (int)(totalY / pointsCount);
            #endregion

            Touches = ExtractPoints(motionEvent);
        }

        private List<ICorePoint> ExtractPoints(MotionEvent e)
        {
            List<ICorePoint> points = new List<ICorePoint>();

            // A null event yields an empty list rather than an exception.
            if (e == null)
                return points;

            for (int index = 0; index < e.PointerCount; index++)
            {
                int x = (int)e.GetX(index);
                int y = (int)e.GetY(index);
                points.Add(CorePoint.MakePoint(x, y, false));
            }

            return points;
        }
    }
}
