/*
 * Runs the reading screen for one edition. It checks access, loads or downloads the edition when
 * it cannot be shown as it is, prepares the watermark and assets, and then builds the viewer with
 * its top and bottom controls. Control runs from StartReader to ProcessEdition, which calls
 * ShowEdition directly or goes through LoadEdition first. ShowEdition ends in AllAssetsLoaded,
 * which creates the viewer. The constructor wires message, logout and connectivity handlers and
 * Dispose removes them, while a waiting screen covers the work until the viewer is initialized.
 */
namespace CyriLia.Framework.ViewModels
{
    using MvvmCross;
    using CyriLia.Framework.Authentication;
    using CyriLia.Framework.Components.LaserPointer;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Components.Reader;
    using CyriLia.Framework.Config;
    using CyriLia.Framework.IO;
    using CyriLia.Framework.Log;
    using CyriLia.Framework.Manager.Assets;
    using CyriLia.Framework.Manager.Content;
    using CyriLia.Framework.Manager.Edition;
    using CyriLia.Framework.Manager.Epub;
    using CyriLia.Framework.Manager.Purchase;
    using CyriLia.Framework.Manager.RichPacks;
    using CyriLia.Framework.Manager.Watermark;
    using CyriLia.Framework.Model;
    using CyriLia.Framework.ViewModels.Arguments;
    using CyriLia.Framework.Extensions;
    using UiMessages = IXVELIOMenuStandard.SharedUtilities.UiMessages;
    using CyriLia.Framework.Net;
    using CyriLia.Framework.Notification;
    using CyriLia.Framework.Repository;
    using CyriLia.Framework.Utilities;
    using CyriLia.Framework.Utilities.Enum;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Opened through navigation with ReaderViewArguments, which Initialize copies into public
    /// fields before StartReader reads them.
    /// </summary>
    public class ReaderViewModel
        : IxvelioViewModel<ReaderViewArguments>, IReaderViewModel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReaderViewModel));
        /// <summary>
        /// Each service below is resolved from the MvvmCross container the first time its property
        /// is read, then cached in the backing field for later reads.
        /// </summary>
        private IAuthService _authService;
        private IAuthService AuthService
        {
            get { return _authService ?? (_authService = Mvx.IoCProvider.Resolve<IAuthService>()); }
        }

        private IEditionService _editionService;
        private IEditionService EditionService
        {
            get { return _editionService ?? (_editionService = Mvx.IoCProvider.Resolve<IEditionService>()); }
        }

        private IEpubService _epubService;
        private IEpubService EpubService
        {
            get { return _epubService ?? (_epubService = Mvx.IoCProvider.Resolve<IEpubService>()); }
        }

        private IWatermarkService _watermarkService;
        private IWatermarkService WatermarkService
        {
            get { return _watermarkService ?? (_watermarkService = Mvx.IoCProvider.Resolve<IWatermarkService>()); }
        }


        private IPurchaseService _purchaseService;
        private IPurchaseService PurchaseService
        {
            get { return _purchaseService ?? (_purchaseService = Mvx.IoCProvider.Resolve<IPurchaseService>()); }
        }


        private IContentAccessService _contentAccess;
        private IContentAccessService ContentAccess
        {
            get { return _contentAccess ?? (_contentAccess = Mvx.IoCProvider.Resolve<IContentAccessService>()); }
        }

        private IConfigManager _configManager;
        private IConfigManager ConfigManager
        {
            get { return _configManager ?? (_configManager = Mvx.IoCProvider.Resolve<IConfigManager>()); }
        }

        private INetworkReachabilty _networkReachability;
        private INetworkReachabilty NetworkReachability
        {
            get { return _networkReachability ?? (_networkReachability = Mvx.IoCProvider.Resolve<INetworkReachabilty>()); }
        }

        private IAssetsService _assetService;
        private IAssetsService AssetService
        {
            get { return _assetService ?? (_assetService = Mvx.IoCProvider.Resolve<IAssetsService>()); }
        }

        private ICacheFileNameBuilder _cacheFile;
        private ICacheFileNameBuilder CacheFile
        {
            get { return _cacheFile ?? (_cacheFile = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>()); }
        }

        public ICoreView View
        {
            get;
            set;
        }

        public ICoreView MainContainer
        {
            get;
            set;
        }

        public IEditionModel Edition
        {
            get;
            set;
        }

        public IReaderViewer Reader
        {
            get;
            set;
        }

        public IReaderControlsBottom ReaderControlsBottom
        {
            get;
            set;
        }

        public IReaderControlsTop ReaderControlsTop
        {
            get;
            set;
        }

        /// <summary>
        /// Allows one holder at a time, so the read and set of connectivityThrottle run as one step
        /// when connectivity events arrive close together.
        /// </summary>
        private readonly SemaphoreSlim connectivityTypeSemaphore = new SemaphoreSlim(1);
        private ReaderLoading loading;
        /// <summary>
        /// Filled by StartReader from the keep-downloaded config and read by Close. It stays false
        /// when that config is absent.
        /// </summary>
        private bool _deleteOnClose;

        /// <summary>
        /// Zero means no edition id was given; StartReader then reports an error unless Edition was
        /// already set.
        /// </summary>
        public int EditionId;
        public bool DownloadOnDemand;
        public bool SkipDownloadEdition;
        /// <summary>
        /// Bookmarks of the sections to show. Null or empty shows every page.
        /// </summary>
        public List<string> FilterSections;

        private InterfaceOrientation supportedOrientations;
        public Action<InterfaceOrientation> SupportedOrientationsUpdated;
        private bool DisableSlideMenu;

        /// <summary>
        /// The setter also pushes the value to IDeviceInfo, so the device and this model hold the
        /// same orientations.
        /// </summary>
        public InterfaceOrientation SupportedOrientations
        {
            get { return supportedOrientations; }
            set
            {
                supportedOrientations = value;
                Mvx.IoCProvider.Resolve<IDeviceInfo>().OrientationSupported = value;
            }
        }

        private IxvelioMessageInteraction StandardMessages { get; set; }
        private IxvelioMessageUserInteraction UserInteractionMessages { get; set; }

        /// <summary>
        /// Reading AuthService and NetworkReachability here resolves and caches those two services
        /// at construction, before any other use.
        /// </summary>
        public ReaderViewModel()
            : base()
        {
            UserInteractionMessages = new IxvelioMessageUserInteraction();
            UserInteractionMessages.NewMessage += NewIxvelioMessage;
            UserInteractionMessages.Subscribe();

            StandardMessages = new IxvelioMessageInteraction();
            StandardMessages.NewMessage += NewStandardMessage;
            StandardMessages.Subscribe();

            AuthService.AuthenticationLogout += AuthServiceOnAuthenticationLogout;

            NetworkReachability.ConnectivityTypeChanged += NetworkReachability_ConnectivityTypeChanged;
        }



        /// <summary>
        /// Closes without sending CloseEdition. The laser pointer is still turned off, and the
        /// edition is deleted from disk when configured.
        /// </summary>
        private void AuthServiceOnAuthenticationLogout()
        {
            Close(false);
        }

        private bool connectivityThrottle;
        /// <summary>
        /// Shows nothing while the current connection allows downloads. Otherwise it shows a
        /// Wi-Fi-lost alert at most once every ten minutes. Example: events at minute 0 and minute
        /// 3 on cellular with Wi-Fi-only set give one alert, because the second event finds the
        /// flag set; an event at minute 11 alerts again.
        /// </summary>
        private async void NetworkReachability_ConnectivityTypeChanged()
        {
            var canDownload = await CanDownloadWithCurrentConnectionType();
            if (canDownload)
                return;

            await connectivityTypeSemaphore.WaitAsync();
            if (connectivityThrottle)
            {
                connectivityTypeSemaphore.Release();
                return;
            }

            connectivityThrottle = true;
            // Released before the alert and the ten-minute delay, so other events are not held on
            // the semaphore and simply see the flag.
            connectivityTypeSemaphore.Release();

            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alert.Title = UiMessages.WiFiConnectionLostTitle;
            alert.Message = UiMessages.WiFiConnectionLostMessage;
            alert.PositiveLabel = UiMessages.WiFiConnectionLostOption;
            alert.Show();

            await Task.Delay(TimeSpan.FromMinutes(10));
            connectivityThrottle = false;
        }

        /// <summary>
        /// Steps run in order: send CloseEdition if asked, turn off the laser pointer, close
        /// through the base overload, then remove the edition from disk when _deleteOnClose is set.
        /// </summary>
        public void Close(bool withNotification = true)
        {
            if (withNotification)
            {
                IxvelioMessageUserInteraction.Send(IxvelioMessageUserInteractionType.CloseEdition, Edition);
            }
            LaserPointerService.ChangeStatus(false);
            Close(this);
            if (_deleteOnClose)
            {
                EditionService.RemoveFromDisk(Edition);
            }
        }

        /// <summary>
        /// Handlers are detached before the message objects are disposed and nulled. Then the
        /// viewer, controls and waiting screen are released, and Edition is cleared.
        /// </summary>
        public void Dispose()
        {
            UserInteractionMessages.NewMessage -= NewIxvelioMessage;
            UserInteractionMessages.UnSubscribe();

            StandardMessages.NewMessage -= NewStandardMessage;
            StandardMessages.UnSubscribe();

            UserInteractionMessages?.Dispose();
            UserInteractionMessages = null;

            StandardMessages?.Dispose();
            StandardMessages = null;

            AuthService.AuthenticationLogout -= AuthServiceOnAuthenticationLogout;
            NetworkReachability.ConnectivityTypeChanged -= NetworkReachability_ConnectivityTypeChanged;
            UnloadReader();

            Edition = null;
        }

        /// <summary>
        /// Copies the navigation arguments. SkipDownloadEdition is not taken from them and only
        /// Reload sets it.
        /// </summary>
        public override Task Initialize()
        {
            EditionId = this.Argument.EditionId;
            DownloadOnDemand = this.Argument.DownloadOnDemand;
            FilterSections = this.Argument.FilterSections;
            return base.Initialize();
        }

        /// <summary>
        /// Acts only on CancelEditionDownload messages whose edition has the same Id as the open
        /// one. It calls the base Close directly, so no notification, laser pointer change or disk
        /// removal takes place.
        /// </summary>
        private void NewIxvelioMessage(object newMessage)
        {
            var message = newMessage as IxvelioMessageUserInteraction;
            var edition = (newMessage is IxvelioMessageUserInteraction ? message.Data : null) as IEditionModel;
            if (message == null || message.Type != IxvelioMessageUserInteractionType.CancelEditionDownload)
                return;
            if (edition != null && edition.Id == Edition.Id)
                Close(this);
        }

        /// <summary>
        /// An expired session closes without a notification, the same way as a logout.
        /// </summary>
        private void NewStandardMessage(object newMessage)
        {
            var message = newMessage as IxvelioMessageInteraction;
            if (newMessage is IxvelioMessageInteraction && message.Type == IXVELIOMessageType.SESSION_EXPIRED)
            {
                Close(false);
            }
            // The menu's back-to-shelf and close-reader requests close the reader as the user does.
            else if (message?.Type == IXVELIOMessageType.BackToShelf || message?.Type == IXVELIOMessageType.CloseReader)
            {
                Close();
            }
        }

        /// <summary>
        /// Every reference is set to null after disposal. This lets StartReader pass its Reader
        /// guard again and CreateReaderView resolve fresh controls.
        /// </summary>
        public void UnloadReader()
        {
            AssetService.Unload();

            Reader?.Dispose();
            Reader = null;

            ReaderControlsBottom?.Dispose();
            ReaderControlsBottom = null;

            ReaderControlsTop?.Dispose();
            ReaderControlsTop = null;

            loading?.Dispose();
            loading = null;
        }

        /// <summary>
        /// A failed PrepareView is only logged and startup continues. A non-null Reader means the
        /// reader is already running, so the call returns at once.
        /// </summary>
        public async Task StartReader()
        {
            if (!await View.PrepareView)
            {
                log.Debug("Falha ao inicializar view container");
            }
            if (Reader != null)
            {
                log.Debug("Reader já inicializado.");
                return;
            }

            ShowWaitingScreen();

            // Problems are appended into one string and logged together. Example: EditionId 0 with
            // no View logs both messages in one line.
            var error = "";
            if (Edition == null)
                if (EditionId == 0)
                    error = "Edição não definida.";
                else
                    Edition = await EditionService.GetOrCreateEdition(EditionId);

            if (View == null)
                error += "Container não definido.";

            if (!string.IsNullOrEmpty(error))
            {
                log.Error(error);
                return;
            }

            // Keeping downloaded editions turned off means the edition is removed from disk on
            // close. With the config set to true, _deleteOnClose becomes false.
            var keepDownloadedConfig = await ConfigManager.GetConfig(ConfigType.reader_keep_downloaded_edition);
            if (keepDownloadedConfig != null)
            {
                _deleteOnClose = !keepDownloadedConfig.ValueAsBool;
            }

            await ProcessEdition();

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.OpennedEdition, Edition).Send();
        }

        /// <summary>
        /// Unloads the viewer and controls, then runs StartReader again. Because Edition is still
        /// set, GetOrCreateEdition is not called.
        /// </summary>
        public async void Reload()
        {
            var edition = Edition;
            UnloadReader();
            Edition = edition;
            SkipDownloadEdition = true;
            await StartReader();
        }

        /// <summary>
        /// Access is checked against the server first. After that, each content type decides
        /// whether the edition can be shown as it is or must go through LoadEdition. Content types
        /// not listed go straight to ShowEdition.
        /// </summary>
        private async Task ProcessEdition()
        {
            var accessOk = await ContentAccess.CanUse(Edition, verifyOnServer: true);
            if (!accessOk)
            {
                ShowMessageLoadFail(UiMessages.LoadEditionFailNotAuthorized);
                return;
            }

            switch (Edition.ContentType)
            {
                case ContentType.Epub:
                    // For Epub content a null stream means the edition is not available locally,
                    // so it is loaded before being shown.
                    var editionRead = await EpubService.EpubStream(Edition);
                    if (editionRead == null)
                    {
                        LoadEdition();
                        return;
                    }
                    break;

                case ContentType.Pdf:
                case ContentType.Ixvelio:
                    {
                        // The edition is loaded whenever no reading permission is recorded.
                        // ShowEdition records that permission after a successful display.
                        var downloadAccess = await ContentAccess.DownloadAccess(Edition);
                        var readingPermission = await EditionService.HasReadingPermission(Edition);
                        if (!downloadAccess.IsValid() && !readingPermission || !readingPermission)
                        {
                            LoadEdition();
                            return;
                        }
                    }
                    break;
            }

            // ShowEdition and VerifyStructureVersion are async void, so the structure check starts
            // while the edition is still being shown.
            ShowEdition();
            VerifyStructureVersion();
        }

        /// <summary>
        /// Asks the user only when the service reports a remote update. A positive answer tears
        /// down the viewer and reloads through LoadEdition, which skips the access check in
        /// ProcessEdition.
        /// </summary>
        private async void VerifyStructureVersion()
        {
            var updated = await EditionService.EditionWasRemoteUpdated(Edition);
            if (!updated)
                return;

            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alert.Title = UiMessages.EditionStructureUpdatedTitle;
            alert.Message = UiMessages.EditionStructureUpdatedMessage;
            alert.PositiveLabel = UiMessages.EditionStructureUpdatedOptionPositive;
            alert.NegativeLabel = UiMessages.EditionStructureUpdatedOptionNegative;
            alert.OptionListen += (ICoreAlertView view, AlertButtonResult button) =>
            {
                if (button != AlertButtonResult.Positive)
                    return;
                UnloadReader();
                ShowWaitingScreen();
                LoadEdition();
            };
            alert.Show();
        }

        /// <summary>
        /// Needs both a valid multisession token and a connection that allows downloads. Otherwise
        /// it shows an alert whose single answer closes the reader.
        /// </summary>
        private async void LoadEdition()
        {
            var validMultisession = await AuthService.ValidMultisessionToken();
            var connectivity = await CanDownloadWithCurrentConnectionType();
            if (!validMultisession || !connectivity)
            {
                var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();

                // The Wi-Fi texts are the default. An invalid token replaces them and also logs
                // the user out before the alert is shown.
                alert.Message = UiMessages.ConnectedWithoutWiFiMessage;
                alert.Title = UiMessages.ConnectedWithoutWiFiTitle;
                alert.NegativeLabel = UiMessages.ConnectedWithoutWiFiOption;

                if (!validMultisession)
                {
                    alert.Title = UiMessages.UserTokenChangedTitle;
                    alert.Message = UiMessages.UserTokenChangedMessage;
                    alert.NegativeLabel = UiMessages.UserTokenChangedConfirm;
                    await AuthService.Logout();
                }

                alert.OptionListen = (ICoreAlertView view, AlertButtonResult selected) =>
                {
                    Close(this);
                };
                alert.Show();

                return;
            }

            var editionLoaded = await EditionService.LoadEdition(Edition);
            // PrepareContent gets the loaded edition even when it is null, and then returns false,
            // so both failures lead to the same message.
            var editionPrepared = await PrepareContent(editionLoaded);
            if (editionLoaded == null || !editionPrepared)
            {
                ShowMessageLoadFail();
                return;
            }

            // The loaded edition replaces the current one, and its download time is saved before
            // it is shown.
            Edition = editionLoaded;
            Edition.DownloadDate = DateTime.Now;
            await Edition.Update();

            ShowEdition();
        }

        /// <summary>
        /// Downloads are allowed when the Wi-Fi-only setting is off or the device is on Wi-Fi. The
        /// setting counts as true when it is absent. Example: setting absent on cellular gives
        /// false.
        /// </summary>
        private async Task<bool> CanDownloadWithCurrentConnectionType()
        {
            var onlyWifi = await ConfigManager.GetValue<bool>(ConfigType.DOWNLOAD_ONLY_WIFI, true);
            return !onlyWifi || NetworkReachability.IsOnWiFiConnection();
        }

        /// <summary>
        /// A null edition counts as not prepared. Content types not listed pass as prepared.
        /// </summary>
        private async Task<bool> PrepareContent(IEditionModel edition)
        {
            if (edition == null)
                return false;

            var prepareOk = true;
            // Only Epub content needs preparation through the epub service; Pdf and Ixvelio content is
            // ready as loaded.
            switch (edition.ContentType)
            {
                case ContentType.Pdf:
                case ContentType.Ixvelio:
                    break;

                case ContentType.Epub:
                    prepareOk = await EpubService.Initialize(edition);
                    break;
            }
            return prepareOk;
        }

        /// <summary>
        /// A custom message wins. Without one, the text depends on whether there is internet. Retry
        /// runs ProcessEdition again, access check included, and cancel closes the reader.
        /// </summary>
        private void ShowMessageLoadFail(string customMessage = null)
        {
            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            var network = Mvx.IoCProvider.Resolve<INetworkReachabilty>();

            if (String.IsNullOrEmpty(customMessage))
            {
                customMessage = network.HasInternet() ? UiMessages.LoadEditionFail : UiMessages.LoadEditionFailWithoutInternet;
            }

            alert.Message = customMessage;
            alert.Title = UiMessages.LoadEditionFailTitle;
            alert.PositiveLabel = UiMessages.LoadEditionFailButtonReDownloadTitle;
            alert.NegativeLabel = UiMessages.LoadEditionFailButtonCancel;
            alert.OptionListen = async (view, selected) =>
            {
                if (selected == AlertButtonResult.Positive)
                {
                    await ProcessEdition();
                }
                else
                {
                    Close(this);
                }
            };
            alert.Show();
        }

        /// <summary>
        /// The watermark must be prepared before anything is shown. The reading permission is then
        /// recorded, which lets later openings of Pdf and Ixvelio editions skip LoadEdition.
        /// </summary>
        private async void ShowEdition()
        {
            var prepared = await WatermarkService.Prepare(Edition);
            if (!prepared)
            {
                ShowMessageLoadFail();
                return;
            }

            if (Edition == null)
            {
                ShowMessageLoadFail();
                return;
            }

            await EditionService.AddReadingPermission(Edition);

            var editionPages = await Edition.Pages();

            // An edition with no pages waits for the asset service's LoadComplete callback before
            // the viewer is built. Example: an edition with 12 pages builds the viewer at once
            // while its assets still load.
            if (editionPages.Count == 0)
                AssetService.LoadComplete = AllAssetsLoaded;
            else
                AllAssetsLoaded();

            await AssetService.Load(Edition);
        }

        /// <summary>
        /// CreateReaderView is async void and is not awaited, so READER_OPENED is sent and the
        /// cache file is resolved while the viewer is still being set up.
        /// </summary>
        private async void AllAssetsLoaded()
        {
            CreateReaderView();
            NotifyOpeningEdition();
            await CacheFile.Resolve(Edition, true);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Filters pages by FilterSections, resolves the viewer that fits the content type, sets up
        /// the bottom controls, viewer and top controls in that order, and initializes the viewer.
        /// After a one-second pause it fades out the waiting screen.
        /// </summary>
        private async void CreateReaderView()
        {
            var pages = await Edition.Pages();

            if (FilterSections?.Count > 0)
            {
                var sections = await Edition.Sections(PublicationOrientation.Undefined, pages);
                pages = await Filter(sections, FilterSections);
            }

            if (ReaderControlsBottom == null && Mvx.IoCProvider.CanResolve<IReaderControlsBottom>())
            {
                ReaderControlsBottom = Mvx.IoCProvider.Resolve<IReaderControlsBottom>();
            }

            switch (Edition.ContentType)
            {
                case ContentType.Pdf:
                case ContentType.Ixvelio:
                    {
                        // An existing Reader is reused. Only the Pdf and Ixvelio viewer receives
                        // the page list.
                        Reader = Reader ?? Mvx.IoCProvider.Resolve<IIxvelioContentViewer>();

                        if (Reader is IIxvelioContentViewer viewer)
                            viewer.Pages = pages;
                    }
                    break;
                case ContentType.Epub:
                    Reader = Reader ?? Mvx.IoCProvider.Resolve<IEpubContentViewer>();
                    break;
            }

            if (ReaderControlsTop == null && Mvx.IoCProvider.CanResolve<IReaderControlsTop>())
            {
                ReaderControlsTop = Mvx.IoCProvider.Resolve<IReaderControlsTop>();
            }

            // The control services are optional. The awaits are skipped when a control was not
            // resolved or its Setup returns no task.
            var bottomControlsSetup = ReaderControlsBottom?.Setup(this);
            if (bottomControlsSetup != null)
            {
                await bottomControlsSetup;
            }
            Reader?.Setup(this);
            var topControlsSetup = ReaderControlsTop?.Setup(this);
            if (topControlsSetup != null)
            {
                await topControlsSetup;
            }

            if (Reader != null)
                await Reader.InitViewer();

            await Task.Delay(TimeSpan.FromSeconds(1));
            RemoveWaitingScreen();

            // Unless downloads are on demand, rich packs for the pages the user may download are
            // fetched in the background after the reader is visible.
            if (!DownloadOnDemand)
            {
                var richPackService = Mvx.IoCProvider.Resolve<IRichPackService>();
                pages = await ContentAccess.AuthorizedToDownload(pages);
                await richPackService.Download(pages, true, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs on the thread pool. It keeps the sections whose first page's Bookmark is in the
        /// filter and keeps the original section order. Example: first bookmarks "a", "b", "c" with
        /// filter "c", "a", "a" return the pages of a, then c.
        /// </summary>
        private async Task<List<IPageModel>> Filter(List<List<IPageModel>> sections, List<string> filterSections)
        {
            return await Task.Run(() =>
            {
                var pagesResult = new List<IPageModel>();

                var map = new Dictionary<string, string>();
                // The map drops duplicate filter entries, so Add never meets an existing key.
                filterSections.ForEach(obj =>
                {
                    if (!map.ContainsKey(obj))
                        map.Add(obj, obj);
                });

                sections.Where(arg => map.ContainsKey(arg?.FirstOrDefault()?.Bookmark))
                    .ForEach(l => pagesResult.AddRange(l));

                return pagesResult;
            });
        }

        #region Loading and animations

        /// <summary>
        /// Reuses the current loading instance when one exists, so a repeated call shows it again
        /// instead of making a second one.
        /// </summary>
        private void ShowWaitingScreen()
        {

            if (loading == null)
            {
                loading = new ReaderLoading();
            }
            loading.Show(MainContainer);
        }

        /// <summary>
        /// Fades the loading view's alpha to 0 and disposes it only in the completion callback.
        /// Until then, ShowWaitingScreen would reuse it.
        /// </summary>
        private void RemoveWaitingScreen()
        {
            loading?.View?.ApplyAnimation(new CoreViewAnimation() { FloatValue = 0, Type = CoreViewAnimationType.Alpha }, .3f, 0f, null, () =>
             {
                 loading?.Dispose();
                 loading = null;
             });
        }

        #endregion

        /// <summary>
        /// Sent on the standard message channel. StartReader separately sends OpennedEdition on the
        /// user-interaction channel.
        /// </summary>
        private void NotifyOpeningEdition()
        {
            IxvelioMessageInteraction.Send(IXVELIOMessageType.READER_OPENED, Edition);
        }
    }
}
