// Stand-in for Cordova-Android's Java API (org.apache.cordova, as the Xamarin binding names it): plugins, the plugin
// manager that routes a page's exec(service, action, callbackId, args) to the registered plugin's Execute, the callback
// context and plugin results, and the web view over the Android stand-in's WebView. No Java runs behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Newtonsoft.Json;
using Org.Json;

namespace Org.Apache.Cordova
{
    /// <summary>What the activity hosting a Cordova web view offers its plugins.</summary>
    public interface ICordovaInterface : IJavaObject
    {
        Android.App.Activity Activity { get; }
        Context Context { get; }
        Java.Util.Concurrent.IExecutorService ThreadPool { get; }
        bool HasPermission(string permission);
        Java.Lang.Object OnMessage(string id, Java.Lang.Object data);
        void RequestPermission(CordovaPlugin plugin, int requestCode, string permission);
        void RequestPermissions(CordovaPlugin plugin, int requestCode, string[] permissions);
        void SetActivityResultCallback(CordovaPlugin plugin);
        void StartActivityForResult(CordovaPlugin command, Intent intent, int requestCode);
    }

    /// <summary>The web view as the plugins see it.</summary>
    public interface ICordovaWebView : IJavaObject
    {
        void SendPluginResult(PluginResult cr, string callbackId);
        void LoadUrlIntoView(string url, bool recreatePlugins);
    }

    /// <summary>The constants of the Java interface CordovaWebView (the binding puts them in a class of that name).</summary>
    public abstract class CordovaWebView : Java.Lang.Object
    {
        /// <summary>The cordova-android release whose cordova.js the app ships.</summary>
        public const string CordovaVersion = "8.1.0";
    }

    /// <summary>The engine that renders the pages of a Cordova web view.</summary>
    public interface ICordovaWebViewEngine : IJavaObject
    {
        Android.Views.View View { get; }
        void Init(ICordovaWebView parentWebView, ICordovaInterface cordova, PluginManager pluginManager);
        void LoadUrl(string url, bool clearNavigationStack);
        void EvaluateJavascript(string js, Android.Webkit.IValueCallback callback);
    }

    /// <summary>A native plugin: the page's calls to its service name come to <see cref="Execute"/>.</summary>
    public class CordovaPlugin : Java.Lang.Object
    {
        public CordovaPlugin() { }

        public CordovaPlugin(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>The web view the plugin is registered in (set by the plugin manager).</summary>
        public ICordovaWebView WebView { get; set; }

        /// <summary>Runs one action; false means the action is not known (the manager then answers InvalidAction).</summary>
        public virtual bool Execute(string action, string rawArgs, CallbackContext callbackContext) => false;

        /// <summary>The web view is going away, or the plugin was taken out of it.</summary>
        public virtual void OnDestroy() { }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent intent) { }

        /// <summary>The navigation gates: null means no opinion.</summary>
        public virtual Java.Lang.Boolean ShouldAllowRequest(string url) => null;

        public virtual Java.Lang.Boolean ShouldAllowNavigation(string url) => null;

        public virtual Java.Lang.Boolean ShouldOpenExternalUrl(string url) => null;

        public virtual Java.Lang.Boolean ShouldAllowBridgeAccess(string url) => null;
    }

    /// <summary>A plugin registered under a service name.</summary>
    public class PluginEntry : Java.Lang.Object
    {
        public PluginEntry(string service, CordovaPlugin plugin)
        {
            Service = service;
            Plugin = plugin;
        }

        public string Service { get; }
        public CordovaPlugin Plugin { get; }
    }

    /// <summary>An answer to the page: a status, an optional message, and whether the callback stays for later answers.</summary>
    public class PluginResult : Java.Lang.Object
    {
        public enum Status
        {
            NoResult = 0,
            Ok = 1,
            ClassNotFoundException = 2,
            IllegalAccessException = 3,
            InstantiationException = 4,
            MalformedUrlException = 5,
            IoException = 6,
            InvalidAction = 7,
            JsonException = 8,
            Error = 9
        }

        public PluginResult(Status status) : this(status, null) { }

        public PluginResult(Status status, string message)
        {
            ResultStatus = status;
            Message = message;
        }

        public Status ResultStatus { get; }

        /// <summary>The message as the plugin gave it (null when none).</summary>
        public string Message { get; }

        public bool KeepCallback { get; set; }

        public override string ToString() => $"{ResultStatus} {Message} keepCallback={KeepCallback}";
    }

    /// <summary>The page call a plugin answers: its results go to the web view under the call's callback id.</summary>
    public class CallbackContext : Java.Lang.Object
    {
        private readonly ICordovaWebView webView;

        public CallbackContext(string callbackId, ICordovaWebView webView)
        {
            CallbackId = callbackId;
            this.webView = webView;
        }

        public string CallbackId { get; }

        /// <summary>True once a result without keep-callback was sent; later results are dropped.</summary>
        public bool IsFinished { get; private set; }

        public void SendPluginResult(PluginResult pluginResult)
        {
            lock (this)
            {
                if (IsFinished) return;
                IsFinished = !pluginResult.KeepCallback;
            }
            webView.SendPluginResult(pluginResult, CallbackId);
        }

        public void Error(string message) => SendPluginResult(new PluginResult(PluginResult.Status.Error, message));
    }

    /// <summary>Settings of a web view, by name.</summary>
    public class CordovaPreferences : Java.Lang.Object
    {
        private readonly Dictionary<string, string> prefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Set(string name, string value) { lock (prefs) prefs[name] = value; }

        public void Set(string name, bool value) => Set(name, value ? "true" : "false");

