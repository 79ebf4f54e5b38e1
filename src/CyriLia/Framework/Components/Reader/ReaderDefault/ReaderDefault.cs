/*
 * Shows an edition's pages as a paged reader. Pages are split by orientation into groups, and the
 * groups for the current orientation become the indices of a page navigation component. The
 * navigation calls back through ViewFromIndex, WillUseView, FocusView and DiscartView to get,
 * fill, focus and recycle group views, which move between groupViews (in use) and reuseViews
 * (recycled). Setup must run first, since SetupDelegates and InitViewer read ReaderViewModel, and
 * Pages must be set before InitViewer. Orientation changes, margin and offset changes and
 * container resizes all go through UpdateNavigationPosition, which either reloads content or only
 * re-lays out the views. Incoming interaction messages move the navigation to an index, label or
 * page set id, and a thin bar at the top shows progress.
 */
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using CyriLia.Framework.Manager.Session;
using System.Threading.Tasks;
using CyriLia.Framework.ViewModels;
using System.Collections.Generic;
using System;
using System.Linq;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Components.Reader.ReaderDefault {
    [InstanceIoC(SpecificType = typeof(IIxvelioContentViewer))]
    public class ReaderDefault : IIxvelioContentViewer {
        static readonly ILog log = LogManager.GetLogger(typeof(ReaderDefault));
        /// <summary>
        /// Height of the progress bar before it is passed through DeviceInfo.AdjustDpi in
        /// CreateProgressReader.
        /// </summary>
        static readonly int ProgressHeight = 2;

        /// <summary>
        /// Backing field for Orientation, written only in UpdateNavigationPosition so that a new
        /// value is always paired with a reload.
        /// </summary>
        InterfaceOrientation internalOrientation;

        /// <summary>
        /// Points at the same list instance as portraitPages or landscapePages, as chosen by
        /// SetupCurrentContent, and stays null until then; each inner list is the set of pages
        /// shown at one navigation index.
        /// </summary>
        List<List<IPageModel>> currentPages;
        List<List<IPageModel>> landscapePages;
        List<List<IPageModel>> portraitPages;

        /// <summary>
        /// A group view is in exactly one of these sets at a time: ViewFromIndex moves it into
        /// groupViews and DiscartView moves it back into reuseViews.
        /// </summary>
        readonly HashSet<ReaderDefaultGroupView> groupViews;
        readonly HashSet<ReaderDefaultGroupView> reuseViews;

        ReaderDefaultGroupView currentGroupView;
        ICoreSize naturalSize;
        ICorePoint contentOffset;
        ICorePoint leftAndTopMargin;
        ICorePoint rightAndBottomMargin;

        IPageNavigation<ICoreViewController> PageNavigation { get; set; }
        ICoreView ProgressViewCurrent { get; set; }
        ICoreView MainView { get; set; }

        IEditionService EditionService { get; set; }
        IConfigManager ConfigManager { get; set; }
        IMvxMessenger Messenger { get; set; }
        IRDPMessageInteraction InteractionMessage { get; set; }
        IDeviceInfo DeviceInfo { get; set; }
        IIxvelioMessageUserInteraction MessageUserInteraction { get; set; }

        IGlobalInstances GlobalInstances { get; set; }
        SessionService SessionService { get; set; }

        /// <summary>
        /// Indica os paginas ativas, em foco.
        /// </summary>
        public List<IPageView> ActivePages => currentGroupView?.ActivePages;

        /// <summary>
        /// Null until Setup assigns ReaderViewModel, and SeparateContent does nothing while it is
        /// null.
        /// </summary>
        public IEditionModel Edition => ReaderViewModel?.Edition;

        IReaderViewModel ReaderViewModel { get; set; }

        /// <summary>
        /// Setting a new orientation passes it to UpdateNavigationPosition, which stores it and
        /// reloads the content, so content is reloaded only through the path in
        /// UpdateNavigationPosition.
        /// </summary>
        public InterfaceOrientation Orientation {
            get => internalOrientation;
            set {
                if (value == internalOrientation) {
                    return;
                }

                UpdateNavigationPosition(value);
            }
        }

        bool InterfaceOrientationInTransition { get; set; }

        public List<IPageModel> Pages { get; set; }

        /// <summary>
        /// Raises CurrentGroupViewUpdated on every assignment, including the null that DiscartView
        /// assigns when the focused view is recycled.
        /// </summary>
        ReaderDefaultGroupView CurrentGroupView {
            get => currentGroupView;
            set {
                currentGroupView = value;
                CurrentGroupViewUpdated?.Invoke(this);
            }
        }

        /// <summary>
        /// The private setter both re-lays out the views and notifies listeners. It is assigned by
        /// SetupReaderSize, and set to null by ReloadContent, which also fires the event.
        /// </summary>
        public ICoreSize NaturalSize {
            get => naturalSize;
            private set {
                naturalSize = value;
                UpdateNavigationPosition();
                NaturalSizeUpdated?.Invoke(this);
            }
        }

        /// <summary>
        /// Falls back to 1 when the current group view's View is not an ICoreScroll.
        /// </summary>
        public float ContentScale => (CurrentGroupView.View as ICoreScroll)?.ZoomScale ?? 1;

        /// <summary>
        /// The getter creates a zero point on first read and returns CorePoint.Copy of the stored
        /// point rather than the field itself. The setter ignores a value that Equals the current
        /// one and otherwise re-lays out.
        /// </summary>
        public ICorePoint ContentOffset {
            get {
                if (contentOffset == null) {
                    contentOffset = CorePoint.Zero();
                }
                return CorePoint.Copy(contentOffset);
            }
            set {
                if (Equals(contentOffset, value)) {
                    return;
                }
                contentOffset = value;
                UpdateNavigationPosition();
            }
        }

        /// <summary>
        /// Both margin setters store the point and re-run the layout. In AdjustNavigationView the
        /// left/top margin shifts and shrinks the main view, while RightAndBottomMargion only
        /// shrinks it.
        /// </summary>
        public ICorePoint LeftAndTopMargin {
            get => CorePoint.Copy(leftAndTopMargin);
            set {
                leftAndTopMargin = value;
                UpdateNavigationPosition();
            }
        }

        public ICorePoint RightAndBottomMargion {
            get => CorePoint.Copy(rightAndBottomMargin);
            set {
                rightAndBottomMargin = value;
                UpdateNavigationPosition();
            }
        }

        public event ReaderHandler CurrentGroupViewUpdated;
        public event ReaderHandler NaturalSizeUpdated;
        public bool Started { get; private set; }

        public ReaderDefault(IMvxMessenger messenger, IDeviceInfo deviceInfo, IEditionService editionService,
            IIxvelioMessageUserInteraction messageUser, IRDPMessageInteraction interactionMessage,
            IGlobalInstances globalInstances, IConfigManager configManager, SessionService sessionService) {

            // PageNavigation is taken from the IoC container only when a registration exists, and
            // the next lines use its View directly.
            if (Mvx.IoCProvider.CanResolve<IPageNavigation<ICoreViewController>>()) {
                PageNavigation = Mvx.IoCProvider.Resolve<IPageNavigation<ICoreViewController>>();
            }

            MainView = Mvx.IoCProvider.Resolve<ICoreView>();
            PageNavigation.View.Name = "ReaderDefault|PageContainer";
            PageNavigation.View.ClipsToBounds = false;

            InteractionMessage = interactionMessage;
            MessageUserInteraction = messageUser;
            Messenger = messenger;
            DeviceInfo = deviceInfo;
            EditionService = editionService;
            GlobalInstances = globalInstances;
            ConfigManager = configManager;
            SessionService = sessionService;

            landscapePages = new List<List<IPageModel>>();
            portraitPages = new List<List<IPageModel>>();

            groupViews = new HashSet<ReaderDefaultGroupView>();
            reuseViews = new HashSet<ReaderDefaultGroupView>();

            // If the device orientation differs from the stored one, this goes through
            // UpdateNavigationPosition to ReloadContent, which returns at once because Started is
            // still false, so in effect only the orientation is stored.
            Orientation = DeviceInfo.InterfaceOrientation;

            // Registers the reader under both interfaces through SetWeak, and Dispose removes both
            // entries.
            GlobalInstances.SetWeak<IReaderViewer>(this);
            GlobalInstances.SetWeak<IIxvelioContentViewer>(this);
        }

        /// <summary>
        /// async void, so callers return before the background color is read from config and
        /// applied; the view attachment and the delegate wiring happen synchronously before that
        /// await.
        /// </summary>
        public async void Setup(IReaderViewModel readerViewModel) {
            ReaderViewModel = readerViewModel;
            ReaderViewModel.View.AddSubView(MainView);
            MainView.Rect = MainView.FullRect();
            SetupDelegates();

            string colorHex = await ConfigManager.GetValue<string>(ConfigType.EDITION_READER_DEFAULT_BACKGROUND_COLOR);
            PageNavigation?.View?.SetBackgroundColor(colorHex);

        }

        /// <summary>
        /// Delegates are removed first so that no more messages reach the reader during teardown.
        /// Then the global registrations, the page cache, the navigation and every group view, both
        /// in use and recycled, are disposed.
        /// </summary>
        public void Dispose() {
            RemoveDelegates();

            ProgressViewCurrent?.Dispose();
            ProgressViewCurrent = null;

            GlobalInstances.Remove<IReaderViewer>();
            GlobalInstances.Remove<IIxvelioContentViewer>();

            Mvx.IoCProvider.Resolve<IPageUtilities>().CleanCache();
            PageNavigation?.Dispose();
            PageNavigation = null;

            // ToList is needed because HashSet has no ForEach.
            groupViews.ToList().ForEach(view => view.Dispose());
            groupViews.Clear();

            reuseViews.ToList().ForEach(view => view.Dispose());
            reuseViews.Clear();

            landscapePages.Clear();
            portraitPages.Clear();

            MainView?.Dispose();
            MainView = null;
        }

        /// <summary>
        /// The two message objects are disposed and nulled rather than unhooked handler by handler;
        /// only the container size listener is removed explicitly.
        /// </summary>
        void RemoveDelegates() {
            MessageUserInteraction?.Dispose();
            MessageUserInteraction = null;

            InteractionMessage?.Dispose();
            InteractionMessage = null;

            if (ReaderViewModel != null) {
                ReaderViewModel.View.ListenSizeUpdate -= ContainerUpdatedSize;
            }
        }

        /// <summary>
        /// Requires ReaderViewModel and both message objects to be set. The navigation callbacks
        /// are assigned, which replaces any earlier ones, while the swipe handlers are added to
        /// events.
        /// </summary>
        void SetupDelegates() {

            MessageUserInteraction.NewMessage += NewUserInteractionMessage;
            MessageUserInteraction.Subscribe();

            InteractionMessage.NewMessage += NewInteractionMessage;
            InteractionMessage.Subscribe();

            ReaderViewModel.View.ListenSizeUpdate += ContainerUpdatedSize;

            PageNavigation.ViewFromIndex = ViewFromIndex;
            PageNavigation.WillUseView = WillUseView;
            PageNavigation.DiscartView = DiscartView;
            PageNavigation.FocusView = FocusView;
            PageNavigation.FocusViewDescription = FocusViewDescription;
            PageNavigation.SwipteOutAtEnd += SwipteOutAtEnd;
            PageNavigation.SwipteOutAtStart += SwipteOutAtStart;
        }

        /// <summary>
        /// A swipe beyond the first index sends OpenOutMenuStart; the matching handler below sends
        /// OpenOutMenu for a swipe past the last index.
        /// </summary>
        void SwipteOutAtStart() {
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.OpenOutMenuStart, Edition).Send();
        }

        void SwipteOutAtEnd() {
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.OpenOutMenu, Edition).Send();
        }

        /// <summary>
        /// Data must be a non-empty string array. For example {"42","true"} with
        /// ReaderFindAndShowPageId calls ShowPageId(42, true), and {"Cover"} with OpenTargetPage
        /// calls ShowPageLabel("Cover"). Convert.ToInt32 and Convert.ToBoolean throw
        /// FormatException on text they cannot parse.
        /// </summary>
        void NewInteractionMessage(object o) {
            IRDPMessageInteraction message = o as IRDPMessageInteraction;
            string[] data = message?.Data as string[];
            if (data == null || data.Length == 0)
                return;

            // Data[0] is the PageSetId. The optional data[1] sets animation and defaults to false.
            // A page's hotspot asks for a page set by UserSelectedPage, for a page label by UserSelectedPageLabel.
            if (message.Type == IXVELIOMessageType.ReaderFindAndShowPageId || message.Type == IXVELIOMessageType.PageSetNavigation
                || message.Type == IXVELIOMessageType.UserSelectedPage) {
                int pageId = Convert.ToInt32(data[0]);
                bool animated = false;
                if (data.Length > 1)
                    animated = Convert.ToBoolean(data[1]);

                ShowPageId(pageId, animated);
            } else if (message.Type == IXVELIOMessageType.OpenTargetPage || message.Type == IXVELIOMessageType.UserSelectedPageLabel) {
                ShowPageLabel(data[0]);
            }
        }

        /// <summary>
        /// Next and previous move the current index by one with animation. OpenTargetPageIndex
        /// needs Data to be a boxed int, since the cast throws InvalidCastException otherwise.
        /// </summary>
        void NewUserInteractionMessage(object o) {
            if (!(o is IIxvelioMessageUserInteraction message)) {
                return;
            }

            if (message.Type == IxvelioMessageUserInteractionType.ShowNextPage) {
                PageNavigation.UpdateCurrentIndex(PageNavigation.CurrentIndex + 1, true);
            } else if (message.Type == IxvelioMessageUserInteractionType.ShowPreviousPage) {
                PageNavigation.UpdateCurrentIndex(PageNavigation.CurrentIndex - 1, true);
            } else if (message.Type == IxvelioMessageUserInteractionType.OpenTargetPageIndex) {
                int pageIndex = (int) message.Data;
                ShowPage(pageIndex, true);
            } else if (message.Type == IxvelioMessageUserInteractionType.OpenTargetPage) {
                string pageLabel = message.Data.ToString();
                ShowPageLabel(pageLabel);
            }
        }

        /// <summary>
        /// A container resize keeps the orientation, so UpdateNavigationPosition only re-lays out
        /// here.
        /// </summary>
        void ContainerUpdatedSize() {
            UpdateNavigationPosition();
        }

        /// <summary>
        /// Atualiza as propriedades da navegação com base nas propriedades do reader.
        /// E necessario calcular levando em consideração as margens.
        /// </summary>
        void UpdateNavigationPosition(InterfaceOrientation newOrientation = InterfaceOrientation.Undefined) {

            // Undefined means keep the current orientation. If Orientation is Portrait, passing
            // Landscape stores Landscape and reloads, while passing Undefined or Portrait only
            // calls AdjustNavigationView.
            if (newOrientation == InterfaceOrientation.Undefined) {
                newOrientation = Orientation;
            }

            if (newOrientation != Orientation) {
                // The field is written before ReloadContent because SetupCurrentContent reads
                // Orientation to pick the page list.
                internalOrientation = newOrientation;
                ReloadContent();
            } else {
                AdjustNavigationView();
            }
        }

        /// <summary>
        /// Does nothing until both the reader view and the navigation view exist. Example: reader
        /// rect (0,0,1024,768), left/top (10,20) and right/bottom (5,15) give a main view rect of
        /// (10,20,1009,733), and a navigation view of (0,0,1009,733) inside it.
        /// </summary>
        void AdjustNavigationView() {
            if (ReaderViewModel?.View == null || PageNavigation?.View == null) {
                return;
            }

            ICoreRect reader = ReaderViewModel.View.Rect;
            if (LeftAndTopMargin != null) {
                reader.X += LeftAndTopMargin.X;
                reader.Y += LeftAndTopMargin.Y;
                reader.Width -= LeftAndTopMargin.X;
                reader.Height -= LeftAndTopMargin.Y;
            }

            if (RightAndBottomMargion != null) {
                reader.Height -= RightAndBottomMargion.Y;
                reader.Width -= RightAndBottomMargion.X;
            }

            MainView.Rect = reader;
            PageNavigation.View.Rect = CoreRect.Make(0, 0, reader.Width, reader.Height);

            // The navigation view is added only on the first layout that finds it unparented; the
            // progress bar is then raised so it stays above the pages.
            if (PageNavigation.View.Parent != null) {
                return;
            }

            MainView.AddSubView(PageNavigation.View);
            ProgressViewCurrent?.BringToFront();
        }

        void OnIxvelioMessageReceived(IxvelioMessageInteraction ixvelioMessage) {
        }

        #region IIxvelioContentViewer

        public ICoreView View => MainView;

        public bool DisabledSlideMenu { get; set; }
        /// <summary>
        /// Runs only once per Started cycle. The steps are, in order: split the pages on a
        /// background task, pick the list for the current orientation, derive the natural size,
        /// then set the supported orientations.
        /// </summary>
        public async Task InitViewer() {
            if (Started) {
                log.Debug(@"Edição já iniciada, ignorando...");
                return;
            }

            log.Debug(@"Iniciando edição...");
            await SeparateContent();

            SetupCurrentContent();
            SetupReaderSize();

            // When the current orientation has no pages, Started stays false, so InitViewer can
            // run again later. ReloadContent ignores orientation changes until then.
            if (!UpdateOrientationSupported()) {
                log.Debug(@"Conteudo deve ser carregado em outra orientação");
                return;
            }

            log.Debug(@"Conteudo distribuido...");
            Started = true;

            ICoreView navigationView = PageNavigation?.View;
            if (navigationView == null) {
                return;
            }

            // Waits for the navigation view to be prepared before ReaderLoaded positions the
            // navigation on a page and initializes it.
            await navigationView.PrepareView;

            await ReaderLoaded();
        }


        #endregion

        /// <summary>
        /// async void and only active after a successful InitViewer. It reuses the lists already
        /// built by SeparateContent and rebuilds only the current selection and size. Setting
        /// NaturalSize to null re-lays out and fires NaturalSizeUpdated before the navigation is
        /// unloaded.
        /// </summary>
        async void ReloadContent() {
            if (!Started) {
                return;
            }

            Started = false;
            NaturalSize = null;

            PageNavigation?.Unload();

            SetupCurrentContent();
            SetupReaderSize();

            Started = true;

            await ReaderLoaded();
        }

        /// <summary>
        /// Focus events from group views that are not the current one are ignored. For the current
        /// one, visible pages are announced first, then the supported orientations are updated,
        /// then the page is recorded as read.
        /// </summary>
        async void ViewOnFocusListen(ReaderDefaultGroupView groupView, IPageView page, IPageModel model) {

            if (groupView != CurrentGroupView)
                return;

            IxvelioMessageInteraction.Create(IXVELIOMessageType.VisiblePages, model).Send();
            await UpdateSupportedOrientation(model);
            await EditionService.RegisterPageRead(model);
        }

        /// <summary>
        /// Example: the focused page has PageSetId 7 and Relationship 8, where set 7 is Portrait
        /// and set 8 is Landscape, so both orientations are allowed; if only Portrait pages match,
        /// just Portrait is allowed. Pages marked PortraitAndLandscape set neither flag, so sets
        /// made only of them also allow both. Other edition orientation values leave
        /// SupportedOrientations unchanged.
        /// </summary>
        async Task UpdateSupportedOrientation(IPageModel model) {
            if (model == null)
                return;

            IEditionModel editionModel = await model.Edition();

            // For editions in PortraitAndLandscape, the supported orientations follow the pages of the focused
            // page's set and its related set. Only one orientation is locked when every such page
            // is of that orientation.
            if (editionModel.Orientation == PublicationOrientation.PortraitAndLandscape) {
                List<IPageModel> pages = await PagesAvailable(pageModel =>
                    pageModel.PageSetId == model.PageSetId || pageModel.PageSetId == model.Relationship);
                // With no matching pages, the error is logged and the previous supported
                // orientations are kept.
                if (pages.Count == 0) {
                    log.ErrorFormat(@"Não foram encontradas páginas do pageset: {0}", model.PageSetId);
                    return;
                }

                bool supportPortrait = false;
                bool supportLandscape = false;
                pages.ForEach(pageModel => {
                    switch (pageModel.Orientation) {
                        case PublicationOrientation.Portrait:
                            supportPortrait = true;
                            break;
                        case PublicationOrientation.Landscape:
                            supportLandscape = true;
                            break;
                    }
                });

                InterfaceOrientation orientation;
                if (supportLandscape && !supportPortrait) {
                    orientation = InterfaceOrientation.Landscape;
                } else if (!supportLandscape && supportPortrait) {
                    orientation = InterfaceOrientation.Portrait;
                } else {
                    orientation = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;
                }

                ReaderViewModel.SupportedOrientations = orientation;

            } else if (editionModel.Orientation == PublicationOrientation.Landscape) {
                ReaderViewModel.SupportedOrientations = InterfaceOrientation.Landscape;
            } else if (editionModel.Orientation == PublicationOrientation.Portrait) {
                ReaderViewModel.SupportedOrientations = InterfaceOrientation.Portrait;
            }
        }

        /// <summary>
        /// Sets the supported orientations from which lists have groups and returns whether the
        /// current orientation has content. With both lists filled the result is always true. With
        /// only landscape pages, it is true only in Landscape. Otherwise, including when both lists
        /// are empty, Portrait is set and the result is true only in Portrait.
        /// </summary>
        public bool UpdateOrientationSupported() {
            bool reloadContent = false;

            if (landscapePages.Count > 0 && portraitPages.Count > 0) {

                ReaderViewModel.SupportedOrientations = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;
                reloadContent = true;
            } else if (landscapePages.Count > 0) {
                ReaderViewModel.SupportedOrientations = InterfaceOrientation.Landscape;
                reloadContent = Orientation == InterfaceOrientation.Landscape;
            } else {
                ReaderViewModel.SupportedOrientations = InterfaceOrientation.Portrait;
                reloadContent = Orientation == InterfaceOrientation.Portrait;
            }

            return reloadContent;
        }

        /// <summary>
        /// Divide pages por orientação (paisagem ou retrato).
        /// Cada orientação, é divida p partir da distribuição (sequencial ou agrupada).
        /// Exemplo landscapePages == paginas que devem ser apresentadas (distribuicao) na paisagem.
        /// Importante, uma página pode estar em 2 listas ao mesmo tempo se for suportada por ambas.
        /// </summary>
        Task SeparateContent() {
            // Runs on the thread pool and replaces the landscapePages and portraitPages fields
            // with new lists. Returns without touching them when Edition is null, and it reads
            // Pages without a null check.
            return Task.Run(() => {
                if (Edition == null) {
                    return;
                }

                List<IPageModel> listPortrait = new List<IPageModel>();
                List<IPageModel> listLandscape = new List<IPageModel>();
                PublicationOrientation orientation = Edition.Orientation;

                Pages.ForEach(page => {
                    bool supportLandscape = false;
                    bool supportPortrait = false;

                    // A page is added to an orientation's list only if both the page and the
                    // edition allow that orientation. A page marked PortraitAndLandscape can therefore appear in
                    // both lists.
                    switch (page.Orientation) {
                        case PublicationOrientation.PortraitAndLandscape:
                            supportPortrait = supportLandscape = true;
                            break;
                        case PublicationOrientation.Portrait:
                            supportPortrait = true;
                            break;
                        case PublicationOrientation.Landscape:
                            supportLandscape = true;
                            break;
                    }

                    // Example: in a Portrait edition a PortraitAndLandscape page goes only to the
                    // portrait list, and in a Landscape edition a Portrait page goes to neither
                    // list and is not shown.
                    if (supportPortrait) {
                        if (orientation == PublicationOrientation.Portrait ||
                            orientation == PublicationOrientation.PortraitAndLandscape) {
                            listPortrait.Add(page);
                        }
                    }

                    if (supportLandscape) {
                        if (orientation == PublicationOrientation.Landscape ||
                            orientation == PublicationOrientation.PortraitAndLandscape) {
                            listLandscape.Add(page);
                        }
                    }

                });

                // Each orientation has its own distribution setting. Any value other than Stacked
                // groups one page per index.
                landscapePages = Edition.LandscapeDistribution == PublicationSectionDistribution.Stacked
                    ? OrganizerPagesModeStacked(listLandscape)
                    : OrganizerPagesOnModeSequential(listLandscape);

                portraitPages = Edition.PortraitDistribution == PublicationSectionDistribution.Stacked
                    ? OrganizerPagesModeStacked(listPortrait)
                    : OrganizerPagesOnModeSequential(listPortrait);
            });
        }

        /// <summary>
        /// Groups runs of adjacent pages that share a SectionId, so sections [1,1,2,1] give
        /// [[p1,p2],[p3],[p4]], since only adjacency matters. The null check on lastList starts the
        /// first group even when its SectionId is 0. Empty input gives an empty list.
        /// </summary>
        List<List<IPageModel>> OrganizerPagesModeStacked(List<IPageModel> pages) {
            List<List<IPageModel>> list = new List<List<IPageModel>>();
            List<IPageModel> lastList = null;

            int lastSection = 0;

            pages.ForEach(page => {
                if (lastList == null || lastSection != page.SectionId) {
                    if (lastList != null) {
                        list.Add(lastList);
                    }

                    lastList = new List<IPageModel>();
                    lastSection = page.SectionId;
                }

                lastList?.Add(page);
            });

            // Adds the last open group; a group is only created together with its first page, so
            // it is never empty.
            if (lastList != null && lastList.Count > 0) {
                list.Add(lastList);
            }

            return list;
        }

        /// <summary>
        /// Each page becomes its own group, so navigation index i shows the i-th page.
        /// </summary>
        List<List<IPageModel>> OrganizerPagesOnModeSequential(List<IPageModel> pages) {
            List<List<IPageModel>> list = new List<List<IPageModel>>();
            pages.ForEach(page => {
                List<IPageModel> listPages = new List<IPageModel> {page};
                list.Add(listPages);
            });

            return list;
        }

        /// <summary>
        /// Searches all of Pages on a background task, not only the pages of the current
        /// orientation.
        /// </summary>
        Task<List<IPageModel>> PagesAvailable(Predicate<IPageModel> predicate) {
            return Task.Run(() => { return Pages.FindAll(predicate); });
        }

        /// <summary>
        /// Negative numbers are ignored but still returned, and no upper bound is checked here.
        /// </summary>
        public int ShowPage(int pageNumber, bool animated) {

            if (pageNumber >= 0) {
                PageNavigation.UpdateCurrentIndex(pageNumber, animated);
            }

            return pageNumber;
        }

        /// <summary>
        /// An unknown label shows a not-found alert; a known one moves to its group with animation.
        /// </summary>
        public void ShowPageLabel(string pageLabel) {

            int pageIndex = ListPageLabel(pageLabel);

            if (pageIndex == -1) {
                ICoreAlertView alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                alert.Title = UiMessages.NotFoundPageResultTitle;
                alert.Message = UiMessages.NotFoundPageResultMessage;
                alert.Show();
            } else {
                PageNavigation.UpdateCurrentIndex(pageIndex, true);
            }
        }

        /// <summary>
        /// In Landscape, the label is first looked up in the portrait groups. If it is found there,
        /// it is replaced by the label of the landscape page whose PageSetId equals that page's
        /// Relationship. Example: portrait label "5" with Relationship 12, and the landscape page
        /// 12 labelled "4-5", means "4-5" is searched. If no related landscape page exists, the
        /// original label is kept.
        /// </summary>
        internal int ListPageLabel(string pageLabel) {
            int pageIndex = -1;

            if (Orientation == InterfaceOrientation.Landscape) {
                for (int i = 0; i < portraitPages.Count; i++) {
                    IPageModel page = portraitPages[i].Find(obj => obj.PageLabel.Equals(pageLabel));
                    if (page != null) {
                        IPageModel landscape = FindPageSetId(landscapePages, page.Relationship);
                        if (landscape == null) {
                            break;
                        }

                        pageLabel = landscape.PageLabel;
                        break;
                    }
                }
            }

            // The negated All is an Any test, and the first group containing the label wins; -1
            // means no group has it.
            for (int i = 0; i < currentPages.Count; i++) {
                if (!currentPages[i].All(page => !page.PageLabel.Equals(pageLabel))) {
                    pageIndex = i;
                    break;
                }
            }

            return pageIndex;
        }

        /// <summary>
        /// Returns the first page in any group with the given PageSetId, or null.
        /// </summary>
        IPageModel FindPageSetId(List<List<IPageModel>> list, int pageSetId) {

            IPageModel page = null;
            foreach (var pages in list) {
                page = pages.Find(obj => obj.PageSetId == pageSetId);
                if (page != null) {
                    break;
                }
            }

            return page;
        }

        /// <summary>
        /// Procura pelo PageSetId.
        /// </summary>
        public int ShowPageId(int pageId, bool animated) {

            // Returns -1 without navigating when no group of the current orientation holds that
            // page set.
            int pageIndex = ListPageIndex(pageId);

            if (pageIndex >= 0) {
                PageNavigation.UpdateCurrentIndex(pageIndex, animated);
            }

            return pageIndex;
        }

        internal int ListPageIndex(int pageId) {
            int pageIndex = -1;

            // Same Any-style test as in ListPageLabel, but it matches PageSetId; the first
            // matching group index is returned.
            for (int i = 0; i < currentPages.Count; i++) {
                if (!currentPages[i].All(page => page.PageSetId != pageId)) {
                    pageIndex = i;
                    break;
                }
            }

            return pageIndex;
        }

        /// <summary>
        /// Picks the starting page in order of precedence: the last page read, replaced by a
        /// pending page set id from the URL config, replaced in turn by the session's requested
        /// page. It then initializes the navigation and the progress bar.
        /// </summary>
        async Task ReaderLoaded() {
            if (PageNavigation == null) {
                return;
            }

            PageNavigation.TotalIndex = currentPages.Count;
            IPageModel model = await Mvx.IoCProvider.Resolve<IEditionService>().LastPageRead(Edition);

            int pageSetByFragment = await Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<int>(ConfigType.TMP_GOTO_PAGESETID_BY_URL);
            // A value of 0 means no pending page set. After use the config is saved back as "0",
            // so the jump applies only once.
            if (pageSetByFragment != 0) {
                List<IPageModel> pages = await PagesAvailable(pageModel => pageModel.PageSetId == pageSetByFragment);
                model = pages.FirstOrDefault();
                
                // Cleaning
                await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.TMP_GOTO_PAGESETID_BY_URL, "0");
            }

            // The requested page is matched by section index, order and the shown orientation. The
            // request is cleared after use. When nothing matches, model becomes null and no
            // initial jump happens, even if a last read page existed.
            if (SessionService?.PageIndexRequested != null) {
                PublicationOrientation shownOrientation = PublicationOrientation.Portrait;
                if (Orientation == InterfaceOrientation.Landscape) {
                    shownOrientation = PublicationOrientation.Landscape;
                }
                IPageModel requestedPage = SessionService.PageIndexRequested;
                List<IPageModel> pages = await PagesAvailable(p => p.SectionIndex == requestedPage.SectionIndex && p.Order == requestedPage.Order && p.Orientation == shownOrientation);
                model = pages != null ? pages.FirstOrDefault() : null;

                SessionService.PageIndexRequested = null;
            }

            if (model != null) {
                int pageSetId = model.PageSetId;

                PublicationOrientation shownOrientation = PublicationOrientation.Portrait;
                if (Orientation == InterfaceOrientation.Landscape) {
                    shownOrientation = PublicationOrientation.Landscape;
                }

                // Example: in Landscape with a Portrait model, the related page set is shown
                // instead. A PortraitAndLandscape model never equals either shown value, so it
                // also uses its Relationship.
                if (model.Orientation != shownOrientation) {
                    pageSetId = model.Relationship;
                }
                ShowPageId(pageSetId, false);
            }

            // Initialize is awaited only when the navigation returns a task.
            Task task = PageNavigation?.Initialize();
            if (task != null) await task;

            UpdateProgressReader();
        }

        /// <summary>
        /// Creates the bar on first use. The width is the reader width times
        /// (CurrentIndex+1)/TotalIndex: a width of 1000 with 20 indices at index 4 gives 1000*5/20
        /// = 250.
        /// </summary>
        async void UpdateProgressReader() {
            if (ProgressViewCurrent == null) {
                await CreateProgressReader();
            }

            if (ProgressViewCurrent == null) {
                return;
            }

            if (ReaderViewModel?.View?.Rect == null || PageNavigation == null) {
                return;
            }

            int totalWidth = ReaderViewModel.View.Rect.Width;
            int total = PageNavigation.TotalIndex;
            int pageNumber = PageNavigation.CurrentIndex + 1;

            float width = totalWidth * (pageNumber / (float)total);

            ICoreRect progressRect = ProgressViewCurrent.Rect;
            progressRect.Width = (int) width;
            ProgressViewCurrent.Rect = progressRect;
        }

        /// <summary>
        /// While the config hides the bar, nothing is created, so each later UpdateProgressReader
        /// call reads the config again. A missing color falls back to "#ff0000".
        /// </summary>
        async Task CreateProgressReader() {
            bool hide = await ConfigManager.GetValue<bool>(ConfigType.EDITION_READER_PROGRESS_HIDE);
            if (View == null || ReaderViewModel?.View == null || hide)
                return;

            string colorHex = await ConfigManager.GetValue<string>(ConfigType.EDITION_READER_PROGRESS_COLOR);
            // MainView is checked again after the await because Dispose sets it to null.
            if (MainView == null)
                return;

            if (colorHex == null) {
                colorHex = "#ff0000";
            }

            ProgressViewCurrent?.RemoveFromSuperView();
            ProgressViewCurrent?.Dispose();

            ProgressViewCurrent = Mvx.IoCProvider.Resolve<ICoreView>();
            ProgressViewCurrent.SetBackgroundColor(colorHex);

            int leftMargin = LeftAndTopMargin != null ? LeftAndTopMargin.X : 0;
            int rightMargin = RightAndBottomMargion != null ? RightAndBottomMargion.X : 0;

            ICoreRect rect = ReaderViewModel.View.Bounds();
            // The starting width leaves out both horizontal margins, e.g. bounds 1024 with margins
            // 10 and 5 give 1009. The bar sits at the top-left of the main view.
            int width = rect.Width - leftMargin - rightMargin;

            rect.X = 0;
            rect.Y = 0;
            rect.Width = width;
            rect.Height = DeviceInfo.AdjustDpi(ProgressHeight);

            ProgressViewCurrent.Rect = rect;
            MainView.AddSubView(ProgressViewCurrent);
        }

        void SetupCurrentContent() {
            // Only Portrait selects portraitPages; every other value, such as Landscape or
            // Undefined, selects landscapePages.
            currentPages = Orientation == InterfaceOrientation.Portrait ? portraitPages : landscapePages;
        }

        /// <summary>
        /// The natural size is the frame size of the first page of the first group, and Max against
        /// zero keeps each side non-negative. A zero result, for example with no pages, leaves
        /// NaturalSize unchanged, so after ReloadContent it stays null.
        /// </summary>
        void SetupReaderSize() {
            ICoreSize size = CoreSize.Zero();
            IPageModel exemplar = currentPages?.FirstOrDefault()?.FirstOrDefault();
            if (exemplar != null) {
                CoreSize pageSize = new CoreSize(exemplar.Frame);
                size.Height = System.Math.Max(size.Height, pageSize.Height);
                size.Width = System.Math.Max(size.Width, pageSize.Width);
            }

            if (!CoreSize.Equal(CoreSize.Zero(), size)) {
                NaturalSize = size;
            }
        }


        #region IPageNavigationContent

        /// <summary>
        /// Controllers that are not group views are refused. A group view is unloaded, including
        /// its preview, and moved from the in-use set to the reuse set, and the current view is
        /// cleared if this was it.
        /// </summary>
        bool DiscartView(ICoreViewController controller) {
            if (!(controller is ReaderDefaultGroupView view)) {
                return false;
            }

            if (view == CurrentGroupView) {
                CurrentGroupView = null;
            }

            view.UnLoad();
            view.UnLoadPreview();

            groupViews.Remove(view);
            reuseViews.Add(view);

            return true;
        }

        /// <summary>
        /// Binds group i to the view by index, natural size and pages, then loads only its preview.
        /// It refuses the binding when i is past the end of currentPages or the content is not set
        /// up yet.
        /// </summary>
        Task<bool> WillUseView(ICoreViewController controller, int i) {
            if (!(controller is ReaderDefaultGroupView view) || currentPages == null || i >= currentPages.Count) {
                return Task.FromResult(false);
            }

            List<IPageModel> pages = currentPages[i];
            view.Index = i;
            view.Size = NaturalSize;
            view.Pages = pages;

            System.Console.WriteLine($"WillUseView: {view.Index}");

            view.LoadPreview();

            return Task.FromResult(true);
        }

        /// <summary>
        /// The index is not used here. Any recycled view is taken first; only a new view subscribes
        /// to FocusListen, and reused views keep the subscription they already have.
        /// </summary>
        Task<ICoreViewController> ViewFromIndex(int i) {
            ReaderDefaultGroupView item = null;
            if (reuseViews.Count > 0) {
                item = reuseViews.First();
                reuseViews.Remove(item);
            }

            if (item == null) {
                item = new ReaderDefaultGroupView();
                item.FocusListen += ViewOnFocusListen;
            }

            groupViews.Add(item);

            return Task.FromResult((ICoreViewController) item);
        }

        /// <summary>
        /// Refocusing the current view is a no-op. Otherwise the previous view is unloaded before
        /// the new one loads. PageAppear is sent at the last index and PreviousPageAppear at index
        /// 0, so with a single index only PageAppear is sent. Data is a deferred Select over
        /// ActivePages.
        /// </summary>
        Task<bool> FocusView(ICoreViewController controller) {
            if (!(controller is ReaderDefaultGroupView groupView)) {
                return Task.FromResult(false);
            }

            if (CurrentGroupView == groupView) {
                return Task.FromResult(true);
            }

            CurrentGroupView?.UnLoad();
            CurrentGroupView = groupView;

            CurrentGroupView.Load();

            if (PageNavigation.CurrentIndex == PageNavigation.TotalIndex - 1) {
                var ixvelioMessage = Mvx.IoCProvider.Resolve<IRDPMessageInteraction>();
                ixvelioMessage.Type = IXVELIOMessageType.PageAppear;
                ixvelioMessage.Data = ActivePages.Select(view => view.Model);
                ixvelioMessage.Send();
            } else if(PageNavigation.CurrentIndex == 0) {
                var ixvelioMessage = Mvx.IoCProvider.Resolve<IRDPMessageInteraction>();
                ixvelioMessage.Type = IXVELIOMessageType.PreviousPageAppear;
                ixvelioMessage.Data = ActivePages.Select(view => view.Model);
                ixvelioMessage.Send();
            }

            UpdateProgressReader();
            
            return Task.FromResult(true);
        }

        string FocusViewDescription() {
            return "";
        }

        #endregion
    }
}
