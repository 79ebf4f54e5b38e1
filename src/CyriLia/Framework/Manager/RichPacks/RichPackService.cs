/*
 * Queues and downloads the zipped rich pack behind each page, keeps each page's download status in
 * the repository, and turns finished packs into parsed IRichPack objects. Download normalises a
 * batch of pages and records their statuses. VerifyQueue then picks the next Waiting page, marks
 * every page sharing its pack Downloading and starts the transfer, with at most
 * DownloadQueueMaxSize packs tracked in downloadMap. Each finished transfer goes through
 * ProcessRichPackDownload, which frees its slot, sets the pack's status from what is on disk and
 * calls VerifyQueue again, so the queue drains by chaining. RequestPriority lifts a page and its
 * neighbours, and packs in lastPriority are extracted and parsed as soon as they arrive. Parsed
 * packs are cached as tasks per page id, pruned every 30 seconds and cleared on logout, on the
 * sign-in form or when the app goes to the background.
 */
namespace CyriLia.Framework.Manager.RichPacks
{
    using Config;
    using Content;
    using Edition;
    using IO;
    using Log;
    using Model;
    using MvvmCross.Plugin.Messenger;
    using Net;
    using Newtonsoft.Json;
    using Notification;
    using CyriLia.Framework.Extensions;
    using CyriLia.Framework.Notification;
    using Repository;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;
    using Utilities.Enum;
    using MvvmCross;

    [LazySingletonIoC]
    public class RichPackService : IRichPackService
    {
        private readonly ILog log = LogManager.GetLogger(typeof(RichPackService));

        private readonly IEditionService editionService;

        private readonly IDownloadManager downloadManager;

        private readonly IRDPFileSystem fileSystem;

        private readonly IZipHelper zip;

        private readonly IRepository repository;

        private readonly IRichPackConfigParser configParser;

        private readonly INetworkReachabilty networkReachabilty;

        private readonly IDeviceInfo deviceInfo;

        private readonly IConfigManager configManager;

        private readonly ICacheFileNameBuilder cacheFileName;

        /// <summary>
        /// Cache for DownloadQueueMaxSize; zero means the setting has not been read yet.
        /// </summary>
        private int _downloadQueueMaxSize;

        /// <summary>
        /// Lets only one Download(List) batch run at a time, so the status normalising and chunking
        /// of two batches do not interleave.
        /// </summary>
        private readonly SemaphoreSlim downloadPagesQueue;
        /// <summary>
        /// Guards downloadMap; each queue helper takes it before reading or writing the map.
        /// </summary>
        private readonly SemaphoreSlim semaphoneQueue;
        /// <summary>
        /// Packs being transferred, keyed by RichPack name, so pages sharing a pack take one slot;
        /// its Count is compared with DownloadQueueMaxSize.
        /// </summary>
        private readonly Dictionary<string, IPageModel> downloadMap;
        /// <summary>
        /// Only stops VerifyQueue from starting new transfers; transfers already running still
        /// finish and are processed.
        /// </summary>
        private bool downloadPaused;
        /// <summary>
        /// Re-entry flag for VerifyQueue; while it is true, further calls return at once instead of
        /// waiting.
        /// </summary>
        private bool verifingQueue;
        /// <summary>
        /// Pages stamped by the last RequestPriority call; a finished download of one of their
        /// packs is extracted and parsed at once.
        /// </summary>
        private List<CyriLia.Framework.Model.PageModel> lastPriority;

        /// <summary>
        /// Guards richPackCache in LoadRichPack, MonitorPackCache and CleanAllCache; it is held
        /// only around dictionary access, never while a load runs.
        /// </summary>
        private readonly SemaphoreSlim configSemaphore;
        /// <summary>
        /// Load tasks per page id, so concurrent LoadRichPack calls for one page share one
        /// extraction and parse.
        /// </summary>
        private readonly Dictionary<int,Task<CyriLia.Framework.Manager.RichPacks.Content.IRichPack>> richPackCache;

        private IIxvelioMessageUserInteraction UserInteraction { get; }

        public Func<IDownloadArgs, IPageModel, Task<IDownloadArgs>> PreparePageRequest { get; set; }

        public event PageDownloaded PagesDownloaded;

        public RichPackService(
            IEditionService editionService,
            IDownloadManager downloadManager,
            IRDPFileSystem fileSystem,
            IZipHelper zipHelper,
            IRepository repository,
            IRichPackConfigParser configParser,
            INetworkReachabilty networkReachabilty,
            IIxvelioMessageUserInteraction userInteraction,
            IDeviceInfo deviceInfo,
            IConfigManager configManager,
            ICacheFileNameBuilder cacheFileName)
        {
            this.editionService = editionService;
            this.downloadManager = downloadManager;
            this.fileSystem = fileSystem;
            this.zip = zipHelper;
            this.repository = repository;
            this.configParser = configParser;
            this.networkReachabilty = networkReachabilty;
            this.deviceInfo = deviceInfo;
            this.configManager = configManager;
            this.cacheFileName = cacheFileName;

            // Reachability events are one of two paths that wake the queue; ObserverNetworkStatus
            // adds the messenger path.
            networkReachabilty.StatusChanged += NetworkStatusChanged;

            downloadMap = new Dictionary<string, IPageModel>();
            semaphoneQueue = new SemaphoreSlim(1);
            downloadPagesQueue = new SemaphoreSlim(1);

            configSemaphore = new SemaphoreSlim(1);
            richPackCache = new Dictionary<int, Task<CyriLia.Framework.Manager.RichPacks.Content.IRichPack>>();

            UserInteraction = userInteraction;
            UserInteraction.NewMessage += NewUserInteraction;
            UserInteraction.Subscribe();

            // InitAction and MonitorPackCache are async void, so the constructor returns before
            // the startup reset finishes, and the cache loop keeps running in the background.
            InitAction();

            MonitorPackCache();
        }

