/*
 * Shows the view model's URL full screen in a web view inside a white container, and gives the
 * page a set of named bridge plugins. OnCreate builds the container, subscribes UpdateSize to its
 * size changes and sets it as the content view. It then starts LoadUrl, which registers the
 * plugins, waits for both views to be ready, sizes the web view and loads the page. UpdateSize
 * scales the web view so that a page of a given width fills the container's width. OnDestroy nulls
 * the web view field, and the awaited steps check that field so they stop once the activity is
 * gone.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.WebviewPluginService;
using CyriLia.Framework.Utilities;
using Plugin.InAppBilling;
using Android.Widget;
using Android.Webkit;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace CyriLia.Framework.Views
{
    [Activity(Label = "Link" , NoHistory = true, ScreenOrientation = ScreenOrientation.Behind, Theme = "@style/Theme.AppCompat.NoActionBar", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ExternalLinkView : IxvelioWithCordovaActivity<ExternalLinkViewModel>
    {
        private ICoreWebView webView;
        private ICoreView container;
        private IModalPlugin modalPlugin;
        protected override void OnCreate(Bundle bundle)
        {
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            this.webView = Mvx.IoCProvider.Resolve<ICoreWebView>();
            this.container = Mvx.IoCProvider.Resolve<ICoreView>();


            this.container.SetBackgroundColor("#ffffff");

            // Each container size change reruns UpdateSize. This keeps the scale right across
            // rotations, because ConfigurationChanges keeps the activity alive on orientation and
            // screen-size changes.
            this.container.ListenSizeUpdate += new NewSizeHandler(UpdateSize);
            this.container.AddSubView(this.webView);
            // The web view starts at the container's full size. UpdateSize may later replace this
            // with a scaled frame.
            webView.Rect = webView.FullRect();

            var view = this.container.NativeView<ViewGroup>();

            SetContentView(view);

            LoadUrl();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.webView?.Dispose();
            this.webView = null;
        }
        private async void LoadUrl()
        {
            string url = ViewModel.Url;

            this.modalPlugin = Mvx.IoCProvider.Resolve<IModalPlugin>();
            // Closing the modal from the page closes the view model, which ends this activity.
            this.modalPlugin.CloseModal += ViewModel.Close;
            // Each plugin is registered with the web view under its key, so these strings must
            // match the names the page uses.
            var bridgeServices = new Dictionary<String, ICDVPlugin>
            {
                { "ModalPlugin", this.modalPlugin },
                { "ShelfPlugin", Mvx.IoCProvider.Resolve<IShelfPlugin>() },
                { "PaywallPlugin", Mvx.IoCProvider.Resolve<IPaywallPlugin>() },
                { "StoragePlugin",Mvx.IoCProvider.Resolve<IStoragePlugin>() },
                { "LearningPlugin",Mvx.IoCProvider.Resolve<ILearningPlugin>() },
                { "GlobalMessagePlugin",Mvx.IoCProvider.Resolve<IGlobalMessagePlugin>() },
                { "UtilPlugin", Mvx.IoCProvider.Resolve<IUtilPlugin>() },
                { "EditionPlugin", Mvx.IoCProvider.Resolve<IEditionPlugin>() },
                { "ApplicationPlugin", Mvx.IoCProvider.Resolve<IApplicationPlugin>() },
                { "CustomListPlugin", Mvx.IoCProvider.Resolve<ICustomListsPlugin>() },
            };

            Mvx.IoCProvider.Resolve<IWebviewPluginService>().RegisterServices(this.webView, bridgeServices,true);

            await this.container.PrepareView;
            // OnDestroy may have run during the await. A null web view means the activity is gone,
            // so loading stops.
            if (this.webView == null)
            {
                return;
            }
            await this.webView.PrepareView;
            if (this.webView == null)
            {
                return;
            }
            // Sizing happens before LoadUrl so the page first lays out at its final scale.
            UpdateSize();
            this.webView.LoadUrl(url);
        }

        private async void UpdateSize()
        {
            // Returns at once unless the view model asks for page-based width. It also returns if
            // either view is already gone.
            if (!await ViewModel.PageBasedWidth() || this.webView == null || this.container == null)
            {
                return;
            }

            var deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();

            var pageWidth = await ViewModel.PageWidth();
            if (this.webView == null)
            {
                return;
            }
            // With no page width from the view model, the container width is used, so the scale
            // starts near 1 before AdjustDpi. Example: a container 1080 wide and an adjusted page
            // width of 1440 give a scale of 0.75 and an inverse of about 1.33.
            var pageWidthPx = pageWidth ?? this.container.Rect.Width;
            pageWidthPx = deviceInfo.AdjustDpi(pageWidthPx);

            var scale = (container.Rect.Width / (float)pageWidthPx);

            this.webView.Scale = 1f;//use in android for construction size with full size content
            this.webView.Scale = scale;
            // The inverse is read back from webView.Scale, so it matches the value the web view
            // actually holds.
            var inverseScale = 1 / webView.Scale;

            var frame = container.Rect;

            // The container frame is scaled by the inverse. Once the web view applies its own
            // scale, it covers the container.
            frame.ApplyScale(inverseScale);
            webView.Rect = frame;
        }

    }
}
