/*
 * Wraps a Cordova web view for the bridge. It builds the engine and Cordova view from the Android
 * context, hands the plugin table to Cordova's plugin manager, loads pages or HTML, runs scripts
 * and reports page-load start and end through two assignable actions. The context must implement
 * ICordovaInterface; otherwise CordovaImpl stays null, and View, LoadUrl and ExecuteScript, which
 * use it without a null check, cannot work. The default engine also turns the page's fullscreen
 * show and hide into system messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using Org.Json;

using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace Cordova.Droid
{
	[Preserve(AllMembers = true)]
	public class CdvView: ICDVView, IDisposable
	{

		global::Android.Content.Context context;
		/// <summary>
		/// When set, this is called with the context to supply the engine; a null result falls back
		/// to the default system web view engine.
		/// </summary>
		public static Func<global::Android.Content.Context, ICustomWebViewEngine> CustomEngine { get; set; }
		public string StartUrl { get; set; }
		public Action StartLoad { get; set; }
		public Action EndLoad { get; set; }
		private Dictionary<string, ICDVPlugin> registerServices { get; set; }
		private ICustomWebViewEngine Engine { get; set; }
		private CordovaWebViewImpl CordovaImpl { get; set; }
		public View View { 
			get { return CordovaImpl.View; } 
		}
        /// <summary>
        /// True from a custom-view show until the first hide after it, so the hide message goes out
        /// once per show.
        /// </summary>
        bool inFullScreen;

		public CdvView(global::Android.Content.Context context, string url = "")
		{
            this.context = context;
			SetupWebView();

			if (!string.IsNullOrEmpty(url))
				LoadUrl(url);
		}

		public void Dispose()
		{
			this.StartLoad = null;
			this.EndLoad = null;
			CordovaImpl?.HandleDestroy();
			CordovaImpl?.Dispose();
			CordovaImpl = null;
		}

		private void SetupWebView()
		{
			// Without a Cordova host context nothing is built and CordovaImpl stays null.
			if (!(context is ICordovaInterface cordovaInterface)) return;

			Engine = CustomEngine?.Invoke(context);
			if (Engine == null)  
				Engine = DefaultEngine();
			CordovaImpl = new CordovaWebViewImpl(Engine);
			CordovaImpl.Init(cordovaInterface);
			Engine.Init();
			CordovaImpl.View.SetBackgroundColor(Color.Transparent);
			CordovaImpl.View.SetScrollContainer(true);
			CordovaImpl.View.HorizontalScrollBarEnabled = true;
			if (registerServices != null)
				RegisterServices(registerServices);
		}

		private ICustomWebViewEngine DefaultEngine()
		{

			var p = new CordovaPreferences();

			p.Set("BackgroundColor", (int)Color.Transparent);
			p.Set("CrosswalkAnimatable", true);
            	p.Set("XWALK_Z_ORDER_ON_TOP", false);

            	Org.Apache.Cordova.Engine.SystemWebView webKit = new Org.Apache.Cordova.Engine.SystemWebView(context);

			var engine = new CustomWebViewEngine(webKit, p);
            var chrome = new CustomClient(engine);
            var client = new CustomViewClient(engine);

            webKit.Settings.DomStorageEnabled = true;
            webKit.Settings.JavaScriptEnabled = true;
            webKit.Settings.DatabaseEnabled = true;
            webKit.Settings.UseWideViewPort = true;
            webKit.Settings.SetSupportZoom(true);
            webKit.Settings.BuiltInZoomControls = true;
            webKit.Settings.DisplayZoomControls = false;

            webKit.SetWebChromeClient(chrome);
			webKit.SetWebViewClient(client);
			// The relays read StartLoad and EndLoad at the moment each event fires, so those
			// actions can be replaced or cleared after setup.
			client.StartLoad = CustomClient_StartLoad;
			client.EndLoad = CustomClient_EndLoad;
            
            // On entering fullscreen, the handler sets the flag and attaches a detach handler so
            // that removing the view from its window also ends fullscreen. It then sends a
            // ShowWebViewFullscreen message carrying the view.
            chrome.OnShowCustomViewHandle += (arg1, arg2) =>
                {
                    inFullScreen = true;

                    EventHandler<View.ViewDetachedFromWindowEventArgs> eventHandler = (object sender, View.ViewDetachedFromWindowEventArgs args) =>
                    {
                        if (inFullScreen)
                        {
                            chrome.OnHideCustomView();
                        }
                    };
                    arg1.ViewDetachedFromWindow += eventHandler;

                    var message = InstanceContainer.Instance.Resolve<CyriLia.Framework.Notification.IRDPSystemMessage>();
                    message.Data = arg1;
                    message.Type = CyriLia.Framework.Notification.SystemMessageType.ShowWebViewFullscreen;
                    message.Send();
                };
                
            // Both the detach handler and the page can trigger a hide, and the flag lets only the
            // first one send HideWebViewFullscreen.
            chrome.OnHideCustomViewHandle += () =>
                {
                    if (inFullScreen == true)
                    {
                        inFullScreen = false;

                        var message = InstanceContainer.Instance.Resolve<CyriLia.Framework.Notification.IRDPSystemMessage>();
                        message.Data = null;
                        message.Type = CyriLia.Framework.Notification.SystemMessageType.HideWebViewFullscreen;
                        message.Send();
                    }
                };

			return engine;
        }
        
		private void CustomClient_StartLoad()
		{
			this.StartLoad?.Invoke();
		}

		private void CustomClient_EndLoad()
		{
			this.EndLoad?.Invoke();
		}

		/// <summary>
		/// Each value must be a CordovaPlugin, such as a CdvPlugin, or the cast throws. The rebuilt
		/// entry list is assigned only when a plugin manager exists.
		/// </summary>
		public void RegisterServices(Dictionary<string, ICDVPlugin> services)
		{
			var entries = new List<PluginEntry>();

			registerServices = services;

			foreach (var key in services.Keys)
			{
				var service = services[key];
				entries.Add(new PluginEntry(key, (CordovaPlugin)service));
			}

			if (CordovaImpl?.PluginManager != null)
				CordovaImpl.PluginManager.PluginEntries = entries;
				
		}

		public void LoadUrl(string url)
		{
			CordovaImpl.LoadUrl(url);
		}

		/// <summary>
		/// The HTML is loaded as UTF-8 text/html, and baseDirectory resolves its relative links;
		/// nothing happens when the view is not an Android WebView.
		/// </summary>
		public void LoadData(string html, string baseDirectory = null)
		{
			(CordovaImpl?.View as global::Android.Webkit.WebView)?.LoadDataWithBaseURL(baseDirectory, html, "text/html", "UTF-8", null);
		}
	
		/// <summary>
		/// The task completes when the engine hands the script's result to the callback.
		/// </summary>
		public Task<string> ExecuteScript(string script)
		{
			var callback = new ExecuteScript();
			CordovaImpl.Engine.EvaluateJavascript(script, callback);

			return callback.TaskSource.Task;
		}

		public void HandlePause()
		{
		
		}

		public void HandleResume()
		{
			
		}

		/// <summary>
		/// Names unknown to the manager, and plugins that are not CdvPlugin, give null.
		/// </summary>
		public ICDVPlugin GetService(string service)
		{

			return CordovaImpl?.PluginManager?.GetPlugin(service) as CdvPlugin;

		}

		public Task ResetData()
		{
			// The page's cache, web storage and cookies are cleared.
			(CordovaImpl?.View as global::Android.Webkit.WebView)?.ClearCache(true);
			// WebStorage and CookieManager are process-wide singletons, so storage and cookies are
			// cleared for every web view in the app. The task is already complete on return.
			WebStorage.Instance.DeleteAllData();
			CookieManager.Instance.RemoveAllCookie();
			return Task.FromResult(0);
		}

		private static FrameLayout.LayoutParams COVER_SCREEN_GRAVITY_CENTER = new FrameLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent, GravityFlags.Center);

	}
}
