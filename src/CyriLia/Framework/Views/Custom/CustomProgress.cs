/*
 * Extends ProgressBar with version-dependent Alpha and Scale and with events for initialization,
 * layout and parent changes. Setup creates the gesture list and registers the pre-draw listener.
 * OnPreDraw fires InitializeListener once the bar is not Gone, then unregisters and, on newer API
 * levels, switches the bar to a software layer. OnLayout reports each layout pass through
 * DimensionUpdated. Attaching and detaching report the parent through SuperViewUpdated.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Views.Custom
{
    public class CustomProgress : ProgressBar, IIxvelioUiComponent, ViewTreeObserver.IOnPreDrawListener
    {
        public List<ICoreGestureRecognizer> Gestures { get; private set; }
        public bool UserInteraction { get; set; }
        public bool Initialized { get; private set; }
        public string Name { get; set; }

        public event Action<View> SuperViewUpdated;
        public event Action<View> InitializeListener;
        public event Action<View> DimensionUpdated;
        /// <summary>
        /// Alpha and Scale follow the same API-level split as the image view, but this alpha setter
        /// has no exception guard.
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
                    return this.internalAlpha;
                }
            }
            set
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
        }
 
        public float CornerRadius { get; set; }

        public float Scale
        {
            get
            {
                if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Honeycomb)
                {
                    return this.ScaleX;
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
                    this.ScaleX = value;
                    this.ScaleY = value;
                }
                else
                {
                    this.internalScale = value;
                    this.PostInvalidate();
                }
            }
        }

        //  Attributes.
        public int internalAlpha = 255;
        private float internalScale = 1;

        /// <summary>
        /// Only the Context constructor runs Setup. The JNI and attribute constructors leave
        /// Gestures null, Name unset and no pre-draw listener registered, so InitializeListener is
        /// never raised for those instances.
        /// </summary>
        protected CustomProgress(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public CustomProgress(Context context) : base(context)
        {
            Setup();
        }

        public CustomProgress(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public CustomProgress(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {

        }

        private void Setup()
        {
            this.Gestures = new List<ICoreGestureRecognizer>();
            this.Name = "";

            this.ViewTreeObserver.AddOnPreDrawListener(this);

        }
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

            InitializeListener?.Invoke(this);

            //remover listener
            this.ViewTreeObserver.RemoveOnPreDrawListener(this);

            // The comparison is strict, so only API levels above 21 switch to a software layer.
            // This happens once, because the listener was just removed.
            if ((int)Android.OS.Build.VERSION.SdkInt > (int)BuildVersionCodes.Lollipop)
            {
               this.SetLayerType(LayerType.Software, new Paint());
            }

            return true;
        }

        /// <summary>
        /// DimensionUpdated fires on every layout pass, whether or not changed is true, so
        /// subscribers can receive the same size repeatedly.
        /// </summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            this.DimensionUpdated?.Invoke(this);
        }

        /// <summary>
        /// Attaching passes the parent as a View, or null if the parent is not a View. Detaching
        /// sends null so subscribers can drop the reference.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            this.SuperViewUpdated?.Invoke(Parent as View);            
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

           this.SuperViewUpdated?.Invoke(null);
        }
    }
}
