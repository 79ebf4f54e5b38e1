/*
 * Hosts a learning player: a main web layer driven by a plugin, a paged area of content pages, and
 * an optional side-menu web layer with its own plugin and a dimming mask. The constructor wires
 * the tap gesture, the loading overlay and the message listener; Setup must run after Model is
 * set, and builds and loads the layers. Paging asks for one placeholder per index and fills it on
 * focus, choosing the layer from the activity the content-manager plugin describes. Plugin
 * callbacks and incoming messages slide the pages and the menu in and out, and the index history
 * drives backward navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Components;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Manager.ViewManager.Layers;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.ViewManager
{
    /// <summary>
    /// Registered for IoC as the ILayerMainContainer implementation; it also forwards rotation
    /// events to the focused page.
    /// </summary>
    [IxvelioModuleAttributeIoC(SpecificType = typeof(ILayerMainContainer))]
    public class LayerMainNavigationContainer : ILayerMainContainer, ISupportOrientation
    {
        public ICoreRect ContainerRect => View?.Rect;
        public IWebPlayerViewModel Model { get; set; }
        public ILayerContent MainContent { get; private set; }
        public ILayerContent SideMenu { get; private set; }
        public ICoreView ContentMask { get; private set; }
        public ICoreView View { get; private set; }
        /// <summary>
        /// The placeholder whose content is currently loaded; FocusContent unloads it when a
        /// different page gains focus.
        /// </summary>
        private ILayerContent currentController;
        private ILearningPlayerPlugin Plugin { get; set; }
        private ILearningPlayerPlugin SideMenuPlugin { get; set; }
        private IConfigManager ConfigManager { get; set; }
        private IDeviceInfo DeviceInfo { get; set; }
        private ILearningService LearningService { get; set; }
        private ILearningContentService LearningContentService { get; set; }
        public IRDPMessageInteraction MessageInteraction { get; set; }
        private IPageNavigation<ICoreViewController> Contents { get; set; }
        /// <summary>
        /// Focused page indices in focus order; FocusContent appends and LeaveContentNext pops from
        /// the end.
        /// </summary>
        private List<int> ContentHistory { get; set; } = new List<int>();
        private IViewService ViewService { get; set; }
        private IEditionService EditionService { get; set; }
        private ICoreTapGestureRecognizer TapGesture { get; set; }
        /// <summary>
        /// Page placeholders keyed by page index, filled by ViewFromIndex and emptied by
        /// Contents_DiscartView.
        /// </summary>
        private Dictionary<int, ICoreViewController> Controllers { get; set; } = new Dictionary<int, ICoreViewController>();
        /// <summary>
        /// The side-menu plugin is used as content manager only when a side menu exists and it
        /// reports ContentManager; otherwise the main plugin is used.
        /// </summary>
        private ILearningPlayerPlugin ContentManagerPlugin => SideMenu != null && SideMenuPlugin.ContentManager ? SideMenuPlugin : Plugin;
        private ReaderLoading ReaderLoading { get; set; }
        private string ComponentBackgroundColor { get; set; }

        #region Construct - Initialize


        /// <summary>
        /// Only stores the services and wires listeners; no layers exist until Setup runs.
        /// </summary>
        public LayerMainNavigationContainer(ICoreView container,
                                            IConfigManager configManager,
                                            IDeviceInfo deviceInfo,
                                            ILearningService learningService,
                                            ILearningContentService learningContentService,
                                            IRDPMessageInteraction messageInteraction,
                                            IViewService viewService,
                                            IEditionService editionService,
                                            ICoreTapGestureRecognizer tapGesture)
        {
            ConfigManager = configManager;
            DeviceInfo = deviceInfo;
            LearningService = learningService;
            LearningContentService = learningContentService;
            MessageInteraction = messageInteraction;
            ViewService = viewService;
            EditionService = editionService;
            TapGesture = tapGesture;
            // Single-tap recognizer; InsertMask attaches it to the mask, so tapping the dimmed
            // area routes to Handler.
            TapGesture.NumberOfTapsRequired = 1;
            TapGesture.Handler += Handler;
            ReaderLoading = new ReaderLoading();
            // View must be assigned before SetupLoading, which adds the loading overlay to it.
            View = container;
            SetupLoading();
            SetupListeners();
        }

        /// <summary>
        /// Tap on the mask always closes the side menu.
        /// </summary>
        private void Handler(ICoreGestureRecognizer gesture)
        {
            SideMenuShowOrHideContent(true);
        }


        /// <summary>
        /// Plugins are dropped and the message listener disposed first, so no callback or message
        /// reaches the layers while they are torn down; View goes last because the others were
        /// added to it.
        /// </summary>
        public void Dispose()
        {
            SideMenuPlugin = null;
            Plugin = null;

            RemoveListeners();

            SideMenu?.Dispose();
            SideMenu = null;

            ContentMask?.Dispose();
            ContentMask = null;

            TapGesture?.Dispose();
            TapGesture = null;

            foreach (var page in Controllers.Values)
            {
                page.Dispose();
            }

            // Cleared after disposing so no disposed placeholder can be returned again from
            // ViewFromIndex.
            Controllers.Clear();

            MainContent?.Dispose();
            MainContent = null;

            Contents?.Dispose();
            Contents = null;

            // Setting ReaderLoading to null also makes a pending MonitorContentLoad skip its
            // alert.
            ReaderLoading?.Dispose();
            ReaderLoading = null;

            View?.Dispose();
            View = null;
        }

        private void SetupLoading()
        {
            View.AddSubView(ReaderLoading.View);
            ReaderLoading.View.Rect = ReaderLoading.View.FullRect();
        }

        private void SetupListeners()
        {
            MessageInteraction.NewMessage += MessageInteraction_NewMessage;
            // Subscribe runs after the handler is attached, so a message arriving right away is
            // not missed.
            MessageInteraction.Subscribe();
        }

        private void RemoveListeners()
        {
            MessageInteraction?.Dispose();
            MessageInteraction = null;
        }


        /// <summary>
        /// Builds the layers once; the MainContent guard makes a second call return at once, and
        /// MainContent is assigned before the first await, so an overlapping call also returns.
        /// </summary>
        public async Task Setup()
        {
            if (MainContent != null)
            {
                return;
            }

            // Clears whatever activity is active before this player takes over.
            LearningService.UnregisterActivity(LearningService.ActiveActivity());

            Plugin = Mvx.IoCProvider.Resolve<ILearningPlayerPlugin>();

            var mainContent = Mvx.IoCProvider.Resolve<ILayerWebContent>();
            mainContent.Register(Plugin, "LearningPlayer");
            // Model must be set before Setup; its ContentManagerUrl is the main layer's address.
            mainContent.Url = Model.ContentManagerUrl;

            mainContent.View.SetBackgroundColor("#ffffff");

            MainContent = mainContent;

            Contents = Mvx.IoCProvider.Resolve<IPageNavigation<ICoreViewController>>();

            // Both layers start transparent and only become visible when ConfigUpdated runs.
            MainContent.View.Alpha = 0;
            Contents.View.Alpha = 0;

            View.Rect = View.FullRect();
            View.AddSubView(MainContent.View);
            View.AddSubView(Contents.View);

            MainContent.View.Rect = MainContent.View.FullRect();
            Contents.View.Name = "LearningPlayer";

            // Cached in a field because ViewFromIndex paints each new placeholder with the same
            // color.
            ComponentBackgroundColor = await ConfigManager.GetValue<string>(ConfigType.LearningEditionPlayerBackgroundComponentColor, true);
            Contents.View.SetBackgroundColor(ComponentBackgroundColor);

            View.SetBackgroundColor(ComponentBackgroundColor);

            // The side menu and mask exist only when a side-menu address is given; the mask is
            // inserted first, so the menu is added to View after it.
            if (!string.IsNullOrEmpty(Model.SideMenuUrl))
            {
                await InsertMask();
                await InsertSideMenu(Model.SideMenuUrl);
            }

            // Must follow the inserts: UpdateContentSize positions the mask and menu when SideMenu
            // is set, and SetupDelegates needs SideMenuPlugin to wire the menu callbacks.
            UpdateContentSize();
            SetupDelegates();

            // A missing side menu yields a null task, filtered out below because Task.WhenAll
            // rejects null elements.
            Task loadMain = MainContent?.Load();
            Task loadSideMenu = SideMenu?.Load();

            var tasks = new List<Task>();

            if (loadMain != null)
            {
                tasks.Add(loadMain);
            }

            if (loadSideMenu != null)
            {
                tasks.Add(loadSideMenu);
            }

            await Task.WhenAll(tasks);

            // The 30-second watchdog starts only after both loads have finished.
            MonitorContentLoad();
        }

        /// <summary>
        /// Fire-and-forget watchdog: after 30 seconds, a ReaderLoading still present means
        /// ConfigUpdated never ran, so the load-failure alert is shown; a null ReaderLoading (after
        /// ConfigUpdated or Dispose) shows nothing.
        /// </summary>
        private async void MonitorContentLoad()
        {
            await Task.Delay(TimeSpan.FromSeconds(30));
            if (ReaderLoading == null)
            {
                return;
            }
            ShowMessageLoadFail();
        }

        /// <summary>
        /// With no custom message, the text depends on reachability: the plain failure text with
        /// internet, the offline variant without; the positive button closes the player through
        /// Model.
        /// </summary>
        private void ShowMessageLoadFail(string customMessage = null)
        {
            var view = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            INetworkReachabilty network = Mvx.IoCProvider.Resolve<INetworkReachabilty>();

            if (string.IsNullOrEmpty(customMessage))
            {
                customMessage = network.HasInternet() ? UiMessages.LoadEditionFail : UiMessages.LoadEditionFailWithoutInternet;
            }

            view.Message = customMessage;
            view.Title = UiMessages.LoadEditionFailTitle;
            view.PositiveLabel = UiMessages.LoadEditionFailButtonBack;
            view.OptionListen = async (ICoreAlertView alert, AlertButtonResult button) =>
            {
                if (button == AlertButtonResult.Positive)
                {
                    Close();
                }
            };
            view.Show();
        }

        /// <summary>
        /// Starts the menu one container width to the left of View's frame, so it is off screen
        /// until opened; UpdateContentSize later replaces this frame.
        /// </summary>
        private Task InsertSideMenu(string url)
        {
            ICoreRect rect = View.Rect;
            rect.X -= rect.Width;

            SideMenuPlugin = Mvx.IoCProvider.Resolve<ILearningPlayerPlugin>();

            var layerWebContent = Mvx.IoCProvider.Resolve<ILayerWebContent>();
            // The menu gets its own plugin instance under the same registration name as the main
            // layer, so each layer's callbacks reach a separate plugin.
            layerWebContent.Register(SideMenuPlugin, "LearningPlayer");
            layerWebContent.View.Rect = rect;
            layerWebContent.Url = url;

            SideMenu = layerWebContent;

            View.AddSubView(SideMenu.View);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates the full-size overlay behind an open menu; it starts hidden and carries the tap
        /// gesture that closes the menu.
        /// </summary>
        private Task InsertMask()
        {
            ICoreRect rect = View.Rect;
            ContentMask = Mvx.IoCProvider.Resolve<ICoreView>();
            ContentMask.Rect = rect;
            ContentMask.SetBackgroundColor("#80000000");
            ContentMask.Hidden(true);

            ContentMask.AddGesture(TapGesture);

            View.AddSubView(ContentMask);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Plugin callbacks are assigned, replacing any earlier handler, while paging and size
        /// events are added with +=; the menu plugin is wired only when a side menu was inserted.
        /// </summary>
        private void SetupDelegates()
        {
            Plugin.ConfigUpdated = ConfigUpdated;
            Plugin.ShowOrHideContent = ShowOrHideContent;
            Plugin.RequestContent = RequestContent;

            Contents.ViewFromIndex += ViewFromIndex;
            Contents.WillUseView += Contents_WillUseView;
            Contents.DiscartView += Contents_DiscartView;
            Contents.FocusView += FocusContent;
            // Every size change of View reruns the layout, which also returns the menu to its
            // closed position and hides the mask.
            View.ListenSizeUpdate += UpdateContentSize;

            if (SideMenuPlugin == null)
            {
                return;
            }

            SideMenuPlugin.ConfigUpdated = ConfigUpdated;
            SideMenuPlugin.ShowOrHideContent = SideMenuShowOrHideContent;
            SideMenuPlugin.RequestContent = RequestContent;
            SideMenuPlugin.RequestAnimation = RequestAnimation;
        }

        /// <summary>
        /// Converts each requested value to device pixels in place before animating the side menu
        /// with duration 0.3.
        /// </summary>
        private void RequestAnimation(List<ICoreViewAnimation> coreViewAnimations)
        {
            foreach (ICoreViewAnimation cv in coreViewAnimations)
            {
                cv.FloatValue = DeviceInfo.AdjustDpi(cv.FloatValue);
            }

            SideMenu.View.ApplyAnimations(coreViewAnimations, 0.3f);
        }

        /// <summary>
        /// Continues when the main plugin is the content manager, when there is no menu plugin, or
        /// when the menu plugin is the content manager; e.g. with a menu where neither plugin
        /// reports ContentManager, the update is ignored.
        /// </summary>
        private void ConfigUpdated()
        {
            if (!((Plugin?.ContentManager ?? false) || SideMenuPlugin == null || (SideMenuPlugin?.ContentManager ?? false)))
            {
                return;
            }


            MainContent.View.Alpha = 1;
            Contents.View.Alpha = 1;

            // Page position and count come from whichever plugin ContentManagerPlugin picks, and
            // must be set before Contents.Initialize.
            Contents.CurrentIndex = ContentManagerPlugin.CurrentIndex;
            Contents.TotalIndex = ContentManagerPlugin.TotalIndex;

            UpdateContentSize();
            Contents.Initialize();

            // Disposing the overlay here is what tells MonitorContentLoad the load succeeded.
            ReaderLoading?.Dispose();
            ReaderLoading = null;
        }

        /// <summary>
        /// Toggles the pages: a top edge above the parent's bottom means they are showing, so they
        /// slide away; e.g. parent height 800 and Y 60 gives hidden, and Y 800 on the next call
        /// gives shown.
        /// </summary>
        private void ShowOrHideContent(ICoreRect rect)
        {
            ICoreRect containerRect = Contents.View.Rect;
            ICoreRect parentRect = View.Rect;

            ShowOrHideContent((containerRect.Y < parentRect.Height), rect);
        }

        /// <summary>
        /// Hiding moves the pages' top to the container height, below the visible area; showing
        /// moves it to the main plugin's top margin in device pixels.
        /// </summary>
        private void ShowOrHideContent(bool hidden, ICoreRect customRect = null)
        {
            ICoreRect rect = View.Rect;

            int topAnimation = hidden ? rect.Height : DeviceInfo.AdjustDpi(Plugin.MarginTop);
            Contents.View.ApplyAnimation(new CoreViewAnimation { FloatValue =  topAnimation, Type = CoreViewAnimationType.AxisY });
        }

        /// <summary>
        /// The width in a given rect, unless it is -1, overrides the plugin's width; the menu
        /// closes when that width is less than the menu view's current width, otherwise the rect or
        /// plugin frame is applied.
        /// </summary>
        private void SideMenuShowOrHideContent(ICoreRect rect)
        {
            ICoreRect sideRect = SideMenu.View.Rect;

            int widthMenu = SideMenuPlugin.Width;
            if (rect != null && rect.Width != -1)
            {
                widthMenu = rect.Width;
            }

            SideMenuShowOrHideContent((widthMenu < sideRect.Width), rect);
        }

        /// <summary>
        /// No-op without a side menu, so main-plugin requests are safe when none was inserted.
        /// </summary>
        private void SideMenuShowOrHideContent(bool hidden, ICoreRect customRect = null)
        {
            if (SideMenu == null)
            {
                return;
            }

            var animations = new List<ICoreViewAnimation>();

            // A custom rect animates only the components not set to -1, each converted to device
            // pixels; -1 leaves that component unchanged.
            if (customRect != null)
            {
                if (customRect.X != -1)
                {
                    animations.Add(new CoreViewAnimation()
                    {
                        FloatValue = DeviceInfo.AdjustDpi(customRect.X),
                        Type = CoreViewAnimationType.AxisX
                    });
                }

                if (customRect.Y != -1)
                {
                    animations.Add(new CoreViewAnimation()
                    {
                        FloatValue = DeviceInfo.AdjustDpi(customRect.Y),
                        Type = CoreViewAnimationType.AxisY
                    });
                }

                if (customRect.Width != -1)
                {
                    animations.Add(new CoreViewAnimation()
                    {
                        FloatValue = DeviceInfo.AdjustDpi(customRect.Width),
                        Type = CoreViewAnimationType.Width
                    });
                }

                if (customRect.Height != -1)
                {
                    animations.Add(new CoreViewAnimation()
                    {
                        FloatValue = DeviceInfo.AdjustDpi(customRect.Height),
                        Type = CoreViewAnimationType.Height
                    });
                }

                SideMenu.View.ApplyAnimations(animations);
            }
            else if (SideMenuPlugin != null)
            {
                int leftMargin = DeviceInfo.AdjustDpi(SideMenuPlugin.MarginLeft);
                var width = DeviceInfo.AdjustDpi(SideMenuPlugin.Width);

                // Closed, the menu's left edge is margin minus width (fully off screen); open, it
                // is the margin. For example, margin 0 and width 300 gives -300 or 0.
                int leftAnimationValue = hidden ? leftMargin - width : leftMargin;


                animations.Add(new CoreViewAnimation() { FloatValue = leftAnimationValue, Type = CoreViewAnimationType.AxisX });
                animations.Add(new CoreViewAnimation() { FloatValue = width, Type = CoreViewAnimationType.Width });

                SideMenu.View.ApplyAnimations(animations);
            }


            // When opening, the mask is unhidden at alpha 0 so it can fade in; when closing it
            // fades out and is hidden only in the completion callback, after the fade ends.
            if (!hidden)
            {
                ContentMask.Hidden(false);
                ContentMask.Alpha = 0;
            }

            ContentMask.ApplyAnimation(new CoreViewAnimation { FloatValue = hidden ? 0 : 1, Type = CoreViewAnimationType.Alpha },
                0.5f, 0, CoreTransition.EaseInOut, null,
                () =>
                {
                    if (hidden)
                    {
                        ContentMask.Hidden(true);
                    }
                });
        }

        private void RequestContent(int index)
        {
            RequestContent(index, false);
        }

        /// <summary>
        /// Moves paging to the index, slides the pages in and closes the menu; plugin requests are
        /// not animated, while message-driven ones are.
        /// </summary>
        private void RequestContent(int index, bool animated)
        {
            Contents.UpdateCurrentIndex(index, animated);
            ShowOrHideContent(false);
            SideMenuShowOrHideContent(true);
        }

        /// <summary>
        /// Pages sit right of the menu margin and below the top margin; e.g. container 1000x800,
        /// top 50, bottom 0, right 0, menu left 200 gives X 200, Y 50, width 800, height 750
        /// (values after AdjustDpi).
        /// </summary>
        private void UpdateContentSize()
        {
            int marginTop = DeviceInfo.AdjustDpi(Plugin.MarginTop);
            int marginBottom = DeviceInfo.AdjustDpi(Plugin.MarginBottom);
            int marginRight = DeviceInfo.AdjustDpi(Plugin.MarginRight);
            int marginLeft = 0;

            int sideTop = SideMenuPlugin != null ? DeviceInfo.AdjustDpi(SideMenuPlugin.MarginTop) : 0;
            int sideBottom = SideMenuPlugin != null ? DeviceInfo.AdjustDpi(SideMenuPlugin.MarginBottom) : 0;
            int sideLeft = SideMenuPlugin != null ? DeviceInfo.AdjustDpi(SideMenuPlugin.MarginLeft) : 0;
            int sideWidth = SideMenuPlugin != null ? DeviceInfo.AdjustDpi(SideMenuPlugin.Width) : 0;

            ICoreRect mainRect = View.Rect;

            mainRect.X = marginLeft + sideLeft;
            mainRect.Y = marginTop;

            mainRect.Height -= marginTop + marginBottom;
            mainRect.Width -= mainRect.X + marginRight;

            Contents.View.Rect = mainRect;

            if (SideMenu == null)
            {
                return;
            }

            // The mask covers exactly the page area and is reset hidden, matching the menu being
            // returned to closed below.
            ContentMask.Rect = mainRect;
            ContentMask.Hidden(true);


            // The menu is parked at its margin minus its width, i.e. closed; e.g. left 0 and width
            // 300 puts X at -300.
            ICoreRect sideRect = View.Rect;
            sideRect.X = sideLeft - sideWidth;
            sideRect.Y = sideTop;
            sideRect.Width = sideWidth;

            // A zero plugin width makes the menu as wide as the container and parks it one
            // container width to the left.
            if (sideWidth == 0)
            {
                sideRect.X = -View.Rect.Width;
                sideRect.Width = View.Rect.Width;
            }

            sideRect.Height -= (sideBottom + sideTop);
            SideMenu.View.Rect = sideRect;
        }

        /// <summary>
        /// Returns the cached placeholder for an index, or creates, sizes, colors and caches a new
        /// empty one; actual content is loaded later in FocusContent.
        /// </summary>
        private Task<ICoreViewController> ViewFromIndex(int index)
        {
            if (Controllers.ContainsKey(index))
            {
                return Task.FromResult(Controllers[index]);
            }

            var sub = new LayerEmptyContent();

            sub.View.Rect = View.Bounds();
            sub.View.SetBackgroundColor(ComponentBackgroundColor);
            Controllers.Add(index, sub);
            return Task.FromResult<ICoreViewController>(sub);
        }

        /// <summary>
        /// Accepts every view the paging proposes.
        /// </summary>
        private Task<bool> Contents_WillUseView(ICoreViewController arg1, int arg2)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reverse lookup by value: when the controller is not tracked, FirstOrDefault yields a
        /// pair with a null Value and false is returned; otherwise the entry is removed and a
        /// placeholder is unloaded and disposed.
        /// </summary>
        private bool Contents_DiscartView(ICoreViewController arg)
        {
            var controller = Controllers.FirstOrDefault((pair) => pair.Value == arg);

            if (controller.Value == null)
            {
                return false;
            }

            var empty = controller.Value as LayerEmptyContent;

            Controllers.Remove(controller.Key);
            empty?.Unload();
            empty?.Dispose();

            return true;
        }

        /// <summary>
        /// Rejects controllers that are untracked or not placeholders; refocusing the current
        /// placeholder returns true without reloading.
        /// </summary>
        private Task<bool> FocusContent(ICoreViewController container)
        {
            var controller = Controllers.FirstOrDefault((pair) => pair.Value == container);
            var emptyContainer = container as LayerEmptyContent;

            if (controller.Value == null || emptyContainer == null)
            {
                return Task.FromResult(false);
            }

            if(currentController != emptyContainer)
            {
                currentController?.Unload();
            }
            else
            {
                return Task.FromResult(true);
            }

            // Not awaited: loading continues in the background while the plugin is told the new
            // active index and the index is recorded.
            LoadContentInContainer(controller.Key, emptyContainer);
            currentController = emptyContainer;

            ContentManagerPlugin.ActiveContentIndex(controller.Key);

            ContentHistory.Add(controller.Key);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Asks the content-manager plugin for the page's description, builds a layer for it,
        /// registers the activity with the learning service, then mounts and loads the layer in the
        /// placeholder; nothing is mounted when no layer fits.
        /// </summary>
        private async void LoadContentInContainer(int contentIndex, LayerEmptyContent container)
        {
            WrapperLearningPlayerContent content = await ContentManagerPlugin.RequestContentInfo<WrapperLearningPlayerContent>(contentIndex);

            ILayerContent layer = await CorrectLayer(content);

            if (layer == null)
            {
                return;
            }

            IActivityModel activity = await content.Activity.Result();

            LearningService.RegisterActivity(activity);

            container.RegisterSubContent(layer);
            await container.Load();
        }

        /// <summary>
        /// Resolves a content uid to a page: activities of the active offer are flattened into a
        /// list and the match's position in that list is used as the page index; an unmatched uid
        /// shows an alert titled with the offer name.
        /// </summary>
        private async void ShowContentUid(string contentUid)
        {
            IOfferModel offer = LearningService.ActiveOffer();

            if (offer == null)
            {
                return;
            }

            var activities = new List<IActivityModel>();
            await LearningContentService.ExtractModels(new List<IOfferModel>() { offer }, null, null, activities);

            IActivityModel activity = await FindContent(activities, contentUid);

            if (activity == null)
            {
                ICoreAlertView view = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                view.Title = offer.OfferName;
                view.Message = UiMessages.ActivityNotFound;
                view.PositiveLabel = UiMessages.ActivityNotFoundPositiveOption;
                view.Show();
                return;
            }

            var index = activities.FindIndex(obj => obj.Id == activity.Id);

            RequestContent(index, true);
        }

        /// <summary>
        /// Matches the uid property exactly or as a suffix after a colon; e.g. stored uid
        /// "course:42" matches "42". Returns null when nothing matches.
        /// </summary>
        private Task<IActivityModel> FindContent(List<IActivityModel> activities, string contentUid)
        {
            return Task.FromResult(activities.FirstOrDefault((obj) =>
            {
                IDictionary<string, object> properties = obj.MapProperties;

                if (properties.ContainsKey("uid"))
                {
                    string uid = properties["uid"].ToString();
                    if (uid == contentUid || uid.EndsWith(":" + contentUid, StringComparison.InvariantCulture))
                    {
                        return true;
                    }
                }
                return false;
            }));
        }

        /// <summary>
        /// With no web address the layer is chosen by activity type; with one, a web layer first
        /// tries to render the activity and falls back to loading the address, so that branch
        /// always yields a layer.
        /// </summary>
        private async Task<ILayerContent> CorrectLayer(WrapperLearningPlayerContent content)
        {
            if (content == null)
            {
                return null;
            }

            IActivityModel activity = await content.Activity.Result();
            ILayerContent layerContent = null;

            if (string.IsNullOrEmpty(content.WebActivity.Url))
            {
                layerContent = await CorrectLayer(activity);
            }
            else
            {
                var webLayer = Mvx.IoCProvider.Resolve<ILayerWebContent>();

                webLayer.View.SetBackgroundColor("#ffffff");

                bool rendered = await webLayer.Render(activity);

                if (!rendered)
                {
                    webLayer.Url = content.WebActivity.Url;
                }

                layerContent = webLayer;
            }

            return layerContent;
        }

        /// <summary>
        /// Ixvelio content gets an Ixvelio layer, Website and AppCorrect a web layer, each only if
        /// rendering succeeds; a null model or any other type yields null.
        /// </summary>
        private async Task<ILayerContent> CorrectLayer(IActivityModel model)
        {
            ILayerContent layer = null;

            switch (model?.Type)
            {
                case ActivityType.IxvelioContent:

                    var ixvelio = Mvx.IoCProvider.Resolve<ILayerIxvelioContent>();

                    if (await ixvelio.Render(model))
                    {
                        layer = ixvelio;
                    }

                    break;

                case ActivityType.Website:
                case ActivityType.AppCorrect:

                    var webLayer = Mvx.IoCProvider.Resolve<ILayerWebContent>();

                    webLayer.View.SetBackgroundColor("#ffffff");

                    if (await webLayer.Render(model))
                    {
                        layer = webLayer;
                    }

                    break;
            }

            return layer;
        }

        /// <summary>
        /// Ignores any message that is not an IxvelioMessageInteraction; ShowContent passes its
        /// data as a uid string, which is null when the data is not a string.
        /// </summary>
        private void MessageInteraction_NewMessage(object obj)
        {
            if (!(obj is IxvelioMessageInteraction interaction))
            {
                return;
            }

            switch(interaction.Type)
            {
                case IXVELIOMessageType.ShowContent:
                    string contentUid = interaction?.Data as string;
                    ShowContentUid(contentUid);
                    break;
                // Needs a current and a previous entry; e.g. history [3,5,7] drops 7, takes 5,
                // removes it too because FocusContent appends each newly focused index, leaving
                // [3] before requesting 5.
                case IXVELIOMessageType.LeaveContentNext:
                    if (ContentHistory.Count < 2)
                    {
                        return;
                    }

                    ContentHistory.RemoveAt(ContentHistory.Count - 1);

                    var lastContent = ContentHistory.LastOrDefault();
                    ContentHistory.RemoveAt(ContentHistory.Count - 1);
                    RequestContent(lastContent, true);
                    break;
            }
        }

        /// <summary>
        /// Closing is delegated to the model; nothing happens while Model is null.
        /// </summary>
        public void Close()
        {
            Model?.Close();
        }

        /// <summary>
        /// Clears the learning service's active activity whichever layer is passed.
        /// </summary>
        public void Unload(ILayerContent layer)
        {
            LearningService.UnregisterActivity(LearningService.ActiveActivity());
        }

        /// <summary>
        /// Rotation events reach only the focused placeholder, and only when it supports
        /// orientation.
        /// </summary>
        public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
        {
            (currentController as ISupportOrientation)?.WillRotation(to, from);
        }

        public void DidRotation()
        {
            (currentController as ISupportOrientation)?.DidRotation();
        }
        #endregion
    }
}
