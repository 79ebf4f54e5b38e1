/*
 * Extends the platform text view with the framework's UI component hooks: it raises events when it
 * is first about to draw, when its layout bounds change, and when it is attached to or detached
 * from a parent. On newer Android versions, Alpha and Scale use the platform properties. On older
 * versions they fall back to private fields plus a redraw request, and OnDraw applies the stored
 * alpha as a layer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using Color = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;
using TextView = Android.Widget.TextView;

namespace CyriLia.Framework.Views.Custom
{
	public class CustomTextView : TextView, IIxvelioUiComponent
	{
        /// <summary>
        /// Opacity in the 0–255 range, used only below Ice Cream Sandwich; the Alpha setter turns
        /// 0.5 into (int)(255 * 0.5) = 127.
        /// </summary>
        public int internalAlpha = 255;
        private float internalScale = 1.0f;

		protected CustomTextView (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer): base(javaReference, transfer) {
                
		}

		/// <summary>
		/// Only this constructor creates the Gestures list, sets white text and assigns the name;
		/// the other constructors leave Gestures null and Name unset.
		/// </summary>
		public CustomTextView (Context context) : base (context)
		{

			Gestures = new List<ICoreGestureRecognizer>();
			    
			SetTextColor(Color.White);

			Name = "TextView";
		}
	     
		public CustomTextView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			
		}
		     
		public CustomTextView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			    
		}

        public List<ICoreGestureRecognizer> Gestures { get; private set;}

        public bool UserInteraction {get;set;}

        public event Action<View> SuperViewUpdated;

        public event Action<View> InitializeListener;

        public event Action<View> DimensionUpdated;

        public bool Initialized { get; set; }

        public string Name  { get; set; }

        public float CornerRadius {get;set;}

        public override float Alpha {
            get {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
                    return base.Alpha;
                }
                return internalAlpha;
            }
            set {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.IceCreamSandwich) {
                    base.Alpha = value;
                    return;
                }
                internalAlpha = (int)(255 * value);
                PostInvalidate ();
            }
        }

        public float Scale {
            get {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb) {
                    return ScaleX;
                }
                return internalScale;
            }
            set {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb) {
                    ScaleX = value;
                    ScaleY = value;
                    return;
                }
                internalScale = value;
                PostInvalidate ();
            }
        }

        /// <summary>
        /// Raises InitializeListener on the first pre-draw only, then marks the view initialized so
        /// later passes skip it; returning true lets drawing go ahead.
        /// </summary>
        public override bool OnPreDraw ()
        {
            if (!Initialized) {
                if (InitializeListener != null) {
                    InitializeListener(this);
                }
            }

            Initialized = true;

            return true;
        }

        protected override void OnDraw (Canvas canvas) 
        {
            // Older versions have no view alpha property, so the text is drawn into a layer over
            // the clip bounds at internalAlpha opacity.
            if (Build.VERSION.SdkInt  < BuildVersionCodes.IceCreamSandwich) {
                var clipBounds = new RectF (canvas.ClipBounds);
                canvas.SaveLayerAlpha (clipBounds, internalAlpha, SaveFlags.HasAlphaLayer);
            }


            base.OnDraw (canvas);
        }

        protected override void OnLayout (bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout (changed, left, top, right, bottom);

            // Listeners hear only about layouts where the bounds actually changed.
            if (changed && DimensionUpdated != null) {
                DimensionUpdated(this);
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        
            if (SuperViewUpdated != null) {
                // Passes the new parent on attach; detaching below passes null so listeners can
                // drop their reference.
                SuperViewUpdated((View)Parent);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            if (SuperViewUpdated != null) {
                SuperViewUpdated(null);
            }

        }
	}
}
