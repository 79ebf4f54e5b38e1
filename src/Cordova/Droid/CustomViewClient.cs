/*
 * System web view client that keeps Cordova's page-start and page-finish handling and then raises
 * StartLoad or EndLoad.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using Org.Apache.Cordova.Engine;

namespace Cordova.Droid
{
	public class CustomViewClient : SystemWebViewClient
	{

		public System.Action StartLoad { get; set; }
		public System.Action EndLoad { get; set; }

		public CustomViewClient(SystemWebViewEngine engine) : base(engine){

		}

		public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
		{
			// Base runs first, so the listener fires after Cordova has handled the same event.
			base.OnPageStarted(view, url, favicon);
			this.StartLoad?.Invoke();
		}

		public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
		{
			base.OnPageFinished(view, url);
			this.EndLoad?.Invoke();
		}
	}
}
