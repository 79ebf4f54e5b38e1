// Stand-in for the Android host's Android.Webkit: a web view that records what it is asked to load and run (no page is rendered),
// its settings and clients, cookies kept in memory, and the web storage.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest : IJavaObject
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        IDictionary<string, string> RequestHeaders { get; }
        bool IsForMainFrame { get; }
        bool HasGesture { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, System.IO.Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public WebResourceResponse(string mimeType, string encoding, int statusCode, string reasonPhrase, IDictionary<string, string> responseHeaders, System.IO.Stream data)
            : this(mimeType, encoding, data) { StatusCode = statusCode; ReasonPhrase = reasonPhrase; ResponseHeaders = responseHeaders; }
        public string MimeType { get; set; }
        public string Encoding { get; set; }
        public System.IO.Stream Data { get; set; }
        public int StatusCode { get; private set; } = 200;
        public string ReasonPhrase { get; private set; } = "OK";
        public IDictionary<string, string> ResponseHeaders { get; set; }
    }

    public abstract class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool DomStorageEnabled { get; set; }
        public virtual bool DatabaseEnabled { get; set; }
        public virtual bool AllowFileAccess { get; set; } = true;
        public virtual bool AllowContentAccess { get; set; } = true;
        public virtual bool AllowFileAccessFromFileURLs { get; set; }
        public virtual bool AllowUniversalAccessFromFileURLs { get; set; }
        public virtual bool UseWideViewPort { get; set; }
        public virtual bool LoadWithOverviewMode { get; set; }
        public virtual bool BuiltInZoomControls { get; set; }
        public virtual bool DisplayZoomControls { get; set; } = true;
        public virtual bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public virtual bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public virtual CacheModes CacheMode { get; set; } = CacheModes.Default;
        public virtual MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
        public virtual string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 10; Pixel 3) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Mobile Safari/537.36";
        public virtual int TextZoom { get; set; } = 100;
        public virtual string DefaultTextEncodingName { get; set; } = "UTF-8";
        public virtual LayoutAlgorithm LayoutAlgorithm { get; set; }
        public virtual void SetSupportZoom(bool support) { }
        public virtual void SetAppCacheEnabled(bool flag) { }
        public virtual void SetRenderPriority(RenderPriority priority) { }

        internal sealed class Impl : WebSettings { }
    }

    public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }
    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }
    public enum LayoutAlgorithm { Normal = 0, SingleColumn = 1, NarrowColumns = 2, TextAutosizing = 3 }
    public enum RenderPriority { Normal = 0, High = 1, Low = 2 }

    /// <summary>
    /// A web view: <see cref="Requests"/> lists, in order, every LoadUrl / LoadData / EvaluateJavascript asked of it; loading a URL
    /// tells the clients a page started and finished. JavaScript calls answer "null" unless the host set <see cref="JavascriptResult"/>.
    /// </summary>
    public class WebView : Android.Widget.AbsoluteLayout
    {
        private readonly List<string> requests = new List<string>();
        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Everything asked of the view, oldest first: "url:…", "data:…" or "js:…".</summary>
        public IReadOnlyList<string> Requests { get { lock (requests) return requests.ToList(); } }

        /// <summary>What EvaluateJavascript hands its callback; the host may set it (null gives "null").</summary>
        public Func<string, string> JavascriptResult { get; set; }

        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        public WebSettings Settings { get; } = new WebSettings.Impl();
        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();
        public WebChromeClient WebChromeClient { get; private set; }
        public string Url { get; private set; }
        public string OriginalUrl { get; private set; }
        public string Title { get; private set; }
        public int Progress { get; private set; }
        public int ContentHeight { get; private set; }
        public float Scale { get; private set; } = 1f;
        public bool CanGoBack() => history.Count > 1;
        private readonly List<string> history = new List<string>();

        public virtual void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public virtual void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        private void Record(string what) { lock (requests) requests.Add(what); }

        public virtual void LoadUrl(string url) => LoadUrl(url, null);

        public virtual void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                Record("js:" + url.Substring(11));
                return;
            }
            Record("url:" + url);
            if (WebViewClient != null && WebViewClient.ShouldOverrideUrlLoading(this, url)) return;
            Navigate(url);
        }

        private void Navigate(string url)
        {
            Url = OriginalUrl = url;
            history.Add(url);
            Progress = 100;
            WebViewClient?.OnPageStarted(this, url, null);
            WebChromeClient?.OnProgressChanged(this, 100);
            WebViewClient?.OnPageFinished(this, url);
        }

        public virtual void LoadData(string data, string mimeType, string encoding)
        {
            Record("data:" + data);
            Navigate("data:" + mimeType + "," + data);
        }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Record("data:" + data);
            Navigate(baseUrl ?? "about:blank");
        }

        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Record("js:" + script);
            if (resultCallback == null) return;
            var result = JavascriptResult?.Invoke(script) ?? "null";
            Android.OS.Looper.MainLooper.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String(result)));
        }

        public virtual void AddJavascriptInterface(Java.Lang.Object @object, string name) => javascriptInterfaces[name] = @object;
        public virtual void RemoveJavascriptInterface(string name) => javascriptInterfaces.Remove(name);

        public virtual void Reload() { if (Url != null) Navigate(Url); }
        public virtual void StopLoading() { }
        public virtual void GoBack() { if (history.Count > 1) { history.RemoveAt(history.Count - 1); Url = history[history.Count - 1]; } }
        public virtual void ClearCache(bool includeDiskFiles) { }
        public virtual void ClearHistory() => history.Clear();
        public virtual void OnPause() { }
        public virtual void OnResume() { }
        public virtual void Destroy() { RemoveAllViews(); }
        public virtual void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; OnScrollChanged(x, y, ScrollX, ScrollY); }
        public virtual void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        protected virtual int ComputeHorizontalScrollRange() => Width;
        protected virtual int ComputeVerticalScrollRange() => Height;
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public static void SetWebContentsDebuggingEnabled(bool enabled) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnLoadResource(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient() { }
        protected WebChromeClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;

        public interface ICustomViewCallback : IJavaObject
        {
            void OnCustomViewHidden();
        }

        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract string[] GetAcceptTypes();
            public abstract Intent CreateIntent();
        }
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        public ConsoleMessage(string message, string sourceId, int lineNumber) { text = message; source = sourceId; line = lineNumber; }
        private readonly string text, source;
        private readonly int line;
        public string Message() => text;
        public string SourceId() => source;
        public int LineNumber() => line;
    }

    /// <summary>Cookies kept in memory, per URL host.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie() => accept;
        private bool accept = true;
        public void SetAcceptCookie(bool accept) => this.accept = accept;
        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { }

        private static string Host(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url ?? "";

        public void SetCookie(string url, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            var pair = value.Split(';')[0];
            var eq = pair.IndexOf('=');
            var name = (eq < 0 ? pair : pair.Substring(0, eq)).Trim();
            lock (cookies)
            {
                if (!cookies.TryGetValue(Host(url), out var jar)) cookies[Host(url)] = jar = new Dictionary<string, string>();
                jar[name] = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
                return cookies.TryGetValue(Host(url), out var jar) && jar.Count > 0 ? string.Join("; ", jar.Select(kv => kv.Key + "=" + kv.Value)) : null;
        }

        public bool HasCookies() { lock (cookies) return cookies.Values.Any(j => j.Count > 0); }

        public void RemoveAllCookie() { lock (cookies) cookies.Clear(); }

        public void RemoveAllCookies(IValueCallback callback)
        {
            bool had;
            lock (cookies) { had = cookies.Values.Any(j => j.Count > 0); cookies.Clear(); }
            if (callback != null) Android.OS.Looper.MainLooper.Post(() => callback.OnReceiveValue(new Java.Lang.Boolean(had)));
        }

        public void RemoveSessionCookie() { }
        public void RemoveExpiredCookie() { }
        public void RemoveSessionCookies(IValueCallback callback) => callback?.OnReceiveValue(new Java.Lang.Boolean(false));
        public void Flush() { }
    }

    /// <summary>The old cookie syncing: cookies here are always in step, so it only keeps the calls apart.</summary>
    public sealed class CookieSyncManager : Java.Lang.Object
    {
        private static CookieSyncManager instance;
        private CookieSyncManager() { }
        public static CookieSyncManager CreateInstance(Context context) => instance ??= new CookieSyncManager();
        public static CookieSyncManager Instance => instance ?? throw new Java.Lang.IllegalStateException("CookieSyncManager::createInstance() needs to be called before CookieSyncManager::getInstance()");
        public void StartSync() { }
        public void StopSync() { }
        public void Sync() => CookieManager.Instance.Flush();
    }

    /// <summary>The web view's storage (localStorage and friends); there is none to keep, so it only counts what it was told to delete.</summary>
    public class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();
        public int DeleteAllDataCount { get; private set; }
        public void DeleteAllData() => DeleteAllDataCount++;
        public void DeleteOrigin(string origin) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }
}

namespace Android.Widget
{
    public class AbsoluteLayout : Android.Views.ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AbsoluteLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected AbsoluteLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
