/*
 * Extends ImageView with an optional 2dp border, version-dependent Alpha and Scale, delegate-based
 * touch handling and a one-time initialization callback. The Context constructors run
 * SetupImageView, which creates the border paint, anchors scaling at the top-left corner, turns
 * off caching, scrollbars and fading edges, and registers the pre-draw listener. The view takes
 * ownership of its drawables: replacing, detaching or disposing disposes the previous image.
 * Parent changes are reported through SuperViewUpdated when the view is attached or detached.
 */
using System;
using System.Collections.Generic;
using Android.Annotation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Views.Custom
{
    public sealed class CustomImageview : ImageView, IIxvelioUiComponent, ViewTreeObserver.IOnPreDrawListener
    {

        private static readonly Log.ILog log = Log.LogManager.GetLogger(typeof(CustomImageview));

        private Android.Graphics.Bitmap imageCache;
        private Paint paint;

        //  Attributes.
        public int internalAlpha = 255;
        private float internalScale = 1;


        private Context context;
        private bool disposed = false;
        private object objLock = new Object();

        public event Action<View> SuperViewUpdated;
        public event Action<View> InitializeListener;
        public event Action<View> DimensionUpdated;

        public CustomImageview(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public CustomImageview(Context context)
            : base(context)
        {
            this.context = context;
            this.SetupImageView();
        }

        public CustomImageview(Context context,
                       IAttributeSet attrs)
            : base(context, attrs)
        {
            this.context = context;
            this.SetupImageView();
        }

        public CustomImageview(Context context,
                       IAttributeSet attrs,
                       int defStyle)
            : base(context, attrs, defStyle)
        {
            this.context = context;
            this.SetupImageView();
        }

        /// <summary>
        /// The border stroke is 2dp rounded to whole pixels. At density 3.0 that is 6 px, so a
        /// 100×100 clip gives a rectangle from (6,6) to (94,94), with the stroke centred on those
        /// edges.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Paint and context stay null when only the JNI-handle constructor ran, so such a view
            // never draws a border.
            if (context == null || !Border || paint == null)
                return;
            int borderSize = Convert.ToInt32(TypedValue.ApplyDimension(ComplexUnitType.Dip, 2, context.Resources.DisplayMetrics));
            paint.Color = this.BorderColor;
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = borderSize;
            // draw border
            Rect r = canvas.ClipBounds;
            RectF rec = new RectF(borderSize, borderSize, r.Right - borderSize, r.Bottom - borderSize);
            canvas.DrawRect(rec, paint);
        }

        public bool Initialized { get; private set; }

        public string Name { get => this.ContentDescription; set => this.ContentDescription = value; }
        public bool UserInteraction { get; set; }
         
        public Func<MotionEvent, bool> IntercepOnTouch { get; set; }
        public Func<MotionEvent, bool> OnTouch { get; set; }

        bool border = false;
        /// <summary>
        /// Setting Border always invalidates, even when the value is unchanged. Changing
        /// BorderColor alone does not trigger a redraw.
        /// </summary>
        public bool Border
        {
            set
            {
                border = value;
                this.Invalidate();
            }
            get { return border; }
        }

        public Android.Graphics.Color BorderColor { get; set; }

        /// <summary>
        /// From API 14 alpha belongs to the platform. Below that, the setter stores a value in
        /// internalAlpha and posts a redraw, and the getter returns that stored integer. Any
        /// exception in the setter is swallowed, leaving the previous alpha in place.
        /// </summary>
        public override float Alpha
        {
            get
            {
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.IceCreamSandwich)
                {
                    return base.Alpha;
                }
                else
                {
                    return internalAlpha;
                }
            }
            set
            {
                try
                {
                    if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.IceCreamSandwich)
                    {
                        base.Alpha = value;
                    }
                    else
                    {
                        internalAlpha = (int)(255 / value);
                        this.PostInvalidate();
                    }


                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Returning false lets Android apply alpha straight to each draw call instead of rendering
        /// into an offscreen layer first.
        /// </summary>
        public override bool HasOverlappingRendering { get { return false; } }

        /// <summary>
        /// The setter applies the same value to ScaleX and ScaleY, but the getter reads back only
        /// ScaleX, so a ScaleY changed elsewhere is not reflected here.
        /// </summary>
        public float Scale
        {
            get
            {
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
                {
                    return ScaleX;
                }
                else
                {
                    return this.internalScale;
                }
            }
            set
            {
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
                {
                    ScaleX = value;
                    ScaleY = value;
                }
                else
                {
                    internalScale = value;
                    this.PostInvalidate();
                }
            }
        }

        public float CornerRadius { get; set; }

        public List<ICoreGestureRecognizer> Gestures { get; set; }

        private void SetupImageView()
        {
            this.Name = "";

            this.paint = new Android.Graphics.Paint();

            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
            {
                // A pivot at (0,0) makes Scale grow and shrink the view from its top-left corner
                // instead of its centre.
                this.PivotX = 0;
                this.PivotY = 0;

            }

            SetWillNotCacheDrawing(true);

            //nao mostrar barras de scroll
            HorizontalScrollBarEnabled = false;
            VerticalScrollBarEnabled = false;
            HorizontalFadingEdgeEnabled = false;
            VerticalFadingEdgeEnabled = false;
            DrawingCacheEnabled = false;

            this.ViewTreeObserver.AddOnPreDrawListener(this);

        }

        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {
                // The disposed flag turns a second managed Dispose into a no-op apart from the
                // base call.
                if (disposed)
                {
                    return;
                }
                disposed = true;

                // Clearing the events and touch delegates releases subscriber references and stops
                // callbacks after disposal.
                this.InitializeListener = null;

                this.DimensionUpdated = null;
                this.SuperViewUpdated = null;
                this.IntercepOnTouch = null;
                this.OnTouch = null;

                Drawable d = Drawable;
                // The base method is called directly because disposed is already true: the
                // override would only dispose the null argument and return without detaching the
                // image. The old drawable is then disposed here.
                base.SetImageDrawable(null);

                if (d != null)
                {
                    d.Dispose();
                }

            }

            base.Dispose(disposing);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            this.SuperViewUpdated?.Invoke(Parent as View);
        }


        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            // This goes through the overriding SetImageDrawable, which disposes the current
            // drawable. A view that is reattached shows no image until one is set again.
            this.SetImageDrawable(null);

            this.SuperViewUpdated?.Invoke(null);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (OnTouch != null)
            {
                bool handled = false;
                // Every handler in the OnTouch invocation list runs, even after one returns true,
                // and the result is true if any of them returned true. For handlers returning
                // false and then true, both run and the view reports the event handled. The base
                // touch handling is skipped whenever OnTouch is set.
                Delegate[] invocationList = OnTouch.GetInvocationList();
                foreach (var handler in invocationList)
                {
                    if ((bool)handler.DynamicInvoke(e))
                    {
                        handled = true;
                    }
                }

                return handled;
            }
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Replacing drawable A with B disposes A, while setting A again keeps it. After disposal,
        /// an incoming drawable is disposed instead of shown.
        /// </summary>
        public override void SetImageDrawable(Drawable drawable)
        {
            if (disposed)
            {
                drawable?.Dispose();
                return;
            }

            var olddrawable = this.Drawable;
            base.SetImageDrawable(drawable);

            if (olddrawable == null || olddrawable.Equals(drawable)) return;

            olddrawable.Dispose();
        }


        /// <summary>
        /// This uses the same one-shot pre-draw handshake as the other custom views: it waits while
        /// there is no subscriber or the view is Gone, then fires once and unregisters.
        /// </summary>
        public bool OnPreDraw()
        {

            if (Initialized || InitializeListener == null)
            {
                return true;
            }

            if (this.Visibility == ViewStates.Gone)
            {
                Initialized = false;
                return true;
            }

            Initialized = true;

            this.InitializeListener?.Invoke(this);

            //remover listener
            this.ViewTreeObserver.RemoveOnPreDrawListener(this);

            return true;
        }

    }
}