        /// <summary>
        /// At startup every page not yet Downloaded is marked Canceled, and only then is the
        /// messenger subscription added; those pages wait until Download is called for them again.
        /// </summary>
        private async void InitAction()
        {
            await ResetDownloadStatus();

            ObserverNetworkStatus();
        }

        /// <summary>
        /// Ignores the bool it receives and asks reachability directly; only a connected state
        /// restarts the queue.
        /// </summary>
        private async void NetworkStatusChanged(bool status)
        {
            if (networkReachabilty.HasInternet())
            {
                await VerifyQueue().ConfigureAwait(false);
            }
        }

        private async void NewUserInteraction(object o)
        {
            if (o is IIxvelioMessageUserInteraction message && message.Data is IEditionModel editionModel && message.Type == IxvelioMessageUserInteractionType.CancelEditionDownload)
            {
                // Cancelling an edition's download (its notification's button) marks that edition's
                // unfinished pages Canceled, so the queue no longer takes them.
                await ResetDownloadStatus(editionModel.Id);
            }
            else if (o is IIxvelioMessageUserInteraction m
                && (m.Type == IxvelioMessageUserInteractionType.Logout || m.Type == IxvelioMessageUserInteractionType.SignInUpForm || m.Type == IxvelioMessageUserInteractionType.AppInBackground))
            {
                // Drops every cached parsed pack, so the next LoadRichPack reads it from disk
                // again.
                CleanAllCache();
            }
        }

        /// <summary>
        /// Used when a finished transfer marks a pack's pages Downloaded: each page gets both a
        /// FinishDowloadPage message and the PagesDownloaded event, whereas Download batches raise
        /// only the event.
        /// </summary>
        private void NotifyPageDownloaded(IPageModel page)
        {
            IxvelioMessageDownloadProgress
                .Create(IxvelioMessageDownloadProgressType.FinishDowloadPage, page)
                .Send();

            PagesDownloaded?.Invoke(page);
        }

        /// <summary>
        /// Restart all download if any tasks was canceled
        /// </summary>
        public async Task ResetDownloadStatus(int editionId = -1)
        {
            List<PageModel> pageModels;
            // The pages a reader asked for first stop being extracted at once when they come again.
            lastPriority?.RemoveAll(model => editionId == -1 || model.EditionFK == editionId);

            // -1 means every edition; any other value limits the reset to that edition's pages.
            if (editionId == -1)
            {
                pageModels = await repository.Execute<PageModel>(model => model.DownloadStatus != EditionDownloadStatus.Downloaded);
            }
            else
            {
                pageModels = await repository.Execute<PageModel>(model => model.DownloadStatus != EditionDownloadStatus.Downloaded
                                                                            && model.EditionFK == editionId);
            }

            if (pageModels.Count == 0)
                return;

            // Canceled pages are skipped by FindNextAvailablePageToDownload, which takes only
            // Waiting pages, and a transfer still running for one of them has its file deleted in
            // ProcessRichPackDownload; Priority is reset to 0 as well.
            await repository.InTransaction((transcationId) =>
            {
                foreach (var model in pageModels)
                {
                    model.DownloadStatus = EditionDownloadStatus.Canceled;
                    model.Priority = 0;
                    model.Update(transcationId);
                }
            });
        }

        /// <summary>
        /// A NetworkStatusChanged messenger message whose Data converts to true kicks the queue on
        /// the main thread.
        /// </summary>
        private void ObserverNetworkStatus()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnMainThread<IxvelioMessageInteraction>(
                message =>
                {
                    if (message.Type == IXVELIOMessageType.NetworkStatusChanged 
                        && Convert.ToBoolean(message.Data))
                    {
                        PostVerifyQueue();
                    }
                });
        }

        /// <summary>
        /// Read once from MAX_RICH_DOWNLOADS. A setting of zero is read again on every access and
        /// makes InLimit report full, so no transfer starts.
        /// </summary>
        private int DownloadQueueMaxSize
        {
            get
            {
                if (_downloadQueueMaxSize == 0)
                    _downloadQueueMaxSize = AppSettings.Get<int>(ConfigType.MAX_RICH_DOWNLOADS);

                return _downloadQueueMaxSize;
            }
        }

        ///<inheritdoc/>
        [Obsolete]
        public Task DownloadPages(List<IPageModel> newPages, bool validateStatus = true)
        {
            return Download(newPages, validateStatus);
        }

