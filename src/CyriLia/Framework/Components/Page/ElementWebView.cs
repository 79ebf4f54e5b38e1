/*
 * Builds a web view element that loads either a zipped asset or a URL. InternalLoadContent starts
 * a new session token and registers the default plugins on the web view. It then loads from the
 * asset if ElementInfo is a WebViewAsset, otherwise from a WebView URL. Before each LoadUrl,
 * InsertCordova is awaited for the same path. Dispose sets the token to -1 and drops the view;
 * pending loads check both of these.
 */
namespace CyriLia.Framework.Components.Page
{
    using MvvmCross;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Components.ServicesBridge.Views;
    using CyriLia.Framework.IO;
    using CyriLia.Framework.Manager;
    using CyriLia.Framework.Manager.Assets;
    using CyriLia.Framework.Manager.BridgeServices;
    using CyriLia.Framework.Manager.RichPacks.SubElements;
    using CyriLia.Framework.Manager.WebviewPluginService;
    using CyriLia.Framework.Model;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    [InstanceIoC(SpecificType = typeof(IElementWebView))]
    public class ElementWebView : ElementBase, IElementWebView
    {
        public override ICoreView View
        {
            get { return this.webView; }
        }

        private ICoreWebView webView;

        /// <summary>
        /// Token of the current load. A retry continues only while it is unchanged, and it is -1
        /// after dispose.
        /// </summary>
        private int sessionId;

        private bool disposed;

        public override void CreateViews()
        {
            base.CreateViews();
            this.webView = this.CreateView<ICoreWebView>();
            this.webView.Name = "ElementWebView|WebView";
            this.webView.Rect = this.webView.FullRect();
        }

        public override void Dispose(bool disposing)
        {
            if (this.disposed || !disposing) return;
            this.disposed = true;
            // A load still in progress sees -1 or a null view and ends without touching the view.
            this.sessionId = -1;
            this.webView = null;
        }

        internal override async Task InternalLoadContent()
        {
            this.sessionId = DateTime.Now.GetHashCode();

            var infoUrl = this.ElementInfo as WebView;
            // The asset type takes precedence. If ElementInfo is neither type, plugins are
            // registered but nothing is loaded.
            var infoAsset = this.ElementInfo as iOS.Linked.Manager.RichPacks.SubElements.WebViewAsset;
            
            RegisterDefaultPlugins();

            if (infoAsset != null)
            {
                // With ConfigureAwait(false), the rest of the load may continue off the original
                // context.
                await this.LoadContentFromAsset(infoAsset).ConfigureAwait(false);
            }
            else if(infoUrl != null)
            {
                await this.LoadContentDefautl(infoUrl).ConfigureAwait(false);
            }
        }

        private async Task LoadContentDefautl(WebView info)
        {
            if (this.webView == null) return;
            await this.webView.InsertCordova(info.Url);
            this.webView?.LoadUrl(info.Url);
        }

        private async Task LoadContentFromAsset(iOS.Linked.Manager.RichPacks.SubElements.WebViewAsset infoAsset)
        {
            var assetService = Mvx.IoCProvider.Resolve<IAssetsService>();
            var assetZip = Mvx.IoCProvider.Resolve<IAssetTypeZip>();
            IAssetModel asset = await assetService.AssetByName(infoAsset.Asset);

            // Stops when no asset has that name or the element was disposed.
            if (asset == null || this.sessionId == -1) return;

            var opened = await assetZip.Prepare(asset);

            // When Prepare fails, this waits one second and calls itself again, as long as
            // sessionId did not change in between. So it repeats until Prepare succeeds, a new
            // load starts, or the element is disposed.
            if (!opened)
            {
                var lastSessionId = this.sessionId;

                await Task.Delay(TimeSpan.FromSeconds(1));
                if (lastSessionId == this.sessionId)
                {
                    await this.LoadContentFromAsset(infoAsset);
                }

                return;
            }

            var assetPath = await assetZip.ContentPath(asset);

            if (assetPath == null) return;

            var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
            // infoAsset.Url is taken relative to the prepared content path.
            var finalPath = fs.Path.Combine(assetPath, infoAsset.Url);

            if (this.webView != null)
            {
                await this.webView.InsertCordova(finalPath);
            }

            this.webView?.LoadUrl(finalPath);
        }

        /// <summary>
        /// Builds a name-to-plugin map and hands it, with this web view, to the plugin service. The
        /// keys "Learning" and "LearningPlugin" each get their own Resolve of ILearningPlugin.
        /// </summary>
        private void RegisterDefaultPlugins()
        {
            var learningPlugin = Mvx.IoCProvider.Resolve<ILearningPlugin>();
            var learningAliasPlugin = Mvx.IoCProvider.Resolve<ILearningPlugin>();
            var globalMsg = Mvx.IoCProvider.Resolve<IGlobalMessagePlugin>();
            var storagePlugin = Mvx.IoCProvider.Resolve<IStoragePlugin>();
            var shelfPlugin = Mvx.IoCProvider.Resolve<IShelfPlugin>();

            var pluginsDic = new Dictionary<String, CyriLia.Framework.Components.ServicesBridge.Plugins.ICDVPlugin> {
                { "Learning", learningAliasPlugin },
                { "LearningPlugin", learningPlugin },
                { "StoragePlugin", storagePlugin },
                { "ShelfPlugin", shelfPlugin},
                { "GlobalMessagePlugin", globalMsg}
            };


            Mvx.IoCProvider.Resolve<IWebviewPluginService>().RegisterServices(this.webView, pluginsDic);
        }
    }
}
