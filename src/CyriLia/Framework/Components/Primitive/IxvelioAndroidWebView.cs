namespace CyriLia.Framework.Components.Primitive
{
    using global::Android.Views;
    using global::Android.Webkit;
    using global::Cordova.Droid;
    using Java.Interop;
    using CyriLia.Framework;
    using CyriLia.Framework.Components;
    using CyriLia.Framework.Components.ServicesBridge.Plugins;
    using CyriLia.Framework.Components.ServicesBridge.Views;
    using CyriLia.Framework.Notification;
    using CyriLia.Framework.Views.Custom;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Class IxvelioAndroidWebView.
    /// Implements the <see cref="IxvelioAndroidView" />
    /// Implements the <see cref="ICoreWebView" />
    /// Implements the <see cref="CyriLia.Framework.Components.ServicesBridge.Views.ICDVView" />
    /// </summary>
    /// <seealso cref="IxvelioAndroidView" />
    /// <seealso cref="ICoreWebView" />
    /// <seealso cref="CyriLia.Framework.Components.ServicesBridge.Views.ICDVView" />
    [InstanceIoC(SpecificType = typeof(ICoreWebView))]
    public class IxvelioAndroidWebView : IxvelioAndroidView, ICoreWebView, ICDVView
    {
        #region Fields

        /// <summary>
        /// The web view common
        /// </summary>
        private CoreWebViewCommon webViewCommon;

        /// <summary>
        /// The web view
        /// </summary>
        public CdvView webView;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the master view group.
        /// </summary>
        /// <value>The master view group.</value>
        // ReSharper disable once InconsistentNaming
        private CustomWebViewContainer RootViewGroup => NativeViewComponent as CustomWebViewContainer;

        /// <summary>
        /// The plugins
        /// </summary>
        public List<ICDVPlugin> Plugins = new List<ICDVPlugin>();

        /// <inheritdoc />
        public ICDVPlugin GetService(string service)
        {
            // Forwards directly to the CdvView, so this needs InitView to have run and Dispose not
            // to have run yet.
            return this.webView.GetService(service);
        }

        /// <inheritdoc />
        public Action StartLoad
        {
            // Returns null when there is no view, and a value set then is dropped.
            get => this.webView?.StartLoad;
            set
            {
                if (this.webView != null) this.webView.StartLoad = value;
            }
        }

        /// <inheritdoc />
        public Action EndLoad
        {
            get => this.webView?.EndLoad;
            set
            {
                if (this.webView != null) this.webView.EndLoad = value;
            }
        }

        /// <inheritdoc />
        public bool ValidateTapGesture
        {
            // Requires InitView to have set a CustomWebViewContainer as the native component.
            get => ((CustomWebViewContainer)NativeViewComponent).ValidateTapGesture;
            set => ((CustomWebViewContainer)NativeViewComponent).ValidateTapGesture = value;
        }

        /// <summary>
        /// Set by LoadUrl: true for addresses starting with "http", false for any other non-empty
        /// address.
        /// </summary>
        public bool InjectCordovaAfterLoad { get; private set; }
        #endregion

        #region View Lifecycle

        /// <inheritdoc />
        protected override void InitView()
        {
            base.InitView();

            ViewGroup.LayoutParams contentLayoutParams = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

            this.webView = new CdvView(IxvelioApplication.CurrentActivity, "");

            this.NativeViewComponent = new CustomWebViewContainer(IxvelioApplication.CurrentActivity, this.webView);

            // The web view fills the container.
            this.RootViewGroup?.AddView(this.webView.View, contentLayoutParams);

            // The helper gets a reference back to this view for its script and file operations.
            this.webViewCommon = new CoreWebViewCommon() { WebView = this };


            this.webViewCommon.SubscribeOnCloseRequestNotification();
            // The lambda reads OnCloseRequest each time it fires, so subscribers added later are
            // still notified.
            this.webViewCommon.OnCloseRequest += () => { this.OnCloseRequest?.Invoke(); };
            // Marks preparation complete for anything awaiting PrepareTask.
            this.PrepareTask.SetResult(true);

            // The fields are checked again after each await because Dispose can clear them while a
            // script or injection is running.
            this.webView.EndLoad += async () =>
            {
                if (this.webView == null) return;

                // The page address decides injection: local file pages already had their
                // references added by LoadUrl.
                string url = await this.webView.ExecuteScript("window.location.href");

                // Contains matches "http" anywhere in the address, so https pages are covered too.
                if (this.webViewCommon == null || !url.Contains("http")) return;

                // cordova_exec_1_0.js is injected before cordova.js.
                await this.webViewCommon.InjectFileContent("cordova_exec_1_0.js");

                if (this.webViewCommon == null) return;

                await this.webViewCommon.InjectFileContent("cordova.js");
            };
        }
        #endregion

        #region Custom Methods

        /// <inheritdoc />
        public Task ResetData()
        {
            // Without a view, this returns an already completed task.
            return this.webView?.ResetData() ?? Task.FromResult(0);
        }

        /// <inheritdoc />
        public void CleanLocalStorage()
        {
            // WebStorage.Instance is shared by the whole app, so this clears stored web data for
            // every web view, not just this one.
            WebStorage.Instance.DeleteAllData();
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        /// resources.
        /// </param>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            (this.webView?.View?.Parent as ViewGroup)?.RemoveView(this.webView.View);

            // Runs before the view is disposed, because it still passes an empty service map to
            // the view.
            this.DisposePlugins();
            this.webView?.Dispose();
            this.webView = null;

            this.webViewCommon?.Dispose();
            this.webViewCommon = null;
        }

        /// <summary>
        /// Disposes the plugins.
        /// </summary>
        public void DisposePlugins()
        {
            // Hands the view an empty service map, then empties the local list.
            this.webView?.RegisterServices(new Dictionary<string, ICDVPlugin>());
            this.Plugins?.Clear();
        }

        #endregion

        #region Interface Implementations

        #region ICoreWebView Implementations
        /// <summary>
        /// Occurs when [call close response].
        /// </summary>
        public event Action OnCloseRequest;

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload()
        {
            // Loading about:blank replaces the current page.
            this.webView?.LoadUrl("about:blank");
        }

        /// <summary>
        /// Registers the services.
        /// </summary>
        /// <param name="plugins">The plugins.</param>
        public void RegisterServices(Dictionary<string, ICDVPlugin> plugins)
        {
            // Plugins already in the list are skipped, so it stays free of duplicates across
            // calls; the whole dictionary, with its keys, is still forwarded to the view.
            foreach (var plugin in plugins.Values)
            {
                if (!this.Plugins.Contains(plugin))
                    this.Plugins.Add(plugin);
            }

            this.webView?.RegisterServices(plugins);
        }

        /// <summary>
        /// Resolves to true and has no other effect.
        /// </summary>
        [Obsolete]
        public Task<bool> InsertCordova(string uri)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns false for an empty uri or after Dispose; cordova_exec_1_0.js is added only if
        /// adding cordova.js succeeded.
        /// </summary>
        public async Task<bool> AddCordovaReference(string uri)
        {
            if (string.IsNullOrEmpty(uri) || this.webViewCommon == null) return false;
            // webViewCommon is checked again after the await because Dispose may have cleared it
            // meanwhile.
            if (!await this.webViewCommon.AddFileReferece("cordova.js", uri) || this.webViewCommon == null) return false;
            return await this.webViewCommon.AddFileReferece("cordova_exec_1_0.js", uri);
        }

        /// <inheritdoc />
        public async void LoadUrl(string url)
        {
            // An empty address unloads the page instead of loading anything.
            if (string.IsNullOrEmpty(url))
            {
                this.Unload();
                return;
            }

            this.InjectCordovaAfterLoad = false;

            // The prefix test is case-sensitive and also accepts https.
            if (url.StartsWith("http", StringComparison.InvariantCulture))
            {
                this.InjectCordovaAfterLoad = true;
            }
            else
            {
                url = url.Replace("file://", "");
                await this.AddCordovaReference(url);

                if (!url.StartsWith("/", StringComparison.InvariantCulture)) url = "/" + url;
                if (!url.StartsWith("file://", StringComparison.InvariantCulture)) url = "file://" + url;
            }

            // The cookie is set before loading, so the page's first request can carry it.
            this.InsertCookie(url, "iammobile", "true");
            this.webView?.LoadUrl(url);
            // Sets the same flag in localStorage through script.
            await this.ExecuteScript("localStorage.setItem('iammobile', 'true');");
        }

        /// <inheritdoc />

        public void LoadData(string html, string baseDirectory = null)
        {
            // A null baseDirectory makes InsertCookie return without setting a cookie.
            InsertCookie(baseDirectory, "iammobile", "true");
            this.webView?.LoadData(html, baseDirectory);
        }

        /// <summary>
        /// Insert a cookie in to a webview element
        /// </summary>
        /// <param name="url">The path to acess the webview</param>
        /// <param name="key">The key of cookie</param>
        /// <param name="value">The value of cookie</param>
        private void InsertCookie(string url, string key, string value)
        {
            // A relative or otherwise invalid address throws in the Uri constructor and ends up in
            // the catch below.
            if (string.IsNullOrEmpty(url)) return;

            try
            {
                var uri = new Uri(url);

                var webdomain = uri.IsFile ? "file://" : uri.Host;

                CookieManager.Instance.RemoveExpiredCookie();

                // If the domain's cookie string already contains "iammobile" anywhere, the cookie
                // is not written again.
                if (CookieManager.Instance.GetCookie(webdomain)?.Contains("iammobile") == true) return;
                
                // The expiry is 3650 days, about ten years, from now.
                var time = DateTime.Now + TimeSpan.FromDays(3650d);
                // The time part is fixed at midnight and labelled GMT, although the date comes
                // from local time.
                var expires = time.ToString("ddd, dd-MM-yyyy 00:00:00 'GMT'");
                CookieManager.Instance.SetCookie(webdomain, $"{key}={value};{expires};path=/");
                // Flush writes the cookie to persistent storage.
                CookieManager.Instance.Flush();
            }
            catch (Exception e)
            {
                // Errors are reported as system error messages and not rethrown, so loading
                // continues.
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
        }

        /// <inheritdoc />

        public Task<string> ExecuteScript(string script)
        {
            // After Dispose, this resolves to null without running the script.
            return this.webView == null ? Task.FromResult<string>(null) : this.webView?.ExecuteScript(script);
        }
        #endregion

        #endregion
    }
}