        /// <summary>
        /// Pages are handled in chunks of 300 under downloadPagesQueue; any exception ends the
        /// batch silently, and the semaphore is released in every case.
        /// </summary>
        public async Task Download(List<IPageModel> newPages, bool validateStatus = true, bool requestPriority = true)
        {
            await downloadPagesQueue.WaitAsync();

            try
            {
                // Rewrites the statuses of the passed pages in place before they are checked one
                // by one.
                var downloaded = await OrganizeQueueToDownload(newPages);

                // Example: 650 pages give chunks of 300, 300 and 50; because there are more than
                // two chunks, each one is followed by a one-second pause.
                var limitedPages = await Split(newPages, 300);
                downloaded.Clear();


                foreach (var pages in limitedPages)
                {
                    // CorrectDownloadStatus decides each page's status from disk and the
                    // repository, and ProcessResult handles the collected lists; pages now
                    // Downloaded raise PagesDownloaded, and the queue is kicked once per chunk.
                    var pageResult = await ProcessPagesToDownload(pages, validateStatus, requestPriority);
                    await pageResult.ProcessResult();

                    foreach (var page in pageResult.PagesDownloaded)
                    {
                        PagesDownloaded?.Invoke(page);
                    }
                    PostVerifyQueue();

                    if (limitedPages.Count > 2)
                        await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
            catch (Exception e)
            {
                return;
            }
            finally
            {
                downloadPagesQueue.Release();
            }
        }

        /// <summary>
        /// Downloads an edition, optionally only some of its sections. If the edition has no pages
        /// yet, it is loaded through editionService first, and a null load ends the call.
        /// </summary>
        public async Task Download(IEditionModel model,  List<string> filterSections = null, bool validateStatus = true)
        {
            var pages = await model.Pages();

            if (pages.Count == 0)
            {
                model = await editionService.LoadEditionWithModel(model);
            }

            if (model == null)
            {
                return;
            }

            // Pages are read again here so a reloaded edition's pages are used.
            pages = new List<IPageModel>();

            if (filterSections != null)
            {
                // Landscape editions use their landscape sections; any other orientation uses
                // portrait.
                var orientation = PublicationOrientation.Portrait;

                if (model.Orientation == PublicationOrientation.Landscape)
                    orientation = PublicationOrientation.Landscape;

                var sections = await model.Sections(orientation);

                var map = filterSections.ToDictionary((arg) => arg);

                // A section is kept when the Bookmark of its first page is one of filterSections,
                // and then all of its pages are added.
                sections
                   .Where((arg) => map.ContainsKey(arg.FirstOrDefault()?.Bookmark))
                   .ForEach((l) => { pages.AddRange(l); });
            }
            else
            {
                pages.AddRange(await model.Pages());
            }

            await Download(pages, validateStatus).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes duplicates by RichPack on the thread pool and rewrites statuses in place. For
        /// the first page of each pack, Undefined, DownloadFailed or Canceled becomes
        /// WaitingForDownloadFirstTime. Later pages of the same pack copy that first page's status.
        /// Example: pages A and B share pack p, with A Canceled and B Downloaded; both end
        /// WaitingForDownloadFirstTime. Returns the first pages that were already Downloaded, and a
        /// null list gives an empty one.
        /// </summary>
        private Task<List<IPageModel>> OrganizeQueueToDownload(List<IPageModel> pages)
        {
            return Task.Run(() =>
            {
                var avoidDuplication = new Dictionary<string, IPageModel>();
                var checkList = new List<IPageModel>();
                var toEnd = new List<IPageModel>();

                if (pages != null)
                {
                    foreach (var page in pages)
                    {
                        if (!avoidDuplication.ContainsKey(page.RichPack))
                        {
                            avoidDuplication.Add(page.RichPack, page);

                            if (page.DownloadStatus == EditionDownloadStatus.Downloaded)
                            {
                                toEnd.Add(page);
                            }
                            else if (page.DownloadStatus == EditionDownloadStatus.Undefined
                                    || page.DownloadStatus == EditionDownloadStatus.DownloadFailed
                                    || page.DownloadStatus == EditionDownloadStatus.Canceled)
                            {
                                page.DownloadStatus = EditionDownloadStatus.WaitingForDownloadFirstTime;
                            }

                            continue;
                        }

                        var oldPage = avoidDuplication[page.RichPack];
                        page.DownloadStatus = oldPage.DownloadStatus;
                    }
                }

                checkList.AddRange(toEnd);

                return checkList;
            });
        }

        /// <summary>
        /// Cuts the list into consecutive groups of the given size, keeping order. The last group
        /// may be shorter, and null or empty input gives no groups.
        /// </summary>
        private Task<List<List<IPageModel>>> Split(List<IPageModel> list, int size)
        {
            return Task.Run(() =>
            {
                List<List<IPageModel>> groups = new List<List<IPageModel>>();
                List<IPageModel> current = new List<IPageModel>();

                if (list != null)
                {
                    foreach (var pageModel in list)
                    {
                        current.Add(pageModel);

                        if (current.Count >= size)
                        {
                            groups.Add(current);
                            current = new List<IPageModel>();
                        }
                    }
                }

                if (current.Count > 0)
                {
                    groups.Add(current);
                }

                return groups;
            });
        }

        ///<inheritdoc/>
        public Task DownloadPage(IPageModel page)
        {
            // Goes through the obsolete DownloadPages, so a single page is also handled as a batch
            // under downloadPagesQueue.
            return DownloadPages(new List<IPageModel> { page });
        }

        /// <summary>
        /// Walks the pages from last to first. Because CorrectDownloadStatus stamps DownloadRequest
        /// with the current time, earlier pages in the list get equal or larger stamps, and the
        /// queue orders by DownloadRequest descending.
        /// </summary>
        private async Task<RichPackPageResult> ProcessPagesToDownload(List<IPageModel> newPages, bool validateStatus, bool requestPriority = true)
        {
            log.DebugFormat("Solicitado o download de {0} páginas", newPages.Count);

            var pageResult = new RichPackPageResult();

            for (var i = newPages.Count - 1; i >=0; i--)
            {
                var newPage = newPages[i];
                // Captured before the call, because without validateStatus the same object is
                // updated in place.
                var oldStatus = newPage.DownloadStatus;

                var newStatus = await CorrectDownloadStatus(newPage, validateStatus, prepareToDownload: requestPriority).ConfigureAwait(false);

                if(newStatus != null)
                {
                    // Waiting pages are listed as updated even when their status did not change;
                    // only a change into Waiting adds a page to PagesToDownload, and only a change
                    // into Downloaded adds it to PagesDownloaded.
                    if (oldStatus != newStatus.DownloadStatus || newStatus.DownloadStatus == EditionDownloadStatus.Waiting)
                    {
                        if (oldStatus != EditionDownloadStatus.Downloaded && newStatus.DownloadStatus == EditionDownloadStatus.Downloaded)
                        {
                            pageResult.PagesDownloaded.Add(newStatus);
                        }

                        if (oldStatus != EditionDownloadStatus.Waiting && newStatus.DownloadStatus == EditionDownloadStatus.Waiting)
                        {
                            pageResult.PagesToDownload.Add(newStatus);
                        }

                        pageResult.PagesUpdated.Add(newStatus);
                    }
                }

            }

            return pageResult;
        }

        /// <summary>
        /// Example with page.Order 10 and a range of 3: pages with orders 7 to 13 in the same
        /// edition and section are fetched, collected as 10, 11, 9, 12, 8, 13, 7, then reversed.
        /// Each gets an increasing DownloadRequest in the reversed order, so page 10 gets the
        /// largest stamp, followed by 11, 9, 12, 8, 13 and 7, and all get Priority 1.
        /// </summary>
        public async Task<IPageModel> RequestPriority(IPageModel page)
        {
            // Captured before ConfigureAwait(false) so the queue check can be posted back to the
            // caller's context; with no context, the queue is not kicked here.
            var context = SynchronizationContext.Current;

            int preloadRange = 3;
            int maxIndex = page.Order + preloadRange;
            int minIndex = page.Order - preloadRange;

            var pages = await repository.Execute<PageModel>(model => model.Order >= minIndex && model.Order <= maxIndex && model.EditionFK == page.EditionFK && model.SectionId == page.SectionId)
                .ConfigureAwait(false);

            // Each order maps to every page with that order.
            var map = pages.GroupBy(arg => arg.Order).ToDictionary(arg => arg.First().Order);
            var toDownload = new List<PageModel>();

            for (var j = 0; j <= preloadRange; j ++)
            {
                var index = page.Order + j;

                if (map.ContainsKey(index))
                    toDownload.AddRange(map[index]);

                if (j == 0)
                    continue;

                index = page.Order - j;

                if (map.ContainsKey(index))
                    toDownload.AddRange(map[index]);
            }

            toDownload.Reverse();

            if (toDownload == null || toDownload.Count == 0)
            {
                log.Debug("Não foi possível encontrar pacote solicitado como prioridade");
                return null;
            }

            await repository.InTransaction((obj) =>
            {
                // Milliseconds since DateTime's zero value, the same scale CorrectDownloadStatus
                // uses; it is incremented per page so stamps stay distinct.
                var time = DateTime.Now.Subtract(new DateTime()).TotalMilliseconds;

                foreach (var pageSub in toDownload)
                {
                    log.DebugFormat("Order: {0}-{1}", pageSub.Order, pageSub.RichPackName);

                    // Only first-time pages are promoted to Waiting; pages in other states keep
                    // their status and just get the new stamp and priority.
                    if (pageSub.DownloadStatus == EditionDownloadStatus.WaitingForDownloadFirstTime)
                        pageSub.DownloadStatus = EditionDownloadStatus.Waiting;

                    pageSub.DownloadRequest = time++;
                    pageSub.Priority = 1;
                    pageSub.Update(obj);
                }

            }).ConfigureAwait(false);

            // Replaces the earlier set, so only these packs are extracted on arrival.
            lastPriority = toDownload;
            // The repository copy of the requested page, already updated by the transaction above;
            // null if it fell outside the query.
            var result = pages.Find(obj => obj.Id == page.Id);

            context?.Post((s) =>
            {
                PostVerifyQueue();
            }, null);

            return result;
        }

        /// <summary>
        /// Works out a page's status from disk without saving it. A non-empty Layout means the
        /// content is inline, so the page is Downloaded at once. Otherwise, with validateStatus the
        /// page is re-read by id and that copy is changed; without it, the passed object is
        /// changed. A page whose temp zip exists or whose config path resolves is Downloaded. Any
        /// other page becomes Waiting, except a Downloading page whose pack is still in
        /// downloadMap. Returns null for a null page or one missing from the repository.
        /// </summary>
        public async Task<IPageModel> CorrectDownloadStatus(IPageModel page, bool validateStatus = true, int transaction = -1, bool prepareToDownload = true)
        {
            if (page == null)
                return null;

            var newPage = page;

            if (!string.IsNullOrEmpty(page.Layout))
            {
                page.DownloadStatus = EditionDownloadStatus.Downloaded;
                return page;
            }

            if (validateStatus)
            {
                newPage = await repository.QueryFirst<PageModel>(model => model.Id == page.Id).ConfigureAwait(false);
            }

            if (newPage == null)
                return null;

            var tempPath = editionService.RichPackTempLocalPath(page);
            var fileExists = await fileSystem.File.Exists(tempPath).ConfigureAwait(false);

            if (!fileExists)
            {
                try
                {
                    // An empty config path, or a failure while resolving it, counts as not on
                    // disk.
                    fileExists = !string.IsNullOrEmpty(await editionService.ConfigPath(newPage).ConfigureAwait(false));
                }
                catch (Exception e)
                {
                    log.Debug("Erro na leitura de arquivo", e);
                    fileExists = false;
                }
            }

            if (!fileExists)
            {
                if (newPage.DownloadStatus == EditionDownloadStatus.Downloading)
                {
                    if (!(await IsPageQueuedForDownload(newPage)))
                        newPage.DownloadStatus = EditionDownloadStatus.Waiting;
                }
                else
                {
                    newPage.DownloadStatus = EditionDownloadStatus.Waiting;                    
                }

                // The request time is stamped only when the caller is queueing the page.
                if (prepareToDownload)
                    newPage.DownloadRequest = DateTime.Now.Subtract(new DateTime()).TotalMilliseconds;
            }
            else
            {
                newPage.DownloadStatus = EditionDownloadStatus.Downloaded;
            }

            return newPage;
        }

        /// <summary>
        /// Called after a successful transfer: the page is re-read and checked against disk, and
        /// every page of its pack gets the resulting status; all of them are notified when it is
        /// Downloaded.
        /// </summary>
        private async Task UpdateRichPacksStatus(IPageModel model)
        {
            var pageModelUpdated = await CorrectDownloadStatus(model, true, prepareToDownload: false);

            if (pageModelUpdated == null)
                return;

            var newPages = await UpdatePacksWithStatus(pageModelUpdated, pageModelUpdated.DownloadStatus);

            if (pageModelUpdated.DownloadStatus == EditionDownloadStatus.Downloaded)
            {
                newPages.ForEach(NotifyPageDownloaded);
            }
        }

        /// <summary>
        /// Applies the status to every page with the same RichPack and edition, writing only those
        /// that differ, and returns all of them, changed or not; null input gives an empty list.
        /// </summary>
        private async Task<List<IPageModel>> UpdatePacksWithStatus(IPageModel pageIn, EditionDownloadStatus status)
        {
            if (pageIn == null)
                return new List<IPageModel>();

            var pages = await repository.Execute<PageModel>(model => model.RichPack == pageIn.RichPack && model.EditionFK == pageIn.EditionFK).ConfigureAwait(false);

            await repository.InTransaction((i) =>
            {
                foreach (var page in pages)
                {
                    if (page.DownloadStatus != status)
                    {
                        page.DownloadStatus = status;
                        page.Update(i);
                    }
                }

            }).ConfigureAwait(false);

            return new List<IPageModel>(pages);
        }

        /// <summary>
        /// Get the next page to download
        /// </summary>
        /// <returns>Return null when don't exists other page to download</returns>
        private async Task<IPageModel> FindNextAvailablePageToDownload()
        {
            IEnumerable<PageModel> pages;

            // Only Waiting pages are candidates; the query orders by DownloadRequest and Priority,
            // both descending, and one page is taken before the query is disposed.
            using (var query = await repository.Query<PageModel>(model => model.DownloadStatus == EditionDownloadStatus.Waiting).ConfigureAwait(false))
            {
                pages = await query.OrderByDescending(model => model.DownloadRequest)
                    .OrderByDescending(model => model.Priority)
                    .Take(1)
                    .AsList().ConfigureAwait(false);
            }

            return pages.FirstOrDefault();
        }

        /// <summary>
        /// Fire-and-forget wrapper for event handlers and callbacks that cannot await.
        /// </summary>
        private async void PostVerifyQueue()
        {
            await VerifyQueue();
        }

        /// <summary>
        /// Runs one filling pass at a time. A call made while a pass runs, or while paused, returns
        /// at once and is not queued, so later completions or network changes must kick the queue
        /// again.
        /// </summary>
        private async Task VerifyQueue()
        {
            if (verifingQueue || downloadPaused)
            {
                return;
            }

            verifingQueue = true;

            try
            {
                await InternalVerifyQueue();
            }
            finally
            {
                verifingQueue = false;
            }            
        }

        /// <summary>
        /// No internet or a full downloadMap ends the pass before any page is touched.
        /// </summary>
        private async Task InternalVerifyQueue()
        {
            if (!networkReachabilty.HasInternet())
            {
                log.Debug("Sem conexão com a internet.");
                return;
            }

            if (await InLimit())
            {
                log.DebugFormat("Tamanho da fila ativa no máximo permitido, saindo do método");

                return;
            }

            IPageModel page = await FindNextAvailablePageToDownload();

            if (page == null)
            {
                log.Debug("Nenhuma página aguardando o download");
                return;
            }

            // All pages of the chosen pack are marked Downloading before the slot is taken, so the
            // next lookup cannot pick the same pack. If AddInQueue finds the pack already there,
            // nothing starts and the pages stay Downloading.
            var pages = await UpdatePacksWithStatus(page, EditionDownloadStatus.Downloading);
            page = pages.FirstOrDefault();

            bool start = page != null;

            if (start)
                start = await AddInQueue(page);

            if (start)
            {
                // Both calls are fire-and-forget, so the loop goes on to fill the next slot
                // without waiting for this transfer.
                PostStartPageDownload(page);
                PostStartThumbDownload(pages);
            }

            // Keeps filling slots until the limit is hit or nothing is waiting; the recursive call
            // runs after verifingQueue has been cleared.
            verifingQueue = false;
            await VerifyQueue();
        }

        /// <summary>
        /// CorrectDownloadStatus uses this to tell a Downloading page with a live transfer from one
        /// left Downloading with no transfer.
        /// </summary>
        private async Task<bool> IsPageQueuedForDownload(IPageModel page)
        {
            var status = false;

            if (page == null)
                return status;

            await semaphoneQueue.WaitAsync().ConfigureAwait(false);

            if (downloadMap.ContainsKey(page.RichPack))
            {
                status = true;
            }

            semaphoneQueue.Release();

            return status;
        }

        /// <summary>
        /// Full when in-flight packs reach DownloadQueueMaxSize; for example, with a limit of 3 and
        /// three packs in downloadMap, no new transfer starts.
        /// </summary>
        private async Task<bool> InLimit()
        {            
            await semaphoneQueue.WaitAsync().ConfigureAwait(false);
            var result = downloadMap.Count >= DownloadQueueMaxSize;
            semaphoneQueue.Release();
            return result;
        }

        /// <summary>
        /// Takes a slot for the page's pack; returns false for null or when the pack is already in
        /// flight.
        /// </summary>
        private async Task<bool> AddInQueue(IPageModel page)
        {
            var status = false;

            if (page == null)
                return status;

            await semaphoneQueue.WaitAsync().ConfigureAwait(false);

            if (!downloadMap.ContainsKey(page.RichPack))
            {
                downloadMap.Add(page.RichPack, page);
                status = true;
            }

            semaphoneQueue.Release();

            return status;
        }

        /// <summary>
        /// StartPageDownload and ProcessRichPackDownload call this when a transfer ends or is
        /// abandoned.
        /// </summary>
        private async Task<bool> RemoveInQueue(IPageModel page)
        {
            var status = false;

            if (page == null)
                return status;

            await semaphoneQueue.WaitAsync().ConfigureAwait(false);

            if (downloadMap.ContainsKey(page.RichPack))
            {
                downloadMap.Remove(page.RichPack);
                status = true;
            }
            semaphoneQueue.Release();

            return status;
        }

        private async void PostStartThumbDownload(List<IPageModel> pageList)
        {
            await StartThumbDownload(pageList);
        }

        /// <summary>
        /// Resolves a cache file name for each page that shares the pack, one after another.
        /// </summary>
        private async Task StartThumbDownload(List<IPageModel> pagesList)
        {
            foreach (var page in pagesList)
            {
                await cacheFileName.Resolve(page, true, false);
            }
        }

        private async void PostStartPageDownload(IPageModel page)
        {
            await StartPageDownload(page);
        }

        /// <summary>
        /// Builds the request from the edition's BasePackUri and the pack name, and saves to the
        /// temp zip path that CorrectDownloadStatus and LoadConfigPackFromFile look for.
        /// </summary>
        private async Task StartPageDownload(IPageModel page)
        {
            var edition = await page.Edition();
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();

            args.Url = edition.BasePackUri + "/" + page.RichPack;

            // This is a substring test, so https bases pass too.
            if (string.IsNullOrEmpty(args.Url) || !args.Url.Contains("http"))
            {
                log.DebugFormat("cancelado download, pois a url não é via http");

                // A non-http base frees the slot and resets the pages to Undefined, so they do not come
                // back as Waiting in this loop.
                await RemoveInQueue(page);
                await UpdatePacksWithStatus(page, EditionDownloadStatus.Undefined);

                PostVerifyQueue();

                return;
            }

            args.Type = DownloadType.InDisk;
            args.Method = DownloadMethod.GET;
            args.DownloadId = await page.PageToken();
            args.SaveFileName = editionService.RichPackTempLocalPath(page);

            // Hook that lets the host rewrite the request per page; a null task keeps the default
            // args, a null result cancels the download.
            var downloadArgsResult = PreparePageRequest?.Invoke(args, page);

            if (downloadArgsResult != null)
            {
                args = await downloadArgsResult;
            }

            if (args == null)
            {
                await RemoveInQueue(page);
                await UpdatePacksWithStatus(page, EditionDownloadStatus.Canceled);
                PostVerifyQueue();
                return;
            }

            IDownloadResult downloadResult = null;

            // The result goes to ProcessRichPackDownload without being awaited, so the Prepared
            // message can be sent while the result is still being handled.
            downloadResult = await downloadManager.Execute(args);

            ProcessRichPackDownload(page, downloadResult);

            IxvelioMessageDownloadProgress
                .Create(IxvelioMessageDownloadProgressType.Prepared, page)
                .Send();
        }

        /// <summary>
        /// Handles the end of one transfer: frees the slot, re-reads the page, and treats the
        /// transfer as failed when the page is gone or was Canceled meanwhile, deleting the
        /// downloaded file. On success the pack's pages are marked from disk, priority packs are
        /// extracted and parsed, and RichPackDownloaded carries the result and the page. The queue
        /// is kicked at the end on every path past the null check.
        /// </summary>
        private async void ProcessRichPackDownload(IPageModel page, IDownloadResult result)
        {
            await RemoveInQueue(page);

            if (page == null)
                return;

            var currentPage = await repository.Get<PageModel>(page.Id);

            var status = result?.ResponseSuccess ?? false;

            if(currentPage == null || currentPage.DownloadStatus == EditionDownloadStatus.Canceled)
            {
                status = false;
                try
                {
                    if (await fileSystem.File.Exists(result?.FullPath))
                    {
                        log.DebugFormat("Apagando arquivo zip {0}.", page.RichPack);
                        await fileSystem.File.Delete(result?.FullPath);
                    }
                }
                catch(Exception e)
                {
                    log.Error(e);
                }
            }

            if (status)
            {
                await UpdateRichPacksStatus(page);

                if (page != null)
                {
                    // Only packs from the last RequestPriority call are loaded now; others wait
                    // for their first LoadRichPack call.
                    if (lastPriority?.Find(obj => obj.RichPack == page.RichPack) != null)
                    {
                        await LoadRichPack(page);
                    }
                }

                var message = new List<object> { result, page };
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.RichPackDownloaded, message).Send();
            }
            else if (currentPage != null && currentPage.DownloadStatus != EditionDownloadStatus.Canceled)
            {
                // Canceled pages are left canceled; other failures are marked DownloadFailed so a later
                // reset can queue them again.
                await UpdatePacksWithStatus(page, EditionDownloadStatus.DownloadFailed);
            }

            PostVerifyQueue();
        }

        /// <summary>
        /// Returns the parsed pack for a page, sharing one load task per page id. The semaphore is
        /// released before awaiting, so a long extraction does not block other pages. A null result
        /// removes the entry so the next call tries again; a task that throws stays until
        /// MonitorPackCache drops it.
        /// </summary>
        public async Task<CyriLia.Framework.Manager.RichPacks.Content.IRichPack> LoadRichPack(IPageModel page)
        {
            if (page == null)
                return null;

            Task<CyriLia.Framework.Manager.RichPacks.Content.IRichPack> configTask = null;

            await configSemaphore.WaitAsync();

            if (richPackCache.ContainsKey(page.Id))
            {
                configTask = richPackCache[page.Id];
            }
            else
            {
                configTask = LoadConfigPack(page);

                if (configTask != null)
                {
                    richPackCache.Add(page.Id, configTask);
                }
            }

            configSemaphore.Release();
            var result = await configTask.ConfigureAwait(false);

            if(result == null)
            {
                await configSemaphore.WaitAsync();

                if (richPackCache.ContainsKey(page.Id))
                {
                    richPackCache.Remove(page.Id);
                }

                configSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// A page with no Layout is read from its downloaded pack on disk; otherwise its Layout
        /// text is parsed directly.
        /// </summary>
        private Task<IRichPack> LoadConfigPack(IPageModel page)
        {
            if (page == null)
                return null;

            if (string.IsNullOrEmpty(page.Layout))
            {
                return LoadConfigPackFromFile(page);
            }

            return LoadConfigPackFromLayout(page);
        }

        private async Task<IRichPack> LoadConfigPackFromLayout(IPageModel page)
        {
            var basePath = "";
            return await configParser.ParseContent(basePath, page.Layout);
        }

        /// <summary>
        /// Extracts the temp zip, if present, into the page's pack path after removing any
        /// directory or file already there, then deletes the zip. Extraction errors are logged, and
        /// the config is still read from whatever is on disk.
        /// </summary>
        private async Task<IRichPack> LoadConfigPackFromFile(IPageModel page)
        {
            if (page == null)
                return null;

            var finalPath = editionService.RichPackLocalPath(page);
            var tempRichPackPath = editionService.RichPackTempLocalPath(page);
            var edition = await page.Edition().ConfigureAwait(false);

            if (await fileSystem.File.Exists(tempRichPackPath).ConfigureAwait(false))
            {
                try
                {
                    if (await fileSystem.Directory.Exists(finalPath).ConfigureAwait(false))
                    {
                        await fileSystem.Directory.Delete(finalPath, true).ConfigureAwait(false);
                    }

                    if (await fileSystem.File.Exists(finalPath).ConfigureAwait(false))
                    {
                        await fileSystem.File.Delete(finalPath).ConfigureAwait(false);
                    }

                    await zip.ExtractZip(tempRichPackPath, finalPath, edition.EstructureId).ConfigureAwait(false);
                    await fileSystem.File.Delete(tempRichPackPath).ConfigureAwait(false);
                }
                catch (Exception e) { log.Error(e); }
            }

            var filePath = await editionService.ConfigPath(page).ConfigureAwait(false);
            IRichPack pack = null;

            try
            {
                pack = await configParser.LoadConfig(filePath);

                // When a dynamicLandscape entry exists, the landscape entry's Subs are replaced by
                // the Childs of its first sub. Example with PageSetId p1: landscape.Subs is [X]
                // and X.Childs is [Y], where Y.Id is p1:dynamicLandscape. That gives
                // landscape.Subs [Y], a single child with the matching id, so landscape is removed
                // and dynamicLandscape is renamed landscape.
                var dynamicLandscape = pack.PageList.Find(p => p.Id == "dynamicLandscape");
                if(dynamicLandscape != null)
                {
                    var landscape = pack.PageList.Find(p => p.Id == "landscape");

                    var dynamicLandscapeContent = landscape.Subs.First().Childs;
                    landscape.Subs = dynamicLandscapeContent;

                    if(dynamicLandscapeContent.Count == 1 &&
                         dynamicLandscapeContent.First().Id.Equals($"{page.PageSetId}:dynamicLandscape"))
                    {
                        pack.PageList.Remove(landscape);
                        dynamicLandscape.Id = "landscape";
                    }
                }

                // Same rewrite for portrait, using dynamicPortrait and the id p1:dynamicPortrait.
                var dynamicPortrait = pack.PageList.Find(p => p.Id == "dynamicPortrait");
                if (dynamicPortrait != null)
                {
                    var portrait = pack.PageList.Find(p => p.Id == "portrait");

                    var dynamicPortraitContent = portrait.Subs.First().Childs;
                    portrait.Subs = dynamicPortraitContent;

                    if (dynamicPortraitContent.Count == 1 &&
                         dynamicPortraitContent.First().Id.Equals($"{page.PageSetId}:dynamicPortrait"))
                    {
                        pack.PageList.Remove(portrait);
                        dynamicPortrait.Id = "portrait";
                    }
                }

            }
            catch (Exception e) { log.Error(e); }

            // When no config could be parsed, the extracted directory is removed so the extraction
            // does not stay on disk.
            if (pack == null)
            {
                if (await fileSystem.Directory.Exists(finalPath).ConfigureAwait(false))
                {
                    await fileSystem.Directory.Delete(finalPath, true).ConfigureAwait(false);
                }
            }

            return pack;
        }

        /// <summary>
        /// Every 30 seconds, drops cache entries whose task finished with a null or failed result,
        /// or whose pack's Created time is 60 seconds or more in the past; running tasks are kept.
        /// Example: a pack created 45 seconds before a check survives it and is removed at the next
        /// check, when it is 75 seconds old.
        /// </summary>
        private async void MonitorPackCache()
        {
            await configSemaphore.WaitAsync();
            var keys = richPackCache.Keys.ToList();

            foreach (var key in keys)
            {
                var task = richPackCache[key];

                if (task.IsCompleted)
                {
                    var richPack = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

                    if (richPack != null)
                    {
                        var date = richPack.Created;
                        if ((DateTime.Now - date).TotalSeconds >= 60)
                        {
                            richPackCache.Remove(key);
                        }
                    }
                    else
                    {
                        richPackCache.Remove(key);
                    }
                }
            }
            configSemaphore.Release();

            await Task.Delay(TimeSpan.FromSeconds(30));
            // Calls itself without awaiting after the delay, so the check repeats indefinitely.
            MonitorPackCache();
        }

        /// <summary>
        /// Empties the cache outright, including tasks still running; callers already awaiting
        /// those tasks still get their results.
        /// </summary>
        private async void CleanAllCache()
        {
            await configSemaphore.WaitAsync();
            richPackCache.Clear();
            configSemaphore.Release();
        }

        public void PauseDownloads()
        {
            // pausa downloads
            this.downloadPaused = true;
        }

        /// <summary>
        /// While transfers are still in flight, their completions kick the queue, so a new pass
        /// starts here only when downloadMap is empty.
        /// </summary>
        public async void ResumeDownloads()
        {
            downloadPaused = false;

            if (downloadMap.Any())
            {
                return;
            }

            PostVerifyQueue();
        }
    }
}
