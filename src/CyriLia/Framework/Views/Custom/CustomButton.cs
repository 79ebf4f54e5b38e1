/*
 * Wraps an Android Button so framework code gets a one-time callback on the first frame in which
 * the button is not Gone, and links it to a shared gesture manager. Every constructor runs
 * SetupView, which resolves the gesture manager from the MvvmCross container and registers the
 * button as its own pre-draw listener. OnPreDraw then fires InitializeListener once and
 * unregisters. Touches go through the normal Button dispatch before the gesture manager is told
 * anything.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using System;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Primitive;
using System.Collections.Generic;
using CyriLia.Framework.Components.Gestures;
using MvvmCross;

namespace CyriLia.Framework.Views.Custom
{
    public class CustomButton : Button, IIxvelioUiComponent, ViewTreeObserver.IOnPreDrawListener
    {

        public event Action<View> SuperViewUpdated;
        public event Action<View> InitializeListener;
        public event Action<View> DimensionUpdated;

        public List<ICoreGestureRecognizer> Gestures { get; private set; }

        public bool UserInteraction { get; set; }

        public bool Initialized { get; private set; }

        public string Name { get; set; }

        public float Scale { get; set; }
        public float CornerRadius { get; set; }

        IAndroidGestureManager GestureManager;

        /// <summary>
        /// The JNI-handle constructor also runs SetupView, so a button the runtime rewraps still
        /// gets a gesture list and a pre-draw listener.
        /// </summary>
        protected CustomButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.SetupView();
        }

        public CustomButton(Context context) : base(context)
        {
            this.SetupView();
        }

        public CustomButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.SetupView();
        }

        public CustomButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.SetupView();
        }

        public CustomButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            this.SetupView();
        }


        private void SetupView()
        {
            // IAndroidGestureManager must be registered with Mvx before any button is created,
            // because every constructor path reaches this call.
            this.GestureManager = Mvx.Resolve<IAndroidGestureManager>();
            this.Gestures = new List<ICoreGestureRecognizer>();
            this.ViewTreeObserver.AddOnPreDrawListener(this);
        }

        /// <summary>
        /// Discrete gestures are removed only when the base dispatch reports the event consumed.
        /// Unconsumed events leave them in place.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            var consumed = base.DispatchTouchEvent(e);

            if (consumed == true)
            {
                GestureManager.RemoveDiscreteGestures();
            }

            return consumed;
        }

        public bool OnPreDraw()
        {
            // While there is no InitializeListener subscriber, the listener stays registered and
            // this check repeats every frame, so a handler added later still fires once.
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

            return true;
        }
    }
}
