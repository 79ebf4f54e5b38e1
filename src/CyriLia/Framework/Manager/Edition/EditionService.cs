/*
 * Keeps the local edition database in step with the server and manages each edition's files on
 * disk. List, search, category and facet requests go through the URL and download services, are
 * parsed, and are reconciled by SynchronizeEditions into insert, update and delete sets written in
 * one transaction. LoadEdition fetches one edition's structure and merges the edition, its pages
 * and its assets through UpdateLocalEditionStructure, one load at a time. Reading and
 * visualization permissions link editions to the auth service's user levels. The RemoveFromDisk
 * overloads mark pages deleted, delete directories and announce each removal.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using CyriLia.Framework.Log;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Watermark;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Author;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Extensions;

namespace CyriLia.Framework.Manager.Edition
{
    [LazySingletonIoC]
    public class EditionService : IEditionService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EditionService));

        private readonly IConfigManager configManager;
        private readonly IEditionListParser editionListParser;
        private readonly IEditionParser editionParser;
        private readonly IDownloadManager downloadManager;
        private readonly IRDPFileSystem fileSystem;
        private readonly IUrlService urlService;
        private readonly IRepository repository;
        private readonly IDeviceInfo deviceInfo;
        private readonly IAuthService authService;
        private readonly INetworkReachabilty networkReachabilty;
        private readonly IMvxMessenger messenger;
        private readonly IWatermarkService watermarkService;
        private readonly IPurchaseService purchaseService;
        private readonly IContentFragmentService fragmentService;
        private readonly IAuthorService authorService;



        /// <summary>
        /// Resolved in the constructor. Its NewMessage callback sends user-interaction messages to
        /// NewUserInteraction.
        /// </summary>
        private IIxvelioMessageUserInteraction UserInteraction { get; set; }
        /// <summary>
        /// ReloadEdition sets this to true, and nothing in this class resets it.
        /// </summary>
        public bool ForceEditionStructureRemoteUpdate { get; set; }


        /// <summary>
        /// List events use this service as sender. EditionListUpdating carries no list,
        /// EditionListUpdated carries the synchronized list, and EditionListUpdateFail carries
        /// null.
        /// </summary>
        public event EditionListHandler EditionListUpdating;
        public event EditionListHandler EditionListUpdated;
        public event EditionListHandler EditionListUpdateFail;
        /// <summary>
        /// EditionLoading gets a null model and the id. EditionLoaded and EditionLoadFail get the
        /// result and the id, and the result is null on failure. EditionContentRemoved gets the
        /// removed edition.
        /// </summary>
        public event EditionHandler EditionLoading;
        public event EditionHandler EditionLoaded;
        public event EditionHandler EditionLoadFail;
        public event EditionHandler EditionContentRemoved;
        /// <summary>
        /// Optional hook that may replace the request arguments, both for an edition's structure
        /// download and for its search-database download. A null task or a null result keeps the
        /// prepared arguments in both places.
        /// </summary>
        public Func<IDownloadArgs, IEditionModel, Task<IDownloadArgs>> PrepareEditionRequest { get; set; }
        /// <summary>
        /// Optional callbacks that receive each list fetched from a restricted (user, store,
        /// private or interest) service or a public service. They are awaited before the list is
        /// returned, and they receive null when the service entry is missing or the request failed.
        /// </summary>
        public Func<List<IEditionModel>, Task> NewRestrictedContent { get; set; }
        public Func<List<IEditionModel>, Task> NewPublicContent { get; set; }

        /// <summary>
        /// An initial count of 1 makes this a lock: LoadEdition(IEditionModel) waits here, so only
        /// one load runs at a time.
        /// </summary>
        private readonly SemaphoreSlim updatingEdition = new SemaphoreSlim(1);

        public EditionService(IConfigManager configManager,
                              IEditionListParser editionListParser,
                              IEditionParser editionParser,
                              ICategoryParser categoryParser,
                              IDownloadManager downloadManager,
                              IRDPFileSystem fileSystem,
                              IUrlService urlService,
                              IRepository repository,
                              IDeviceInfo deviceInfo,
                              IAuthService authService,
                              IParameterBuilder parameterBuilder,
                              INetworkReachabilty networkReachabilty,
                              IMvxMessenger messenger,
                              IWatermarkService watermarkService,
                              IPurchaseService purchaseService,
                              IContentFragmentService fragmentService,
                              IAuthorService authorService)
        {
            this.editionListParser = editionListParser;
            this.editionParser = editionParser;
            this.downloadManager = downloadManager;
            this.fileSystem = fileSystem;
            this.urlService = urlService;
            this.repository = repository;
            this.configManager = configManager;
            this.deviceInfo = deviceInfo;
            this.authService = authService;
            this.networkReachabilty = networkReachabilty;
            this.messenger = messenger;
            this.watermarkService = watermarkService;
            this.purchaseService = purchaseService;
            this.fragmentService = fragmentService;
            this.authorService = authorService;
            // Resolving and subscribing here means a RemoveEdition interaction can delete content
            // as soon as this service exists.
            UserInteraction = Mvx.IoCProvider.Resolve<IIxvelioMessageUserInteraction>();
            UserInteraction.NewMessage = NewUserInteraction;
            UserInteraction.Subscribe();
        }

        /// <summary>
        /// Handles only RemoveEdition messages that carry an edition. Other messages are ignored.
        /// </summary>
        private async void NewUserInteraction(object o)
        {
            IIxvelioMessageUserInteraction push = o as IIxvelioMessageUserInteraction;

            if (push == null)
            {
                return;
            }

            switch (push.Type)
            {
                case IxvelioMessageUserInteractionType.RemoveEdition:
                    IEditionModel model = push.Data as IEditionModel;

                    if (model != null)
                    {
                        // Awaited inside an async void handler, so the message callback returns to
                        // its caller before the removal completes.
                        await RemoveFromDisk(model);
                    }

                    break;
            }
        }

        /// <summary>
        /// Grants reading permission to the active user level. With no active level, a publicly
        /// accessible edition falls back to the everyone level. Otherwise nothing is granted.
        /// </summary>
        public async Task AddReadingPermission(IEditionModel model)
        {

            if (model == null)
            {
                return;
            }

            var activeUser = await authService.ActiveLevel();
            if (activeUser == null && model.PublicAccess)
            {
                activeUser = await authService.EveryoneLevel();
            }

            if (activeUser == null)
            {
                return;
            }

            await model.AddReadingPermission(activeUser).ConfigureAwait(false);
        }

        /// <summary>
        /// Chooses the level the same way as AddReadingPermission: the active level, else the
        /// everyone level for a publicly accessible edition, else nothing. The permission is then
        /// stored on the model.
        /// </summary>
        public async Task AddVisualizationPermission(IEditionModel model)
        {

            if (model == null)
            {
                return;
            }

            var activeUser = await authService.ActiveLevel();
            if (activeUser == null && model.PublicAccess)
            {
                activeUser = await authService.EveryoneLevel();
            }

            if (activeUser == null)
            {
                return;
            }

            await model.AddVisualizationPermission(activeUser).ConfigureAwait(false);
        }

        
        /// <summary>
        /// Inserts a row that has only the id set. Every other field keeps the model's default
        /// until a merge or an update fills it.
        /// </summary>
        private async Task<IEditionModel> CreateEdition(int editionId)
        {
            EditionModel edition = new EditionModel
            {
                Id = editionId
            };

            // Inserted immediately, so a later GetEdition with the same id finds the row.
            await edition.Insert().ConfigureAwait(false);

            return edition;
        }

        /// <summary>
        /// Re-targets a lambda written against IEditionModel so the repository can query
        /// EditionModel with the same parameter and body.
        /// </summary>
        public async Task<IEditionModel> Edition(Expression<Func<IEditionModel, bool>> expression)
        {
            var info = Expression.Lambda<Func<EditionModel, bool>>(Expression.Convert(expression.Body, typeof(bool)), expression.Parameters);
            return (await repository.QueryFirst<EditionModel>(info).ConfigureAwait(false));
        }

        public async Task<IEditionModel> GetEdition(int id)
        {
            return await repository.Get<EditionModel>(id).ConfigureAwait(false);
        }

        public async Task<IEditionModel> GetEditionByStructure(int id)
        {
            // EstructureId holds the structure id parsed from a list's sunflower-id element. When
            // several rows share it, the first row the repository returns is used.
            return await repository.QueryFirst<EditionModel>(model => model.EstructureId == id).ConfigureAwait(false);
        }

        /// <summary>
        /// An id of 0 returns null and never creates a row.
        /// </summary>
        public async Task<IEditionModel> GetOrCreateEdition(int id)
        {
            if (id == 0)
            {
                return null;
            }

            // For example, GetOrCreateEdition(12) with no stored row 12 inserts a bare row with Id
            // 12 and returns it, and a second call returns that same stored row.
            var edition = await GetEdition(id).ConfigureAwait(false);

            if (edition == null)
            {
                edition = await CreateEdition(id).ConfigureAwait(false);
            }

            return edition;
        }

        /// <summary>
        /// Editions with a visualization permission for any active user level, ordered by Position.
        /// </summary>
        public async Task<List<IEditionModel>> EditionsAvailable()
        {
            var listCredentials = new List<int>();
            var activeUsers = await authService.ActiveLevels().ConfigureAwait(false);
            // listCredentials is reused. It first holds the active level ids, and is then cleared
            // and refilled with the edition ids taken from the matching permissions.
            activeUsers.ForEach(model => listCredentials.Add(model.Id));
            var visualizationPermissions = await repository.Execute<UserVisualizationPermissionModel>(model => listCredentials.Contains(model.UserLevelFk)).ConfigureAwait(false);
            listCredentials.Clear();
            visualizationPermissions.ForEach(model => listCredentials.Add(model.EditionFk));
            // Filtering editions with Contains means an edition granted to several levels still
            // appears once. Ordering is by Position, ascending.
            return new List<IEditionModel>(await (await repository.Query<EditionModel>(model => listCredentials.Contains(model.Id)).ConfigureAwait(false)).OrderBy(model => model.Position).AsList().ConfigureAwait(false));
        }

        public Task<List<IEditionModel>> EditionsDownloaded()
        {
            // The parameterless form covers only the active levels.
            return EditionsDownloaded(false);
        }

        /// <summary>
        /// With allUsers, editions with a reading permission for any user level. Otherwise only
        /// those of the active levels. Both are ordered by Position.
        /// </summary>
        public async Task<List<IEditionModel>> EditionsDownloaded(bool allUsers)
        {
            var listCredentials = new List<int>();

            List<UserReadingPermissionModel> downloadPermissions = null;

            if (allUsers)
            {
                // Takes every reading permission regardless of level, so editions readable by any
                // level ever stored are included.
                downloadPermissions = await repository.GetAll<UserReadingPermissionModel>().ConfigureAwait(false);
            }
            else
            {
                var activeUsers = await authService.ActiveLevels().ConfigureAwait(false);
                activeUsers.ForEach(model => listCredentials.Add(model.Id));

                // A level with no reading permissions contributes nothing, and no active levels at
                // all gives an empty list.
                downloadPermissions = await repository.Execute<UserReadingPermissionModel>(model => listCredentials.Contains(model.UserLevelId)).ConfigureAwait(false);
            }

            listCredentials.Clear();
            downloadPermissions.ForEach(model => listCredentials.Add(model.EditionId));

            return new List<IEditionModel>(await (await repository.Query<EditionModel>(model => listCredentials.Contains(model.Id)).ConfigureAwait(false)).OrderBy(model => model.Position).AsList().ConfigureAwait(false));
        }

        /// <summary>
        /// Downloaded editions that have at least one rented or sample fragment for the active
        /// level. Each edition appears once, and an active user level is required.
        /// </summary>
        public async Task<List<IEditionModel>> EditionsFragmentsDownloaded()
        {

            // The fragment query below reads activeUser.Id, so this path needs an active level.
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            var editions = await EditionsDownloaded();
            var mapEditions = editions.ToDictionary(arg => arg.Id, arg => arg);


            var ids = editions.Select(arg => arg.Id).ToList();
            var result = new List<IEditionModel>();
            // Only fragments of already-downloaded editions count, and each fragment must be
            // rented or a sample and belong to the active level.
            var fragments = await repository.Query<EditionFragmentModel>(frag => ids.Contains(frag.EditionFK) &&
                                                                         (frag.Rented || frag.Sample) &&
                                                                         frag.CredentialLevelFK == activeUser.Id).ConfigureAwait(false);

            // Grouping by EditionFK keeps one fragment per edition, so an edition with three
            // rented fragments is added once. The result follows the fragments' grouping order,
            // not Position.
            fragments.GroupBy(arg => arg.EditionFK).Select(arg => arg.FirstOrDefault()).ForEach(frag => result.Add(mapEditions[frag.EditionFK]));
            return result;
        }

        /// <summary>
        /// Only a positive answer forces a remote structure update and reopens the edition.
        /// </summary>
        void ReloadEdition(object data)
        {
            // data is unboxed as an AlertButtonResult, so any other type throws. A negative answer
            // does nothing.
            if ((AlertButtonResult)data == AlertButtonResult.Positive)
            {
                ForceEditionStructureRemoteUpdate = true;
                // Asks listeners to open the edition again. The flag set just before tells the
                // next load to update the structure from the server.
                messenger.Publish(new IxvelioMessageInteraction(IXVELIOMessageType.OpenEditionInteraction));
            }

        }

        /// <summary>
        /// Falls back to the everyone level when no user is active. The vertical page at the saved
        /// index is preferred, then any page at that index.
        /// </summary>
        public async Task<IPageModel> LastPageRead(IEditionModel edition)
        {
            if (edition == null)
            {
                return null;
            }

            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeUser == null)
            {
                activeUser = await authService.EveryoneLevel().ConfigureAwait(false);
            }
            // The history row is looked up per edition and user level, and its PageIndex is
            // matched against a page's Order.
            var history = await repository.QueryFirst<EditionHistoryReading>(model => model.EditionFk == edition.Id
                                                                       && model.CredentialLevelFk == activeUser.Id).ConfigureAwait(false);
            if (history == null)
            {
                return null;
            }

            var page = await repository.QueryFirst<PageModel>(p => p.Order == history.PageIndex &&
                                                                   p.EditionFK == history.EditionFk && p.Orientation == PublicationOrientation.Portrait).ConfigureAwait(false);
            // The fallback serves cases such as an edition with no portrait page at that order.
            if (page == null)
            {
                page = await repository.QueryFirst<PageModel>(p => p.Order == history.PageIndex &&
                                                                   p.EditionFK == history.EditionFk).ConfigureAwait(false);
            }

            return page;
        }

        public async Task<List<IEditionHistoryReading>> LastEditionsRead(int quantity)
        {
            var user = await authService.ActiveLevel().ConfigureAwait(false);
            if (user == null)
            {
                user = await authService.EveryoneLevel().ConfigureAwait(false);
            }

            var list = await repository.Query<EditionHistoryReading>(m => m.CredentialLevelFk == user.Id).ConfigureAwait(false);
            // Newest first by LastUpdate, limited to quantity rows. A quantity of 0 or less gives
            // an empty list.
            return new List<IEditionHistoryReading>(await list.OrderByDescending(reading => reading.LastUpdate).Take(quantity).AsList().ConfigureAwait(false));
        }

        /// <summary>
        /// Reading history keeps one row per edition and user level. A non-vertical page is
        /// recorded as its related vertical page when that page can be found.
        /// </summary>
        public async Task RegisterPageRead(IPageModel page)
        {
            if (page == null)
            {
                return;
            }

            var correctPage = page;
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeUser == null)
            {
                activeUser = await authService.EveryoneLevel().ConfigureAwait(false);
            }

            var model = await repository.QueryFirst<EditionHistoryReading>(r => r.EditionFk == correctPage.EditionFK && r.CredentialLevelFk == activeUser.Id) .ConfigureAwait(false);
            await correctPage.Edition().ConfigureAwait(false);

            // For a non-portrait page, Relationship is used as the page set id of the counterpart
            // page, and that page's Order is recorded instead. If no counterpart is found, the
            // page's own Order is stored.
            if (page.Orientation != PublicationOrientation.Portrait)
            {
                var pageSetId = page.Relationship;
                var gotPage = await PageFromPageSetId(pageSetId);
                if (gotPage != null)
                {
                    correctPage = gotPage;
                }
            }

            if (model == null)
            {
                // LastUpdate is local time from DateTime.Now, and LastEditionsRead orders by it.
                model = new EditionHistoryReading
                {
                    EditionFk = correctPage.EditionFK,
                    CredentialLevelFk = activeUser.Id,
                    PageIndex = correctPage.Order,
                    LastUpdate = DateTime.Now
                };

                await model.Insert().ConfigureAwait(false);
            }
            else
            {
                model.PageIndex = correctPage.Order;
                model.LastUpdate = DateTime.Now;

                await model.Update().ConfigureAwait(false);
            }
        }

        public async Task<IPageModel> PageFromPosition(IEditionModel model, int orderPosition)
        {
            // Order is matched within the given edition. model must not be null, since its Id is
            // read.
            return await repository.QueryFirst<PageModel>(m => m.Order == orderPosition && m.EditionFK == model.Id).ConfigureAwait(false);
        }

        public async Task<IPageModel> PageFromPageSetId(int pageSetId)
        {
            // The page set id is matched across all stored pages, so the first page with that id
            // is returned whichever edition it belongs to.
            return await repository.QueryFirst<PageModel>(m => m.PageSetId == pageSetId).ConfigureAwait(false);
        }

        /// <summary>
        /// An id string that does not convert to an integer is reported and yields null.
        /// </summary>
        public async Task<IPageModel> PageFromPageSetId(string pageSetId)
        {
            int pageId = 0;
            try
            {
                // Convert.ToInt32 turns a null string into 0, so a null id searches page set 0.
                // Text such as "abc" throws, is reported, and returns null.
                pageId = Convert.ToInt32(pageSetId);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.EditionParser, e).Send();

                return null;
            }

            return await repository.QueryFirst<PageModel>(m => m.PageSetId == pageId).ConfigureAwait(false);
        }

        public void ResetEditionListPage()
        {
            // Copies the configured first list page into the local page setting, so the local page
            // is back at the first page.
            var page = AppSettings.Get<int>(ConfigType.CONFIG_EDITION_LIST_PAGE);
            AppSettings.Set<int>(ConfigType.CONFIG_EDITION_LIST_PAGE_LOCAL, page);
        }

        [Obsolete]
        public async Task<List<IEditionModel>> LoadEditionList(int page = -1, bool freeContent = true, bool ownedContent = true)
        {
            // Offline, it returns null without raising any list event.
            if (!networkReachabilty.HasInternet())
            {
                return null;
            }

            // The default of -1 leaves the stored local page unchanged.
            if (page != -1)
                AppSettings.Set<int>(ConfigType.CONFIG_EDITION_LIST_PAGE_LOCAL, page);
            AppSettings.Set<bool>(ConfigType.APPS_CONFIGURATION_EDITION_LIST_FREE_CONTENT, freeContent);
            AppSettings.Set<bool>(ConfigType.APPS_CONFIGURATION_EDITION_LIST_OWNED_CONTENT, ownedContent);

            // Raised before the service lookup, so a missing service entry returns null after
            // Updating has already fired.
            EditionListUpdating?.Invoke(this, null);

            var urlService = await this.urlService.ServiceInfo(ServiceType.ServiceTypeListEditionFilteredPrivate).ConfigureAwait(false);
            if (urlService == null)
            {
                return null;
            }

            // Old editions are removed only when the requested page equals the configured first
            // list page, i.e. on a full refresh.
            var removeOldContent = page == AppSettings.Get<int>(ConfigType.CONFIG_EDITION_LIST_PAGE);
            IDownloadArgs downloadArgs = Mvx.IoCProvider.Resolve<IDownloadArgs>();

            var task = new TaskCompletionSource<List<IEditionModel>>();

            downloadArgs.UrlServiceModel = urlService;
            downloadArgs.Type = DownloadType.InMemory;
            downloadArgs.Method = DownloadMethod.POST;
            // The download manager answers through this callback, and the TaskCompletionSource
            // turns that callback into the awaited result below.
            downloadArgs.Callback = async obj =>
            {
                var result = await EditionListLoadResult(obj, removeOldContent).ConfigureAwait(false);
                task.SetResult(result);
            };

            downloadManager.RequestService(downloadArgs);

            return await task.Task;
        }

        public async void LoadOldestEdition(Action<IEditionModel> callback = null)
        {
            IEditionModel edition = await RemotePublicOldestEdition().ConfigureAwait(false);

            // The callback receives null when the service entry is missing or the response was not
            // successful.
            callback?.Invoke(edition);
        }

        public async Task<IEditionModel> RemotePublicOldestEdition()
        {
            return await RemoteEdition(ServiceType.PublicOldestEdition).ConfigureAwait(false);
        }

        public async Task<IEditionModel> RemotePrivateOldestEdition()
        {
            // Private variant of the oldest-edition fetch. No token is added here, only whatever
            // the service entry's own request carries.
            return await RemoteEdition(ServiceType.PrivateOldestEdition).ConfigureAwait(false);
        }

        public async Task<IEditionModel> RemotePublicEdition(int editionId)
        {
            return await UpdateWithRemoteEdition(editionId, ServiceType.PublicEdition);
        }

        public async Task<IEditionModel> RemotePrivateEdition(int editionId)
        {
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            // With no active level the token is null, so no auth_token parameter is added.
            return await UpdateWithRemoteEdition(editionId, ServiceType.PrivateEdition, activeUser?.Token);
        }

        /// <summary>
        /// Fetches an edition and merges it into the local row for editionId, creating that row if
        /// needed. The auth_token parameter is added only when a token is given.
        /// </summary>
        private async Task<IEditionModel> UpdateWithRemoteEdition(int editionId, ServiceType serviceType, string activeLevelToken = null)
        {
            var customParams = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(activeLevelToken))
            {
                customParams.Add("auth_token", activeLevelToken);
            }

            var remoteEdition = await RemoteEdition(serviceType, customParams).ConfigureAwait(false);

            if (remoteEdition == null)
            {
                return null;
            }

            // The remote result is stored under editionId, the id the caller passed, not an id
            // taken from the response.
            var edition = await GetOrCreateEdition(editionId).ConfigureAwait(false);
            // The merged local row, not the parsed remote instance, is saved and returned.
            await edition.MergeModel(remoteEdition, true, 0).ConfigureAwait(false);
            await edition.Update().ConfigureAwait(false);

            return edition;
        }

        private async Task<IEditionModel> RemoteEdition(ServiceType serviceType, Dictionary<string, string> customParams = null)
        {
            var service = await this.urlService.ServiceInfo(serviceType).ConfigureAwait(false);
            if (service == null)
            {
                return null;
            }

            var downloadInfo = await urlService.Convert(service).ConfigureAwait(false);
            // The response is kept in memory, because its Content is read below, rather than
            // written to a file.
            downloadInfo.Type = DownloadType.InMemory;

            // Extra parameters are added after Convert builds the request, so they are sent
            // alongside whatever the service entry defines.
            customParams?.ForEach(obj => downloadInfo.AddParameter(obj.Key, obj.Value));

            var result = await downloadManager.Execute(downloadInfo).ConfigureAwait(false);

            IEditionModel remoteModel = null;

            // An unsuccessful response returns null and reports nothing.
            if (result.ResponseSuccess)
            {
                var content = result.Response.Content;

                // A response starting with "<" is parsed as XML. Anything else is treated as JSON
                // wrapped in WrapperEdition.
                if (content.StartsWith("<", StringComparison.InvariantCulture))
                {
                    remoteModel = await editionListParser.ExtractEdition(content).ConfigureAwait(false);
                }
                else
                {
                    remoteModel = await JsonConvert.DeserializeObject<WrapperEdition>(content)?.Result();
                }
            }

            return remoteModel;
        }

        /// <summary>
        /// Stores the current user login, edition id, content URLs, title and publisher in the
        /// settings that later service requests read. The login falls back to an empty string when
        /// there is no user, system or credential.
        /// </summary>
        private async Task RegisterEditionLoad(IEditionModel model)
        {
            string userLogin = "";
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);

            if (activeUser != null)
            {
                var credentialSystem = await activeUser.System().ConfigureAwait(false);

                if (credentialSystem != null)
                {
                    var user = await credentialSystem.Credential().ConfigureAwait(false);

                    if (user != null)
                    {
                        userLogin = user.Login;
                    }
                }
            }

            // A null content URL is stored as an empty string. The watermark URL below, by
            // contrast, is stored as null when the edition has no active watermark.
            var contentUrl = model.ContentUrl ?? "";

            var watermark = await model.ActiveWatermark().ConfigureAwait(false);

            // Covers a credential whose Login is null.
            userLogin = userLogin ?? "";

            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_USER_LOGIN, userLogin);
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_EDITION_ID, model.Id.ToString());
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_URI, contentUrl);
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_URI_WM, watermark?.ContentUrlWithWatermark);
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_REQUEST_NAME, model.Title);
            // LoadEdition(string) copies this value into the edition it resolves by name, before
            // that edition's own load registers its publisher.
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_PUBLISHER_ID, model.PublisherId);
        }

        /// <summary>
        /// Returns null on a missing or failed response, or when the parser throws. A parse failure
        /// is reported with the raw content attached to the exception data.
        /// </summary>
        private async Task<IEditionModel> Process(IDownloadResult result)
        {
            if (result == null || result.ResponseSuccess != true)
            {
                return null;
            }

            IEditionModel editionModel = null;

            var content = result.Response.Content;
            try
            {
                // Any exception from the parser is caught below, so callers only ever see a null
                // result.
                editionModel = await editionParser.Parse(content).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                e.Data["content"] = content;

                var systemResult = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();

                systemResult.Type = SystemMessageType.EditionParser;
                systemResult.Data = e;

                systemResult.Send();
            }

            return editionModel;
        }

        public async Task<bool> EditionWasRemoteUpdated(int editionId)
        {
            var edition = await GetOrCreateEdition(editionId).ConfigureAwait(false);

            return await EditionWasRemoteUpdated(edition).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when the server reports a structure sync newer than the stored one.
        /// The first time, it stores the remote timestamp and returns false, so a first sync never
        /// counts as an update.
        /// </summary>
        public async Task<bool> EditionWasRemoteUpdated(IEditionModel model)
        {
            if (model == null || networkReachabilty.HasInternet() == false)
            {
                return false;
            }

            // Loading settings are written first because the Edition service request is built from
            // them.
            await RegisterEditionLoad(model);

            var service = await urlService.ServiceInfo(ServiceType.Edition).ConfigureAwait(false);
            var downloadInfo = await urlService.Convert(service).ConfigureAwait(false);
            // Same request as LoadEdition's, but without the PrepareEditionRequest hook.
            downloadInfo.Type = DownloadType.InMemory;

            var result = await downloadManager.Execute(downloadInfo).ConfigureAwait(false);

            var edition = await Process(result).ConfigureAwait(false);

            var status = false;

            if (edition != null)
            {
                // The stored row is read again, so the comparison uses the database's
                // LastStructureSync rather than the caller's copy.
                model = await GetEdition(model.Id).ConfigureAwait(false);

                // DateTime.MinValue means no structure sync has been recorded yet.
                if (model.LastStructureSync == DateTime.MinValue)
                {
                    model.LastStructureSync = edition.LastStructureSync;
                    await model.Update().ConfigureAwait(false);
                }
                else
                {
                    // For example, a stored sync at 10:00 and a remote one at 10:05 give true,
                    // while equal times give false.
                    status = edition.LastStructureSync > model.LastStructureSync;
                }
            }

            return status;
        }

        /// <summary>
        /// If an edition with the same title exists locally, it is loaded directly. Otherwise the
        /// id is resolved remotely and a content URL is built from it.
        /// </summary>
        public async Task<IEditionModel> LoadEdition(string editionName)
        {
            // Matches on Title equality. A stored match skips the remote lookup entirely.
            IEditionModel edition = await repository.QueryFirst<EditionModel>(q => q.Title.Equals(editionName));
            if (edition != null)
            {
                return await LoadEdition(edition);
            }

            // The requested name is stored in the loading settings before the WrapperEdition
            // request is built.
            AppSettings.Set(ConfigType.CONFIG_EDITION_LOADING_REQUEST_NAME, editionName);

            var service = await urlService.ServiceInfo(ServiceType.WrapperEdition).ConfigureAwait(false);

            if (service == null)
            {
                return null;
            }

            var downloadInfo = await urlService.Convert(service).ConfigureAwait(false);
            downloadInfo.Type = DownloadType.InMemory;

            var result = await downloadManager.Execute(downloadInfo).ConfigureAwait(false);
            try
            {
                var wrapp = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(result.Response.Content);
                // Expects JSON shaped as {"edition": {"id": ...}}. Any other shape throws and is
                // reported, and the edition stays null, so nothing is loaded.
                var editionId = Convert.ToInt32(wrapp["edition"]["id"]);

                // An id of 0 makes GetOrCreateEdition return null. The next line then throws, the
                // catch reports it, and nothing is loaded.
                edition = await GetOrCreateEdition(editionId);
                // The content URL comes from a fixed template whose only variable part is the
                // resolved id.
                edition.ContentUrl = string.Format("https://reader.example/richReader/getEditionXml?editionId={0}&device=IPAD", editionId);
                edition.PublisherId = AppSettings.Get<int>(ConfigType.CONFIG_EDITION_LOADING_PUBLISHER_ID);
                await edition.Update();
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.EditionParser, e).Send();
            }

            // If the failure comes after GetOrCreateEdition has returned, edition is already set
            // and is still loaded.
            if (edition != null)
                edition = await LoadEdition(edition);

            return edition;
        }

        public async Task<IEditionModel> LoadEdition(int editionId)
        {
            return await LoadEdition(await GetOrCreateEdition(editionId).ConfigureAwait(false)).ConfigureAwait(false);
        }

        /// <summary>
        /// Only one edition load runs at a time. The semaphore is released however the load ends,
        /// an exception included.
        /// </summary>
        public async Task<IEditionModel> LoadEdition(IEditionModel edition)
        {
            // The wait comes before the try, so the finally only releases a semaphore this call
            // actually holds.
            await updatingEdition.WaitAsync();
            try
            {
                // Sender is null, and only the id identifies the edition.
                EditionLoading?.Invoke(null, edition.Id);

                // Registers this edition as the one being loaded before the Edition request is
                // converted.
                await RegisterEditionLoad(edition);

                var service = await urlService.ServiceInfo(ServiceType.Edition).ConfigureAwait(false);
                var args = await urlService.Convert(service).ConfigureAwait(false);
                args.Type = DownloadType.InMemory;

                // The PrepareEditionRequest hook may replace the request arguments. If it returns
                // null, the prepared defaults are kept.
                var editionArgsTask = PrepareEditionRequest?.Invoke(args, edition);
                if (editionArgsTask != null)
                {
                    var editionArgs = await editionArgsTask;
                    if (editionArgs != null)
                    {
                        args = editionArgs;
                    }
                }

                IEditionModel remoteEdition = null;

                // args is null only if Convert returned null. In that case no download happens,
                // and the local fallback below is tried.
                if (args != null)
                {
                    var result = await downloadManager.Execute(args).ConfigureAwait(false);
                    remoteEdition = await Process(result).ConfigureAwait(false);
                }


                bool failProcess = false;

                IEditionModel processResult;
                if (remoteEdition != null)
                {
                    // The parsed edition takes the local id, so the structure update targets the row
                    // being loaded regardless of the id in the response.
                    remoteEdition.Id = edition.Id;
                    processResult = await UpdateLocalEditionStructure(remoteEdition).ConfigureAwait(false);
                }
                else if (await HasReadingPermission(edition).ConfigureAwait(false) && !string.IsNullOrEmpty(edition.BasePackUri))
                {
                    processResult = edition;
                }
                else
                {
                    failProcess = true;
                    processResult = null;
                }

                if (failProcess)
                {
                    // Failure raises EditionLoadFail with a null model. It then publishes
                    // EditionOpenEditionFail through a freshly resolved messenger, not the
                    // injected one.
                    EditionLoadFail?.Invoke(processResult, edition.Id);
                    Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.EditionOpenEditionFail, edition));
                }
                else
                {
                    // The search database download runs without being awaited, so EditionLoaded fires
                    // before that download finishes.
                    DownloadSearchDatabase(processResult);
                    EditionLoaded?.Invoke(processResult, processResult.Id);
                }

                // Null after a failed load. Otherwise it is the stored edition, re-read after a
                // structure update or unchanged in the fallback case.
                return processResult;
            }
            finally
            {
                updatingEdition.Release();
            }
        }

        [Obsolete("Utilizar nova assinatura: LoadEdition")]
        public Task<IEditionModel> LoadEditionWithModel(IEditionModel edition)
        {
            return LoadEdition(edition);
        }

        [Obsolete("Use SearchInPublicEditions, SearchInUserEditions ou SearchInStoreEditions")]
        public async Task<List<IEditionModel>> SearchInEdition(Dictionary<string, object> filter)
        {
            var lowService = await urlService.ServiceInfo(ServiceType.ServiceTypeSearchInEditionIndex).ConfigureAwait(false);

            if (lowService == null)
            {
                log.Error("Serviço não encontrado: ServiceType.SearchInEdition");

                return null;
            }

            var task = new TaskCompletionSource<List<IEditionModel>>();

            IDownloadArgs lowDownloadInfo = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            lowDownloadInfo.UrlServiceModel = lowService;
            lowDownloadInfo.Type = DownloadType.InMemory;

            // Each filter entry becomes one request parameter, with its key as the name.
            foreach (var key in filter.Keys)
            {
                lowDownloadInfo.AddParameter(key, filter[key]);
            }

            lowDownloadInfo.Callback = async response =>
            {
                // removeOldContent is false, so a search never deletes stored editions.
                // EditionListUpdated or EditionListUpdateFail still fire.
                var result = await EditionListLoadResult(response, false).ConfigureAwait(false);
                task.SetResult(result);
            };

            downloadManager.RequestService(lowDownloadInfo);

            return await task.Task;
        }


        /// <summary>
        /// The search variants differ only in service type and in which callback gets the result.
        /// Public services feed NewPublicContent, and user and store services feed
        /// NewRestrictedContent.
        /// </summary>
        public async Task<List<IEditionModel>> SearchInPublicEditions(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchPublicEdition, filter);

            if (NewPublicContent != null)
                await NewPublicContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> SearchInUserEditions(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchUserEdition, filter);
            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> SearchInStoreEditions(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchStoreEdition, filter);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> SearchInPublicMetadata(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchPublicMetadata, filter);

            if (NewPublicContent != null)
                await NewPublicContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> SearchInUserMetadata(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchUserMetadata, filter);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> SearchInStoreMetadata(Dictionary<string, object> filter)
        {
            var list = await Search(ServiceType.ServiceTypeSearchStoreMetadata, filter);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);

            return list;
        }

        /// <summary>
        /// The callbacks receive null Editions when the facet search failed.
        /// </summary>
        public async Task<IEditionFacetable> SearchInPublicFacetable(Dictionary<string, object> filter)
        {
            var list = await SearchFacetable(ServiceType.ServiceTypeFacetablePublic, filter);

            if (NewPublicContent != null)
                await NewPublicContent(list?.Editions);

            return list;
        }

        public async Task<IEditionFacetable> SearchInUserFacetable(Dictionary<string, object> filter)
        {
            var list = await SearchFacetable(ServiceType.ServiceTypeFacetableAuth, filter);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list?.Editions);

            return list;
        }

        private async Task<IEditionFacetable> SearchFacetable(ServiceType serviceType, Dictionary<string, object> filter)
        {
            var service = await urlService.ServiceInfo(serviceType).ConfigureAwait(false);
            // Only the two facetable service types are accepted. Any other type returns null even
            // when a service entry exists.
            if (service == null || !(serviceType == ServiceType.ServiceTypeFacetablePublic || serviceType == ServiceType.ServiceTypeFacetableAuth))
            {
                log.ErrorFormat("Serviço não encontrado: {0}", service);

                return null;
            }


            IEditionFacetable result = null;

            try
            {
                var downloadInfo = await urlService.Convert(service).ConfigureAwait(false);
                downloadInfo.Type = DownloadType.InMemory;

                foreach (var key in filter.Keys)
                {
                    downloadInfo.AddParameter(key, filter[key]);
                }

                // Authors from the authenticated facet are synced as Private, and those from the
                // public facet as Public.
                var privateInfo = serviceType == ServiceType.ServiceTypeFacetableAuth;

                var response = await downloadManager.Execute(downloadInfo).ConfigureAwait(false);

                result = await EditionFacetable.FromJson(response.Response.Content).ConfigureAwait(false);

                // Editions are reconciled with removeOldEditions false, so facet results never
                // delete stored editions.
                result.Editions = await SynchronizeEditions(result.Editions, false).ConfigureAwait(false);
                result.Authors = await authorService.SyncLocalAuthors(result.Authors, privateInfo ? VisibilityType.Private : VisibilityType.Public).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                // Any failure, including a null response, is reported here. If parsing had already
                // succeeded, the partly processed result is still returned.
                IxvelioSystemMessage.Create(SystemMessageType.EditionParser, e).Send();
            }
            return result;
        }

        private async Task<List<IEditionModel>> Search(ServiceType serviceType, Dictionary<string, object> filter)
        {
            var service = await urlService.ServiceInfo(serviceType).ConfigureAwait(false);

            if (service == null)
            {
                log.ErrorFormat("Serviço não encontrado: {0}", service);

                return null;
            }

            IDownloadArgs lowDownloadInfo = await urlService.Convert(service).ConfigureAwait(false);
            lowDownloadInfo.Type = DownloadType.InMemory;

            foreach (var key in filter.Keys)
            {
                lowDownloadInfo.AddParameter(key, filter[key]);
            }

            // Executes directly and awaits the result, unlike the callback-based list loads. List
            // events still fire through EditionListLoadResult.
            var response = await downloadManager.Execute(lowDownloadInfo).ConfigureAwait(false);

            return await EditionListLoadResult(response, false).ConfigureAwait(false);
        }


        /// <summary>
        /// Skips the download when there is no search URL or when the file already exists, so it
        /// runs at most once per stored file.
        /// </summary>
        private async void DownloadSearchDatabase(IEditionModel edition)
        {
            if (string.IsNullOrEmpty(edition.SearchUrl))
            {
                return;
            }

            // The existing file doubles as the record that the search database was downloaded.
            if (await fileSystem.File.Exists(edition.SearchFilePath).ConfigureAwait(false))
            {
                return;
            }

            log.DebugFormat("Indo fazer download do banco de busca: {0}", edition.SearchUrl);

            IDownloadArgs args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            // POST, with the response written to disk.
            args.Method = DownloadMethod.POST;
            args.Type = DownloadType.InDisk;
            args.Url = edition.SearchUrl;

            var editionArgsTask = PrepareEditionRequest?.Invoke(args, edition);
            if (editionArgsTask != null)
            {
                var editionArgs = await editionArgsTask;
                if (editionArgs != null)
                {
                    args = editionArgs;
                }
            }

            // The hook may return null to cancel the search download.
            if (args == null)
                return;

            // Set after the hook runs, so the file name is forced even on arguments the hook
            // supplied.
            args.SaveFileName = edition.SearchFilePath;
            // Only the outcome is logged. Nothing awaits this download.
            args.Callback = result =>
            {
                log.DebugFormat("Finalizado download do banco de busca. Sucesso? {0}", result.ResponseSuccess);
            };

            downloadManager.Request(args);
        }

        private async Task<List<IEditionModel>> EditionListLoadResult(IDownloadResult result, bool removeOldContent)
        {
            List<IEditionModel> listEditionList = null;

            // A successful response may still fail later, when parsing yields null.
            if (result.ResponseSuccess)
            {
                listEditionList = await UpdateEditionListSuccess(result, removeOldContent).ConfigureAwait(false);
            }
            else
            {
                UpdateEditionListFail(result);
            }

            return listEditionList;
        }

        private async Task<List<IEditionModel>> UpdateEditionListSuccess(IDownloadResult downloadInfo, bool removeOldEditions, int currentPage = -1)
        {
            // A null parse result also goes down the failure path and raises
            // EditionListUpdateFail.
            var listEditionList = await editionListParser
                .ExtractEditionsAsync(downloadInfo.Response.Content).ConfigureAwait(false);

            if (listEditionList == null)
            {
                UpdateEditionListFail(downloadInfo);
                return null;
            }

            // The only caller uses the default of -1, so positions are left as the parser set
            // them.
            if (currentPage != -1)
            {
                // Local positions are spaced by page: page 2 gives 2000, 2001 and so on, so pages
                // do not overlap as long as a page holds fewer than 1000 items.
                var pageIndex = currentPage * 1000;
                listEditionList.ForEach(model =>
                {
                    model.LocalPosition = pageIndex;
                    pageIndex++;
                });
            }
            // The synchronized list replaces the parsed one, so callers receive stored instances.
            listEditionList = await SynchronizeEditions(listEditionList, removeOldEditions);

            // Raised only after the database writes and the permission grants have finished.
            EditionListUpdated?.Invoke(this, listEditionList);
            return listEditionList;
        }

        private void UpdateEditionListFail(IDownloadResult downloadInfo)
        {
            // The download result is not passed on, and subscribers receive null.
            EditionListUpdateFail?.Invoke(this, null);
        }

        /// <summary>
        /// Reconciles a received edition list with the local database and returns the stored
        /// instances. Returns null when editions is null.
        /// </summary>
        public async Task<List<IEditionModel>> SynchronizeEditions(List<IEditionModel> editions, bool removeOldEditions)
        {
            if (editions == null)
            {
                return null;
            }

            List<IEditionModel> oldList = null;

            // With removeOldEditions every stored edition is compared, so editions absent from the
            // response may be deleted. Without it only ids present in the response are loaded, so
            // nothing can be deleted.
            if (removeOldEditions)
            {
                var items = await repository.GetAll<EditionModel>().ConfigureAwait(false);
                oldList = new List<IEditionModel>(items);
            }
            else
            {
                var listIds = new List<int>();
                editions.ForEach(obj => listIds.Add(obj.Id));
                var items = await repository.Execute<EditionModel>(m => listIds.Contains(m.Id)).ConfigureAwait(false);
                oldList = new List<IEditionModel>(items);
            }

            var actUser = await authService.ActiveLevels().ConfigureAwait(false);

            // Duplicate ids in the response collapse to the first occurrence, through MapFromList.
            var oldMap = await MapFromList(x => x.Id, oldList).ConfigureAwait(false);
            var newMap = await MapFromList(x => x.Id, editions).ConfigureAwait(false);

            var insertList = new List<IEditionModel>();
            var updateList = new List<IEditionModel>();
            var deleteList = new List<IEditionModel>();

            var notUpdateList = new List<IEditionModel>();

            // The keys are the distinct received ids.
            foreach (var item in newMap.Keys)
            {
                // receivedEdition holds the freshly received edition from newMap;
                // storedEdition below is the stored row that gets merged into.
                var receivedEdition = newMap[item];

                if (oldMap.ContainsKey(item))
                {
                    var storedEdition = oldMap[item];

                    // An existing row is rewritten only when LastUpdate or RawServerData differ.
                    // Otherwise it is returned unchanged through notUpdateList, so unchanged
                    // editions cost no database write.
                    if (receivedEdition.LastUpdate != storedEdition.LastUpdate
                        || receivedEdition.RawServerData != storedEdition.RawServerData)
                    {
                        // The stored RawServerData is captured before the merge. If the incoming
                        // copy carries none, the old value is put back, so a sparse list response
                        // cannot wipe the stored server data.
                        var storedRawServerData = storedEdition.RawServerData; 

                        await storedEdition.MergeModel(receivedEdition, false, 0).ConfigureAwait(false);

                        if (string.IsNullOrEmpty(storedEdition.RawServerData) && !string.IsNullOrEmpty(storedRawServerData))
                        {
                            storedEdition.RawServerData = storedRawServerData;
                        }

                        updateList.Add(storedEdition);
                    }
                    else
                    {
                        notUpdateList.Add(storedEdition);
                    }

                    // Whatever is left in oldMap after this loop was not in the response. Those
                    // rows become candidates for deletion below.
                    oldMap.Remove(receivedEdition.Id);
                }
                else
                {
                    // A received edition with no stored row is inserted as the received instance
                    // itself.
                    insertList.Add(receivedEdition);
                }

                // Watermarks are registered for every received edition, whether it is inserted,
                // updated or unchanged.
                await watermarkService.AddWatermark(receivedEdition, await receivedEdition.Watermarks().ConfigureAwait(false)).ConfigureAwait(false);

            }

            // A leftover edition is deleted only when no user level holds a reading permission on
            // it. Editions the user can still read locally survive a list refresh that omits them.
            foreach (var item in oldMap.Values)
            {
                if (await CanRemoveEdition(item).ConfigureAwait(false))
                {
                    deleteList.Add(item);
                }
            }

            // The returned list is ordered as inserted, then updated, then unchanged, not in the
            // order the server sent.
            var newEditions = new List<IEditionModel>();
            // The returned list is built before the transaction, but it holds the same instances
            // that are then written.
            newEditions.AddRange(insertList);
            newEditions.AddRange(updateList);
            newEditions.AddRange(notUpdateList);

            // Inserts, updates and deletes run in one transaction. Visualization permissions are
            // added only afterwards, once the inserted rows exist.
            await repository.InTransaction(transactionId =>
            {
                foreach (var item in insertList)
                {
                    // Each write gets the transaction id, so all three lists commit together.
                    item.Insert(transactionId);
                }

                foreach (var item in updateList)
                {
                    item.Update(transactionId);
                }

                foreach (var item in deleteList)
                {
                    item.Delete(transactionId);
                }
            }).ConfigureAwait(false);

            // Visualization permissions go only to inserted editions, so updated ones keep the
            // permissions they had. They are added in parallel, and all are awaited.
            List<Task> taskList = new List<Task>();
            foreach (var item in insertList)
            {
                taskList.Add(AddVisualizationPermission(item));
            }
            await Task.WhenAll(taskList.ToArray()).ConfigureAwait(false);

            // For example, if the server sends ids 3, 1 and 2, where 2 is new and 1 changed, the
            // result is 2, 1, 3.
            return newEditions;
        }

        /// <summary>
        /// Saves a parsed edition structure. If the edition is new, it is inserted with all
        /// children. Otherwise it is merged, then pages and assets are reconciled. It always
        /// returns a fresh read from the database.
        /// </summary>
        public async Task<IEditionModel> UpdateLocalEditionStructure(IEditionModel newEdition)
        {
            var currentEdition = await GetEdition(newEdition.Id).ConfigureAwait(false);
            // Watermarks are registered before the insert-or-merge branch, so both paths get them.
            await watermarkService.AddWatermark(newEdition, await newEdition.Watermarks().ConfigureAwait(false)).ConfigureAwait(false);

            if (currentEdition == null)
            {
                log.Debug("Edição ainda não existia no banco de dados, inserindo um novo registro");
                await newEdition.Insert().ConfigureAwait(false);
                // Insert writes the edition row, and SaveAll writes its children.
                await newEdition.SaveAll().ConfigureAwait(false);
                return await GetEdition(newEdition.Id).ConfigureAwait(false);
            }

            // Fields, pages and assets are merged in this order so the edition row is up to date
            // before child rows are re-linked to currentEdition.Id.
            await currentEdition.MergeModel(newEdition, false, 1).ConfigureAwait(false);
            await currentEdition.Update().ConfigureAwait(false);
            await UpdatePageList(currentEdition, newEdition).ConfigureAwait(false);
            await UpdateAssetList(currentEdition, newEdition).ConfigureAwait(false);

            // Published only on the merge path. A first insert publishes nothing.
            messenger.Publish(new IxvelioMessageInteraction(IXVELIOMessageType.EditionContentStructureSynchronized, currentEdition));
            return await GetEdition(newEdition.Id).ConfigureAwait(false);
        }

        private async Task UpdatePageList(IEditionModel currentEdition, IEditionModel newEdition)
        {
            // Pages are keyed by page set id and orientation, e.g. "42:Portrait". This lets
            // portrait and landscape pages sharing a page set id stay distinct.
            const string fmt = "{0}:{1}";

            // Pages of the stored edition and of the parsed edition are keyed the same way. A
            // duplicate key within one list keeps only its first page.
            var oldList = await currentEdition.Pages().ConfigureAwait(false);
            var newList = await newEdition.Pages().ConfigureAwait(false);

            var oldMap = await MapFromList(arg => String.Format(fmt, arg.PageSetId, arg.Orientation), oldList).ConfigureAwait(false);
            var newMap = await MapFromList(arg => String.Format(fmt, arg.PageSetId, arg.Orientation), newList).ConfigureAwait(false);

            var insertList = new List<IPageModel>();
            var updateList = new List<IPageModel>();
            var deleteList = new List<IPageModel>();

            foreach (var key in newMap.Keys)
            {
                IPageModel oldPage = null;
                var newPage = newMap[key];

                oldMap.TryGetValue(key, out oldPage);

                // A page whose LastUpdate is unchanged keeps its local row, so its download state
                // is preserved. A changed or new page is inserted as the new record and its old
                // row stays in oldMap for deletion.
                if (oldPage != null && oldPage.LastUpdate.Equals(newPage.LastUpdate))
                {
                    //Apenas atualizati os dados do modelo antigo utilizando os dados do modelo novo.
                    await oldPage.MergeModel(newPage, false, 1);
                    updateList.Add(oldPage);
                    oldMap.Remove(key);
                }
                else
                {
                    //Caso nao exista o equivalente antigo isso significa que a pagina foido editada e nesse caso utilizamos o proprio registro da nova edicao
                    newPage.EditionFK = currentEdition.Id;
                    // For example, if the stored page 42:Portrait has LastUpdate T1 and the
                    // received one has T2, the received page is inserted and the stored page is
                    // deleted along with its files.
                    insertList.Add(newPage);
                }

                oldPage = null;
            }

            // Old pages with no unchanged match, whether removed or edited, have their files
            // removed before their rows are deleted.
            deleteList.AddRange(oldMap.Values);

            foreach (var item in deleteList)
            {
                // Files go before the transaction. RemoveFromDisk(IPageModel) also marks every
                // page sharing that rich pack as deleted, in its own transaction.
                await RemoveFromDisk(item).ConfigureAwait(false);
            }

            await repository.InTransaction(transactionId =>
            {
                foreach (var item in insertList)
                {
                    item.Insert(transactionId);
                }

                foreach (var item in updateList)
                {
                    item.Update(transactionId);
                }

                foreach (var item in deleteList)
                {
                    item.Delete(transactionId);
                }
            }).ConfigureAwait(false);
        }

        private async Task UpdateAssetList(IEditionModel currentEdition, IEditionModel newEdition)
        {
            // Assets are keyed by Uri. Unlike pages, an existing asset is always merged, whatever
            // its update time.
            var oldList = await currentEdition.Assets().ConfigureAwait(false);
            var newList = await newEdition.Assets().ConfigureAwait(false);

            var oldMap = await MapFromList(arg => arg.Uri, oldList).ConfigureAwait(false);
            var newMap = await MapFromList(arg => arg.Uri, newList).ConfigureAwait(false);

            var insertList = new List<IAssetModel>();
            var updateList = new List<IAssetModel>();
            var deleteList = new List<IAssetModel>();

            foreach (var key in newMap.Keys)
            {
                IAssetModel oldModel = null;
                var newModel = newMap[key];
                // Every received asset is re-pointed at the local edition id before it is merged
                // or inserted.
                newModel.EditionFK = currentEdition.Id;

                if (oldMap.TryGetValue(key, out oldModel))
                {
                    // The map is keyed by Uri, so a hit always has an equal Uri here. The else
                    // branch is not reached through this key.
                    if (oldModel.Uri == newModel.Uri)
                    {
                        await oldModel.MergeModel(newModel, false, 0);
                        updateList.Add(oldModel);
                        oldMap.Remove(key);
                    }
                    else
                    {
                        insertList.Add(newModel);
                    }
                }
                else
                {
                    insertList.Add(newModel);
                }

                oldModel = null;
            }

            // Stored assets that are no longer listed lose their directory before their rows are
            // deleted.
            deleteList.AddRange(oldMap.Values);

            foreach (var item in deleteList)
            {
                await RemoveFromDisk(item).ConfigureAwait(false);
            }

            await repository.InTransaction(transactionId =>
            {
                foreach (var item in insertList)
                {
                    item.Insert(transactionId);
                }

                foreach (var item in updateList)
                {
                    item.Update(transactionId);
                }

                foreach (var item in deleteList)
                {
                    item.Delete(transactionId);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a lookup keyed by the selector on a worker thread. On duplicate keys the first
        /// model wins and later ones are dropped silently.
        /// </summary>
        private Task<Dictionary<T, TModel>> MapFromList<T, TModel>(Func<TModel, T> value, List<TModel> models)
        {
            // Runs on the thread pool. A selector that returns null throws ArgumentNullException
            // in the dictionary lookup.
            return Task.Run(() =>
            {
                var dictionary = new Dictionary<T, TModel>();

                foreach (var model in models)
                {
                    T val = value(model);

                    if (!dictionary.ContainsKey(val))
                    {
                        dictionary.Add(val, model);
                    }
                }

                return dictionary;
            });
        }


        /// <summary>
        /// Marks the fragment's portrait pages as deleted. Landscape pages are touched only when
        /// they share a rich pack with one of those pages and no downloaded portrait page outside the
        /// fragment still points to them. Files are removed once per rich pack that no remaining
        /// landscape page shares.
        /// </summary>
        public async Task<bool> RemoveFromDisk(IEditionFragment fragment)
        {
            if (fragment == null)
            {
                return false;
            }

            // GetOrCreateEdition inserts a bare edition row when the fragment's edition is not
            // stored.
            var edition = await GetOrCreateEdition(fragment.EditionFK).ConfigureAwait(false);
            var pages = await edition.Pages().ConfigureAwait(false);

            // A portrait page is chosen when its page set id, as text, occurs within any of the
            // fragment's PageSets entries.
            var pagesPortrait = pages.FindAll(page => page.Orientation == PublicationOrientation.Portrait && fragment.PageSets.FirstOrDefault(st => st.Contains(page.PageSetId.ToString())) != null);
            // A landscape page is included when some chosen portrait page's Relationship equals
            // its PageSetId.
            var pagesLandscape = pages.FindAll(page => page.Orientation == PublicationOrientation.Landscape &&
                                               pagesPortrait.Find(pp => pp.Relationship == page.PageSetId) != null);
            // A landscape page still related to a downloaded portrait page outside the fragment is kept.
            pagesLandscape.RemoveAll(page =>
                                     pages.Find(p => p.Orientation == PublicationOrientation.Portrait && !pagesPortrait.Contains(p) &&
                                                p.DownloadStatus != EditionDownloadStatus.Deleted &&
                                                p.DownloadStatus != EditionDownloadStatus.NotDownloaded &&
                                                p.Relationship == page.PageSetId) != null);

            // pagesDelete is keyed by rich pack, so files are removed once per pack. pagesUpdated
            // is keyed by page id, so each page is written once.
            var pagesDelete = new Dictionary<string, IPageModel>();
            var pagesUpdated = new Dictionary<int, IPageModel>();

            foreach (var page in pagesPortrait)
            {
                page.DownloadStatus = EditionDownloadStatus.Deleted;
                if (!pagesUpdated.ContainsKey(page.Id))
                    pagesUpdated.Add(page.Id, page);

                IPageModel landscapePage = null;
                // Only the first remaining landscape page with the same rich pack is marked.
                if ((landscapePage = pagesLandscape.Find(p => p.RichPack == page.RichPack)) != null)
                {
                    landscapePage.DownloadStatus = EditionDownloadStatus.Deleted;
                    if (!pagesUpdated.ContainsKey(landscapePage.Id))
                        pagesUpdated.Add(landscapePage.Id, landscapePage);
                }
                // The files go unless a landscape page that stays shares the rich pack.
                if ((landscapePage != null || pages.Find(p => p.Orientation == PublicationOrientation.Landscape && p.RichPack == page.RichPack) == null)
                    && !pagesDelete.ContainsKey(page.RichPack))
                    pagesDelete.Add(page.RichPack, page);
            }

            // Status changes are saved in one transaction before any files are removed.
            await repository.InTransaction(transactionId =>
            {
                foreach (var item in pagesUpdated.Values)
                {
                    item.Update(transactionId);
                }
            }).ConfigureAwait(false);

            foreach (var page in pagesDelete.Values)
            {
                // RemoveFromDisk(IPageModel) also marks deleted every page with that rich pack,
                // not only the chosen ones.
                await RemoveFromDisk(page).ConfigureAwait(false);
            }
            // True whenever fragment is not null, even when no page matched.
            return true;
        }

        public async Task<bool> RemoveFromDisk(int editionId)
        {
            var model = await GetEdition(editionId).ConfigureAwait(false);

            if (model == null)
            {
                // False only when no stored edition has that id.
                return false;
            }

            return await RemoveFromDisk(model).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes all reading permissions, resets rich pack status, deletes the edition and
        /// temporary directories, deletes the page rows, and clears the download date and base URI.
        /// Directory deletion errors are logged and do not stop the removal.
        /// </summary>
        public async Task<bool> RemoveFromDisk(IEditionModel edition)
        {
            var userPermissions = await edition.ReadingPermission().ConfigureAwait(false);
            foreach (var user in userPermissions)
            {
                // Removing every permission means a later full list refresh that omits this
                // edition can delete it, because CanRemoveEdition then allows it.
                await edition.RemoveReadingPermission(user).ConfigureAwait(false);
            }

            await Mvx.IoCProvider.Resolve<IRichPackService>().ResetDownloadStatus(edition.Id).ConfigureAwait(false);

            // A freshly resolved IDeviceInfo is used here instead of the injected field.
            var deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            var path = deviceInfo.GetEditionDir(edition.Id);

            if (await fileSystem.Directory.Exists(path).ConfigureAwait(false))
                try
                {
                    await fileSystem.Directory.Delete(path, true).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }

            path = RichPackTempLocalPath(edition);
            if (await fileSystem.Directory.Exists(path).ConfigureAwait(false))
                try
                {
                    await fileSystem.Directory.Delete(path, true).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }


            // Page rows are deleted, not just marked. A later structure load sees no stored pages
            // and inserts them all again.
            var pages = await repository.Query<PageModel>(model => model.EditionFK == edition.Id);

            var listPages = await pages.AsList().ConfigureAwait(false);

            await repository.InTransaction(i =>
            {
                foreach (var model in listPages)
                {
                    model.Delete(i);
                }
            }).ConfigureAwait(false);

            // A DownloadDate of DateTime.MinValue means not downloaded. The change is saved
            // through UpdateDownloadProgress.
            edition.DownloadDate = DateTime.MinValue;
            edition.BaseUri = null;
            await edition.UpdateDownloadProgress().ConfigureAwait(false);

            // Three notifications go out: the event, an EditionPagesRemoved interaction and a
            // Remove download-progress message.
            EditionContentRemoved?.Invoke(edition, edition.Id);
            IxvelioMessageInteraction.Send(IXVELIOMessageType.EditionPagesRemoved, edition);

            IxvelioMessageDownloadProgress.Create(IxvelioMessageDownloadProgressType.Remove, edition).Send();

            return true;
        }

        /// <summary>
        /// Every page sharing the rich pack is marked deleted, since they all share one set of
        /// files on disk.
        /// </summary>
        public async Task RemoveFromDisk(IPageModel model)
        {
            var pages = await repository.Execute<PageModel>(prop => prop.RichPack == model.RichPack);

            foreach (var page in pages)
            {
                page.DownloadStatus = EditionDownloadStatus.Deleted;
            }

            // Every page sharing the rich pack is saved in one transaction before the files go.
            await repository.InTransaction(transaction =>
            {
                foreach (var page in pages)
                {
                    page.Update(transaction);
                }
            });

            // The files are removed using the given page's paths only, since all pages of the pack
            // share them.
            await RemoveFilesFromDisk(model);

            IxvelioMessageInteraction.Send(IXVELIOMessageType.PageDownloadRemoved, model);
        }

        private async Task RemoveFilesFromDisk(IPageModel model)
        {
            try
            {
                // Deletes the unpacked directory first, then the downloaded file in the temporary
                // area.
                var localPath = RichPackLocalPath(model);
                if (await fileSystem.Directory.Exists(localPath).ConfigureAwait(false))
                {
                    await fileSystem.Directory.Delete(localPath, true).ConfigureAwait(false);
                }

                localPath = RichPackTempLocalPath(model);
                if (await fileSystem.File.Exists(localPath).ConfigureAwait(false))
                {
                    await fileSystem.File.Delete(localPath).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the caller continues normally.
                log.Error(e.Message);
            }
        }

        public async Task RemoveFromDisk(IAssetModel model)
        {
            try
            {
                var localPath = AssetLocalPath(model);

                // A missing directory is not an error.
                if (!await fileSystem.Directory.Exists(localPath).ConfigureAwait(false))
                {
                    return;
                }

                await fileSystem.Directory.Delete(localPath, true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Deletes whole sections chosen by the bookmark of each section's first page, once per
        /// rich pack. Does nothing when there are no sections.
        /// </summary>
        public async Task RemoveFromDisk(IEditionModel model, List<string> sections)
        {
            if (model == null || sections == null || sections.Count() == 0)
            {
                return;
            }

            var sectionWithPages = await model.Sections(PublicationOrientation.PortraitAndLandscape).ConfigureAwait(false);
            // A section is chosen by its first page's Bookmark. Pages of the chosen sections are
            // then reduced to one per rich pack.
            var allPages = sectionWithPages.FindAll(obj => sections.Contains(obj.First().Bookmark)).SelectMany(arg => arg).GroupBy(arg => arg.RichPack).Select(arg => arg.First());

            await repository.InTransaction(obj =>
            {
                foreach (var item in allPages)
                {
                    // Marked here, and again by RemoveFromDisk(IPageModel), which also covers
                    // pages of the same pack outside the chosen sections.
                    item.DownloadStatus = EditionDownloadStatus.Deleted;
                    item.Update(obj);
                }
            }).ConfigureAwait(false);

            foreach (var page in allPages)
            {
                await RemoveFromDisk(page);
            }

            IxvelioMessageInteraction.Send(IXVELIOMessageType.SectionRemoved, model);
        }

        public async Task<string> ConfigPath(IPageModel model)
        {
            var path = RichPackLocalPath(model);

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }


            string configPath = null;


            if (await fileSystem.Directory.Exists(path).ConfigureAwait(false))
            {
                // Searches the page's rich pack directory for a file named config.xml.
                configPath = await FileUtilities.FinderInPath(fileSystem, "config.xml", path).ConfigureAwait(false);
            }

            return configPath;
        }

        /// <summary>
        /// True when any of the edition's reading permission levels matches an active user level.
        /// </summary>
        public async Task<bool> HasReadingPermission(IEditionModel edition)
        {
            var levels = await authService.ActiveLevels().ConfigureAwait(false);
            // Compares each reading-permission entry's Id with each active level's Id. No active
            // levels gives false.
            return (await edition.ReadingPermission().ConfigureAwait(false)).Find(obj => levels.Find(o => o.Id == obj.Id) != null) != null;
        }

        private async Task<bool> CanRemoveEdition(IEditionModel edition)
        {
            var users = await edition.ReadingPermission();

            // Any reading permission, for any level, keeps the edition.
            return users.Count == 0;
        }

        public async Task<long> EditionSizeInDisk(IEditionModel edition)
        {
            if (edition == null)
            {
                return 0;
            }

            // The size is the edition directory plus its temporary rich pack directory.
            var path = deviceInfo.GetEditionDir(edition.Id);
            var size = await fileSystem.Directory.Size(path).ConfigureAwait(false);

            path = RichPackTempLocalPath(edition);
            // Both directories are measured, and the results are added together.
            size += await fileSystem.Directory.Size(path).ConfigureAwait(false);

            return size;
        }

        public async Task<bool> IsDownloadedEdition(IEditionModel edition)
        {
            return await edition.IsDownloadFinished();
        }

        public string RichPackTempLocalPath(IEditionModel model)
        {
            return fileSystem.Path.Combine(deviceInfo.RichPacksDir, "downloaded", model.Id.ToString());
        }

        /// <summary>
        /// For example, edition 7 with rich pack p1 gives RichPacksDir, then downloaded, then 7,
        /// then p1. The edition's own temporary path is the parent of every page path.
        /// </summary>
        public string RichPackTempLocalPath(IPageModel model)
        {
            return fileSystem.Path.Combine(deviceInfo.RichPacksDir, "downloaded", model.EditionFK.ToString(), model.RichPackName);
        }

        public string RichPackLocalPath(IPageModel model)
        {
            if (model == null)
            {
                return null;
            }

            // The unpacked rich pack directory inside the edition's directory. A null page gives
            // null.
            return fileSystem.Path.Combine(deviceInfo.GetEditionDir(model.EditionFK), model.RichPackName);
        }

        public string AssetLocalPath(IAssetModel model)
        {
            // RemoveFromDisk(IAssetModel) deletes this path as a directory.
            return fileSystem.Path.Combine(deviceInfo.GetEditionDir(model.EditionFK), model.Name);
        }

        public async Task<List<IEditionModel>> ListLocalPublicEditionsFromCategory(ICategoryModel category)
        {
            // The Visible flags used by these filters are set by ConfigListRemoteEditions for each
            // list the edition arrived in.
            return (await ListLocalAllEditionsFromCategory(category).ConfigureAwait(false)).FindAll(model => model.VisibleInPublic);
        }

        public async Task<List<IEditionModel>> ListLocalStoreEditionsFromCategory(ICategoryModel category)
        {
            return (await ListLocalAllEditionsFromCategory(category).ConfigureAwait(false)).FindAll(model => model.VisibleInStore);
        }

        public async Task<List<IEditionModel>> ListLocalPrivateEditionsFromCategory(ICategoryModel category)
        {
            return (await ListLocalAllEditionsFromCategory(category).ConfigureAwait(false)).FindAll(model => model.VisibleInPrivate);
        }

        public async Task<List<IEditionModel>> ListLocalAllEditionsFromCategory(ICategoryModel category)
        {
            var result = new List<IEditionModel>();
            var listIds = new List<int>();
            if (category != null)
            {
                (await repository.Execute<CategoryRelationshipModel>(model => model.CategoryFK == category.Id).ConfigureAwait(false)).ForEach(model => listIds.Add(model.EditionFK));
                result.AddRange(await repository.Execute<EditionModel>(m => listIds.Contains(m.Id)).ConfigureAwait(false));
            }

            return result;
        }

        private async Task RegisterLoadCategory(ICategoryModel category, int page)
        {
            // A null category stores a null loaded-category id.
            await configManager.SaveConfig(ConfigType.CONFIG_LIST_CATEGORY_LOADED, category?.Id.ToString()).ConfigureAwait(false);
            await configManager.SaveConfig(ConfigType.CONFIG_LIST_EDITION_CATEGORY_PAGE, page.ToString()).ConfigureAwait(false);
        }

        public async Task<List<IEditionModel>> ListRemotePublicEditionsFromCategory(ICategoryModel category, int page, Dictionary<string, object> filters = null)
        {
            // The category and page are recorded before the request is made.
            await RegisterLoadCategory(category, page);

            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionCategoryPublic, page, filters);

            if (NewPublicContent != null)
                await NewPublicContent(list);

            return list;

        }

        public async Task<List<IEditionModel>> ListRemoteStoreEditionsFromCategory(ICategoryModel category, int page, Dictionary<string, object> filters = null)
        {
            await RegisterLoadCategory(category, page);

            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionCategoryStore, page, filters);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);


            return list;
        }

        public async Task<List<IEditionModel>> ListRemotePrivateEditionsFromCategory(ICategoryModel category, int page, Dictionary<string, object> filters = null)
        {
            await RegisterLoadCategory(category, page);

            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionCategoryPrivate, page, filters).ConfigureAwait(false);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);


            return list;
        }

        public async Task<List<IEditionModel>> ListRemotePublicEditionsFromFilters(Dictionary<string, object> filters, int page)
        {
            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionFilteredPublic, page, filters);
            if (NewPublicContent != null)
                await NewPublicContent(list);

            return list;
        }

        public async Task<List<IEditionModel>> ListRemotePrivateEditionsFromFilters(Dictionary<string, object> filters, int page)
        {
            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionFilteredPrivate, page, filters);
            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);


            return list;
        }

        public async Task<List<IEditionModel>> ListRemoteStoreEditionsFromFilters(Dictionary<string, object> filters, int page)
        {
            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListEditionFilteredStore, page, filters);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);


            return list;
        }

        public async Task<List<IEditionModel>> ListRemoteInterests(Dictionary<string, object> filters, int page)
        {
            var list = await ConfigListRemoteEditions(ServiceType.ServiceTypeListInterest, page, filters);

            if (NewRestrictedContent != null)
                await NewRestrictedContent(list);

            return list;
        }

        /// <summary>
        /// Saves the page number unless it is -1, waits for the callback result, then marks each
        /// edition visible in the area matching the service type.
        /// </summary>
        private async Task<List<IEditionModel>> ConfigListRemoteEditions(ServiceType serviceType, int page, Dictionary<string, object> filter = null, ConfigType keyFromConfig = ConfigType.CONFIG_EDITION_LIST_PAGE_LOCAL)
        {
            var service = await urlService.ServiceInfo(serviceType).ConfigureAwait(false);
            if (service == null)
            {
                return null;
            }

            // Saved under keyFromConfig, which every caller here leaves at
            // CONFIG_EDITION_LIST_PAGE_LOCAL.
            if (page != -1)
                await configManager.SaveConfig(keyFromConfig, Convert.ToString(page));

            var task = new TaskCompletionSource<List<IEditionModel>>();

            IDownloadArgs downloadInfo = await urlService.Convert(service).ConfigureAwait(false);
            downloadInfo.Type = DownloadType.InMemory;
            // Parse and sync errors are caught inside the callback, so SetResult always runs and
            // the awaiting caller gets null.
            downloadInfo.Callback = async obj =>
            {
                List<IEditionModel> result = null;
                try
                {
                    result = await EditionListLoadResult(obj, false).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
                task.SetResult(result);
            };

            if (filter != null)
            {
                foreach (var key in filter.Keys)
                {
                    downloadInfo.AddParameter(key, filter[key]);
                }
            }

            // The result arrives through the callback above, which completes the task awaited
            // next.
            downloadManager.Request(downloadInfo);

            var editions = await task.Task.ConfigureAwait(false);

            if (editions == null)
            {
                return editions;
            }

            // Visibility flags are only ever set here, never cleared. An edition seen once in a
            // public list stays VisibleInPublic, and interest lists count as private.
            await repository.InTransaction(i =>
            {
                foreach (var edition in editions)
                {
                    if (service.ServiceType == ServiceType.ServiceTypeListEditionFilteredPublic || service.ServiceType == ServiceType.ServiceTypeListEditionCategoryPublic)
                    {
                        edition.VisibleInPublic = true;
                    }

                    if (service.ServiceType == ServiceType.ServiceTypeListEditionFilteredStore || service.ServiceType == ServiceType.ServiceTypeListEditionCategoryStore)
                    {
                        edition.VisibleInStore = true;
                    }

                    if (service.ServiceType == ServiceType.ServiceTypeListEditionFilteredPrivate || service.ServiceType == ServiceType.ServiceTypeListEditionCategoryPrivate || service.ServiceType == ServiceType.ServiceTypeListInterest)
                    {
                        edition.VisibleInPrivate = true;
                    }

                    // Each edition is rewritten inside the one transaction, even when no flag
                    // changed.
                    edition.Update(i);
                }
            }).ConfigureAwait(false);

            return editions;
        }
    }
}
