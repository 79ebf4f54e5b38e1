/*
 * View group around a web view that decides, from passing touches, when discrete gestures tracked
 * by GestureManager are dropped. With ValidateTapGesture off, every touch-down clears them. With
 * it on, each touch-up starts an asynchronous check and clears them only if the page has a text
 * selection. Every constructor ends in Setup, which uses the supplied ICDVView or resolves one
 * from the IoC container.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Webkit;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Extensions;
using MvvmCross;

namespace CyriLia.Framework.Views.Custom
{
	public class CustomWebViewContainer : CustomViewGroup
	{
        private ICDVView WebView { get; set; }

		public bool ValidateTapGesture { get; set; }

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
            return base.OnInterceptTouchEvent(ev);
		}

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (ValidateTapGesture)
			{
				if (e.ActionMasked == MotionEventActions.Up)
				{
					CheckGesture();
				}
			}
			else
			{
				if (e.ActionMasked == MotionEventActions.Down)
				{
                    GestureManager.RemoveDiscreteGestures();
				}
			}

			// Both branches pass the event on unchanged, so children still receive every touch.
			return base.DispatchTouchEvent(e);
		}

        /// <summary>
        /// HoldEndGesture is acquired with WaitAsync and released in finally, so checks run one at
        /// a time and the release happens even when the script call throws.
        /// </summary>
        private async void CheckGesture()
        {
            await GestureManager.HoldEndGesture.WaitAsync();

            try
            {
                var webView = WebView;
                // The script result is compared with a two-quote string, which this code treats as
                // an empty selection; any other result clears the gestures.
                if (webView != null && await webView.ExecuteScript("window.getSelection().toString()") != "\"\"")
                {
                    GestureManager.RemoveDiscreteGestures();
                }
            }
            catch (Exception ex)
            {
                Log.LogManager.GetLogger(typeof(CustomWebViewContainer)).Warn(ex);
            }
            finally
            {
                GestureManager.HoldEndGesture.Release();
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
		{
            return base.OnTouchEvent(e);
		}

        public CustomWebViewContainer(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Setup();
        }

        public CustomWebViewContainer(Context context) : base(context)
        {
            Setup();
        }

        public CustomWebViewContainer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Setup();
        }

        public CustomWebViewContainer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Setup();
        }

        public CustomWebViewContainer(Context ctx, ICDVView webView) : base(ctx)
        {
            Setup(webView);
        }

        private void Setup(ICDVView webView = null)
        {
            if (webView == null)
                webView = Mvx.IoCProvider.Resolve<ICDVView>();

            WebView = webView;
        }
    }
}
