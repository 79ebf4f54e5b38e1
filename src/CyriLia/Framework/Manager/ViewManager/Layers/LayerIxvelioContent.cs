/*
 * Hosts a reader for one edition inside a layer. Start runs opening and closing one at a time
 * through a semaphore. StartReader finds the edition and either shows it at once or first reloads
 * it through the edition service. Asset loading then calls back into CreateReaderView, which
 * builds the viewer and its top and bottom controls. A dark waiting screen covers the view from
 * construction until the viewer is ready. An orientation change closes the reader and DidRotation
 * reopens it, and publication sync messages for the open edition are relayed as sync requests.
 */
using Android.Animation;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.IO;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Assets;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.ActivitiesType;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Extensions;
using AlertButtonResult = CyriLia.Framework.Components.Primitive.AlertButtonResult;
using OptionSelected = CyriLia.Framework.Components.Primitive.OptionSelected;
using IReaderControls = CyriLia.Framework.Components.Reader.IReaderControls;
using IEpubContentViewer = CyriLia.Framework.Components.Reader.IEpubContentViewer;
using IIxvelioContentViewer = CyriLia.Framework.Components.Reader.IIxvelioContentViewer;
using IReaderControlsBottom = CyriLia.Framework.Components.Reader.IReaderControlsBottom;
using IReaderControlsTop = CyriLia.Framework.Components.Reader.IReaderControlsTop;
using IReaderViewer = CyriLia.Framework.Components.Reader.IReaderViewer;
using ReaderLoading = CyriLia.Framework.Components.Reader.ReaderLoading;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.ViewManager.Layers
{

    /// <summary>
    /// Registered with the IoC container as the implementation of ILayerIxvelioContent.
    /// </summary>
    [InstanceIoC(SpecificType = typeof (ILayerIxvelioContent))]
    public class LayerIxvelioContent : ILayerIxvelioContent, ISupportOrientation
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LayerIxvelioContent));

        private const string EditionStateKey = "editionIdState";
        private const string EditionDownloadOnDemandStateKey = "downloadOnDemandState";

        private IEditionService editionService;
        private IEpubService epubService;
        private ILearningService learningService;
        private ILearningContentService contentService;
        private IAssetsService assetService;
        private ICacheFileNameBuilder cacheFile;

        /// <summary>
        /// Each service is resolved from the IoC container on first access and cached in its
        /// backing field, so later calls reuse the same instance.
        /// </summary>
        private IEditionService EditionService => editionService ?? (editionService = Mvx.IoCProvider.Resolve<IEditionService>());
        private IEpubService EpubService => epubService ?? (epubService = Mvx.IoCProvider.Resolve<IEpubService>());
        private ILearningService LearningService => learningService ?? (learningService = Mvx.IoCProvider.Resolve<ILearningService>());
        private ILearningContentService ContentService => contentService ?? (contentService = Mvx.IoCProvider.Resolve<ILearningContentService>());
        private IAssetsService AssetService => assetService ?? (assetService = Mvx.IoCProvider.Resolve<IAssetsService>());
        private ICacheFileNameBuilder CacheFile => cacheFile ?? (cacheFile = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>());

        public LayerTransition DefaultTransition { get; set; }
        public int EditionId { get; set; }
        public bool Initialized { get; set; }
        public IActivityModel Activity { get; private set; }
        public IEditionModel Edition { get; set; }
        public IReaderViewer Reader { get; set; }
        public IReaderControlsBottom ReaderControlsBottom { get; set; }
        public IReaderControlsTop ReaderControlsTop { get; set; }

        /// <summary>
        /// Setting the value also pushes it to the device info service and then raises
        /// SupportedOrientationsUpdated, in that order.
        /// </summary>
        public InterfaceOrientation SupportedOrientations
        {
            get => supportedOrientations;
            set
            {
                supportedOrientations = value;

                Mvx.IoCProvider.Resolve<IDeviceInfo>().OrientationSupported = value;
                SupportedOrientationsUpdated?.Invoke(value);
            }
        }

        /// <summary>
        /// When false, CreateReaderView downloads the authorized pages through the rich pack
        /// service after the viewer is shown; when true that download is skipped.
        /// </summary>
        public bool DownloadOnDemand;
        public bool SkipDownloadEdition;

        private InterfaceOrientation supportedOrientations;

        private IIxvelioMessageUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// The waiting screen is shown at once, so the black view stays covered until
        /// CreateReaderView removes it. The semaphore is created here because Start does nothing
        /// when it is null.
        /// </summary>
        public LayerIxvelioContent()
        {
            semaphore = new SemaphoreSlim(1);
            View = Mvx.IoCProvider.Resolve<ICoreView>();
            View.SetBackgroundColor("#000000");
            UserInteraction = Mvx.IoCProvider.Resolve<IIxvelioMessageUserInteraction>();
            UserInteraction.NewMessage += UserInteraction_NewMessage;
            UserInteraction.Subscribe();
            ShowWaitingScreen();
        }

        /// <summary>
        /// LoadComplete is cleared before UnloadReader, so the asset service no longer holds a
        /// callback into this layer.
        /// </summary>
        public void Dispose()
        {
            View?.Dispose();
            ClassUtilities.UnsubscribeAllEvents(this);
            AssetService.LoadComplete = null;
            UserInteraction?.Dispose();
            UserInteraction = null;
            UnloadReader();
            Edition = null;
            Main = null;
        }

        /// <summary>
        /// Reacts only to PublicationSynch messages whose data is an edition with the same Id as
        /// the open Edition, and answers by sending a SINCRONIZAR message for that edition.
        /// </summary>
        private void UserInteraction_NewMessage(object obj)
        {
            if (!(obj is IIxvelioMessageUserInteraction notify))
                return;
           
            if (notify.Type != IxvelioMessageUserInteractionType.PublicationSynch)
                return;

            if (!(notify.Data is IEditionModel model))
                return;

            if (model.Id != Edition.Id)
                return;

            IxvelioMessageInteraction.Create(IXVELIOMessageType.SINCRONIZAR, Edition).Send();
        }

        public void Close(bool withNotification = true)
        {
            Main?.Close();
        }

        /// <summary>
        /// This is async void, so callers such as Start and Unload cannot await it and go on once
        /// its first await is reached, while the asset unload may still be running. Clearing
        /// Initialized lets StartReader run again, and Edition is kept so a later start can reuse
        /// it.
        /// </summary>
        public async void UnloadReader()
        {
            IxvelioMessageUserInteraction.Send(IxvelioMessageUserInteractionType.PublicationReaderEnd, Edition);

            Reader?.Dispose();
            Reader = null;
            ReaderControlsBottom?.Dispose();
            ReaderControlsBottom = null;
            ReaderControlsTop?.Dispose();
            ReaderControlsTop = null;
            loading?.Dispose();
            loading = null;
            Main = null;
            Initialized = false;

            await Mvx.IoCProvider.Resolve<IAssetsService>().Unload();
        }

        /// <summary>
        /// Returns early when already initialized or when a Reader exists. Without an Edition it
        /// loads one by EditionId. An EditionId of 0 or a null View logs an error and leaves
        /// Initialized false, so a later call can try again.
        /// </summary>
        public async Task StartReader()
        {
            if (Initialized)
                return;

            // A failed PrepareView is only logged, and startup continues.
            if (!await View.PrepareView)
                log.Debug("Falha ao inicializar view container");

            if (Reader != null)
            {
                log.Debug("Reader já inicializado.");
                return;
            }

            ShowWaitingScreen();

            var error = "";

            if (Edition == null)
            {
                if (EditionId == 0)
                    error = "Edição não definida.";
                else
                    Edition = await EditionService.GetOrCreateEdition(EditionId);
            }

            if (View == null)
                error += "Container não definido.";

            if (!String.IsNullOrEmpty(error))
            {
                log.Error(error);
                return;
            }

            // Initialized is set before ProcessEdition, so a second call made during the awaits
            // below returns at the first check.
            Initialized = true;

            await ProcessEdition();

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.PublicationReaderStart, Edition).Send();
        }

        /// <summary>
        /// Normal and Controlled editions need a reading permission and a BaseUri, and Epub
        /// editions need a stream. Otherwise LoadEdition fetches the edition first. Any other
        /// content type goes straight to ShowEdition.
        /// </summary>
        private async Task ProcessEdition()
        {
            switch (Edition.ContentType)
            {
                case ContentType.Normal:
                case ContentType.Controlled:
                    {
                        if (!await EditionService.HasReadingPermission(Edition) || String.IsNullOrEmpty(Edition.BaseUri))
                        {
                            // LoadEdition is async void, so this returns before the edition is
                            // fetched; LoadEdition calls ShowEdition itself on success.
                            LoadEdition();
                            return;
                        }

                        break;
                    }
                case ContentType.Epub:
                    {
                        if (await EpubService.EpubStream(Edition) == null)
                        {
                            LoadEdition();
                            return;
                        }
                        break;
                    }
            }
            await ShowEdition();
            VerifyStructureVersion();
        }

        /// <summary>
        /// When the edition changed remotely, asks the user whether to reload. Only the positive
        /// button calls LoadEdition; any other answer keeps the current content.
        /// </summary>
        private async void VerifyStructureVersion()
        {
            if (!await editionService.EditionWasRemoteUpdated(Edition))
                return;

            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alert.Title = UiMessages.EditionStructureUpdatedTitle;
            alert.Message = UiMessages.EditionStructureUpdatedMessage;
            alert.PositiveLabel = UiMessages.EditionStructureUpdatedOptionPositive;
            alert.NegativeLabel = UiMessages.EditionStructureUpdatedOptionNegative;
            alert.OptionListen += (ICoreAlertView view, AlertButtonResult button) =>
            {
                if (button != AlertButtonResult.Positive) return;

                LoadEdition();
            };
            alert.Show();
        }

        /// <summary>
        /// Edition is captured before UnloadReader and set again after it, so StartReader finds it
        /// set and skips the lookup by EditionId. StartReader is called directly here, not through
        /// Start, so it does not take the semaphore.
        /// </summary>
        public async void Reload()
        {
            var edition = Edition;

            UnloadReader();

            Edition = edition;

            SkipDownloadEdition = true;

            await StartReader();
        }

        private SemaphoreSlim semaphore;

        /// <summary>
        /// The semaphore has a count of one, so a rotation's Start(false) and a following
        /// Start(true) run one after the other. Because UnloadReader is async void, the release can
        /// come before its asset unload finishes.
        /// </summary>
        public async Task Start(bool status)
        {
            if (semaphore == null)
                return;

            await semaphore.WaitAsync();

            try
            {
                if (status)
                    await StartReader();
                else
                    UnloadReader();
            }
            finally
            {
                // The release is in a finally block, so it also runs when StartReader throws.
                semaphore.Release();
            }
        }

        /// <summary>
        /// Runs from the asset service's LoadComplete callback. It gets the pages, filters them
        /// when needed and resolves the controls and viewer. It then sets up the bottom controls,
        /// the viewer and the top controls with this layer, initialises the viewer and waits one
        /// second before the waiting screen fades out. An existing Reader or control is reused, not
        /// replaced.
        /// </summary>
        private async void CreateReaderView()
        {
            var pages = await Edition.Pages();

            if (FilterSections?.Count > 0)
            {
                var sections = await Edition.Sections(PublicationOrientation.PortraitAndLandscape, pages);

                pages = await Filter(sections, FilterSections);
            }

            // Controls are optional: each is created only when the container can resolve it, and
            // each later step skips a null one.
            if (ReaderControlsBottom == null && Mvx.IoCProvider.CanResolve<IReaderControlsBottom>())
                ReaderControlsBottom = Mvx.IoCProvider.Resolve<IReaderControlsBottom>();

            switch (Edition.ContentType)
            {
                case ContentType.Normal:
                case ContentType.Controlled:
                    Reader = Reader ?? Mvx.IoCProvider.Resolve<IIxvelioContentViewer>();
                    // Only the IIxvelioContentViewer gets the page list; the Epub viewer gets
                    // nothing beyond Setup.
                    if (Reader is IIxvelioContentViewer ixvelioContentViewer)
                        ixvelioContentViewer.Pages = pages;
                    break;
                case ContentType.Epub:
                    Reader = Reader ?? Mvx.IoCProvider.Resolve<IEpubContentViewer>();
                    break;
            }

            if (ReaderControlsTop == null && Mvx.IoCProvider.CanResolve<IReaderControlsTop>())
                ReaderControlsTop = Mvx.IoCProvider.Resolve<IReaderControlsTop>();

            var bottomTask = ReaderControlsBottom?.Setup(this);
            if (bottomTask != null)
                await bottomTask;

            Reader?.Setup(this);

            var topTask = ReaderControlsTop?.Setup(this);
            if (topTask != null)
                await topTask;

            if (Reader != null)
                await Reader.InitViewer();

            await Task.Delay(TimeSpan.FromSeconds(1));

            RemoveWaitingScreen();

            // The local contentService below shadows the field of the same name and is an
            // IContentAccessService. Only the pages returned by AuthorizedToDownload are passed to
            // DownloadPages.
            if (!DownloadOnDemand)
            {
                var richPackService = Mvx.IoCProvider.Resolve<IRichPackService>();

                var contentService = Mvx.IoCProvider.Resolve<IContentAccessService>();

                pages = await contentService.AuthorizedToDownload(pages);

                await richPackService.DownloadPages(pages, false);
            }
        }

        /// <summary>
        /// Keeps, in their original order, the sections whose first page's Bookmark is in
        /// filterSections and joins them into one list on a thread-pool thread. For example, with
        /// filter {"a","c"} and sections starting with bookmarks a, b and c, the result is the
        /// pages of a followed by the pages of c. Entries of filterSections must be distinct,
        /// because ToDictionary throws on a repeated key.
        /// </summary>
        private async Task<List<IPageModel>> Filter(List<List<IPageModel>> sections, List<string> filterSections)
        {
            return await Task.Run(() =>
            {
                var pagesResult = new List<IPageModel>();

                var map = filterSections.ToDictionary(arg => arg);
                sections
                .Where(arg => map.ContainsKey(arg.FirstOrDefault()?.Bookmark))
                .ForEach(pagesResult.AddRange);

                return pagesResult;
            });
        }

        /// <summary>
        /// LoadComplete is set before Load starts, so the callback is in place when loading
        /// finishes and AllAssetsLoaded then builds the viewer.
        /// </summary>
        private async Task ShowEdition()
        {
            await EditionService.AddReadingPermission(Edition);

            AssetService.LoadComplete = AllAssetsLoaded;
            await AssetService.Load(Edition);
        }

        /// <summary>
        /// CreateReaderView is async void, so NotifyOpeningEdition runs while the viewer is still
        /// being built.
        /// </summary>
        private void AllAssetsLoaded()
        {
            CreateReaderView();
            NotifyOpeningEdition();
        }

        private void NotifyOpeningEdition()
        {
            IxvelioMessageInteraction.Send(IXVELIOMessageType.ABRIR_BRINQUEDO, Edition);
        }

        /// <summary>
        /// Gets a fresh model from the edition service. A null model shows the failure alert, whose
        /// retry button calls this method again. On success the new model replaces Edition before
        /// ShowEdition, and the cache file name is resolved last, after asset loading has begun.
        /// </summary>
        private async void LoadEdition()
        {
            IEditionModel model = await EditionService.LoadEditionWithModel(Edition);

            var result = await PrepareContent(model);

            if (model == null || !result)
            {
                ShowMessageLoadFail();
                return;
            }

            Edition = model;

            await ShowEdition();

            await CacheFile.Resolve(Edition).ConfigureAwait(false);
        }

        /// <summary>
        /// Fails only for a null edition; any non-null edition passes.
        /// </summary>
        private Task<bool> PrepareContent(IEditionModel edition)
        {
            if (edition == null)
                return Task.FromResult(false);
            var result = true;

            return Task.FromResult(result);
        }


        /// <summary>
        /// The message depends on whether the device has internet. The positive button retries
        /// LoadEdition and any other button closes Main. OptionListen is assigned here, which
        /// replaces any earlier handler.
        /// </summary>
        private void ShowMessageLoadFail()
        {
            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            var networkReachabilty = Mvx.IoCProvider.Resolve<INetworkReachabilty>();

            alert.Message = networkReachabilty.HasInternet() ? UiMessages.LoadEditionFail : UiMessages.LoadEditionFailWithoutInternet;

            alert.Title = UiMessages.LoadEditionFailTitle;
            alert.PositiveLabel = UiMessages.LoadEditionFailButtonReDownloadTitle;
            alert.NegativeLabel = UiMessages.LoadEditionFailButtonCancel;
            alert.OptionListen = (view, selected) =>
            {
                if (selected == AlertButtonResult.Positive)
                {
                    LoadEdition();
                    return;
                }

                Main?.Close();
            };

            alert.Show();
        }

        #region Gerencia a tela escura de loading

        public ICoreView View { get; private set; }

        private ReaderLoading loading;

        /// <summary>
        /// Reuses the loading overlay if it is still present and shows it on View.
        /// </summary>
        private void ShowWaitingScreen()
        {
            if (loading == null)
                loading = new ReaderLoading();

            loading.Show(View);
        }

        /// <summary>
        /// Fades the overlay's alpha to 0 over 0.3 and disposes it only when the animation ends.
        /// The null checks cover the case where UnloadReader disposed it first.
        /// </summary>
        private void RemoveWaitingScreen()
        {
            loading?.View?.ApplyAnimation(new CoreViewAnimation
            {
                FloatValue = 0,
                Type = CoreViewAnimationType.Alpha
            }, 0.3F, end: () =>
            {
                loading?.Dispose();
                loading = null;
            });
        }

        #endregion

        #region Carregar Content
        /// <summary>
        /// UnloadReader sets this to null, so Close and the cancel button of the load-fail alert do
        /// nothing after an unload.
        /// </summary>
        public ILayerMainContainer Main { get; set; }

        /// <summary>
        /// When non-empty, CreateReaderView shows only the sections whose first page's Bookmark is
        /// listed here.
        /// </summary>
        public List<string> FilterSections { get; set; }

        public async Task Load()
        {
            await Start(true);
        }

        public void ReceiveAction(ILayerContent sender, string args)
        {
        }

        public void SendAction(ILayerContent to, string args)
        {
        }

        /// <summary>
        /// Returns a completed task at once, while the asset unload started by UnloadReader may
        /// still be running.
        /// </summary>
        public Task Unload()
        {
            UnloadReader();

            return Task.FromResult(0);
        }

        public void TransferMessage(string message)
        {
        }

        public void SendAction(string message)
        {
        }

        public void AddWebLayer(string url)
        {
        }

        public void AddLayer(string json)
        {
        }

        public void RemoveAllLayer()
        {
        }

        public Action<InterfaceOrientation> SupportedOrientationsUpdated;

        /// <summary>
        /// Any real orientation change closes the reader through Start(false), and DidRotation
        /// reopens it.
        /// </summary>
        public async void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
        {
            if (to == from)
                return;

            await Start(false);
        }

        /// <summary>
        /// Reopens only when the reader was unloaded, first setting SkipDownloadEdition as Reload
        /// does.
        /// </summary>
        public async void DidRotation()
        {
            if (Reader == null)
            {
                SkipDownloadEdition = true;
                await Start(true);
            }
        }

        /// <summary>
        /// Unload is not awaited, and it returns at once anyway.
        /// </summary>
        public void DismissView()
        {
            Unload();
        }

        /// <summary>
        /// Builds the structure URL from url and publisherId: url x and publisherId 42 give
        /// x/richReader/getEditionXml?editionId=42&amp;device=IPAD. It stores that URL and id as
        /// EstructureId on the edition loaded or created for id, then saves it with Update.
        /// </summary>
        public async Task UpdateEdition(int id, string publisherId, string url)
        {
            string structureUrl = url + "/richReader/getEditionXml?editionId=" + publisherId + "&device=IPAD";
            Edition = await EditionService.GetOrCreateEdition(id);
            Edition.EstructureId = id;
            Edition.ContentUrl = structureUrl;

            await Edition.Update();
        }

        /// <summary>
        /// Accepts only Rich activities with non-empty JsonProperties whose JSON yields an
        /// ActivityIxvelioContent. For these, the named edition gets its ContentUrl and PublisherId
        /// and is updated, the activity is kept in Activity, and true is returned. Any other input
        /// returns false and leaves Edition and Activity unchanged.
        /// </summary>
        public async Task<bool> Render(IActivityModel model)
        {
            if (model?.Type != ActivityType.Rich || String.IsNullOrEmpty(model?.JsonProperties))
                return false;

            var info = await ActivityIxvelioContent.Create(model.JsonProperties);

            if (info == null)
                return false;

            Edition = await EditionService.GetOrCreateEdition(info.EditionId);

            Edition.ContentUrl = info.ContentUrl;
            Edition.PublisherId = info.PublisherId;

            Activity = model;

            await Edition.Update();

            return true;
        }

        #endregion
    }
}
