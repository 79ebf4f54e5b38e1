/*
 * Keeps the active credential level's interests, an ordered list of categories, in step between
 * the server and the local repository, and derives author and publisher lists from them. Each
 * server call builds download arguments from a service entry and hands them to DownloadManager.
 * The callback completes a TaskCompletionSource that the calling method awaits, so the async
 * methods return only once the reply has been handled. Category interests are replaced wholesale
 * by SyncLocalInterest. Authors and publishers are fetched remotely at most once per 15-minute
 * window per kind; otherwise they are read back from stored relationship rows. Initialize must run
 * for the instance to be registered as a periodic task, whose body is Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Author;
using CyriLia.Framework.Manager.Categories;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Publisher;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Model.Relationships;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Interests
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IInterestsService))]
    public class InterestsService : IInterestsService, ITask, IIxvelioSingletonModule
    {
        private IDownloadManager DownloadManager;
        private IUrlService UrlService;
        private IRepository Repository;
        private INetworkReachabilty NetworkReachabilty;
        private IAuthService AuthService;
        private ICategoryService CategoryService;
        private ICategoryParser CategoryParse;
        private IPublisherService PublisherService;
        private IAuthorService AuthorService;
        private ITaskService TaskService;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first online call always takes the remote path. It
        /// is updated only inside the callback of a successful remote author request, so a failed
        /// request is retried on the next call.
        /// </summary>
        private DateTime LastRequestAuthorsFromInterests = DateTime.MinValue;
        /// <summary>
        /// Same rule as the author timestamp but kept separately, so author and publisher windows
        /// run independently of each other.
        /// </summary>
        private DateTime LastRequestPublishersFromInterests = DateTime.MinValue;

        public string Name { get; set; } = "Interests Sync";
        /// <summary>
        /// Half a day, that is 12 hours between task runs.
        /// </summary>
        public TimeSpan Interval { get; set; } = TimeSpan.FromDays(0.5);

        /// <summary>
        /// Declares that the task needs internet and a logged-in user; enforcing these is left to
        /// whoever runs the task.
        /// </summary>
        public List<TaskRequirements> Requirements { get; set; } =
            new List<TaskRequirements> {TaskRequirements.Internet, TaskRequirements.LoggedIn};

        /// <summary>
        /// Only stores the injected services; no argument is checked here.
        /// </summary>
        public InterestsService(IDownloadManager downloadManager, IUrlService urlService, IRepository repository,
            INetworkReachabilty networkReachabilty, IAuthService authService, ICategoryService categoryService,
            ICategoryParser categoryParse, IPublisherService publisherService, IAuthorService authorService,
            ITaskService taskService)
        {
            DownloadManager = downloadManager;
            UrlService = urlService;
            Repository = repository;
            NetworkReachabilty = networkReachabilty;
            AuthService = authService;
            CategoryService = categoryService;
            CategoryParse = categoryParse;
            PublisherService = publisherService;
            AuthorService = authorService;
            TaskService = taskService;
        }

        /// <summary>
        /// Registers this instance with the injected task service, which makes Execute and the
        /// Name, Interval and Requirements above visible to it.
        /// </summary>
        public async Task Initialize()
        {
            await TaskService.Register(this);
        }

        /// <summary>
        /// Registers only when a GET_INTERESTS service entry exists, and resolves ITaskService from
        /// the container rather than using the injected field.
        /// </summary>
        private async void RegisterTask()
        {
            var url = await UrlService.ServiceInfo(ServiceType.GET_INTERESTS).ConfigureAwait(false);
            if (url == null) return;

            await Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
        }

        /// <summary>
        /// True only when PostInterests yields a model. It is false when the service entry is
        /// missing, the response fails, the reply cannot be parsed or stored, or there is no active
        /// credential level.
        /// </summary>
        public async Task<bool> UpdateInterests(List<int> categoryIds)
        {
            return await PostInterests(categoryIds) != null;
        }

        /// <summary>
        /// Sends the category IDs with PUT to the GET_INTERESTS service and stores the server's
        /// reply, not the request, as the local interest. The local order therefore follows the
        /// order of the reply. Returns null without any request when the service entry is missing.
        /// </summary>
        public async Task<IInterestModel> PostInterests(List<int> categoryIds)
        {
            var result = new TaskCompletionSource<IInterestModel>();
            // SetResult sits after the try/catch, so the awaiting task completes with null even
            // when parsing or storing throws.
            Action<IDownloadResult> callback = async info =>
            {
                IInterestModel interestModel = null;
                try
                {
                if (info.ResponseSuccess)
                {
                    // If the content deserializes to null, or the list cannot be cast to
                    // IEnumerable<ICategoryModel>, the List constructor throws, and the catch
                    // turns that into a null result.
                    var categories = JsonConvert.DeserializeObject<List<CategoryModel>>(info.Response.Content);
                    interestModel =
                        await SyncLocalInterest(
                                new List<ICategoryModel>(categories as IEnumerable<ICategoryModel>))
                            .ConfigureAwait(false);
                }
                }
                catch (Exception)
                {
                    // A reply that can't be read or stored counts as a failure.
                }

                result.SetResult(interestModel);
            };

            // Checked only after the callback is built; a null entry returns before anything is
            // requested, so the TaskCompletionSource is simply abandoned.
            var serviceModel = await UrlService.ServiceInfo(ServiceType.GET_INTERESTS).ConfigureAwait(false);
            if (serviceModel == null) return null;

            var args = await UrlService.Convert(serviceModel).ConfigureAwait(false);
            args.Type = DownloadType.InMemory;
            args.Callback = callback;
            // PUT against the same service entry that GetCurrentUserRemoteInterest reads with GET.
            args.Method = DownloadMethod.PUT;
            args.TimeOut = 10;
            // The list is passed as one parameter; how it is encoded depends on AddParameter.
            args.AddParameter("category_ids", categoryIds);
            DownloadManager.Request(args);

            return await result.Task;
        }

        /// <summary>
        /// When offline, returns the stored model unchanged. When online, it replaces the stored
        /// category links with the server list and then reads the model back. If the fetch fails,
        /// SyncLocalInterest returns null without touching the rows, so the stored model is still
        /// returned.
        /// </summary>
        public async Task<IInterestModel> GetInterests()
        {
            if (!NetworkReachabilty.HasInternet())
                return await GetCurrentUserInterestList().ConfigureAwait(false);

            var remote = await GetCurrentUserRemoteInterest().ConfigureAwait(false);
            await SyncLocalInterest(remote).ConfigureAwait(false);
            return await GetCurrentUserInterestList().ConfigureAwait(false);
        }

        /// <summary>
        /// Finds or creates the InterestModel of the active credential level, deletes all its
        /// category links and inserts one link per category with Order counting from 1. For
        /// example, categories with IDs [7, 3, 9] become rows (1, 7), (2, 3), (3, 9). An empty list
        /// deletes every link and inserts none. A null list or no active level returns null and
        /// changes nothing.
        /// </summary>
        private async Task<IInterestModel> SyncLocalInterest(List<ICategoryModel> categories)
        {
            var credential = await AuthService.ActiveLevel();
            if (categories == null || credential == null) return null;

            var interestModel = await Repository
                .QueryFirst<InterestModel>(m => m.CredentialLevelFk == credential.Id)
                .ConfigureAwait(false);

            if (interestModel == null)
            {
                interestModel = new InterestModel
                {
                    CredentialLevelFk = credential.Id
                };

                // The new model is inserted before its Id is used as InterestFk for the link rows
                // below.
                await interestModel.Insert();
            }

            var relationships = await Repository
                .Execute<InterestRelationshipCategory>(m => m.InterestFk == interestModel.Id)
                .ConfigureAwait(false);

            // Deletion and the insertions that follow run in two separate transactions.
            if (relationships != null && relationships.Count > 0)
                await Repository.InTransaction(i =>
                {
                    foreach (var relationship in relationships)
                        relationship.Delete(i);
                }).ConfigureAwait(false);

            await Repository.InTransaction(i =>
            {
                // Order is 1-based and follows the enumeration order of the given list.
                int order = 1;
                foreach (var category in categories)
                {

                    var relationship = new InterestRelationshipCategory();
                    relationship.Order = order;
                    relationship.InterestFk = interestModel.Id;
                    relationship.CategoryFk = category.Id;
                    order++;



                    relationship.Insert(i);

                }
            }).ConfigureAwait(false);

            return interestModel;
        }

        /// <summary>
        /// Collects CategoryFk from the links in the order the repository returns them, which is
        /// not necessarily the Order column. It loads those categories and sorts them back into
        /// that sequence. For example, ids [7, 3, 9] with categories returned as [3, 7, 9] give
        /// indices 1, 0, 2, so the result is [7, 3, 9]. IDs with no matching category are dropped.
        /// </summary>
        public async Task<List<ICategoryModel>> GetCategoriesFromInterest(IInterestModel interestModel)
        {
            if (interestModel == null) return null;

            var categoriesId = new List<int>();
            (await Repository
                    .Execute<InterestRelationshipCategory>(m => m.InterestFk == interestModel.Id)
                    .ConfigureAwait(false))
                .ForEach(m => categoriesId.Add(m.CategoryFk));


            var categories = await Repository.Execute<CategoryModel>(m => categoriesId.Contains(m.Id)).ConfigureAwait(false);
            // IndexOf picks the first position, so a repeated category ID sorts by its first link.
            var categoriesSorted = categories.OrderBy(x => categoriesId.IndexOf(x.Id)).ToList();
            var toIcategory =
                new List<ICategoryModel>(categoriesSorted as IEnumerable<ICategoryModel>);
            return toIcategory;
        }

        /// <summary>
        /// Read-only lookup. It is null when no level is active or no interest row exists yet for
        /// that level.
        /// </summary>
        private async Task<InterestModel> GetCurrentUserInterestList()
        {
            var lvl = await AuthService.ActiveLevel();
            if (lvl == null) return null;

            return await Repository.QueryFirst<InterestModel>(m => m.CredentialLevelFk == lvl.Id)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// GETs the server's category list and parses it with an ICategoryParser resolved from the
        /// container, not the injected CategoryParse field. It is null when the service entry is
        /// missing or the response fails.
        /// </summary>
        private async Task<List<ICategoryModel>> GetCurrentUserRemoteInterest()
        {
            var result = new TaskCompletionSource<List<ICategoryModel>>();

            Action<IDownloadResult> callback = async info =>
            {
                List<ICategoryModel> cats = null;
                if (info.ResponseSuccess)
                    cats = await Mvx.IoCProvider
                        .Resolve<ICategoryParser>().ParseCategories(info.Response.Content);

                result.SetResult(cats);
            };

            var serviceModel = await UrlService
                .ServiceInfo(ServiceType.GET_INTERESTS).ConfigureAwait(false);
            if (serviceModel == null) return null;

            var args = await UrlService.Convert(serviceModel).ConfigureAwait(false);
            args.Type = DownloadType.InMemory;
            args.Callback = callback;
            args.Method = DownloadMethod.GET;

            DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// Chooses between the stored authors and a server request based on connectivity and the
        /// time of the last successful request, in 15-minute windows. A server answer is stored as
        /// the interest's author links, which the stored path reads back.
        /// </summary>
        public async Task<List<IAuthorModel>> AuthorsFromInterests(IInterestModel interestModel,
            Dictionary<string, string> customParams)
        {
            // Uses stored data when offline or within 15 minutes of the last successful remote
            // request. For example, after a success at 10:00, calls until 10:15 stay local. The
            // local list is written back through SyncAuthorsFromInterestList. A null local list
            // comes from the same two conditions, no active level or a null interest, that make
            // the sync method return early.
            if (!NetworkReachabilty.HasInternet() ||
                LastRequestAuthorsFromInterests.AddMinutes(15) > DateTime.Now)
            {
                var localAuthors = await LocalAuthorsFromInterests(interestModel).ConfigureAwait(false);
                await SyncAuthorsFromInterestList(localAuthors, interestModel).ConfigureAwait(false);
                return localAuthors;
            }

            // A null remote result leaves the stored author links untouched and is returned as
            // null.
            var authors = await RemoteAuthorsFromInterests(customParams).ConfigureAwait(false);
            if (authors != null) await SyncAuthorsFromInterestList(authors, interestModel).ConfigureAwait(false);
            return authors;
        }

        /// <summary>
        /// Replaces every author link of the interest. Each incoming author is passed through
        /// GetOrCreateAuthor, so the link points at a local Id. No order is stored, and a repeated
        /// author yields two links.
        /// </summary>
        private async Task SyncAuthorsFromInterestList(List<IAuthorModel> remoteAuthors,
            IInterestModel interestModel)
        {
            if (await AuthService.ActiveLevel().ConfigureAwait(false) == null || interestModel == null)
                return;

            var authorRelations = await Repository
                .Execute<InterestRelationshipAuthor>(m =>
                    m.InterestFk == interestModel.Id)
                .ConfigureAwait(false);
            if (authorRelations != null && authorRelations.Count > 0)
                await Repository.InTransaction(i =>
                {
                    foreach (var relationship in authorRelations)
                        relationship.Delete(i);
                }).ConfigureAwait(false);

            var relations = new List<InterestRelationshipAuthor>();
            foreach (var remote in remoteAuthors)
            {
                // Awaited one at a time, before the insert transaction starts.
                var localAuthor = await AuthorService.GetOrCreateAuthor(remote);
                var relation = new InterestRelationshipAuthor
                {
                    InterestFk = interestModel.Id,
                    AuthorFk = localAuthor.Id
                };
                relations.Add(relation);
            }

            await Repository.InTransaction(i =>
            {
                foreach (var relationship in relations)
                    relationship.Insert(i);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the linked authors in the order the repository yields them. Unlike
        /// GetCategoriesFromInterest, it does no re-sorting.
        /// </summary>
        private async Task<List<IAuthorModel>> LocalAuthorsFromInterests(IInterestModel interestModel)
        {
            var cred = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (cred == null || interestModel == null) return null;

            var authorsId = new List<int>();
            (await Repository
                    .Execute<InterestRelationshipAuthor>(m => m.InterestFk == interestModel.Id)
                    .ConfigureAwait(false))
                .ForEach(m => authorsId.Add(m.AuthorFk));

           

            // Authors whose IDs have no row are silently missing from the result.
            var authors = await Repository.Execute<AuthorModel>(m => authorsId.Contains(m.Id)).ConfigureAwait(false);

            var toReturn =
                new List<IAuthorModel>(authors as IEnumerable<IAuthorModel>);
            return toReturn;
        }

        /// <summary>
        /// Copies every customParams entry as a request parameter. A null dictionary sends none.
        /// </summary>
        private async Task<List<IAuthorModel>> RemoteAuthorsFromInterests(
            Dictionary<string, string> customParams)
        {
            var result = new TaskCompletionSource<List<IAuthorModel>>();

            Action<IDownloadResult> callback = info =>
            {
                List<IAuthorModel> authors = null;
                if (info.ResponseSuccess)
                {
                    authors = Author.AuthorParser.ParseLibrary(info.Response.Content);
                    // Set only on success and only here, which opens the 15-minute local window
                    // used by AuthorsFromInterests.
                    LastRequestAuthorsFromInterests = DateTime.Now;
                }

                result.SetResult(authors);
            };

            var serviceModel = await UrlService.ServiceInfo(ServiceType.AUTHOR_LIBRARY_FROM_INTERESTS)
                .ConfigureAwait(false);
            if (serviceModel == null) return null;

            var args = await UrlService.Convert(serviceModel).ConfigureAwait(false);
            args.Type = DownloadType.InMemory;
            args.Callback = callback;
            args.Method = DownloadMethod.GET;
            if (customParams != null)
                foreach (var tag in customParams.Keys)
                    args.AddParameter(tag, customParams[tag]);

            DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// Same local-or-remote rule as AuthorsFromInterests, using the separate publisher
        /// timestamp and the PUBLISHER_LIBRARY_FROM_INTEREST service.
        /// </summary>
        public async Task<List<IPublisherModel>> PublishersFromInterests(IInterestModel interestModel,
            Dictionary<string, string> customParams)
        {
            if (!NetworkReachabilty.HasInternet() ||
                LastRequestPublishersFromInterests.AddMinutes(15) > DateTime.Now)
            {
                var localPublishers = await LocalPublishersFromInterests(interestModel).ConfigureAwait(false);
                await SyncPublishersFromInterestList(localPublishers, interestModel).ConfigureAwait(false);
                return localPublishers;
            }

            var publishers = await RemotePublishersFromInterests(customParams).ConfigureAwait(false);
            if (publishers != null) await SyncPublishersFromInterestList(publishers, interestModel).ConfigureAwait(false);
            return publishers;
        }

        /// <summary>
        /// Deletes all publisher links of the interest, resolves each publisher to a local row
        /// through GetOrCreatePublisher, then inserts the new links in one transaction. It does
        /// nothing without an active level or an interest.
        /// </summary>
        private async Task SyncPublishersFromInterestList(List<IPublisherModel> remotePublishers,
            IInterestModel interestModel)
        {
            if (await AuthService.ActiveLevel().ConfigureAwait(false) == null || interestModel == null)
                return;

            var publisherRelations = await Repository
                .Execute<InterestRelationshipPublisher>(
                    m => m.InterestFk == interestModel.Id)
                .ConfigureAwait(false);
            if (publisherRelations != null && publisherRelations.Count > 0)
                await Repository.InTransaction(i =>
                {
                    foreach (var relationship in publisherRelations)
                        relationship.Delete(i);
                }).ConfigureAwait(false);

            var relations = new List<InterestRelationshipPublisher>();
            foreach (var remote in remotePublishers)
            {
                var publisher = await PublisherService.GetOrCreatePublisher(remote);
                var relation = new InterestRelationshipPublisher
                {
                    InterestFk = interestModel.Id,
                    PublisherFk = publisher.Id
                };
                relations.Add(relation);
            }

            await Repository.InTransaction(i =>
            {
                foreach (var relationship in relations)
                    relationship.Insert(i);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns stored publishers in repository order; publisher IDs with no row are dropped.
        /// </summary>
        private async Task<List<IPublisherModel>> LocalPublishersFromInterests(IInterestModel interestModel)
        {
            var cred = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (cred == null || interestModel == null) return null;

            var publishersId = new List<int>();
            (await Repository
                    .Execute<InterestRelationshipPublisher>(m => m.InterestFk == interestModel.Id)
                    .ConfigureAwait(false))
                .ForEach(m => publishersId.Add(m.PublisherFk));


            var publishers = await Repository.Execute<PublisherModel>(m => publishersId.Contains(m.Id)).ConfigureAwait(false);
            var toReturn =
                new List<IPublisherModel>(publishers as IEnumerable<IPublisherModel>);
            return toReturn;
        }

        /// <summary>
        /// Mirrors RemoteAuthorsFromInterests, but its successful callback advances
        /// LastRequestPublishersFromInterests instead.
        /// </summary>
        private async Task<List<IPublisherModel>> RemotePublishersFromInterests(
            Dictionary<string, string> customParams)
        {
            var result = new TaskCompletionSource<List<IPublisherModel>>();

            Action<IDownloadResult> callback = info =>
            {
                List<IPublisherModel> publishers = null;
                if (info.ResponseSuccess)
                {
                    publishers = Publisher.PublisherParser.ParseLibrary(info.Response.Content);
                    LastRequestPublishersFromInterests = DateTime.Now;
                }

                result.SetResult(publishers);
            };

            var serviceModel = await UrlService.ServiceInfo(ServiceType.PUBLISHER_LIBRARY_FROM_INTEREST)
                .ConfigureAwait(false);
            if (serviceModel == null) return null;

            var args = await UrlService.Convert(serviceModel).ConfigureAwait(false);
            args.Type = DownloadType.InMemory;
            args.Callback = callback;
            args.Method = DownloadMethod.GET;
            if (customParams != null)
                foreach (var tag in customParams.Keys)
                    args.AddParameter(tag, customParams[tag]);

            DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// Builds in-memory download arguments with an Authorization header of the form TokenType,
        /// a space, then Token. For example, "Bearer" and "abc" give "Bearer abc". Any "= " in the
        /// joined string is collapsed to "=".
        /// </summary>
        private async Task<IDownloadArgs> DefaultAuthArgs()
        {
            var credential = await AuthService.ActiveLevel().ConfigureAwait(false);

            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Type = DownloadType.InMemory;
            args.TimeOut = 10;
            var token = credential.TokenType + " " + credential.Token;
            token = token.Replace("= ", "=");
            if (!string.IsNullOrEmpty(token))
                args.AddParameter("Authorization", token, ParameterType.Header);

            return args;
        }

        /// <summary>
        /// Returns the HOST service URL. It returns null when that entry is missing, or when Url()
        /// throws, in which case the exception is first sent as a system message.
        /// </summary>
        private async Task<string> Host()
        {
            var url = await UrlService.ServiceInfo(ServiceType.HOST).ConfigureAwait(false);
            if (url == null) return null;
            try
            {
                return await url.Url().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.Exception;
                message.Data = e;
                message.Send();
            }

            return null;
        }

        /// <summary>
        /// Not assigned anywhere in this class.
        /// </summary>
        public DateTime LastActivity { get; set; }
        /// <summary>
        /// Periodic task body: fetches the server's interest categories and replaces the local
        /// links. It returns true only when a model was stored, and false when the fetch fails or
        /// no level is active.
        /// </summary>
        public async Task<bool> Execute()
        {
            var remote = await GetCurrentUserRemoteInterest()
                .ConfigureAwait(false);
            return await SyncLocalInterest(remote).ConfigureAwait(false) != null;
        }
    }
}
