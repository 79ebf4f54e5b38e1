/*
 * Loads, stores and walks the learning offers kept for the current credential level, each offer
 * holding a tree of contexts, nested sub-contexts and activities. Remote calls fetch offer JSON
 * through the URL and download services, parse it with LearningContentParse, then pass it to
 * Update, which stamps the credential level on the whole tree and inserts, merges or replaces the
 * stored copy. The two remote paths, RemoteOffers and ResolveOffer, share one semaphore, so only
 * one of them runs at a time. Lookups by server id always filter on the active level, or on the
 * everyone level when no level is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Net;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Extensions;
using System.Threading;

namespace CyriLia.Framework.Manager.Learning
{
    /// <summary>
    /// Service that keeps learning content per credential level; the same ServerId can be stored
    /// once for each level because every query also filters on CredentialLevelFk.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(ILearningContentService))]
    public class LearningContentService : ILearningContentService
    {
        private readonly IRepository repository;
        private readonly IAuthService authService;
        private readonly IUrlService urlService;
        private readonly IDownloadManager downloadManager;
        private readonly INetworkReachabilty networkReachabilty;
        private readonly IConfigManager configManager;
        private readonly IEditionService editionService;
        private readonly IRDPFileSystem fileSystem;

        /// <summary>
        /// Syncronization Context for Main thread invoke
        /// </summary>
        private SynchronizationContext initContext;

        /// <summary>
        /// Semaphore to avoid multiple remote loaded request
        /// Only one at time
        /// </summary>
        private readonly SemaphoreSlim offersSemaphore;

        public Action<List<IOfferModel>> OffersUpdated { get; set; }

        public LearningContentService(IRepository repository, IAuthService authService, IUrlService urlService,
            IDownloadManager downloadManager,
            INetworkReachabilty networkReachabilty, IConfigManager configManager, IEditionService editionService,
            IRDPFileSystem fileSystem)
        {
            this.repository = repository;
            this.authService = authService;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
            this.networkReachabilty = networkReachabilty;
            this.configManager = configManager;
            this.editionService = editionService;
            this.fileSystem = fileSystem;
            this.initContext = SynchronizationContext.Current;
            // The initial count of 1 makes the semaphore a mutex shared by RemoteOffers and
            // ResolveOffer, so a second call waits until the first has released it.
            this.offersSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Fetches the offer list from the GetOffers service, with each filter entry sent as a
        /// request parameter, and merges the offers into local storage. Returns null when there is
        /// no active level, no service info or no internet connection, and also when any step
        /// throws; the exception is reported as an error system message.
        /// </summary>
        public async Task<ILearningContentRemoteResponse> RemoteOffers(Dictionary<string, object> filters)
        {
            await offersSemaphore.WaitAsync();
            ILearningContentRemoteResponse result = null;
            try
            {
                var activeLevel = await authService.ActiveLevel();
                var service = await urlService.ServiceInfo(ServiceType.GetOffers);

                bool hasInternet = networkReachabilty.HasInternet();

                if (activeLevel == null || service == null || !hasInternet)
                {
                    // Returning from inside the try still runs the finally block, so the semaphore
                    // is released on this path too.
                    return null;
                }

                var args = await urlService.Convert(service);
                args.Type = DownloadType.InMemory;

                // Every filter key becomes a GetOrPost parameter; a null filters dictionary throws
                // here and ends in the catch below.
                filters.Keys.ForEach(k => args.AddParameter(k, filters[k], ParameterType.GetOrPost));

                var response = await downloadManager.Execute(args).ConfigureAwait(false);

                // allStructure is false, so offers that are already stored only have their own
                // data merged; their contexts and activities are kept. New offers are inserted
                // whole.
                var offers = await UpdateOffers(response.Response.Content, null, false).ConfigureAwait(false);
                result = new LearningContentRemoteResponse(offers, response.Response.Content);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
            finally
            {
                offersSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// Attemp to configure the offer 
        /// </summary>
        /// <param name="offerId"></param>
        /// <returns></returns>
        public async Task<IOfferModel> ResolveOffer(int offerId)
        {
            await offersSemaphore.WaitAsync();
            IOfferModel offer = null;
            try
            {
                // createIfNotExist is false, so this is null when the offer is not stored for the
                // current level.
                offer = await Offer(offerId, false);

                bool withInternet = networkReachabilty.HasInternet();

                // Saved before any network work, so the current offer changes even when offline or
                // when the refresh fails.
                await configManager.SaveConfig(ConfigType.CurrentOffer, offerId.ToString());

                if (withInternet)
                {
                    var service = await urlService.ServiceInfo(ServiceType.GetOffer);
                    var response = await downloadManager.RequestServiceInfo(service);
                    // The header value acts as a version token. It is null when the response or
                    // the header is missing.
                    var token = ExtractTokenFromRequest(response?.Response);

                    // A download happens when there is no stored offer, no saved signature, or a
                    // token that differs; for example, a stored signature equal to the header
                    // value skips it.
                    if (offer?.ServerSignature != token || offer?.ServerSignature == null)
                    {
                        var args = await urlService.Convert(service);
                        args.Type = DownloadType.InMemory;
                        response = await downloadManager.Execute(args);
                        // UpdateOffer returns null when parsing fails; the stored offer is then
                        // left as it was and reloaded below.
                        offer = await UpdateOffer(response?.Response?.Content);

                        if (offer != null)
                        {
                            offer.ServerSignature = token;
                            offer.ServerResponse = response.Response.Content;
                            // Persists the token and raw JSON so the next call can compare against
                            // this signature.
                            await offer.Update();
                        }

                        // Reloads by offerId for the current level so the returned object is the
                        // stored row, or null if nothing is stored under that id.
                        offer = await Offer(offerId, false);
                    }
                }
            }
            finally
            {
                offersSemaphore.Release();
            }

            return offer;
        }

        /// <summary>
        /// Get all local stored offers ofr the active level
        /// </summary>
        /// <returns>List of all local offers</returns>
        public async Task<List<IOfferModel>> LocalOffers()
        {
            var activeLevel = await authService.ActiveLevel().ConfigureAwait(false) ?? await authService.EveryoneLevel();
            return new List<IOfferModel>(await repository
                .Execute<OfferModel>(model => model.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false));
        }

        /// <summary>
        /// Update one single offer
        /// Register the active level to the offer
        /// All sub structures are deleted first
        /// </summary>
        /// <param name="json"></param>
        /// <param name="customCredential">Custom credential level for register the update offers</param>
        /// <returns>the registered offer of null </returns>
        public async Task<IOfferModel> UpdateOffer(string json, ICredentialLevelModel customCredential = null)
        {
            // Any exception from parsing or from Update is reported as an error system message and
            // turns into a null result, so callers cannot tell a parse failure from a storage
            // failure.
            try
            {
                var offer = await LearningContentParse.ParseOffer(json).ConfigureAwait(false);
                return await Update(offer, customCredential).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
                return null;
            }
        }

        /// <summary>
        /// Extract and update all offers
        /// 
        /// </summary>
        /// <param name="json">the full json response</param>
        /// <param name="customCredential">The custom crendetail for update the offers: default active level</param>
        /// <param name="allStructure">Determine if overwrite all offers structure: contexts, activities or just the offer</param>
        /// <returns></returns>
        public async Task<List<IOfferModel>> UpdateOffers(string json,
            ICredentialLevelModel customCredential = null, bool allStructure = true)
        {
            try
            {
                var result = await LearningContentParse.Parse(json).ConfigureAwait(false);
                return await Update(result.Offers, customCredential, allStructure).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
                return null;
            }
        }
        /// <summary>
        /// Chooses the credential level (the custom one, else active, else everyone) and finds the
        /// stored offer with the same ServerId for that level. The incoming offer is then inserted
        /// when new, merged when allStructure is false, or used to replace the stored one with its
        /// whole structure.
        /// </summary>
        public async Task<IOfferModel> Update(IOfferModel offer,
            ICredentialLevelModel customCredential = null, bool allStructure = true)
        {
            var activeLevel = customCredential ?? await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var localOffer = await repository.QueryFirst<OfferModel>(o => o.ServerId == offer.ServerId &&
                                                                          o.CredentialLevelFk == activeLevel.Id);

            // The level is stamped on the incoming tree before any insert or merge so all inserted
            // rows carry the chosen level.
            await RegisterOfferToUser(activeLevel, new List<IOfferModel> {offer}).ConfigureAwait(false);

            // If the offer does not exist just add a new one
           if (localOffer == null)
                {
                    await offer.Insert(true);
                    return offer;
                }

            // When detail is available        
            if (!allStructure)
            {
                await localOffer.MergeModel(offer).ConfigureAwait(false);
                // In merge mode the stored instance is returned, not the incoming one.
                return localOffer;
            }
           

            // When all structure is available
            await localOffer.Populate().ConfigureAwait(false);
            // The delete and insert run in one transaction, so the old tree and the new tree never
            // coexist for this level.
            await repository.InTransaction(obj =>
            {
                localOffer?.Delete(obj, true);
                offer.Insert(obj, true);
            }).ConfigureAwait(false);

            return offer;
        }

        /// <summary>
        /// Updates offers one after another, not in parallel, keeping their order. A null list
        /// yields null and an empty list yields an empty list.
        /// </summary>
        public async Task<List<IOfferModel>> Update(List<IOfferModel> offers,
            ICredentialLevelModel customCredential = null, bool allStructure = true)
        {
            if (offers == null)
            {
                return null;
            }

            var result = new List<IOfferModel>();
            foreach (var offer in offers)
            {
                var r = await Update(offer, customCredential, allStructure);
                if(r != null) result.Add(r);
            }

            return result;
        }

        /// <summary>
        /// Sets CredentialLevelFk on each offer, its offer tree, the tree's top contexts, and
        /// through the other overloads every nested sub-context and activity. Only the in-memory
        /// models change; Update's insert or merge stores them.
        /// </summary>
        private async Task RegisterOfferToUser(ICredentialLevelModel activeLevel, List<IOfferModel> offers)
        {
            foreach (var model in offers)
            {
                model.CredentialLevelFk = activeLevel.Id;
                var tree = await model.OfferTree().ConfigureAwait(false);
                tree.CredentialLevelFk = activeLevel.Id;
                var contexts = await tree.Contexts().ConfigureAwait(false);
                foreach (var context in contexts)
                {
                    context.CredentialLevelFk = activeLevel.Id;
                    var subContext = await context.SubContexts().ConfigureAwait(false);
                    var  activities  = await context.Activities().ConfigureAwait(false);
                    await RegisterOfferToUser(activeLevel, subContext);
                    await RegisterOfferToUser(activeLevel, activities);
                }
            }
        }

        /// <summary>
        /// Recursion ends at contexts with no sub-contexts; each level of nesting adds one call
        /// depth.
        /// </summary>
        private async Task RegisterOfferToUser(ICredentialLevelModel activeLevel, List<IContextModel> contexts)
        {
            foreach (var model in contexts)
            {
                var subs = await model.SubContexts();
                var activities = await model.Activities();
                model.CredentialLevelFk = activeLevel.Id;
                await RegisterOfferToUser(activeLevel, subs);
                await RegisterOfferToUser(activeLevel, activities);
            }
        }

        /// <summary>
        /// Needs no awaiting, so it returns a completed task to keep the same shape as the other
        /// overloads.
        /// </summary>
        private Task RegisterOfferToUser(ICredentialLevelModel activeLevel, List<IActivityModel> activities)
        {
            foreach (var activityModel in activities) activityModel.CredentialLevelFk = activeLevel.Id;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Extract all contexts and activities this may retrive entire abject tree
        /// </summary>
        /// <param name="offers"></param>
        /// <param name="outTreeOffers"></param>
        /// <param name="outContexts"></param>
        /// <param name="outActivities"></param>
        /// <returns></returns>
        public async Task ExtractModels(List<IOfferModel> offers,  List<IOfferTreeModel> outTreeOffers = null,
            List<IContextModel> outContexts = null, List<IActivityModel> outActivities = null)
        {
            foreach (var o in offers)
            {
                var tree = await o.OfferTree().ConfigureAwait(false);
                if (tree != null)
                {
                    outTreeOffers?.Add(tree);
                    var contexts = await tree.Contexts().ConfigureAwait(false);
                    if (contexts != null)
                    {
                        foreach (var context in contexts)
                        {
                            outContexts?.Add(context);
                            await ExtractModel(context, outContexts, outActivities).ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a context's activities before walking its sub-contexts, so activities are
        /// grouped context by context in depth-first order.
        /// </summary>
        private async Task ExtractModel(IContextModel context, List<IContextModel> outContexts = null,
            List<IActivityModel> outActivities = null)
        {
            var activities = await context.Activities().ConfigureAwait(false);
            var subContext = await context.SubContexts().ConfigureAwait(false);
            outActivities?.AddRange(activities);
            foreach (var sub in subContext)
            {
                outContexts?.Add(sub);
                await ExtractModel(sub, outContexts, outActivities).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Check from active offer in scroll sequence the closer to an activity
        /// </summary>
        /// <param name="model">the activity model to search</param>
        /// <returns></returns>
        public async Task<List<IContextModel>> ContextBefore(IActivityModel model)
        {
            var offers = await LocalOffers().ConfigureAwait(false);
            var result = new List<IContextModel>();
            foreach (var offer in offers)
            {
                // Loads the offer's children before its tree and contexts are read.
                await offer.Populate().ConfigureAwait(false);
                var tree = await offer.OfferTree().ConfigureAwait(false);
                var contexts = await tree.Contexts().ConfigureAwait(false);
                bool found = false;
                foreach (var ctx in contexts)
                {
                    var r = await ContextBefore(ctx, model).ConfigureAwait(false);
                    if (r?.Count > 0)
                    {
                        foreach (var c in r)
                            if (result.Count == 0)
                            {
                                if(c.ServerId == offer.ServerId) result.Add(c);
                            }
                            else
                            {
                                result.Add(c);
                            }
                        found = true;
                        break;
                    }
                }

                if (found) break;
            }

            return result;
        }

        /// <summary>
        /// Returns the path from ctx down to the context that directly lists the activity, matched
        /// by ServerId, taking the first matching sub-context in order. For example, ctx 1 whose
        /// sub-context 2 holds the activity gives 1, 2. Returns an empty list when the activity is
        /// not found, and null when either argument is null.
        /// </summary>
        private async Task<List<IContextModel>> ContextBefore(IContextModel ctx, IActivityModel model)
        {
            if (ctx == null || model == null)
            {
                return null;
            }

            var result = new List<IContextModel>();
            //search activities
            var activities = await ctx.Activities().ConfigureAwait(false);
            var contexts = await ctx.SubContexts().ConfigureAwait(false);

            bool containsActivity = activities.Find(obj => obj.ServerId == model.ServerId) != null;
            if (containsActivity)
            {
                result.Add(ctx);
                return result;
            }

            foreach (var subContext in contexts)
            {
                var r = await ContextBefore(subContext, model).ConfigureAwait(false);
                if (r?.Count > 0)
                {
                    result.Add(ctx);
                    result.AddRange(r);
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Obtain the local offer
        /// </summary>
        /// <param name="id"></param>
        /// <param name="createIfNotExist"></param>
        /// <returns></returns>
        public async Task<IOfferModel> Offer(int id, bool createIfNotExist = true)
        {
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var model = await repository
                .QueryFirst<OfferModel>(m => m.ServerId == id && m.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false);

            if (model == null && createIfNotExist)
            {
                model = new OfferModel {ServerId = id, CredentialLevelFk = activeLevel.Id};
                await model.Insert().ConfigureAwait(false);
            }

            return model;
        }

        /// <summary>
        /// Same get-or-create pattern as Offer, for offer trees.
        /// </summary>
        public async Task<IOfferTreeModel> OfferTree(int id, bool createIfNotExist = true)
        {
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var model = await repository.QueryFirst<OfferTreeModel>(m => m.ServerId == id && m.CredentialLevelFk == activeLevel.Id)
                .ConfigureAwait(false);

            if (model == null && createIfNotExist)
            {
                model = new OfferTreeModel {ServerId = id, CredentialLevelFk = activeLevel.Id};
                await model.Insert().ConfigureAwait(false);
            }

            return model;
        }

        /// <summary>
        /// Same get-or-create pattern as Offer, for contexts.
        /// </summary>
        public async Task<IContextModel> Context(int id, bool createIfNotExist = true)
        {
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var model = await repository
                .QueryFirst<ContextModel>(m => m.ServerId == id && m.CredentialLevelFk == activeLevel.Id)
                .ConfigureAwait(false);

            if (model == null && createIfNotExist)
            {
                model = new ContextModel {ServerId = id, CredentialLevelFk = activeLevel.Id};
                await model.Insert().ConfigureAwait(false);
            }

            return model;
        }

        /// <summary>
        /// Same get-or-create pattern as Offer, for activities.
        /// </summary>
        public async Task<IActivityModel> Activity(int id, bool createIfNotExist = true)
        {
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            var model = await repository
                .QueryFirst<ActivityModel>(m => m.ServerId == id && m.CredentialLevelFk == activeLevel.Id)
                .ConfigureAwait(false);

            if (model == null && createIfNotExist)
            {
                model = new ActivityModel {ServerId = id, CredentialLevelFk = activeLevel.Id};
                await model.Insert().ConfigureAwait(false);
            }

            return model;
        }

        /// <summary>
        /// Get the current activity by edition model
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<IActivityModel> Activity(IEditionModel model)
        {
            var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
            // Matches ContentId, which WrapperActivity fills from the StructureId in an activity's
            // properties JSON, against the edition's EstructureId.
            return await
                repository.QueryFirst<ActivityModel>(
                    m => m.ContentId == model.EstructureId && m.CredentialLevelFk == activeLevel.Id)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the Last-Modified header value that ResolveOffer compares with ServerSignature,
        /// or null when there is no response or the header is absent.
        /// </summary>
        private string ExtractTokenFromRequest(IDownloadResponse response)
        {
            if (response == null)
            {
                return null;
            }

            string result = null;
            if (response?.Headers?.ContainsKey("Last-Modified") == true)
            {
                result = response.Headers["Last-Modified"];
            }

            return result;
        }

        public async Task<bool> CacheThumb(IOfferModel model)
        {
            return false;
        }
    }


    /// <summary>
    /// Holds two activity counts with no logic of its own.
    /// </summary>
    public class LearningDownloadStatus : ILearningDownloadStatus
    {
        public int TotalActivities { get; set; }

        public int DownloadedActivities { get; set; }
    }
}
