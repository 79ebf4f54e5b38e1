/*
 * Answers list requests from a Cordova web layer: each public method reads the positional string
 * arguments of an ICDVCommand, calls an edition, interest, publisher, author or user-list service
 * or the repository, wraps the models and replies through the command's callback id. Replies go
 * through Send, which serializes to JSON, optionally nests it under a key, and passes it through
 * the cache-file-name builder before answering OK; bad input answers ERROR through
 * ResponseWithStatus or with an exception message. The publisher and author list methods share an
 * in-memory CachedResponse map keyed by GenerateCacheKey, so a repeat call with identical
 * arguments is answered from stored JSON without reaching the service. Whether new answers are
 * stored depends on a config flag that is read once, asynchronously, when the instance is built.
 */
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Author;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Interests;
using CyriLia.Framework.Manager.Publisher;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Manager.UserPersonalizedList;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// Handlers are async void, so callers cannot await them, and each one answers only through the
    /// base plugin's response methods keyed by the command's CallbackIdentifier; a path that
    /// returns without calling one leaves that callback unanswered.
    /// </summary>
    [InstanceIoCAttribute(SpecificType = typeof(ICustomListsPluginCommon))]
    public class CustomListsPluginCommon : BaseCordovaPlugin, ICustomListsPluginCommon
    {
        /// <summary>
        /// Services resolved once in the constructor from the MvvmCross IoC container and held for
        /// the life of the plugin.
        /// </summary>
        private IAuthService authService;
        private IAuthorService authorService;
        private IPublisherService publisherService;
        private IUserPersonalizedListService userPersonalizedListService;
        private IInterestsService interestsService;
        private IEditionService editionService;
        private IRepository repository;
        private IConfigManager configManager;
        private ICacheFileNameBuilder cacheFileNameBuilder;
        /// <summary>
        /// Starts true and is overwritten by Setup once the config value arrives; replies sent
        /// before then follow the default.
        /// </summary>
        private bool shouldCacheCordovaResponse = true; // default
        /// <summary>
        /// Maps a cache key (method name plus each argument) to the serialized JSON reply. Entries
        /// are only added in this class, never replaced or removed, so a stored reply is reused for
        /// every later call with the same key while this instance lives.
        /// </summary>
        private Dictionary<string, string> CachedResponse { get; set; }
        /// <summary>
        /// Every dependency is resolved before Setup runs, because Setup reads configManager. Setup
        /// is async void and not awaited, so the constructor returns before the cache flag is
        /// known.
        /// </summary>
        public CustomListsPluginCommon()
        {
            authService = Mvx.IoCProvider.Resolve<IAuthService>();
            authorService = Mvx.IoCProvider.Resolve<IAuthorService>();
            publisherService = Mvx.IoCProvider.Resolve<IPublisherService>();
            interestsService = Mvx.IoCProvider.Resolve<IInterestsService>();
            repository = Mvx.IoCProvider.Resolve<IRepository>();
            userPersonalizedListService = Mvx.IoCProvider.Resolve<IUserPersonalizedListService>();
            editionService = Mvx.IoCProvider.Resolve<IEditionService>();
            configManager = Mvx.IoCProvider.Resolve<IConfigManager>();
            cacheFileNameBuilder = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>();
            CachedResponse = new Dictionary<string, string>();
            Setup();
        }

        /// <summary>
        /// Has no body; all setup happens in the constructor.
        /// </summary>
        public void Initialize()
        {
            
        }

        /// <summary>
        /// Reads the ShouldCacheResponse config entry; a null entry leaves the default of true in
        /// place, so caching stays on unless the config turns it off.
        /// </summary>
        private async void Setup()
        {
            IConfigModel cacheResult = await configManager.GetConfig(ConfigType.ShouldCacheResponse);
            if (cacheResult != null)
            {
                shouldCacheCordovaResponse = cacheResult.ValueAsBool;
            }
        }

        /// <summary>
        /// Sends the most recently read editions as wrapped history entries. The optional first
        /// argument is how many to fetch; a missing or non-numeric value keeps the default of 10,
        /// because the conversion error is swallowed.
        /// </summary>
        public async void ContinueReadingList(ICDVCommand command)
        {
            int quantity = 10;
            if (command.Arguments.Count > 0)
            {
                try {
                    quantity = Convert.ToInt32(command.Arguments[0]);
                }
                catch (Exception e) { }
            }

            Mvx.IoCProvider.Resolve<IEpubService>();

            // ConfigureAwait(false) means the rest of the method, including the reply, need not
            // resume on the calling context.
            List<IEditionHistoryReading> historyEditions = await editionService.LastEditionsRead(quantity).ConfigureAwait(false);

            List<WrapperLibraryHistory> historyList = new List<WrapperLibraryHistory>();
            // Histories whose Edition() resolves to null are skipped, so the reply can hold fewer
            // entries than asked for: with 10 histories and 2 missing editions, 8 are sent. An
            // empty result still sends "[]", because Send drops only a null object.
            foreach(var history in historyEditions)
            {
                WrapperLibraryHistory wrapperHistory = new WrapperLibraryHistory();
                WrapperEdition wrapperEdition = new WrapperEdition();

                // Each history's edition is loaded in turn, one await per entry.
                IEditionModel edition = await history.Edition();

                // RawServerData is passed along as parsed JSON so the web side gets the server's
                // original fields; an edition the shelf never listed (downloaded by its id) has none.
                object rawInfo = edition?.RawServerData != null ? JsonConvert.DeserializeObject<dynamic>(edition.RawServerData) : null;
                if (edition != null )
                {
                    var contentType = edition.ContentType;
                    await wrapperEdition.Populate(edition);
                    wrapperHistory.EditionHistoryReading = (EditionHistoryReading)history;
                    wrapperHistory.EditionJson = rawInfo;
                    historyList.Add(wrapperHistory);
                    
                }
            }

            // An empty jsonKey serializes the list itself instead of nesting it in an object, and
            // no cache key is given, so this reply is never cached.
            Send(historyList, command.CallbackIdentifier, "", false);
        }

        /// <summary>
        /// Needs a non-zero integer id. A missing argument, a non-numeric value, an id of 0 or an
        /// unknown id all answer ERROR.
        /// </summary>
        public async void GetHistoryReadingById(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            int historyReadingId = 0;

            try
            {
                historyReadingId = Convert.ToInt32(command.Arguments[0]);
            }
            catch (Exception e)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            if (historyReadingId == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // Looks up by the repository's Id field; the record found is serialized as it is,
            // without a wrapper.
            EditionHistoryReading history = await repository.QueryFirst<EditionHistoryReading>(m => m.Id == historyReadingId).ConfigureAwait(false);

            if (history == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            Send(history, command.CallbackIdentifier, "", false);
        }

        [Obsolete]
        public async void MostReadList(ICDVCommand command)
        {
        }

        [Obsolete]
        public async void NewReleasesList(ICDVCommand command)
        {
        }

        /// <summary>
        /// Fetches the user's interests and reshapes them into a list of categories through
        /// WrapperInterest before sending; takes no arguments. No cache key is passed, so every
        /// call reaches the service.
        /// </summary>
        public async void InterestsList(ICDVCommand command)
        {
            IInterestModel interest = await interestsService.GetInterests().ConfigureAwait(false);

            WrapperInterest wrapper = new WrapperInterest();
            List<WrapperCategory> wrapperList = await wrapper.Process(interest).ConfigureAwait(false);

            Send(wrapperList, command.CallbackIdentifier);
        }

        /// <summary>
        /// Expects exactly one argument, a JSON array of interest ids such as "[3,7]"; zero or
        /// several arguments, or text that is not such an array, answer ERROR before the service is
        /// called.
        /// </summary>
        public async void UpdateInterests(ICDVCommand command)
        {
            if (command.Arguments.Count != 1)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            List<int> interests = null;

            try
            {
                interests = JsonConvert.DeserializeObject<List<int>>(command.Arguments[0]);
            } catch (Exception e)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            bool result = await interestsService.UpdateInterests(interests).ConfigureAwait(false);

            // A false result from the service is answered as ERROR; true echoes the ids back.
            if (result == false)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // On success the parsed ids are echoed rather than a new service result, so "[3,7]" is
            // answered with [3,7].
            Send(interests, command.CallbackIdentifier);   
        }

        /// <summary>
        /// Expects exactly one JSON array of interest ids. A null model from the service answers
        /// ERROR; otherwise the resulting categories are sent.
        /// </summary>
        public async void PostInterests(ICDVCommand command)
        {
            
            if (command.Arguments.Count != 1)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            List<int> interests = null;
            
            try
            {
               interests = JsonConvert.DeserializeObject<List<int>>(command.Arguments[0]);
            } catch (Exception e)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            IInterestModel interest = await interestsService.PostInterests(interests).ConfigureAwait(false);

            if (interest == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // Same category reshaping as InterestsList, applied to the model the post returned.
            WrapperInterest wrapper = new WrapperInterest();
            List<WrapperCategory> wrapperList = await wrapper.Process(interest).ConfigureAwait(false);

            Send(wrapperList, command.CallbackIdentifier);
        }

        /// <summary>
        /// Sends publishers tied to an interest. Argument 0, when present, is a JSON object of
        /// string values passed through as custom parameters; argument 1 is the interest id, read
        /// only when there are exactly two arguments, so with one or three arguments the id stays
        /// 0.
        /// </summary>
        public async void PublishersFromInterests(ICDVCommand command)
        {
            Dictionary<string, string> customParams = null;

            if (command.Arguments.Count > 0)
            {
                try
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(command.Arguments[0]);
                }
                catch (Exception e)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            int interestId = 0;
            if (command.Arguments.Count == 2)
            {
                try
                {
                    interestId = Convert.ToInt32(command.Arguments[1]);
                }
                catch (Exception e)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            // An interest id of 0 is accepted only when the auth service reports an active
            // credential level; with no id and no level the answer is ERROR.
            ICredentialLevelModel activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
            if (interestId == 0 && (activeLevel == null))
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // With id 0 the lookup for Id 0 still runs, and whatever it returns is handed to the
            // service together with the custom parameters.
            var selectInterest = await repository.QueryFirst<InterestModel>(m => m.Id == interestId).ConfigureAwait(false);

            List<IPublisherModel> publishers =  await interestsService.PublishersFromInterests(selectInterest, customParams).ConfigureAwait(false);

            List<WrapperLibraryPublisher> wrapperPublishers = new List<WrapperLibraryPublisher>();
            // Each publisher model is wrapped one to one, keeping the service's order.
            foreach (IPublisherModel publisher in publishers)
            {
                WrapperLibraryPublisher wrapperPublisher = new WrapperLibraryPublisher(publisher);
                wrapperPublishers.Add(wrapperPublisher);
            }

            // No cache key is given, so this answer is rebuilt on every call.
            Send(wrapperPublishers, command.CallbackIdentifier);
        }

        /// <summary>
        /// Mirrors PublishersFromInterests for authors: the same argument positions, the same rule
        /// that id 0 needs an active credential level, and the same uncached reply.
        /// </summary>
        public async void AuthorsFromInterests(ICDVCommand command)
        {
            Dictionary<string, string> customParams = null;

            if (command.Arguments.Count > 0)
            {
                try
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(command.Arguments[0]);
                }
                catch (Exception e)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            int interestId = 0;
            if (command.Arguments.Count == 2)
            {
                try
                {
                    interestId = Convert.ToInt32(command.Arguments[1]);
                }
                catch (Exception e)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            ICredentialLevelModel activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
            if (interestId == 0 && (activeLevel == null))
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            var selectInterest = await repository.QueryFirst<InterestModel>(m => m.Id == interestId).ConfigureAwait(false);

            List<IAuthorModel> authors = await interestsService.AuthorsFromInterests(selectInterest, customParams).ConfigureAwait(false);

            List<WrapperLibraryAuthor> wrapperAuthors = new List<WrapperLibraryAuthor>();
            foreach (IAuthorModel author in authors)
            {
                WrapperLibraryAuthor wrapperAuthor = new WrapperLibraryAuthor(author);
                wrapperAuthors.Add(wrapperAuthor);
            }

            Send(wrapperAuthors, command.CallbackIdentifier);
        }

        /// <summary>
        /// The optional first argument is a JSON object of parameters; a malformed one answers
        /// ERROR.
        /// </summary>
        public async void PublicPublishers(ICDVCommand command)
        {
            Dictionary<string, dynamic> customParams = null;

            if (command.Arguments.Count > 0)
            {
                try
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[0]);
                }
                catch (Exception)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            // GenerateCacheKey picks up this method's name through CallerMemberName, so one
            // argument {"a":1} gives the key PublicPublishers-{"a":1}, which never collides with
            // the same arguments sent to PrivatePublishers; with no arguments the key is just
            // PublicPublishers.
            string cacheKey = GenerateCacheKey(command);

            // A hit replies with the stored JSON directly and skips both the service call and
            // Send.
            if (CachedResponse.ContainsKey(cacheKey))
            {
                string jsonResult = CachedResponse[cacheKey];

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                return;
            }

            // The result is an IList<IPublisherModel>, so overload resolution picks the Send
            // overload that wraps publishers before serializing; passing the cache key lets that
            // reply be stored.
            IList<IPublisherModel> result = await publisherService.GetPublishers(customParams, VisibilityType.Public).ConfigureAwait(false);
            Send(result, command.CallbackIdentifier, "", false, cacheKey);
        }

        /// <summary>
        /// Same flow as PublicPublishers but asks the service for Private visibility; its keys
        /// begin with PrivatePublishers, so public and private answers are cached apart.
        /// </summary>
        public async void PrivatePublishers(ICDVCommand command)
        {
            Dictionary<string, dynamic> customParams = null;

            if (command.Arguments.Count > 0)
            {
                try
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[0]);
                }
                catch (Exception)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                    return;
                }
            }

            string cacheKey = GenerateCacheKey(command);

            if (CachedResponse.ContainsKey(cacheKey))
            {
                string jsonResult = CachedResponse[cacheKey];

                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                return;
            }

            IList<IPublisherModel> result = await publisherService.GetPublishers(customParams, VisibilityType.Private).ConfigureAwait(false);
            Send(result, command.CallbackIdentifier, "", false, cacheKey);
        }

        /// <summary>
        /// The first argument must be an integer category id, and the optional second is JSON
        /// parameters. Any failure, including a missing argument, answers ERROR with the exception
        /// message.
        /// </summary>
        public async void PrivatePublishersByCategory(ICDVCommand command)
        {
            try
            {
                // The category conversion and parameter parsing run before the cache lookup, so
                // their failures land in the catch below and reply with the exception text.
                int CategoryId = Convert.ToInt32(command.Arguments[0]);
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 1)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[1]);
                }

                // The key includes the category, so category 5 with no parameters gives
                // PrivatePublishersByCategory-5.
                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IPublisherModel> result = await publisherService.GetPublishers(CategoryId, customParams, VisibilityType.Private).ConfigureAwait(false);
                Send(result, command.CallbackIdentifier, "", false, cacheKey);

            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Public counterpart of PrivatePublishersByCategory: argument 0 is the category id,
        /// argument 1 optional JSON parameters, and any exception answers ERROR with its message.
        /// </summary>
        public async void PublicPublishersByCategory(ICDVCommand command)
        {
            try
            {
                int CategoryId = Convert.ToInt32(command.Arguments[0]);
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 1)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[1]);
                }

                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IPublisherModel> result = await publisherService.GetPublishers(CategoryId, customParams, VisibilityType.Public).ConfigureAwait(false);
                Send(result, command.CallbackIdentifier, "", false, cacheKey);

            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Serializes the locally stored top authors directly, without wrappers and without a cache
        /// key.
        /// </summary>
        [Obsolete]
        public async void PublicTopAuthors(ICDVCommand command)
        {
            List<IAuthorModel> result = await authorService.LocalTopAuthors(VisibilityType.Public).ConfigureAwait(false);
            Send(result, command.CallbackIdentifier);
        }

        /// <summary>
        /// Private counterpart of PublicTopAuthors, with the same uncached, unwrapped reply.
        /// </summary>
        [Obsolete]
        public async void PrivateTopAuthors(ICDVCommand command)
        {
            List<IAuthorModel> result = await authorService.LocalTopAuthors(VisibilityType.Private).ConfigureAwait(false);
            Send(result, command.CallbackIdentifier);
        }

        /// <summary>
        /// Answers are cached per argument string. Exceptions from parsing or the service are
        /// reported as ERROR with their message.
        /// </summary>
        public async void PublicAuthors(ICDVCommand command)
        {
            try
            {
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 0)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[0]);
                }

                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IAuthorModel> result = await authorService.GetAuthors(customParams, VisibilityType.Public).ConfigureAwait(false);
                // Authors are wrapped here, so the generic Send receives a
                // List<WrapperLibraryAuthor> and stores that JSON under the key.
                List<WrapperLibraryAuthor> response = await WrapperLibraryAuthor.Make(result);
                Send(response, command.CallbackIdentifier, "", false, cacheKey);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Same as PublicAuthors with Private visibility; the method name in the key keeps the two
        /// caches apart.
        /// </summary>
        public async void PrivateAuthors(ICDVCommand command)
        {
            try
            {
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 0)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[0]);
                }

                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IAuthorModel> result = await authorService.GetAuthors(customParams, VisibilityType.Private).ConfigureAwait(false);
                List<WrapperLibraryAuthor> response = await WrapperLibraryAuthor.Make(result);
                Send(response, command.CallbackIdentifier, "", false, cacheKey);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Argument 0 must convert to an integer category id and argument 1 is optional JSON
        /// parameters; both are parsed inside the try, so a missing or bad value replies ERROR with
        /// the exception message.
        /// </summary>
        public async void PublicAuthorsByCategory(ICDVCommand command)
        {
            try
            {
                int CategoryId = Convert.ToInt32(command.Arguments[0]);
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 1)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[1]);
                }

                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IAuthorModel> result = await authorService.GetAuthors(CategoryId, customParams, VisibilityType.Public).ConfigureAwait(false);
                List<WrapperLibraryAuthor> response = await WrapperLibraryAuthor.Make(result);
                Send(response, command.CallbackIdentifier, "", false, cacheKey);

            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Private counterpart of PublicAuthorsByCategory with the same argument layout, caching
        /// and error handling.
        /// </summary>
        public async void PrivateAuthorsByCategory(ICDVCommand command)
        {
            try
            {
                int CategoryId = Convert.ToInt32(command.Arguments[0]);
                Dictionary<string, dynamic> customParams = null;

                if (command.Arguments.Count > 1)
                {
                    customParams = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(command.Arguments[1]);
                }

                string cacheKey = GenerateCacheKey(command);

                if (CachedResponse.ContainsKey(cacheKey))
                {
                    string jsonResult = CachedResponse[cacheKey];

                    ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, jsonResult);
                    return;
                }

                IList<IAuthorModel> result = await authorService.GetAuthors(CategoryId, customParams, VisibilityType.Private).ConfigureAwait(false);
                List<WrapperLibraryAuthor> response = await WrapperLibraryAuthor.Make(result);
                Send(response, command.CallbackIdentifier, "", false, cacheKey);
            }
            catch (Exception ex)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, ex.Message);
            }
        }

        /// <summary>
        /// Sends every list of the current user, each populated through its wrapper in turn; takes
        /// no arguments.
        /// </summary>
        public async void UserPersonalizedLists(ICDVCommand command)
        {
            List<IUserPersonalizedListModel> result = await userPersonalizedListService.GetCurrentUserPersonalizedLists().ConfigureAwait(false);
            List<WrapperLibraryUserPersonalizedList> listOfUserLists = new List<WrapperLibraryUserPersonalizedList>();

            // A null result from the service becomes an empty list, so the caller gets "[]"
            // instead of no reply, since Send drops null objects.
            if (result == null)
            {
                result = new List<IUserPersonalizedListModel>();
            }
            
            foreach (IUserPersonalizedListModel userList in result)
            {
                WrapperLibraryUserPersonalizedList wrapper = new WrapperLibraryUserPersonalizedList();
                await wrapper.Populate(userList);

                listOfUserLists.Add(wrapper);
            }

            Send(listOfUserLists, command.CallbackIdentifier);
        }

        /// <summary>
        /// The first argument must be a non-zero list id; a value that fails to convert stays 0 and
        /// answers ERROR.
        /// </summary>
        public async void UserPersonalizedList(ICDVCommand command)
        {
            if (command.Arguments.Count < 1)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            int userListId = 0;
            try
            {
                userListId = Convert.ToInt32(command.Arguments[0]);
            } catch (Exception e) { }

            if (userListId == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // The wrapper is created here, so it is never null and Send replies once Populate
            // completes.
            IUserPersonalizedListModel result = await userPersonalizedListService.GetPersonalizedList(userListId).ConfigureAwait(false);

            WrapperLibraryUserPersonalizedList wrapper = new WrapperLibraryUserPersonalizedList();
            await wrapper.Populate(result);

            Send(wrapper, command.CallbackIdentifier);
        }

        /// <summary>
        /// Argument 0 is the list name and argument 1, read only when there are exactly two
        /// arguments, is a JSON array of edition ids. A malformed array is swallowed, leaving
        /// editionIds null while the name is kept, so the list is still created; only a null name
        /// answers ERROR, and an empty string is accepted.
        /// </summary>
        public async void CreateUserPersonalizedList(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            List<int> editionIds = null;
            string name = null;
            try
            {
                name = command.Arguments[0];
                if (command.Arguments.Count == 2)
                {
                    editionIds = JsonConvert.DeserializeObject<List<int>>(command.Arguments[1]);
                }
            } catch (Exception e)
            {
                
            }

            if (name == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // A null model from the service answers ERROR; otherwise the new list is wrapped and
            // sent.
            IUserPersonalizedListModel userList = await userPersonalizedListService.CreateUserList(editionIds, name).ConfigureAwait(false);

            if (userList == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            WrapperLibraryUserPersonalizedList wrapper = new WrapperLibraryUserPersonalizedList();
            await wrapper.Populate(userList).ConfigureAwait(false);

            Send(wrapper, command.CallbackIdentifier);
        }

        /// <summary>
        /// Takes the list id and then the new name. A missing second argument throws inside the try
        /// and leaves the name empty, which answers ERROR.
        /// </summary>
        public async void ChangeUserListName(ICDVCommand command)
        {
            if (command.Arguments.Count < 1)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            int userListId = 0;
            string newName = "";

            try
            {
                // A non-numeric id throws before the name is read, leaving both defaults, so that
                // case also answers ERROR.
                userListId = Convert.ToInt32(command.Arguments[0]);
                newName = command.Arguments[1];
            } catch (Exception e)
            {

            }

            if (userListId == 0 || string.IsNullOrEmpty(newName))
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // The id from argument 0 is matched against the list's ServerId.
            UserPersonalizedListModel userList = await repository.QueryFirst<UserPersonalizedListModel>(m => m.ServerId == userListId).ConfigureAwait(false);

            if (userList == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            userList.Name = newName;
            // LastUpdate takes local time from DateTime.Now, and Update writes the renamed model
            // back; the reply is a bare OK without list data.
            userList.LastUpdate = DateTime.Now;
            await userList.Update();

            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }
        /// <summary>
        /// Adds editions to a stored list. Argument 0 must be a non-zero list id and argument 1 a
        /// JSON array of edition ids; if either is missing or fails to parse, the catch sets
        /// editionIds to null and the call answers ERROR.
        /// </summary>
        public async void UpdateUserPersonalizedList(ICDVCommand command)
        {
            if (command.Arguments.Count < 1)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            List<int> editionIds = null;
            int userListId = 0;
            try
            {
                userListId = Convert.ToInt32(command.Arguments[0]);
                editionIds = JsonConvert.DeserializeObject<List<int>>(command.Arguments[1]);
            } catch (Exception e)
            {
                editionIds = null;
            }

            if (userListId == 0 || editionIds == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // Looked up by Id. After a successful insert the same model instance is populated into
            // the wrapper and sent; a false result answers ERROR.
            UserPersonalizedListModel userList = await repository.QueryFirst<UserPersonalizedListModel>(m => m.Id == userListId).ConfigureAwait(false);

            if (userList == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }
            
            bool result = await userPersonalizedListService.InsertEditions(userList, editionIds).ConfigureAwait(false);
            if (result == false)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            WrapperLibraryUserPersonalizedList wrapper = new WrapperLibraryUserPersonalizedList();
            await wrapper.Populate(userList).ConfigureAwait(false);

            Send(wrapper, command.CallbackIdentifier);
        }

        /// <summary>
        /// Removes editions from a list, taking the same two arguments as
        /// UpdateUserPersonalizedList. Parse failures are not rejected here: the id stays as
        /// converted or 0, editionIds may be null, and both go on to the lookup and to
        /// RemoveEditions; only a missing list or a false result answers ERROR. Success is a bare
        /// OK.
        /// </summary>
        public async void RemoveEditionsUserPersonalizedList(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            List<int> editionIds = null;
            int userListId = 0;
            try
            {
                userListId = Convert.ToInt32(command.Arguments[0]);
                editionIds = JsonConvert.DeserializeObject<List<int>>(command.Arguments[1]);
            }
            catch (Exception e)
            {
                editionIds = null;
            }

            UserPersonalizedListModel userList = await repository.QueryFirst<UserPersonalizedListModel>(m => m.Id == userListId).ConfigureAwait(false);

            if (userList == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            bool result = await userPersonalizedListService.RemoveEditions(userList, editionIds).ConfigureAwait(false);
            if (result == false)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }


        /// <summary>
        /// Needs a non-zero list id matching a stored list; the answer is OK or ERROR depending on
        /// the service result.
        /// </summary>
        public async void DeleteUserPersonalizedList(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            int userListId = 0;
            // A failed conversion leaves the id at 0, which the next check answers with ERROR.
            try
            {
                userListId = Convert.ToInt32(command.Arguments[0]);
            }
            catch (Exception e) { }

            if (userListId == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            UserPersonalizedListModel userList = await repository.QueryFirst<UserPersonalizedListModel>(m => m.Id == userListId).ConfigureAwait(false);

            if (userList == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            // The stored model, not the id, is handed to the service for deletion.
            bool result = await userPersonalizedListService.DeleteUserList(userList).ConfigureAwait(false);
            if (result == false)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
            }
            else
            {
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
            }
        }

        #region Send functions
        
        /// <summary>
        /// Wraps each publisher model into WrapperLibraryPublisher and forwards to the generic Send
        /// with the same key and cache arguments. A null list becomes an empty wrapper list, so the
        /// caller still receives "[]" and that empty answer can be cached.
        /// </summary>
        private void Send(IList<IPublisherModel> obj, string callbackId, string jsonKey = "", bool keepCallback = false, string cacheKey = null)
        {
            List<WrapperLibraryPublisher> wrapperPublishers = new List<WrapperLibraryPublisher>();
            if (obj != null)
            {
                foreach (IPublisherModel Publisher in obj)
                {
                    WrapperLibraryPublisher wrapperPublisher = new WrapperLibraryPublisher(Publisher);
                    wrapperPublishers.Add(wrapperPublisher);
                }
            }

            Send(wrapperPublishers, callbackId, jsonKey, keepCallback, cacheKey);
        }

        /// <summary>
        /// Serializes obj and answers OK. A null object (the default of a reference type) or a null
        /// callback id returns without any reply. With a jsonKey of "items" and a list [1,2] the
        /// JSON is {"items":[1,2]}; with an empty key it is just [1,2].
        /// </summary>
        private async void Send<T>(T obj, string callbackId, string jsonKey = "", bool keepCallback = false, string cacheKey = null)
        {
            if (EqualityComparer<T>.Default.Equals(obj, default(T)) || callbackId == null)
            {
                return;
            }

            string serializedObj = null;
            if (!string.IsNullOrEmpty(jsonKey))
            {
                serializedObj = JsonConvert.SerializeObject(new Dictionary<string, dynamic>() { { jsonKey, obj } });
            }
            else {
                serializedObj = JsonConvert.SerializeObject(obj);
            }

            // A reply is stored only when a key is given, nothing is stored under it yet, and
            // caching is enabled; the first reply for a key is the one kept.
            if(!string.IsNullOrEmpty(cacheKey)
                && !CachedResponse.ContainsKey(cacheKey)
                && shouldCacheCordovaResponse)
            {
                // The stored string is the serialized JSON from before the ExtractAndCacheUri step
                // below.
                CachedResponse.Add(cacheKey, serializedObj);
            }

            // The builder receives the whole JSON and returns the string that is actually sent; it
            // is awaited, so the reply goes out only after it completes.
            serializedObj = await cacheFileNameBuilder.ExtractAndCacheUri(serializedObj);
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, serializedObj, keepCallback);
        }

        /// <summary>
        /// Builds the key from the calling method's name, filled in by the compiler through
        /// CallerMemberName, followed by "-" and each argument in order. A call from
        /// PublicAuthorsByCategory with arguments 4 and {} gives PublicAuthorsByCategory-4-{}.
        /// Arguments are joined raw, so JSON with the same meaning but different spacing yields
        /// different keys.
        /// </summary>
        private string GenerateCacheKey(ICDVCommand command, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            string cacheKey = methodName;
            command.Arguments.ForEach(m =>
            {
                cacheKey += "-" + m;
            });

            return cacheKey;
        }
        #endregion
    }
}
