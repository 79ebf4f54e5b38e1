// Stand-in for Cordova-Android's system web view engine (org.apache.cordova.engine, as the Xamarin binding names it):
// the engine over the Android stand-in's WebView, its default clients, and the object the page's cordova.js calls
// (window._cordovaNative). No Java runs behind it.
using System;
using Android.Content;
using Android.Util;
using Android.Webkit;

namespace Org.Apache.Cordova.Engine
{
    /// <summary>The Android web view of a Cordova engine; it gets the engine's own clients unless others were set.</summary>
    public class SystemWebView : WebView
    {
        private WebViewClient viewClient;
        private WebChromeClient chromeClient;

        public SystemWebView(Context context) : base(context) { }

        public SystemWebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal void Init(SystemWebViewEngine parentEngine)
        {
            if (viewClient == null) SetWebViewClient(new SystemWebViewClient(parentEngine));
            if (chromeClient == null) SetWebChromeClient(new SystemWebChromeClient(parentEngine));
        }

        public override void SetWebViewClient(WebViewClient client)
        {
            viewClient = client;
            base.SetWebViewClient(client);
        }

        public override void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
            base.SetWebChromeClient(client);
        }
    }

    /// <summary>
    /// The engine of a Cordova web view over a <see cref="SystemWebView"/>. Once initialised, the page reaches the
    /// plugins through the JavaScript interface "_cordovaNative" (a <see cref="SystemExposedJsApi"/>).
    /// </summary>
    public class SystemWebViewEngine : Java.Lang.Object, ICordovaWebViewEngine
    {
        public SystemWebViewEngine(SystemWebView webView, CordovaPreferences preferences)
        {
            WebView = webView;
            Preferences = preferences;
        }

        protected SystemWebView WebView { get; }

        protected CordovaPreferences Preferences { get; }

        /// <summary>The Cordova web view this engine renders (set by Init).</summary>
        public ICordovaWebView CordovaWebView { get; private set; }

        public Android.Views.View View => WebView;

        public void Init(ICordovaWebView parentWebView, ICordovaInterface cordova, PluginManager pluginManager)
        {
            if (CordovaWebView != null) throw new Java.Lang.IllegalStateException("SystemWebViewEngine.init() was already called.");
            CordovaWebView = parentWebView;
            WebView.Settings.JavaScriptEnabled = true;
            WebView.Init(this);
            WebView.AddJavascriptInterface(new SystemExposedJsApi(pluginManager), "_cordovaNative");
        }

        public virtual void LoadUrl(string url, bool clearNavigationStack) => WebView.LoadUrl(url);

        public void EvaluateJavascript(string js, IValueCallback callback) => WebView.EvaluateJavascript(js, callback);
    }

    /// <summary>What cordova.js calls to run a plugin action: exec(service, action, callbackId, argsJson).</summary>
    public class SystemExposedJsApi : Java.Lang.Object
    {
        private readonly PluginManager pluginManager;

        public SystemExposedJsApi(PluginManager pluginManager)
        {
            this.pluginManager = pluginManager;
        }

        public void Exec(string service, string action, string callbackId, string arguments) =>
            pluginManager.Exec(service, action, callbackId, arguments);
    }

    /// <summary>The engine's default page-load client.</summary>
    public class SystemWebViewClient : WebViewClient
    {
        protected readonly SystemWebViewEngine parentEngine;

        public SystemWebViewClient(SystemWebViewEngine parentEngine)
        {
            this.parentEngine = parentEngine;
        }
    }

    /// <summary>The engine's default chrome client. No file picker exists here: a file chooser is answered as cancelled.</summary>
    public class SystemWebChromeClient : WebChromeClient
    {
        protected readonly SystemWebViewEngine parentEngine;

        public SystemWebChromeClient(SystemWebViewEngine parentEngine)
        {
            this.parentEngine = parentEngine;
        }

        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathsCallback, FileChooserParams fileChooserParams)
        {
            filePathsCallback?.OnReceiveValue(null);
            return true;
        }

        public virtual void OpenFileChooser(IValueCallback uploadMsg) => OpenFileChooser(uploadMsg, "*/*");

        public virtual void OpenFileChooser(IValueCallback uploadMsg, string acceptType) => OpenFileChooser(uploadMsg, acceptType, null);

        public virtual void OpenFileChooser(IValueCallback uploadMsg, string acceptType, string capture) => uploadMsg?.OnReceiveValue(null);
    }
}