        public void Set(string name, int value) => Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public IDictionary<string, string> GetAll() { lock (prefs) return new Dictionary<string, string>(prefs); }
    }

    /// <summary>
    /// The plugins of one web view, by service name. <see cref="Exec"/> is what a page's cordova.exec comes to: unknown
    /// service → ClassNotFoundException, unknown action → InvalidAction, malformed arguments → JsonException, any other
    /// failure → Error with its message.
    /// </summary>
    public class PluginManager : Java.Lang.Object
    {
        private readonly ICordovaWebView app;
        private readonly Dictionary<string, PluginEntry> entryMap = new Dictionary<string, PluginEntry>();

        public PluginManager(ICordovaWebView app)
        {
            this.app = app;
        }

        /// <summary>
        /// Replaces the registered plugins. The ones no longer registered are destroyed; the ones kept go on living
        /// (there is no Java object here to wrap a destroyed plugin again, as on a device).
        /// </summary>
        public ICollection<PluginEntry> PluginEntries
        {
            get { lock (entryMap) return entryMap.Values.ToList(); }
            set
            {
                List<CordovaPlugin> dropped;
                lock (entryMap)
                {
                    var kept = new HashSet<CordovaPlugin>((value ?? new PluginEntry[0]).Select(e => e.Plugin).Where(p => p != null));
                    dropped = entryMap.Values.Select(e => e.Plugin).Where(p => p != null && !kept.Contains(p)).Distinct().ToList();
                    entryMap.Clear();
                    foreach (var entry in value ?? new PluginEntry[0])
                    {
                        entryMap[entry.Service] = entry;
                        if (entry.Plugin != null) entry.Plugin.WebView = app;
                    }
                }
                foreach (var plugin in dropped) plugin.OnDestroy();
            }
        }

        /// <summary>The plugin registered under the service name, or null.</summary>
        public CordovaPlugin GetPlugin(string service)
        {
            lock (entryMap) return service != null && entryMap.TryGetValue(service, out var entry) ? entry.Plugin : null;
        }

        public void Exec(string service, string action, string callbackId, string rawArgs)
        {
            var plugin = GetPlugin(service);
            if (plugin == null)
            {
                app.SendPluginResult(new PluginResult(PluginResult.Status.ClassNotFoundException), callbackId);
                return;
            }
            var callbackContext = new CallbackContext(callbackId, app);
            try
            {
                if (!plugin.Execute(action, rawArgs, callbackContext))
                    callbackContext.SendPluginResult(new PluginResult(PluginResult.Status.InvalidAction));
            }
            catch (JSONException)
            {
                callbackContext.SendPluginResult(new PluginResult(PluginResult.Status.JsonException));
            }
            catch (Exception e)
            {
                callbackContext.Error(e.Message);
            }
        }

        /// <summary>Destroys every registered plugin.</summary>
        public void OnDestroy()
        {
            List<CordovaPlugin> plugins;
            lock (entryMap) plugins = entryMap.Values.Select(e => e.Plugin).Where(p => p != null).Distinct().ToList();
            foreach (var plugin in plugins) plugin.OnDestroy();
        }
    }

    /// <summary>
    /// The Cordova web view: an engine (whose view goes into the layout) and the plugins. Every plugin result is handed to
    /// <see cref="PluginResultSent"/> (a host prints them there) and to the page as cordova.callbackFromNative(…).
    /// </summary>
    public class CordovaWebViewImpl : Java.Lang.Object, ICordovaWebView
    {
        /// <summary>Every result a plugin sends, from any web view: (web view, callback id, result).</summary>
        public static event Action<CordovaWebViewImpl, string, PluginResult> PluginResultSent;

        public CordovaWebViewImpl(ICordovaWebViewEngine cordovaWebViewEngine)
        {
            Engine = cordovaWebViewEngine;
        }

        public ICordovaWebViewEngine Engine { get; }

        public PluginManager PluginManager { get; private set; }

        public Android.Views.View View => Engine.View;

        public void Init(ICordovaInterface cordova)
        {
            if (PluginManager != null) throw new Java.Lang.IllegalStateException("CordovaWebView.init() was already called.");
            PluginManager = new PluginManager(this);
            Engine.Init(this, cordova, PluginManager);
        }

        public void LoadUrl(string url) => LoadUrlIntoView(url, true);

        public void LoadUrlIntoView(string url, bool recreatePlugins)
        {
            if (url == "about:blank" || url.StartsWith("javascript:", StringComparison.Ordinal)) recreatePlugins = false;
            Engine.LoadUrl(url, recreatePlugins);
        }

        public void SendPluginResult(PluginResult cr, string callbackId)
        {
            PluginResultSent?.Invoke(this, callbackId, cr);

            // As the page's bridge gets it; nothing goes when there is no result and the callback stays.
            if (callbackId == null || (cr.ResultStatus == PluginResult.Status.NoResult && cr.KeepCallback)) return;
            var success = cr.ResultStatus == PluginResult.Status.Ok || cr.ResultStatus == PluginResult.Status.NoResult;
            var args = cr.Message == null ? "[]" : "[" + JsonConvert.ToString(cr.Message) + "]";
            var js = $"cordova.callbackFromNative({JsonConvert.ToString(callbackId)},{(success ? "true" : "false")},{(int)cr.ResultStatus},{args},{(cr.KeepCallback ? "true" : "false")});";
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Engine.EvaluateJavascript(js, null));
        }

        /// <summary>The activity is going away: the plugins are destroyed and the page unloaded.</summary>
        public void HandleDestroy()
        {
            PluginManager?.OnDestroy();
            LoadUrl("about:blank");
        }
    }
}
