/*
 * System web view engine whose page loads add a fixed Referer header and whose Init does nothing.
 */
using Android.Content;
using Android.Graphics;
using Java.Lang;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using System.Collections.Generic;

namespace Cordova.Droid
{
	public class CustomWebViewEngine : SystemWebViewEngine, ICustomWebViewEngine
	{
		public CustomWebViewEngine(SystemWebView webview, CordovaPreferences preferences) : base(webview, preferences)
		{

		}

		/// <summary>
		/// clearNavigationStack is not used; each URL is loaded directly on the WebView with the
		/// header, without calling the base load.
		/// </summary>
		public override void LoadUrl(string url, bool clearNavigationStack)
		{
			var headerReferer = new Dictionary<string, string>
			{
				{ "Referer", "http://reader.example" }
			};

			WebView.LoadUrl(url, headerReferer);
		}

		public void Init()
		{

		}
	}
}
