/*
 * Answers edition requests that arrive from a Cordova web layer as commands with string arguments,
 * and replies to each through a callback identifier. Each public handler parses its arguments
 * (often JSON), calls the edition, category, author, publisher, rating or epub services, wraps the
 * resulting models in serializable wrappers and sends JSON back with a status. The listing
 * handlers share an in-memory cache of serialized responses, keyed by handler name plus raw
 * arguments. That cache is emptied at construction, on logout, on any reachability change and on a
 * self-repeating ten-minute timer. A configuration flag, loaded asynchronously after construction,
 * decides whether new responses are added to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.Categories;
using CyriLia.Framework.Net;
using CyriLia.Framework.Manager.Author;
using CyriLia.Framework.Manager.Publisher;
using Newtonsoft.Json;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Rating;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Authentication;
using System.Runtime.CompilerServices;
using System.Timers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// Every public handler is async void and never returns a result to its caller. Each one
    /// reports its outcome only through the Response calls on the command's CallbackIdentifier, so
    /// every code path is meant to end in exactly one response.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IEditionPluginCommon))]
    public class EditionPluginCommon : BaseCordovaPlugin, IEditionPluginCommon
    {
        #region Keys

        const string KeyAvailableEditionList = "editions";

        #endregion

        public IEditionService EditionService { get; set; }

        public IRichPackService RichPackService { get; set; }

        public ICategoryService CategoryService { get; set; }

        public INetworkReachabilty NetworkReachabilty { get; set; }

        public IAuthorService AuthorService { get; set; }

        public IPublisherService PublisherService { get; set; }

        public IConfigManager ConfigManager { get; set; }

        public IRatingService RatingService { get; set; }

        public IRepository Repository { get; set; }

        public IAuthService AuthService { get; set; }

        public IEpubService EpubService { get; set; }

        /// <summary>
        /// Maps a key built by GenerateCacheKey to the exact JSON string that was sent for it. A
        /// repeated request with identical arguments is answered from here without calling any
        /// service, until ClearCache empties the map.
        /// </summary>
        Dictionary<string, string> CacheEditions { get; set; }

        // Determines if edition querys running now should be cache or not
        bool shouldCacheCordovaResponse = true;

        Queue<IEditionModel> waitingThumbs = new Queue<IEditionModel>();

        int timerRetryToken = -1;

        /// <summary>
        /// The dependencies are stored first, then the event handlers are attached, then the cache
        /// is created and cleared, then the config is read. ClearCache must run after CacheEditions
        /// is assigned because it calls Clear on it.
        /// </summary>
        public EditionPluginCommon(
            IEditionService editionService,
            IRichPackService richPackService,
            ICategoryService categoryService,
            INetworkReachabilty networkReachabilty,
            IAuthorService authorService,
            IPublisherService publisherService,
            IConfigManager configManager,
            IRatingService ratingService,
            IRepository repository,
            IAuthService authService,
            IEpubService epubService)
        {
            EditionService = editionService;
            RichPackService = richPackService;
            CategoryService = categoryService;
            NetworkReachabilty = networkReachabilty;
            AuthorService = authorService;
            ConfigManager = configManager;
            PublisherService = publisherService;
            RatingService = ratingService;
            Repository = repository;
            AuthService = authService;
            EpubService = epubService;

            // From here on, logout and network changes can trigger ClearCache on this instance.
            AddDelegates();

            CacheEditions = new Dictionary<string, string>();

            // Starts the recurring ten-minute clearing loop; see ClearCache.
            ClearCache();

            // Setup is async void, so the constructor continues at its first await. Until the
            // config arrives, shouldCacheCordovaResponse keeps its default of true.
            Setup();
        }

        /// <summary>
        /// If the config entry is missing, caching stays enabled. If it is present, its boolean
        /// value replaces the default for all later Send calls.
        /// </summary>
        async void Setup()
        {
            var config = await ConfigManager.GetConfig(ConfigType.CORDOVA_EDITION_RESPONSES_MUST_BE_CACHED);
            if (config != null)
            {
                shouldCacheCordovaResponse = config.ValueAsBool;
            }
        }

        void AddDelegates()
        {
            AuthService.AuthenticationLogout += AuthService_AuthenticationLogout;
            NetworkReachabilty.StatusChanged += NetworkReachabilty_StatusChanged;
        }

        /// <summary>
        /// The reachability flag is ignored. Any change, going online or offline, drops all cached
        /// listings so the next request goes to the services again.
        /// </summary>
        void NetworkReachabilty_StatusChanged(bool obj)
        {
            ClearCache();
        }

        /// <summary>
        /// Clears cached responses on logout, so listings cached for the previous session are not
        /// served afterwards.
        /// </summary>
        void AuthService_AuthenticationLogout()
        {
            ClearCache();
        }

        /// <summary>
        /// Expects Arguments[0] to be a JSON array of edition wrappers. Each wrapper is converted
        /// to a model one at a time, in order, and the whole list is synchronized in a single call.
        /// </summary>
        public async void InsertEditions(ICDVCommand command)
        {
            try
            {
                var rawEditions = JsonConvert.DeserializeObject<List<WrapperEdition>>(command.Arguments[0]);
                var editions = new List<IEditionModel>();
                foreach (var e in rawEditions)
                {
                    var editionModel = await e.Result();
                    editions.Add(editionModel);
                }
                await EditionService.SynchronizeEditions(editions, false);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception ex)
            {
                // This handler alone also raises a system error message. The reply itself is a
                // bare ERROR without the exception text, unlike the download handlers.
                IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Like InsertEditions, but it then downloads content and grants reading permission for
        /// each edition.
        /// </summary>
        public async void DownloadEditions(ICDVCommand command)
        {
            try
            {
                var rawEditions = JsonConvert.DeserializeObject<List<WrapperEdition>>(command.Arguments[0]);
                var editions = new List<IEditionModel>();
                foreach (var e in rawEditions)
                {
                    var editionModel = await e.Result();
                    editions.Add(editionModel);
                }
                // The list returned by SynchronizeEditions replaces the converted one, so the
                // download and permission steps work on the models the service hands back.
                editions = await EditionService.SynchronizeEditions(editions, false);

                // Editions are processed one after another. If one fails, the loop stops and the
                // catch sends ERROR with the exception message, while editions handled earlier
                // keep their downloads and permissions.
                foreach (var edition in editions)
                {
                    await RichPackService.Download(edition);
                    await EditionService.AddReadingPermission(edition);
                }
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Arguments[0] is a JSON array of integer ids, for example "[12,40]". Each id is fetched
        /// or created, then loaded, then downloaded in list order.
        /// </summary>
        public async void DownloadEditionsById(ICDVCommand command)
        {
            try
            {
                var editionIds = JsonConvert.DeserializeObject<List<int>>(command.Arguments[0]);

                foreach (var i in editionIds)
                {
                    var editionModel = await EditionService.GetOrCreateEdition(i);
                    editionModel = await EditionService.LoadEditionWithModel(editionModel);
                    // The first id that loads as null ends the whole command with a bare ERROR.
                    // Downloads already done for earlier ids are not rolled back.
                    if (editionModel == null)
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    // Epub editions only go through the epub download. Every other content type
                    // gets its reading permission first and its rich pack downloaded afterwards,
                    // which is the reverse of the order in DownloadEditions.
                    if (editionModel.ContentType == ContentType.Epub)
                    {
                        await EpubService.DownloadEpub(editionModel);
                    }
                    else
                    {
                        await EditionService.AddReadingPermission(editionModel);
                        await RichPackService.Download(editionModel);
                    }
                }
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Arguments[0] is a JSON array of integer ids, removed from disk one by one. An exception
        /// stops at that id and leaves earlier removals in place.
        /// </summary>
        public async void DeleteEditionsById(ICDVCommand command)
        {
            try
            {
                var editionIds = JsonConvert.DeserializeObject<List<int>>(command.Arguments[0]);

                foreach (var i in editionIds)
                {
                    await EditionService.RemoveFromDisk(i);
                }
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Arguments are [offset, filters JSON]; both are optional. With no arguments the offset
        /// stays 1 and the filters are null.
        /// </summary>
        public async void Interests(ICDVCommand command)
        {
            try
            {
                // First argument is offset
                int offset = 1;
                Dictionary<string, object> parameters = null;
                if (command.Arguments.Count > 0)
                {
                    offset = Convert.ToInt32(command.Arguments[0]);
                }
                // A missing second argument throws on the index access, and invalid JSON throws in
                // the deserializer. Both are swallowed here, so the request goes on without
                // filters instead of failing.
                try
                {
                    // Second argument is filters
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);
                }
                catch (Exception)
                {
                    parameters = null;
                }
                // The key uses the raw argument strings, not the parsed values. For example,
                // offset "2" with filters "{}" gives "Interests-2-{}", while "02" would give a
                // different key even though it parses to the same offset.
                var key = GenerateCacheKey(command);
                if (CacheEditions.ContainsKey(key))
                {
                    var resultCache = CacheEditions[key];
                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultCache);
                }
                else
                {
                    var list = await EditionService.ListRemoteInterests(parameters, offset);
                    // A null list is reported as ERROR only when there is also no internet. With a
                    // connection, the null list is passed on to Send as it is.
                    if (list == null && !NetworkReachabilty.HasInternet())
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    Send(list, command.CallbackIdentifier, key);
                }
            }
            catch (Exception)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Follows the same argument, cache and error rules as Interests, but reads public editions
        /// through the filter-based query.
        /// </summary>
        public async void PublicEditions(ICDVCommand command)
        {
            try
            {
                // First argument is offset
                int offset = 1;
                Dictionary<string, object> parameters = null;
                if (command.Arguments.Count > 0)
                {
                    offset = Convert.ToInt32(command.Arguments[0]);
                }
                try
                {
                    // Second argument is filters
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);
                }
                catch (Exception)
                {
                    parameters = null;
                }
                var key = GenerateCacheKey(command);
                if (CacheEditions.ContainsKey(key))
                {
                    var resultCache = CacheEditions[key];
                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultCache);
                }
                else
                {
                    var list = await EditionService.ListRemotePublicEditionsFromFilters(parameters, offset);
                    if (list == null && !NetworkReachabilty.HasInternet())
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    // Replacing null with an empty list makes the reply "[]" and gives it the
                    // List<IEditionModel> type, so the non-generic Send overload, which wraps each
                    // model, is chosen.
                    Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, key);
                }
            }
            catch (Exception)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Arguments are [category id or name, offset, filters JSON]. The category is required; the
        /// other two fall back to offset 1 and null filters.
        /// </summary>
        public async void PublicEditionsByCategory(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
                return;
            }

            try
            {
                // First attempt to find the category by the arguments given.
                var receiveValue = command.Arguments[0];
                var category = await FindCategory(receiveValue);

                // If it isn't found, we need to retrieve categories from remote. And try to search the category again.
                if (category == null)
                {
                    // Refreshes the public category list from the remote service so that the
                    // second lookup can find a category that was not yet stored locally.
                    await CategoryService.RemotePublicCategory();
                    category = await FindCategory(receiveValue);
                }

                // First argument is offset
                int offset = 1;
                Dictionary<string, object> parameters = null;
                // The offset sits at index 1 here, one position later than in Interests and
                // PublicEditions, because index 0 holds the category.
                if (command.Arguments.Count > 1)
                {
                    offset = Convert.ToInt32(command.Arguments[1]);
                }
                try
                {
                    // Second argument is filters
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
                }
                catch (Exception)
                {
                    parameters = null;
                }
                // The key includes the category argument, so the same offset and filters under
                // different categories are cached separately.
                var key = GenerateCacheKey(command);
                if (CacheEditions.ContainsKey(key))
                {
                    var resultCache = CacheEditions[key];
                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultCache);
                }
                else
                {
                    var list = await EditionService.ListRemotePublicEditionsFromCategory(category, offset, parameters);
                    // A null result gives a bare ERROR whatever the network state, unlike
                    // Interests and PublicEditions.
                    if (list == null)
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    // The models are wrapped here, so the generic Send receives a
                    // List<WrapperEdition> and serializes it directly. The JSON has the same shape
                    // the non-generic overload produces.
                    var wrapList = new List<WrapperEdition>();
                    foreach (var e in list)
                    {
                        WrapperEdition wrapper = new WrapperEdition();
                        await wrapper.Populate(e);
                        wrapList.Add(wrapper);
                    }
                    Send(wrapList, command.CallbackIdentifier, key);

                }
            }
            catch (Exception)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Same flow as PublicEditionsByCategory, but it refreshes private categories on a miss and
        /// queries private editions.
        /// </summary>
        public async void PrivateEditionsByCategory(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
                return;
            }

            try
            {
                // First attempt to find the category by the arguments given.
                var receiveValue = command.Arguments[0];

                var category = await FindCategory(receiveValue);

                // If it isn't found, we need to retrieve categories from remote. And try to search the category again.
                if (category == null)
                {
                    await CategoryService.RemotePrivateCategory();
                    category = await FindCategory(receiveValue);
                }

                // First argument is offset
                int offset = 1;
                Dictionary<string, object> parameters = null;
                if (command.Arguments.Count > 1)
                {
                    offset = Convert.ToInt32(command.Arguments[1]);
                }
                try
                {
                    // Second argument is filters
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
                }
                catch (Exception)
                {
                    parameters = null;
                }
                var key = GenerateCacheKey(command);
                if (CacheEditions.ContainsKey(key))
                {
                    var resultCache = CacheEditions[key];
                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultCache);
                }
                else
                {
                    var list = await EditionService.ListRemotePrivateEditionsFromCategory(category, offset, parameters);
                    if (list == null)
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    // The list is not null at this point, so the non-generic Send is chosen for
                    // its List<IEditionModel> type and wraps the models itself.
                    Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, key);
                }
            }
            catch (Exception)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Same flow as PublicEditionsByCategory, but it refreshes store categories on a miss and
        /// queries store editions.
        /// </summary>
        public async void StoreEditionsByCategory(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
                return;
            }

            try
            {
                // First attempt to find the category by the arguments given.
                var receiveValue = command.Arguments[0];

                var category = await FindCategory(receiveValue);

                // If it isn't found, we need to retrieve categories from remote. And try to search the category again.
                if (category == null)
                {
                    await CategoryService.RemoteStoreCategory();
                    category = await FindCategory(receiveValue);
                }

                // First argument is offset
                int offset = 1;
                Dictionary<string, object> parameters = null;
                if (command.Arguments.Count > 1)
                {
                    offset = Convert.ToInt32(command.Arguments[1]);
                }
                try
                {
                    // Second argument is filters
                    parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
                }
                catch (Exception)
                {
                    parameters = null;
                }
                var key = GenerateCacheKey(command);
                if (CacheEditions.ContainsKey(key))
                {
                    var resultCache = CacheEditions[key];
                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultCache);
                }
                else
                {
                    var list = await EditionService.ListRemoteStoreEditionsFromCategory(category, offset, parameters);
                    if (list == null)
                    {
                        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                        return;
                    }
                    Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, key);
                }
            }
            catch (Exception)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Arguments are [author name, filters JSON]; both are required, and a missing one ends in
        /// ERROR with the exception message. Results here are never cached.
        /// </summary>
        public async void PublicEditionsByAuthor(ICDVCommand command)
        {
            try
            {
                var savedAuthorName = command.Arguments[0];
                // The name is saved before the lookup, so it is recorded even if the query that
                // follows fails.
                await ConfigManager.SaveConfig(ConfigType.AUTHOR_PAGE_LAST_VIEWED_AUTHOR, savedAuthorName);

                var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);

                // ConfigureAwait(false) lets the rest of the method, including wrapping and the
                // response, continue off the original synchronization context. A null list makes
                // the foreach throw, which the catch reports as ERROR.
                var list = await AuthorService.PublicEditionsByAuthor(parameters).ConfigureAwait(false);

                var wrapperEditions = new List<WrapperEdition>();
                foreach (var e in list)
                {
                    WrapperEdition wrapper = new WrapperEdition();
                    await wrapper.Populate(e);
                    wrapperEditions.Add(wrapper);
                }

                var result = JsonConvert.SerializeObject(wrapperEditions);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, result);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Same as PublicEditionsByAuthor but for private editions, and with the same uncached
        /// result and error rules.
        /// </summary>
        public async void PrivateEditionsByAuthor(ICDVCommand command)
        {
            try
            {
                var savedAuthorName = command.Arguments[0];
                await ConfigManager.SaveConfig(ConfigType.AUTHOR_PAGE_LAST_VIEWED_AUTHOR, savedAuthorName);

                var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);
                var list = await AuthorService.PrivateEditionsByAuthor(parameters).ConfigureAwait(false);

                var wrapperEditions = new List<WrapperEdition>();
                foreach (var e in list)
                {
                    WrapperEdition wrapper = new WrapperEdition();
                    await wrapper.Populate(e);
                    wrapperEditions.Add(wrapper);
                }

                var result = JsonConvert.SerializeObject(wrapperEditions);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, result);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Arguments are [publisher name, filters JSON]. The name is saved as the last viewed
        /// publisher before the query; the result is wrapped and sent without caching.
        /// </summary>
        public async void PublicEditionsByPublisher(ICDVCommand command)
        {
            try
            {
                var name = command.Arguments[0];
                await ConfigManager.SaveConfig(ConfigType.PUBLISHER_PAGE_LAST_VIEWED_PUBLISHER, name);

                var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);

                var list = await PublisherService.PublicEditionsByPublisher(parameters).ConfigureAwait(false);

                var wrapperEditions = new List<WrapperEdition>();
                foreach (var e in list)
                {
                    WrapperEdition wrapper = new WrapperEdition();
                    await wrapper.Populate(e);
                    wrapperEditions.Add(wrapper);
                }

                var result = JsonConvert.SerializeObject(wrapperEditions);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, result);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Private counterpart of PublicEditionsByPublisher, following the same argument order and
        /// the same error rules.
        /// </summary>
        public async void PrivateEditionsByPublisher(ICDVCommand command)
        {
            try
            {
                var name = command.Arguments[0];
                await ConfigManager.SaveConfig(ConfigType.PUBLISHER_PAGE_LAST_VIEWED_PUBLISHER, name);

                var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);

                var list = await PublisherService.PrivateEditionsByPublisher(parameters).ConfigureAwait(false);

                var wrapperEditions = new List<WrapperEdition>();
                foreach (var e in list)
                {
                    WrapperEdition wrapper = new WrapperEdition();
                    await wrapper.Populate(e);
                    wrapperEditions.Add(wrapper);
                }

                var result = JsonConvert.SerializeObject(wrapperEditions);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, result);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Arguments[0] is the JSON filter dictionary. A null search result is answered with a bare
        /// ERROR before any wrapping takes place.
        /// </summary>
        public async void SearchInPublicFacetable(ICDVCommand command)
        {
            try
            {
                Dictionary<string, object> parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);

                IEditionFacetable facetableLibrary = await EditionService.SearchInPublicFacetable(parameters);
                if (facetableLibrary == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }

                var result = new WrapperLibrarySearchFacetable();
                await result.Populate(facetableLibrary);
                var jsonFacetable = JsonConvert.SerializeObject(result);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonFacetable);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Unlike the public search, the result goes to the wrapper without a null check, so a null
        /// result only fails if Populate throws on it.
        /// </summary>
        public async void SearchInUserFacetable(ICDVCommand command)
        {
            try
            {
                Dictionary<string, object> parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);

                IEditionFacetable facetableLibrary = await EditionService.SearchInUserFacetable(parameters);

                var result = new WrapperLibrarySearchFacetable();
                await result.Populate(facetableLibrary);
                var jsonFacetable = JsonConvert.SerializeObject(result);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonFacetable);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// A value that parses as a 32-bit integer, such as "12" or "-3", is looked up by id;
        /// anything else, such as "Poetry" or "99999999999", is looked up by name. The result may
        /// be null if neither lookup finds a match.
        /// </summary>
        async Task<ICategoryModel> FindCategory(String receiveValue)
        {
            int categoryId = 0;
            ICategoryModel category = null;
            if (Int32.TryParse(receiveValue, out categoryId))
            {
                category = await CategoryService.CategoryById(categoryId);
            }
            else
            {
                category = await CategoryService.CategoryByName(receiveValue);
            }

            return category;
        }

        /// <summary>
        /// Chosen over the generic overload whenever the argument is typed
        /// List&lt;IEditionModel&gt;. A null list becomes an empty one, so this overload always
        /// replies OK, with "[]" at minimum.
        /// </summary>
        async void Send(List<IEditionModel> list, string callbackId, string cacheKey = null, string jsonKey = "", bool keepCallback = false)
        {
            if (list == null)
            {
                list = new List<IEditionModel>();
            }
            //create json
            string jsonResult = "";
            var editionWrappedList = new List<WrapperEdition>();
            foreach (var i in list)
            {
                WrapperEdition wrapped = new WrapperEdition();
                await wrapped.Populate(i);
                editionWrappedList.Add(wrapped);
            }
            // Without jsonKey the reply is a bare array. With jsonKey "editions" it becomes
            // {"editions":[...]}.
            if (string.IsNullOrEmpty(jsonKey))
            {
                jsonResult = JsonConvert.SerializeObject(editionWrappedList);
            }
            else
            {
                var jsonObject = new Dictionary<string, object>();
                jsonObject[jsonKey] = editionWrappedList;
                jsonResult = JsonConvert.SerializeObject(jsonObject);
            }

            // Only the first response for a key is stored, and only while caching is enabled.
            // Later responses for the same key are still sent but do not overwrite the cached
            // string.
            if (!string.IsNullOrEmpty(cacheKey))
            {
                //Cache context editions
                if (!CacheEditions.ContainsKey(cacheKey) && shouldCacheCordovaResponse)
                {
                    CacheEditions.Add(cacheKey, jsonResult);
                }
            }
            // This is sent after every await above, so the reply waits until all wrappers have
            // been populated.
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, jsonResult, keepCallback);
        }

        /// <summary>
        /// Serializes the object as given, with no wrapping. When obj is its default value (null
        /// for references) or callbackId is null, it returns without any response, so that callback
        /// is never answered.
        /// </summary>
        void Send<T>(T obj, string callbackId, string cacheKey = null, string jsonKey = "", bool keepCallback = false)
        {
            if (EqualityComparer<T>.Default.Equals(obj, default(T)) || callbackId == null)
            {
                return;
            }
            //create json
            string jsonResult;
            if (!string.IsNullOrEmpty(jsonKey))
            {
                var jsonObject = new Dictionary<string, object>();
                jsonObject[jsonKey] = obj;
                jsonResult = JsonConvert.SerializeObject(jsonObject);
            }
            else
            {
                jsonResult = JsonConvert.SerializeObject(obj);
            }

            if (!string.IsNullOrEmpty(cacheKey))
            {
                //Cache context editions
                if (!CacheEditions.ContainsKey(cacheKey) && shouldCacheCordovaResponse)
                {
                    CacheEditions.Add(cacheKey, jsonResult);
                }
            }
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, jsonResult, keepCallback);
        }

        /// <summary>
        /// Forwards to SaveRating unchanged, so both names accept the same arguments.
        /// </summary>
        [Obsolete]
        public void AddRating(ICDVCommand command)
        {
            SaveRating(command);
        }

        /// <summary>
        /// Arguments are [ISBN, star rating]. The rating string goes to the service unparsed, and
        /// success is answered with an empty JSON object.
        /// </summary>
        public async void SaveRating(ICDVCommand command)
        {
            try
            {
                var editionISBN = command.Arguments[0];
                var starRating = command.Arguments[1];

                // The edition is matched by exact ISBN string equality against the repository.
                var editionEntity = await Repository.QueryFirst<EditionModel>(m => m.Isbn == editionISBN).ConfigureAwait(false);

                await RatingService.Save(editionEntity, starRating);

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "{}");
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling handler's name. Each argument is
        /// appended after a dash, so PublicEditionsByCategory with ["5","1","{}"] yields
        /// "PublicEditionsByCategory-5-1-{}".
        /// </summary>
        string GenerateCacheKey(ICDVCommand command, [CallerMemberName] string methodName = "")
        {
            var key = methodName;
            // An empty argument still adds a dash, so ["", "1"] gives "Name--1", which differs
            // from the key for ["1"].
            command.Arguments.ForEach(m => key += "-" + m);
            return key;
        }
		/// <summary>
		/// Holds the token of the most recent ClearCache call; an older waiting call checks it to
		/// see whether it has been superseded.
		/// </summary>
		int clearCacheHash;

        /// <summary>
        /// Each call clears the cache at once and then waits ten minutes. If no newer call has
        /// replaced the token by then, it calls itself again, keeping a single recurring clear
        /// every ten minutes. A logout or network change restarts the ten-minute period and ends
        /// the earlier loop.
        /// </summary>
        async void ClearCache ()		
		{
			int hash = DateTime.Now.GetHashCode();
			clearCacheHash = hash;
			
			CacheEditions.Clear();
			await Task.Delay(TimeSpan.FromMinutes(10));

			// A newer call has already started its own wait, so this one stops to avoid running
			// two clearing loops at once.
			if (hash != clearCacheHash)
			{
				return;
			}

			ClearCache();
		}
    }
}
