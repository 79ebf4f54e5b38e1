/*
 * Builds a slide-in side menu over the reader view: a full-size hidden container holding a tinted
 * shadow and a menu container that carries a web view. Setup creates each of these only while it
 * is still null, adds a single-tap gesture to the reader view, subscribes to messenger events and
 * reads two config flags. It then starts LoadWebView, which picks a menu template and a set of
 * plugins from the edition's content type. Taps and OpenMenu or CloseMenu messages go to
 * ToggleMenu, which slides the menu along X and fades the shadow. Dispose removes the gesture and
 * releases every view.
 */
namespace CyriLia.Framework.Components.Reader
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Android.Graphics.Drawables;
    using Android.Widget;
    using Config;
    using Framework;
    using Framework.Components.Generic;
    using Framework.Components.Gestures;
    using Framework.Components.Primitive;
    using Framework.Components.ServicesBridge.Plugins;
    using Framework.Manager;
    using Framework.Manager.BridgeServices;
    using Framework.Manager.Template;
    using Framework.Manager.WebviewPluginService;
    using Framework.Model;
    using Framework.Notification;
    using Framework.Utilities;
    using Framework.Utilities.Enum;
    using Framework.ViewModels;
    using MvvmCross;

    /// <summary>
    /// The instance is registered for IReaderControlsTop.
    /// </summary>
    [InstanceIoC]
    public class ReaderControlsTop : IReaderControlsTop
    {
        #region Constant
        /// <summary>
        /// The menu width in density-independent units; Setup converts it to pixels with AdjustDpi.
        /// </summary>
        const int MenuWidth = 260;
        #endregion

        #region Attributes

        private IRDPMessageInteraction Messenger;

        //! reader view model
        private IReaderViewModel ReaderViewModel { get; set; }

        //! embedded javascript web view
        private ICoreWebView WebView { get; set; }

        //! container view
        private ICoreView Container { get; set; }

        //! tap gesture
        private ICoreTapGestureRecognizer TapGesture { get; set; }

        //! menu container
        private ICoreView MenuContainer { get; set; }

        //! shadow overlay behind the menu
        private ICoreImageView MenuShadow;
        
        //! avoid open menu by taps on content
        private bool CanOpenMenu = true;

        //! avoid close menu by taps on content
        private bool CanCloseMenu = true;

        //! configmanager
        private IConfigManager ConfigManager { get; set; }

        #endregion

        #region Constructors
        //! ReaderControlsTop constructor
        public ReaderControlsTop()
        {
            // The messenger delivers no messages until Setup adds the handler and calls Subscribe.
            this.Messenger = new IxvelioMessageInteraction();
            this.ConfigManager = Mvx.IoCProvider.Resolve<IConfigManager>();

        }

        #endregion

        #region public MWthods


        public void Dispose()
        {
            // The gesture is removed before ReaderViewModel is cleared, because RemoveGesture
            // needs the view model's View to detach it.
            this.RemoveGesture();
            this.ReaderViewModel = null;
            this.WebView?.Dispose();
            this.WebView = null;
            this.Container?.Dispose();
            this.Container = null;
            this.TapGesture?.Dispose();
            this.TapGesture = null;
            this.MenuContainer?.Dispose();
            this.MenuContainer = null;
            this.Messenger?.UnSubscribe();
            this.MenuShadow?.Dispose();
            this.MenuShadow = null;
        }

        //! create tap gesture
        private ICoreTapGestureRecognizer CreateGesture()
        {
            // A single tap is enough to trigger Handler.
            var gesture = Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
            gesture.Name = "Tap-Menu";
            gesture.NumberOfTapsRequired = 1;
            return gesture;
        }

        //! load menu webview
        private async void LoadWebView()
        {
            ITemplateService templateService = Mvx.IoCProvider.Resolve<ITemplateService>();
            var localPath = (string)null;
            var newLearningPlugin = Mvx.IoCProvider.Resolve<ILearningPlugin>();
            var learningPlugin = Mvx.IoCProvider.Resolve<ILearningPlugin>();
            var globalMessage = Mvx.IoCProvider.Resolve<IGlobalMessagePlugin>();
            // The two learning plugins are resolved separately and registered under the names
            // Learning and LearningPlugin.
            var servicesDict = new Dictionary<string, ICDVPlugin>
            {
                {
                    "Learning",
                    learningPlugin
                },
                {
                    "LearningPlugin",
                    newLearningPlugin
                },
                {
                    "StoragePlugin",
                    Mvx.IoCProvider.Resolve<IStoragePlugin>()
                },
                {
                    "ShelfPlugin",
                    Mvx.IoCProvider.Resolve<IShelfPlugin>()
                },
                {
                    "GlobalMessagePlugin",
                    globalMessage
                }
            };
            // Html menus always add the Reader plugin. Epub menus add EpubPlugin only when a
            // template path exists. Any other content type, or a null view model, leaves localPath
            // null, and the method returns.
            switch (this.ReaderViewModel?.Edition?.ContentType)
            {
                case ContentType.Html:
                    localPath = await templateService.MenuLocalPath();
                    servicesDict.Add("Reader", Mvx.IoCProvider.Resolve<IReaderPlugin>());
                    break;
                case ContentType.Epub:
                    localPath = await templateService.MenuEpubLocalPath();
                    if (!string.IsNullOrEmpty(localPath))
                    {
                        servicesDict.Add("EpubPlugin", Mvx.IoCProvider.Resolve<IEpubPlugin>());
                    }
                    break;
            }

            // Returning here also covers the case where Dispose has already cleared the web view
            // while a template path was awaited.
            if (string.IsNullOrEmpty(localPath) || this.WebView == null)
            {
                return;
            }
            // Cordova is inserted and the plugins registered before the page loads, so the page
            // can reach them once it is running.
            await this.WebView.InsertCordova(localPath);
            Mvx.IoCProvider.Resolve<IWebviewPluginService>().RegisterServices(this.WebView, servicesDict, true);
            this.WebView?.LoadUrl(localPath);
        }

        #endregion
        #region IReaderControlsInterface

        //! setup
        public async Task Setup(IReaderViewModel readerViewModel)
        {
            this.ReaderViewModel = readerViewModel;

            // Setup needs the view model to also be a core view controller with a view; otherwise
            // it returns after storing the view model and builds nothing.
            var coreViewController = this.ReaderViewModel as ICoreViewController;

            if (coreViewController?.View == null)
                return;
            if (this.Container == null)
            {
                this.Container = Mvx.IoCProvider.Resolve<ICoreView>();
                this.Container.Name = "ControlUp-Container";
                coreViewController.View.AddSubView(this.Container);
                this.Container.Rect = this.Container.FullRect();
                this.Container.UserInteraction = true;
                // The container covers the whole reader view but starts hidden, so it blocks no
                // touches until ToggleMenu shows it.
                this.Container.Hidden(true);
                
            }
            if (this.MenuShadow == null)
            {
                this.MenuShadow = Mvx.IoCProvider.Resolve<ICoreImageView>();
                this.Container?.AddSubView(this.MenuShadow);
                this.MenuShadow.SetBackgroundColor("#222233");
                // The shadow starts at an alpha of 0.1; ToggleMenu animates it to 0.33 when
                // showing and to 0 when hiding.
                this.MenuShadow.Alpha = 0.1f;
                this.MenuShadow.Rect = this.MenuShadow.FullRect();


            }
            if (this.MenuContainer == null)
            {
                this.MenuContainer = Mvx.IoCProvider.Resolve<ICoreView>();
                this.MenuContainer.Name = "ControlUp-Container";
                this.Container?.AddSubView(this.MenuContainer);
            }
            // The tap gesture goes on the reader's own view rather than on the container, so taps
            // on the content reach Handler even while the container is hidden.
            if (this.TapGesture == null)
            {
                this.TapGesture = this.CreateGesture();
                this.TapGesture.Handler += this.Handler;
                coreViewController.View.AddGesture(this.TapGesture);
            }
            if (this.WebView == null)
            {
                // The pixel width is used both for the menu container and for the web view inside
                // it.
                var menuWidthPx = Mvx.IoCProvider.Resolve<IDeviceInfo>().AdjustDpi(MenuWidth);
                this.WebView = Mvx.IoCProvider.Resolve<ICoreWebView>();
                this.WebView.Name = "ControlUp-WebView";
                this.MenuContainer?.AddSubView(this.WebView);
                if (this.MenuContainer != null)
                {
                    var menuRect = this.MenuContainer.FullHeight();
                    menuRect.Width = menuWidthPx;
                    // The container is shifted left by the menu width, off its full-height rect.
                    // Handler reads X equal to 0 as open.
                    menuRect.X -= menuRect.Width;
                    menuRect.Y = 0;
                    this.MenuContainer.Rect = menuRect;
                }

                if(this.WebView!=null)
                {
                    var rect = Mvx.IoCProvider.Resolve<ICoreRect>();
                    rect = WebView.FullHeight();
                    rect.Width = menuWidthPx;
                    rect.Y = 0;
                    this.WebView.Rect = rect;
                }
            }
            this.Messenger.NewMessage += this.NewMessage;
            this.Messenger.Subscribe();
            // can open menu
            var value = await this.ConfigManager.GetConfig(ConfigType.GesturesMenuTapForbidden);
            // Each flag changes only when the config entry exists, and it defaults to true. A
            // forbidden value of true turns the matching flag to false.
            if (value != null)
                this.CanOpenMenu = !value.ValueAsBool;
            // can close menu
            value = await this.ConfigManager.GetConfig(ConfigType.GesturesContentTapForbidden);
            if (value != null)
                this.CanCloseMenu = !value.ValueAsBool;
            // LoadWebView is not awaited, so Setup can finish before the menu page loads.
            this.LoadWebView();
        }

        //! new message
        private void NewMessage(object obj)
        {
            // Any message other than CloseMenu or OpenMenu is ignored.
            var message = obj as IRDPMessageInteraction;
            if (message.Type == IXVELIOMessageType.CloseMenu)
            {
                this.ToggleMenu(false);
            }
            else if (message.Type == IXVELIOMessageType.OpenMenu)
            {
                this.ToggleMenu(true);
            }
        }

        //! remove tap gesture
        private void RemoveGesture()
        {
            if (this.TapGesture == null || this.ReaderViewModel?.View == null)
                return;
            this.ReaderViewModel.View.RemoveGesture(this.TapGesture);
        }

        //! handler
        private void Handler(ICoreGestureRecognizer gesture)
        {
            // An X of exactly 0 counts as open; any other X counts as closed.
            var opened = this.MenuContainer.Rect.X == 0;
            if (opened && this.CanCloseMenu)
                this.ToggleMenu(true);

            else if (!opened && this.CanOpenMenu)
                this.ToggleMenu(false);
        }

        //! toggle menu to show/hide
        private async void ToggleMenu(bool hide)
        {
            // Every toggle waits 250 ms. The views are checked after the wait because Dispose may
            // have cleared them meanwhile.
            await Task.Delay(250);
            if (this.ReaderViewModel == null || this.MenuContainer == null || this.Container == null || this.MenuShadow == null)
            {
                return;
            }
            // A reader with the slide menu disabled ignores every toggle, whether it comes from a
            // tap or a message.
            if (this.ReaderViewModel.Reader.DisabledSlideMenu)
            {
                return;
            }
            var frame = this.MenuContainer.Rect;
            var newFrame = this.MenuContainer.FullHeight();
            var point = Mvx.IoCProvider.Resolve<ICorePoint>();
            newFrame.Width = frame.Width;
            if (hide)
            {
                // Hiding moves the menu to minus its own width, for example -780 px for a
                // 780-px-wide menu. Showing moves it to X 0.
                newFrame.X = frame.Width * -1;
                point.X -= MenuWidth;
            }
            else
            {
                point.X += MenuWidth;
                newFrame.X = 0;
            }
            // The container is shown before the animation so the slide can be seen. On hide, the
            // second callback blurs the focused element in the web view and hides the container
            // again.
            this.Container.Hidden(false);
            this.MenuShadow.ApplyAnimation(new CoreViewAnimation { FloatValue = hide ? 0 : 0.33f, Type = CoreViewAnimationType.Alpha });
            this.MenuContainer.ApplyAnimation(new CoreViewAnimation { FloatValue = newFrame.X, Type = CoreViewAnimationType.AxisX }, 0.3f, 0, CoreTransition.EaseOut, () =>
            {
                if (!hide)
                {
                    this.Container?.Hidden(false);
                }
            }, () =>
            {
                if (hide)
                {
                    this.WebView?.ExecuteScript("document.activeElement.blur()");
                    this.Container?.Hidden(true);
                }
            });
        }
        #endregion

    }
}
