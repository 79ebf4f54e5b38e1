/*
 * Base class for cross-platform gesture recognizers on Android, plus long-press, pan, pinch, swipe
 * and tap subclasses registered in the IoC container through InstanceIoC. The base holds the
 * callback delegates, a weak reference to its view, and an AndroidGestureRecognizer that connects
 * to native touches. DispatchShouldReceiveTouch starts a touch, DispatchShouldBegin decides
 * whether it becomes a gesture, DispatchAction delivers each update to Handler, and
 * DispatchEndGesture closes it. Subclasses reset their per-touch state in
 * DispatchShouldReceiveTouch and reshape each update in DispatchAction before calling the base.
 */
using System;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Gestures
{
    public abstract class IxvelioGestureRecognizer : ICoreGestureRecognizer
    {
        /// <summary>
        /// Set by either begin dispatch and cleared by DispatchEndGesture, so EndGestureListen
        /// fires at most once per started touch.
        /// </summary>
        private bool initialized = false;

        public ReceiveTouch ShouldBegin { get; set; }

        public RecognizeSimultaneously RecognizeSimultaneously { get; set; }

        public ReceiveTouch ShouldBeginTouch { get; set; }

        public GestureHandler StartGestureListen { get; set; }
        public GestureHandler EndGestureListen { get; set; }

        public GestureHandler Handler { get; set; }

        public virtual ICoreGestureTouch Touch { get; set; }

        public ICorePoint TouchOffset { get; set; }

        /// <summary>
        /// A weak reference, so the recognizer does not keep its view alive; View returns null once
        /// the view has been collected.
        /// </summary>
        private WeakReference<ICoreView> ViewReference { get; }

        public ICoreView View
        {
            get
            {
                // TryGetTarget leaves value null on failure, which is what the getter returns.
                _ = ViewReference.TryGetTarget(out ICoreView value); 
                return value;
            }

            set
            {
                // Handlers come off the old view before the swap and go onto the new one after it;
                // Gesture is null only after Dispose.
                if (Gesture != null)
                    Gesture.OnViewWillChange();

                ViewReference.SetTarget(value);

                if (Gesture != null)
                    Gesture.OnViewChanged();
            }
        }

        protected IxvelioGestureRecognizer()
        {
            Enabled = true;
            Gesture = new AndroidGestureRecognizer(this);
            ViewReference = new WeakReference<ICoreView>(null);
        }

        public void Dispose()
        {
            // Clearing View first, while Gesture still exists, detaches the native handlers.
            // Nulling the delegates drops references to the callers' handlers.
            View = null;
            ShouldBegin = null;
            RecognizeSimultaneously = null;
            ShouldBeginTouch = null;
            StartGestureListen = null;
            EndGestureListen = null;
            Handler = null;

            if (Gesture != null)
            {
                Gesture.Dispose();
                Gesture = null;
            }

            Dispose(true);
        }

        public virtual void Dispose(bool disposing) { }

        protected AndroidGestureRecognizer Gesture { get; set; }

        /// <summary>
        /// Casts through object, so asking for any type that the AndroidGestureRecognizer is not
        /// throws InvalidCastException.
        /// </summary>
        public T NativeGesture<T>() => (T)(object)Gesture;

        public float ScaleFactory { get; set; }

        public bool Enabled { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Returns false when disabled or when no Handler is set. With no ShouldBegin it accepts
        /// and fires StartGestureListen. Otherwise StartGestureListen fires only when ShouldBegin
        /// returns true.
        /// </summary>
        public bool DispatchShouldBegin(ICoreGestureTouch touch)
        {
            // Set even when the gesture is refused, so a later DispatchEndGesture still fires
            // EndGestureListen.
            initialized = true;

            if (Enabled == false || Handler == null)
                return false;

            if (ShouldBegin == null)
            {
                if (StartGestureListen != null)
                    StartGestureListen(this);
                
                return true;
            }

            bool result = ShouldBegin(touch, this);
            if (result == true && StartGestureListen != null)
                StartGestureListen(this);

            return result;
        }

        public virtual bool DispatchShouldReceiveTouch(ICoreGestureTouch touch)
        {
            initialized = true;
            // Touch is stored before the Enabled check, so it reflects the latest touch even when
            // the touch is refused.
            Touch = touch;

            if (Enabled == false || Handler == null)
                return false;

            if (ShouldBeginTouch == null)
                return true;

            return ShouldBeginTouch(touch, this);
        }

        /// <summary>
        /// No Enabled check here; the update reaches Handler whenever one is set.
        /// </summary>
        public virtual void DispatchAction(ICoreGestureTouch touch)
        {
            Touch = touch;

            if (Handler != null)
                Handler(this);
        }

        public void DispatchEndGesture(ICoreGestureTouch touch)
        {
            // Skips the end callback when no begin dispatch has happened since the last end.
            if (initialized == false)
                return;

            initialized = false;
            Touch = touch;

            if (EndGestureListen != null)
                EndGestureListen(this);
        }
    }

    [InstanceIoC(SpecificType = typeof(ICoreLongPressGestureRecognizer))]
    public class IxvelioLongPressGestureRecognizer : IxvelioGestureRecognizer, ICoreLongPressGestureRecognizer
    {
        public long MinimumPressDuration { get; set; }

        public int NumberOfTouchesRequired { get; set; }

        public IxvelioLongPressGestureRecognizer()
        {
            Name = "IxvelioLongPressGestureRecognizer";
            // Defaults to 300; NumberOfTouchesRequired is left at 0.
            MinimumPressDuration = 300;
        }
    }

    [InstanceIoC(SpecificType = typeof(ICorePanGestureRecognizer))]
    public class IxvelioPanGestureRecognizer : IxvelioGestureRecognizer, ICorePanGestureRecognizer
    {
        #region Properties

        private ICoreGestureTouch LastTouch { get; set; }

        public int MaximumNumberOfTouches { get; set; }

        public int MinimumNumberOfTouches { get; set; }

        #endregion

        #region AND

        /// <summary>
        /// Obtained once in the constructor, cleared at each new touch, and fed native events in
        /// DispatchAction.
        /// </summary>
        private Android.Views.VelocityTracker VelocityTracker { get; set; }

        #endregion

        public ICorePoint Span { get; private set; }

        #region Velocity
        public float VelocityX
        {
            get
            {
                // The 1000 argument gives velocity in pixels per second. The sign is flipped, so a
                // rightward finger movement reports a negative VelocityX.
                VelocityTracker.ComputeCurrentVelocity(1000);
                return VelocityTracker.XVelocity * -1;
            }
        }

        public float VelocityY
        {
            get
            {
                VelocityTracker.ComputeCurrentVelocity(1000);
                return VelocityTracker.YVelocity * -1;
            }
        }
        #endregion

        private float ScaleFactor { get; set; }

        public IxvelioPanGestureRecognizer(IAndroidGestureManager gestureManager)
        {
            VelocityTracker = Android.Views.VelocityTracker.Obtain();
            Span = Mvx.IoCProvider.Resolve<ICorePoint>();
            MaximumNumberOfTouches = 1;
            MinimumNumberOfTouches = 1;
            Name = "IxvelioPanGestureRecognizer";
        }

        /// <summary>
        /// Resets velocity, the previous touch and Span for a new touch. ScaleFactor is the width
        /// of a 100x100 rect after View.ConvertRect with a null target, divided by 100; a converted
        /// width of 250 gives 2.5. Requires View to be set.
        /// </summary>
        public override bool DispatchShouldReceiveTouch(ICoreGestureTouch touch)
        {
            VelocityTracker.Clear();
            LastTouch = null;
            Span.X = 0;
            Span.Y = 0;
            var size = View.ConvertRect(CoreRect.Make(0, 0, 100, 100, false), null);
            ScaleFactor = size.Width / 100f;

            return base.DispatchShouldReceiveTouch(touch);
        }

        public override void DispatchAction(ICoreGestureTouch touch)
        {
            // Only touches that carry a native event feed the velocity tracker.
            if (touch is AndroidTouchManipulation withPlatformTouch)
                VelocityTracker.AddMovement(withPlatformTouch.NativeEvent);

            // The span is taken against the previous touch before LastTouch moves on, so Span is
            // the change per event, not a running total; the first update after a reset yields
            // (0,0).
            CalculateSpan(LastTouch, touch);
            LastTouch = touch;
            base.DispatchAction(touch);
        }

        private void CalculateSpan(ICoreGestureTouch from, ICoreGestureTouch to)
        {
            if (from == null || to == null)
            {
                Span.X = 0;
                Span.Y = 0;
                return;
            }

            var delta = new Android.Graphics.Point(to.MasterX - from.MasterX, to.MasterY - from.MasterY);

            // Example: MasterX goes from 400 to 430 with ScaleFactor 2.5, so Span.X = 30/2.5 = 12;
            // Math.Round sends midpoints to the even number.
            Span.X = (int)System.Math.Round(delta.X / ScaleFactor);
            Span.Y = (int)System.Math.Round(delta.Y / ScaleFactor);
        }
    }

    [InstanceIoC(SpecificType = typeof(ICorePinchGestureRecognizer))]
    public class IxvelioPinchGestureRecognizer : IxvelioGestureRecognizer, ICorePinchGestureRecognizer
    {
        public float Scale { get; private set; }

        /// <summary>
        /// -1 means there is no previous distance yet for this touch.
        /// </summary>
        private double LastDistance { get; set; }

        private int TotalEvents { get; set; }

        public IxvelioPinchGestureRecognizer(IAndroidGestureManager gestureManager)
        {
            Name = "IxvelioPinchGestureRecognizer";
        }

        public override bool DispatchShouldReceiveTouch(ICoreGestureTouch touch)
        {
            LastDistance = -1;
            Scale = 1;
            TotalEvents = 0;
            return base.DispatchShouldReceiveTouch(touch);
        }

        public override void DispatchAction(ICoreGestureTouch touch)
        {
            var currentDistance = (float)CalculateDistance(touch);

            // Scale is the ratio to the previous update, not to the start: distances of 200 then
            // 220 give 1.1.
            if (LastDistance <= -1)
                Scale = 1;
            else
                Scale = (float)(currentDistance / LastDistance);

            LastDistance = currentDistance;
            TotalEvents += 1;

            // The first two updates only prime LastDistance and Scale; Handler first runs on the
            // third.
            if (TotalEvents <= 2)
                return;

            base.DispatchAction(touch);
        }

        /// <summary>
        /// Doubles the mean absolute distance of the pointers from the touch centre on each axis to
        /// estimate width and height, then returns the diagonal. Example: pointers at (100,100) and
        /// (300,100) around centre (200,100) give width 200, height 0, distance 200. An empty
        /// Touches list divides 0 by 0 and yields NaN.
        /// </summary>
        private double CalculateDistance(ICoreGestureTouch touch)
        {
            double x = 0;
            double y = 0;

            foreach (ICorePoint point in touch.Touches)
            {
                x += Java.Lang.Math.Abs(point.X - touch.X);
                y += Java.Lang.Math.Abs(point.Y - touch.Y);
            }

            var count = touch.Touches.Count;
            var width = x / count * 2;
            var height = y / count * 2;

            return Java.Lang.Math.Sqrt(width * width + height * height);
        }
    }

    [InstanceIoC(SpecificType = typeof(ICoreSwipeGestureRecognizer))]
    public class IxvelioSwipeGestureRecornizer : IxvelioGestureRecognizer, ICoreSwipeGestureRecognizer
    {
        public int NumberOfTouchesRequired { get; set; }

        public int MaximumNumberOfTouches { get; set; }

        public int MinimumNumberOfTouches { get; set; }

        public ICorePoint Span { get; private set; }

        #region Velocity
        public float VelocityX { get; private set; }

        public float VelocityY { get; private set; }
        #endregion

        public IxvelioSwipeGestureRecornizer(IAndroidGestureManager gestureManager)
        {
            Span = Mvx.IoCProvider.Resolve<ICorePoint>();
            MaximumNumberOfTouches = 1;
            MinimumNumberOfTouches = 1;
            Name = "IxvelioSwipeGestureRecornizer";
        }

        private ICoreGestureTouch LastToch { get; set; }

        public override bool DispatchShouldReceiveTouch(ICoreGestureTouch touch)
        {
            UpdateScaleFactor();
            LastToch = null;
            Span.X = 0;
            Span.Y = 0;
            // LastToch was just set to null, so this call only sets Span to (0,0).
            CalculateSpan(Point(LastToch), Point(touch));

            return base.DispatchShouldReceiveTouch(touch);
        }

        public override void DispatchAction(ICoreGestureTouch touch)
        {
            CalculateSpan(Point(LastToch), Point(touch));

            // Forwards to Handler only when Span matches Direction. Right and Left need movement
            // on x only, Down and Up need movement on y only, and Both needs movement on both
            // axes. A Span of (12,0) with Direction Right forwards the update.
            if (Span.X > 0 && Span.Y == 0 && Direction == SwipeDirection.Right ||
                Span.X < 0 && Span.Y == 0 && Direction == SwipeDirection.Left  ||
                Span.Y > 0 && Span.X == 0 && Direction == SwipeDirection.Down  ||
                Span.Y < 0 && Span.X == 0 && Direction == SwipeDirection.Up    ||
                Span.Y != 0 && Span.X != 0 && Direction == SwipeDirection.Both)
                base.DispatchAction(touch);
        }

        private float ScaleFactor { get; set; }

        /// <summary>
        /// Ratio of the view's converted width to its own width; a width of 200 converted to 500
        /// gives 2.5.
        /// </summary>
        private void UpdateScaleFactor()
        {
            var realFrame = View.Rect;
            var normalizedSize = View.ConvertRect(realFrame, null);
            ScaleFactor = normalizedSize.Width / (float)realFrame.Width;
        }

        private void CalculateSpan(ICorePoint from, ICorePoint to)
        {
            if (from == null || to == null)
            {
                Span.X = 0;
                Span.Y = 0;
                return;
            }

            // When the two points are equal, Span keeps its previous value.
            if (from.IsEqual(to))
                return;

            float scaleFactor = ScaleFactor;
            // The int cast cuts off the fraction toward zero: a delta of 7 at factor 2.5 is 2.8,
            // which becomes 2.
            Span.X = (int)((to.X - from.X) / scaleFactor);
            Span.Y = (int)((to.Y - from.Y) / scaleFactor);
        }

        /// <summary>
        /// Builds a fresh point from the touch's centre X/Y through the IoC container; a null touch
        /// gives null, which CalculateSpan treats as a reset.
        /// </summary>
        private ICorePoint Point(ICoreGestureTouch touch)
        {
            if (touch == null)
                return null;

            ICorePoint point = Mvx.IoCProvider.Resolve<ICorePoint>();
            point.X = touch.X;
            point.Y = touch.Y;
            return point;
        }
        public SwipeDirection Direction { get; set; }
    }

    [InstanceIoC(SpecificType = typeof(ICoreTapGestureRecognizer))]
    public class IxvelioTapGestureRecognizer : IxvelioGestureRecognizer, ICoreTapGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; }

        public IxvelioTapGestureRecognizer(IAndroidGestureManager gestureManager)
        {
            Name = "IxvelioTapGestureRecognizer";
            // Defaults to a single tap.
            NumberOfTapsRequired = 1;
        }
    }
}
