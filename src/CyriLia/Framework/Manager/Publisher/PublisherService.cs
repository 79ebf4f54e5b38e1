/*
 * Fetches publisher lists from remote endpoints when the network is reachable, then mirrors them
 * into the local repository and records which credential level may see each one. The remote path
 * runs GetService, RetrieveRemoteContent, ResolveContent, the parser and finally
 * SyncLocalPublishers. The overload without a category falls back to the locally stored visible
 * publishers when offline. The service also adds publishers, clears their edition relationships,
 * and loads public or private editions by publisher, synchronizing them through the edition
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Model.Relationships;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.Publisher
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IPublisherService))]
    public class PublisherService : IPublisherService
    {
        /// <summary>
        /// Every collaborator is injected once through the constructor and is never reassigned.
        /// </summary>
        private readonly IRepository repository;
        private readonly INetworkReachabilty networkReachability;
        private readonly IUrlService urlService;
        private readonly IAuthService authService;
        private readonly IDownloadManager downloadManager;
        private readonly IContentAccessService contentAccess;
        private readonly IEditionService editionService;

        public PublisherService(IRepository repository, INetworkReachabilty networkReachability, IUrlService urlService, IAuthService authService, IDownloadManager downloadManager, IContentAccessService contentAccess, IEditionService editionService)
        {
            this.repository = repository;
            this.networkReachability = networkReachability;
            this.urlService = urlService;
            this.authService = authService;
            this.downloadManager = downloadManager;
            this.contentAccess = contentAccess;
            this.editionService = editionService;
        }

        /// <summary>
        /// There is no offline fallback here: without internet this overload returns null instead
        /// of reading local publishers.
        /// </summary>
        public async Task<IList<IPublisherModel>> GetPublishers(int categoryId, Dictionary<string, object> customParams, VisibilityType type)
        {
            IList<IPublisherModel> publishersList = null;
            if (networkReachability.HasInternet())
            {
                publishersList = await RemotePublishers(categoryId, customParams, type).ConfigureAwait(false);
            }
            return publishersList;
        }

        /// <summary>
        /// Online, the remote list is fetched and synced into the repository. Offline, the
        /// publishers visible to the current level are read locally. Either path can yield null.
        /// </summary>
        public async Task<IList<IPublisherModel>> GetPublishers(Dictionary<string, object> customParams, VisibilityType type)
        {
            IList<IPublisherModel> publishersList = null;
            if (networkReachability.HasInternet())
            {
                publishersList = await RemotePublishers(customParams, type).ConfigureAwait(false);
            } else
            {
                publishersList = await LocalPublishers(type).ConfigureAwait(false);
            }
            return publishersList;
        }

        public async Task<IList<IPublisherModel>> LocalPublishers(VisibilityType type)
        {
            // With no active level, or when Public is requested, the Everyone level decides
            // which local publishers are visible.
            var activeLvl = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeLvl == null || type == VisibilityType.Public)
            {
                activeLvl = await authService.EveryoneLevel().ConfigureAwait(false);
            }
            // Visibility rows link a credential level to publisher ids. When the level has none,
            // the method returns null, not an empty list.
            var visibilityList = await repository.Execute<PublisherVisibilityPermissionModel>(m => m.CredentialLevelFk == activeLvl.Id).ConfigureAwait(false);
            if (visibilityList == null || visibilityList.Count == 0)
            {
                return null;
            }
            // The ids are collected first so that a single repository query can load every
            // publisher the level may see.
            var publisherIds = new List<int>();
            visibilityList.ForEach(m => publisherIds.Add(m.PublisherFk));
            var publishers = await repository.Execute<PublisherModel>(m => publisherIds.Contains(m.Id)).ConfigureAwait(false);
            return new List<IPublisherModel>(publishers);
        }

        public async Task<IList<IPublisherModel>> RemotePublishers(int categoryId, Dictionary<string, object> customParams, VisibilityType type)
        {
            // Passing true selects the by-category endpoint for the requested visibility.
            var service = await GetService(type, true);
            var content = await RetrieveRemoteContent(customParams, service).ConfigureAwait(false); 
            return await ResolveContent(content, type);
        }

        public async Task<IList<IPublisherModel>> RemotePublishers(Dictionary<string, object> customParams, VisibilityType type)
        {
            // Passing false selects the library endpoint for the requested visibility.
            var service = await GetService(type, false);
            var content = await RetrieveRemoteContent(customParams, service).ConfigureAwait(false);
            return await ResolveContent(content, type);
        }

        private async Task<IList<IPublisherModel>> ResolveContent(string content, VisibilityType type)
        {
            // RetrieveRemoteContent returns null on a failed download or a missing service, so
            // nothing is synced. A body that fails to parse gives an empty list, which
            // SyncLocalPublishers ignores.
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            var remotePublishers = PublisherParser.ParseLibrary(content);
            await SyncLocalPublishers(remotePublishers, type).ConfigureAwait(false);
            return remotePublishers;
        }

        /// <summary>
        /// Upserts the remote publishers and then adds visibility rows for the chosen level, in two
        /// separate transactions. Example: local holds ids 1 and 2 and remote brings 2 and 3.
        /// Publisher 3 is inserted, and 2 is merged into its stored copy and updated. Then
        /// visibility rows are added for whichever of 2 and 3 the level does not yet have.
        /// </summary>
        public async Task SyncLocalPublishers(List<IPublisherModel> remotePublishers, VisibilityType type)
        {
            if (remotePublishers == null || remotePublishers.Count == 0)
            {
                return;
            }
            var activeLvl = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeLvl == null || type == VisibilityType.Public)
            {
                activeLvl = await authService.EveryoneLevel().ConfigureAwait(false);
            }
            // Membership of the remote id among the stored ids decides between insert and update,
            // so a publisher already stored is not inserted again.
            var allPublishers = await repository.GetAll<PublisherModel>().ConfigureAwait(false);
            var allPublisherIds = new List<int>();
            allPublishers.ForEach(m => { allPublisherIds.Add(m.Id); });
            var toInsert = remotePublishers.Where(m => !allPublisherIds.Contains(m.Id)).ToList();
            var toUpdate = remotePublishers.Where(m => allPublisherIds.Contains(m.Id)).ToList();

            await repository.InTransaction(async transId =>
            {
                foreach (var publisher in toInsert)
                {
                    publisher.Insert(transId);
                }
                foreach (var publisher in toUpdate)
                {
                    // First cannot fail here because toUpdate holds only ids found in
                    // allPublishers. The stored instance, not the remote one, receives the merge
                    // and is updated.
                    var localPublisher = allPublishers.Where(m => m.Id == publisher.Id).First();
                    await localPublisher.MergeModel(publisher, true);
                    localPublisher.Update(transId);
                }
            }).ConfigureAwait(false);

            // inserir relationships.
            var currentVisibilityPublisherlists = await repository.Execute<PublisherVisibilityPermissionModel>(m => m.CredentialLevelFk == activeLvl.Id).ConfigureAwait(false);
            // Only publishers lacking a row for this level get one, so repeated syncs add no
            // duplicate rows for the same level. Rows for publishers absent from the remote list
            // are left in place.
            var currentVisibilityPublisherIds = new List<int>();
            currentVisibilityPublisherlists.ForEach(m => { currentVisibilityPublisherIds.Add(m.PublisherFk); });
            var visibilityToInsert = remotePublishers.Where(m => !currentVisibilityPublisherIds.Contains(m.Id)).ToList();
            // This transaction runs only after the publisher transaction has been awaited.
            await repository.InTransaction(transId =>
            {
                foreach (var publisher in visibilityToInsert)
                {
                    var rel = new PublisherVisibilityPermissionModel()
                    {
                        CredentialLevelFk = activeLvl.Id,
                        PublisherFk = publisher.Id
                    };
                    rel.Insert(transId);
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// A stored publisher with the same id is returned as is, without merging the remote data.
        /// Otherwise the remote model is inserted and returned. Null input gives null.
        /// </summary>
        public async Task<IPublisherModel> GetOrCreatePublisher(IPublisherModel remotePublisher)
        {
            if (remotePublisher == null)
            {
                return null;
            }
            var localPublisher = await repository.QueryFirst<PublisherModel>(m => m.Id == remotePublisher.Id).ConfigureAwait(false);
            if (localPublisher == null)
            {
                await remotePublisher.Insert();
                return remotePublisher;
            }
            return localPublisher;
        }

        /// <summary>
        /// Unlike GetOrCreatePublisher, an existing row is refreshed: the incoming model is merged
        /// into the stored one, which is then updated.
        /// </summary>
        public async Task AddPublisher(IPublisherModel publisherModel)
        {
            var publisher = await repository.QueryFirst<PublisherModel>(m => m.Id == publisherModel.Id).ConfigureAwait(false);
            if (publisher == null)
            {
                await publisherModel.Insert().ConfigureAwait(false);
                return;
            }
            await publisher.MergeModel(publisherModel, true).ConfigureAwait(false);
            await publisher.Update().ConfigureAwait(false);
        }

        /// <summary>
        /// Publishers are processed one after another, each through its own transaction.
        /// </summary>
        public async Task RemovePublisherRelationships(IList<IPublisherModel> models)
        {
            foreach (var publisher in models)
            {
                await RemovePublisherRelationship(publisher).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes every PublisherRelationshipEdition row whose PublisherFk matches, not the
        /// publisher itself. An id with no stored publisher is ignored.
        /// </summary>
        public async Task RemovePublisherRelationship(IPublisherModel model)
        {
            var publisher = await repository.QueryFirst<PublisherModel>(m => m.Id == model.Id).ConfigureAwait(false);
            if (publisher == null)
            {
                return;
            }

            var queryResult = await repository.Query<PublisherRelationshipEdition>(m => m.PublisherFk == publisher.Id).ConfigureAwait(false);
            if (queryResult != null)
            {
                // The query result is materialized before the transaction so the deletes iterate a
                // fixed list.
                var publisherRelationshipsList = queryResult.ToList();
                await repository.InTransaction(transId => {
                    foreach (var publisherRelationship in publisherRelationshipsList)
                    {
                        publisherRelationship.Delete(transId);
                    }
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns the callback-based download request into an awaitable result. The callback
        /// completes the TaskCompletionSource with the body on success or null on failure, and the
        /// method awaits that task. Being protected virtual, it can be overridden.
        /// </summary>
        protected virtual async Task<string> RetrieveRemoteContent(Dictionary<string, object> customParams, IUrlServiceModel service)
        {
            var result = new TaskCompletionSource<string>();
            Action<IDownloadResult> callback = (IDownloadResult info) =>
            {
                if (info.ResponseSuccess)
                {
                    result.SetResult(info.Response.Content);
                } else
                {
                    result.SetResult(null);
                }
            };
           
            // A missing service returns null before any request is made, leaving the completion
            // source unused.
            if (service == null)
            {
                return null;
            }
            var args = await urlService.Convert(service);
            args.Type = DownloadType.InMemory;
            args.Method = DownloadMethod.GET;
            args.Callback = callback;
            // Custom parameters are optional; each key is added with its value as a GetOrPost
            // parameter.
            if (customParams != null)
            {
                foreach (string key in customParams.Keys)
                {
                    args.AddParameter(key, customParams[key], ParameterType.GetOrPost);
                }
            }
            downloadManager.Request(args);
            // The method completes only once the download manager invokes the callback.
            return await result.Task;
        }

        /// <summary>
        /// fromCategory picks the by-category endpoint; type picks the Public or Private variant.
        /// </summary>
        private async Task<IUrlServiceModel> GetService(VisibilityType type, bool fromCategory)
        {
            if (type == VisibilityType.Public)
            {
                return await urlService.ServiceInfo(fromCategory ? ServiceType.ApiUrl_Publishers_By_Catagory_Everyone : ServiceType.ApiUrl_Library_Publishers_Everyone);
            }
            else
            {
                return await urlService.ServiceInfo(fromCategory ? ServiceType.ApiUrl_Publishers_By_Catagory_Private : ServiceType.ApiUrl_Library_Publishers_Private);
            }
        }

        /// <summary>
        /// Public editions are returned without the access authorization applied to private ones.
        /// </summary>
        public async Task<List<IEditionModel>> PublicEditionsByPublisher(Dictionary<string, object> filter)
        {
            return await EditionsByPublisher(ServiceType.ApiUrl_Open_Editions_By_Publisher, filter);
        }

        public async Task<List<IEditionModel>> PrivateEditionsByPublisher(Dictionary<string, object> filter)
        {
            var editions = await EditionsByPublisher(ServiceType.ApiUrl_Editions_By_Publisher, filter);
            // Private editions pass through content access authorization before they are returned.
            await contentAccess.AuthorizeAccess(editions).ConfigureAwait(false);
            return editions;
        }

        /// <summary>
        /// Looks up the endpoint, downloads with the filter as parameters, parses the editions and
        /// synchronizes them locally. A missing service, a service type other than the two edition
        /// endpoints, or a failed response gives null. An exception is sent as a system message,
        /// and the list as filled so far is returned: it is empty if parsing or a null filter
        /// failed.
        /// </summary>
        private async Task<List<IEditionModel>> EditionsByPublisher(ServiceType serviceType, Dictionary<string, object> filter)
        {
            var service = await urlService.ServiceInfo(serviceType);
            if (service == null || (serviceType != ServiceType.ApiUrl_Editions_By_Publisher && serviceType != ServiceType.ApiUrl_Open_Editions_By_Publisher))
            {
                return null;
            }
            var result = new List<IEditionModel>();
            try
            {
                var args = await urlService.Convert(service);
                args.Type = DownloadType.InMemory;
                foreach (string key in filter.Keys)
                {
                    args.AddParameter(key, filter[key], ParameterType.GetOrPost);
                }
                // Unlike RetrieveRemoteContent, this awaits Execute directly instead of completing
                // through a callback.
                var downloadResult = await downloadManager.Execute(args);
                if (!downloadResult.ResponseSuccess)
                {
                    return null;
                }
                var wrapperEditions = JsonConvert.DeserializeObject<List<WrapperEdition>>(downloadResult.Response.Content);
                wrapperEditions.ForEach(m => { result.Add(m.Edition); });
                // Editions are synchronized only after every wrapper has been added to the result,
                // so a failure here still returns the full list.
                await editionService.SynchronizeEditions(result, false);
            } catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
            }
            return result;
        }
    }
}
