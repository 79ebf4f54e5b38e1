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

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, System.IO.Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public string MimeType { get; }
        public string Encoding { get; }
        public System.IO.Stream Data { get; }
    }

    public abstract class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool DomStorageEnabled { get; set; }
        public virtual bool DatabaseEnabled { get; set; }
        public virtual bool UseWideViewPort { get; set; }
        public virtual bool BuiltInZoomControls { get; set; }
        public virtual bool DisplayZoomControls { get; set; } = true;
        /// <summary>
        /// The argument is ignored in this stub, whereas Android's WebSettings records whether the
        /// view supports zoom.
        /// </summary>
        public virtual void SetSupportZoom(bool support) { }

        internal sealed class Impl : WebSettings { }
    }

    /// <summary>
    /// A web view: <see cref="Requests"/> lists, in order, every LoadUrl / LoadData / EvaluateJavascript asked of it; loading a URL
    /// tells the clients a page started and finished. JavaScript calls answer "null" unless the host set <see cref="JavascriptResult"/>.
    /// </summary>
    public class WebView : Android.Widget.AbsoluteLayout
    {
        private readonly List<string> requests = new List<string>();
        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient webViewClient = new WebViewClient();
        private WebChromeClient webChromeClient;

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>Everything asked of the view, oldest first: "url:…", "data:…" or "js:…".</summary>
        public IReadOnlyList<string> Requests { get { lock (requests) return requests.ToList(); } }

        /// <summary>What EvaluateJavascript hands its callback, by script; the host may set it (unset, the answer is "null").</summary>
        public Func<string, string> JavascriptResult { get; set; }

        /// <summary>The objects added with AddJavascriptInterface, by name.</summary>
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        public WebSettings Settings { get; } = new WebSettings.Impl();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public int Progress { get; private set; }
        /// <summary>
        /// This stub always gives 1, whereas Android's WebView reports the page's current zoom
        /// scale.
        /// </summary>
        public float Scale => 1f;

        public virtual void SetWebViewClient(WebViewClient client) => webViewClient = client;
        public virtual void SetWebChromeClient(WebChromeClient client) => webChromeClient = client;

        private void Record(string what) { lock (requests) requests.Add(what); }

        /// <summary>Records the URL ("javascript:" ones as scripts); unless the client takes it, the page starts and finishes.</summary>
        public virtual void LoadUrl(string url)
        {
            if (url != null && url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                Record("js:" + url.Substring(11));
                return;
            }
            Record("url:" + url);
            if (webViewClient != null && webViewClient.ShouldOverrideUrlLoading(this, url)) return;
            Navigate(url);
        }

        // Needed by 003 CustomWebViewEngine.LoadUrl (every load carries a Referer header; no request is made here).
        public virtual void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => LoadUrl(url);

        private void Navigate(string url)
        {
            Url = url;
            Progress = 100;
            // Both callbacks run at once on the caller's thread, before LoadUrl returns, whereas
            // Android's WebView calls them later as the page actually loads.
            webViewClient?.OnPageStarted(this, url, null);
            webViewClient?.OnPageFinished(this, url);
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

        /// <summary>Records the script; the callback gets the answer on the main looper.</summary>
        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Record("js:" + script);
            if (resultCallback == null) return;
            var result = JavascriptResult?.Invoke(script) ?? "null";
            // Android hands the callback the script's result serialized as JSON, but this stub
            // passes whatever JavascriptResult returns unchanged.
            Android.OS.Looper.MainLooper.Post(() => resultCallback.OnReceiveValue(new Java.Lang.String(result)));
        }

        public virtual void AddJavascriptInterface(Java.Lang.Object @object, string name) => javascriptInterfaces[name] = @object;

        // Needed by 003 CdvView.ResetData (no cache is kept here).
        public virtual void ClearCache(bool includeDiskFiles) { }

        /// <summary>
        /// This stub does nothing, whereas Android's WebView makes a best-effort attempt to pause
        /// processing such as animations and geolocation.
        /// </summary>
        public virtual void OnPause() { }
        public virtual void OnResume() { }
        public virtual void ScrollTo(int x, int y) { int ox = ScrollX, oy = ScrollY; ScrollX = x; ScrollY = y; OnScrollChanged(x, y, ox, oy); }
        public virtual void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);
        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }
        protected virtual int ComputeHorizontalScrollRange() => Width;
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
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient() { }
        protected WebChromeClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnShowCustomView(View view, ICustomViewCallback callback) { }
        public virtual void OnHideCustomView() { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public interface ICustomViewCallback : IJavaObject
        {
            void OnCustomViewHidden();
        }

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    /// <summary>Cookies kept in memory, per URL host.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static CookieManager Instance { get; } = new CookieManager();

        private static string Host(string url) => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url ?? "";

        public void SetCookie(string url, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            // This stub keeps only the name=value before the first ';' and ignores attributes such
            // as Domain, Path and Expires, which Android's CookieManager applies.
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

        public void RemoveAllCookie() { lock (cookies) cookies.Clear(); }

        public void RemoveAllCookies(IValueCallback callback)
        {
            bool had;
            lock (cookies) { had = cookies.Values.Any(j => j.Count > 0); cookies.Clear(); }
            if (callback != null) Android.OS.Looper.MainLooper.Post(() => callback.OnReceiveValue(new Java.Lang.Boolean(had)));
        }

        /// <summary>
        /// This stub does nothing, whereas Android's CookieManager removes the cookies that have no
        /// expiry.
        /// </summary>
        public void RemoveSessionCookie() { }
        public void RemoveExpiredCookie() { }
        /// <summary>
        /// This stub removes nothing and answers false at once on the caller's thread, whereas
        /// Android removes session cookies and reports whether any were removed.
        /// </summary>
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

    /// <summary>The web view's storage (localStorage and friends); none is kept here, so there is nothing to delete.</summary>
    public class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();
        public void DeleteAllData() { }
    }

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
