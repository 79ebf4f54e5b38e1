/*
 * Chrome client that passes the page's custom-view show and hide events to two assignable handlers
 * in place of the base handling; file chooser requests go straight to the base Cordova client.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Org.Apache.Cordova.Engine;

namespace Cordova.Droid
{
	public class CustomClient : SystemWebChromeClient
	{
		public Action OnHideCustomViewHandle;
		public Action<View, WebChromeClient.ICustomViewCallback> OnShowCustomViewHandle;

        public CustomClient(SystemWebViewEngine engine) : base(engine)
		{

		}

		public override void OnHideCustomView()
		{
			// The base hide is not run, and with no handler assigned the event has no effect.
			this.OnHideCustomViewHandle?.Invoke();
		}

		public override void OnShowCustomView(View view, WebChromeClient.ICustomViewCallback callback)
		{
			// The callback is handed on so the receiver can later tell the page that the custom
			// view was hidden.
			this.OnShowCustomViewHandle?.Invoke(view, callback);
		}

		public override bool OnShowFileChooser(WebView webView, IValueCallback filePathsCallback, WebChromeClient.FileChooserParams fileChooserParams)
		{
			return base.OnShowFileChooser(webView, filePathsCallback, fileChooserParams);
		}
		
		public override void OpenFileChooser(IValueCallback uploadMsg)
		{
			base.OpenFileChooser(uploadMsg);
		}

		public override void OpenFileChooser(IValueCallback uploadMsg, string acceptType)
		{
			base.OpenFileChooser(uploadMsg, acceptType);
		}

		public override void OpenFileChooser(IValueCallback uploadMsg, string acceptType, string capture)
		{
			base.OpenFileChooser(uploadMsg, acceptType, capture);
		}
	}
}
