/*
 * Loads author lists from remote services when the device has internet and from the local
 * repository when it does not, and keeps local author rows and per-credential-level visibility
 * permissions in step with what the server returned. A remote load runs GetService to pick the
 * endpoint, RetrieveRemoteContent to download, AuthorParser to parse and SyncLocalAuthors to
 * write. LocalAuthors and LocalTopAuthors later read authors back through the permission rows that
 * sync wrote, resolving the credential level the same way. Editions by author are downloaded
 * separately, synchronized through the edition service and handed to the optional callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Author {
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IAuthorService))]

    public class AuthorService : IAuthorService {
        private IRepository Repository { get; }
        private INetworkReachabilty NetworkReachability { get; }
        private IUrlService UrlService { get; }
        private IDownloadManager DownloadManager { get; }

        private IAuthService AuthService { get; }

        private IConfigManager ConfigManager { get; }
        /// <summary>
        /// Optional callback awaited by PrivateEditionsByAuthor with its result, which may be null;
        /// NewPublicContent plays the same role for PublicEditionsByAuthor.
        /// </summary>
        public Func<List<IEditionModel>, Task> NewRestrictedContent { get; set; }
        public Func<List<IEditionModel>, Task> NewPublicContent { get; set; }

        public AuthorService(IRepository repository, INetworkReachabilty networkReachability, IUrlService urlService, IDownloadManager downloadManager, IAuthService authService, IConfigManager configManager) {
            Repository = repository;
            NetworkReachability = networkReachability;
            UrlService = urlService;
            DownloadManager = downloadManager;
            AuthService = authService;
            ConfigManager = configManager;
        }

        public async Task<List<IAuthorModel>> GetAuthors(Dictionary<string, object> customParams, VisibilityType type) {
            List<IAuthorModel> authors = null;

            // Online, only the remote result is returned, so a failed or empty download yields
            // null rather than falling back to local data.
            if (NetworkReachability.HasInternet()) {
                //Tenta carregar remotamente
                authors = await RemoteAuthors(customParams, type).ConfigureAwait(false);
            } else {
                authors = await LocalAuthors(type).ConfigureAwait(false);
            }

            return authors;
        }

        public async Task<List<IAuthorModel>> GetAuthors(int categoryId, Dictionary<string, object> customParams, VisibilityType type) {
            List<IAuthorModel> authors = null;

            // Unlike the overload without a category, there is no offline path: without internet
            // this returns null.
            if (NetworkReachability.HasInternet()) {
                // Tenta carregar remotamente
                authors = await RemoteAuthors(categoryId, customParams, type).ConfigureAwait(false);
            }

            return authors;
        }

        public async Task<List<IAuthorModel>> RemoteAuthors(int categoryId, Dictionary<string, object> customParams, VisibilityType type) {
            // The category id is stored as a string in the config under ConfigType.Teste before
            // the service is resolved and the request is sent.
            await ConfigManager.SaveConfig(ConfigType.Teste, categoryId.ToString());
            var service = await GetService(type, true);
            var remoteContent = await RetrieveRemoteContent(customParams, service).ConfigureAwait(false);

            // A missing service, failed download or empty body all end here as null, and no local
            // data is touched.
            if (string.IsNullOrEmpty(remoteContent)) {
                return null;
            }

            var authors = AuthorParser.ParseLibrary(remoteContent);
            authors = await SyncLocalAuthors(authors, type).ConfigureAwait(false);

            return authors;
        }

        public async Task<List<IAuthorModel>> RemoteAuthors(Dictionary<string, object> customParams, VisibilityType type) {
            var service = await GetService(type, false);
            var remoteContent = await RetrieveRemoteContent(customParams, service).ConfigureAwait(false);

            if (string.IsNullOrEmpty(remoteContent)) {
                return null;
            }

            var authors = AuthorParser.ParseLibrary(remoteContent);
            authors = await SyncLocalAuthors(authors, type).ConfigureAwait(false);

            return authors;
        }

        public async Task<List<IAuthorModel>> SyncLocalAuthors(List<IAuthorModel> remoteAuthors, VisibilityType type) {
            // Null or empty input returns null and leaves existing authors and permissions
            // unchanged.
            if (remoteAuthors == null || remoteAuthors.Count < 1) {
                return null;
            }

            List<IAuthorModel> result;

            var activeLvl = await AuthService.ActiveLevel().ConfigureAwait(false);
            // Public requests, or a session with no active level, sync against the everyone level,
            // so permissions are written for that level instead.
            if (activeLvl == null || type == VisibilityType.Public) {
                activeLvl = await AuthService.EveryoneLevel().ConfigureAwait(false);
            }

            var allAuthors = await Repository.GetAll<AuthorModel>().ConfigureAwait(false);
            var allAuthorIds = new List<int>();

            allAuthors.ForEach(m => {
                allAuthorIds.Add(m.Id);
            });

            result = new List<IAuthorModel>();

            // Remote authors are split by whether their id already exists locally. Example: local
            // ids {1,2}, remote {2,3} gives toInsert [3] and toUpdate [2].
            var toInsert = remoteAuthors.Where(m => !allAuthorIds.Contains(m.Id)).ToList();

            var toUpdate = remoteAuthors.Where(m => allAuthorIds.Contains(m.Id)).ToList();

            var updated = new List<IAuthorModel>();

            foreach (var author in toUpdate) {
                // First cannot fail here, because toUpdate only holds ids taken from allAuthors;
                // the remote data is merged into the stored instance, and that instance is what
                // gets updated and returned.
                var localAuthor = allAuthors.Where(m => m.Id == author.Id).First();

                if (author != null) {
                    await localAuthor.MergeModel(author);

                    updated.Add(localAuthor);
                }
            }


            // Result order is all inserts, then all updates, so for the example above result is
            // [3,2].
            await Repository.InTransaction(async transId => {
                foreach (var author in toInsert) {
                    author.Insert(transId);

                    result.Add(author);
                }

                foreach (var author in updated) {
                    author.Update(transId);

                    result.Add(author);
                }
            }).ConfigureAwait(false);

            // The permission rewrite runs in a second transaction, so the author writes above stay
            // committed even if this step fails.
            var currentPermissions = await Repository.Execute<AuthorVisibilityPermissionModel>(m => m.CredentialLevelFk == activeLvl.Id).ConfigureAwait(false);

            // The level's permission set is replaced, not extended: after the example, the level
            // sees authors 3 and 2, while author 1 keeps its row but loses visibility for this
            // level.
            await Repository.InTransaction(trans => {
                foreach (var p in currentPermissions) {
                    p.Delete(trans);
                }

                foreach (var author in result) {
                    var p = new AuthorVisibilityPermissionModel {
                        CredentialLevelFk = activeLvl.Id,
                        AuthorFk = author.Id
                    };

                    p.Insert(trans);
                }
            }).ConfigureAwait(false);

            return result;
        }

        public async Task<List<IAuthorModel>> LocalAuthors(VisibilityType type) {
            List<IAuthorModel> result = new List<IAuthorModel>();

            var activeLvl = await AuthService.ActiveLevel().ConfigureAwait(false);

            if (activeLvl == null || type == VisibilityType.Public) {
                activeLvl = await AuthService.EveryoneLevel().ConfigureAwait(false);
            }

            var permissions = await Repository.Execute<AuthorVisibilityPermissionModel>(m => m.CredentialLevelFk == activeLvl.Id).ConfigureAwait(false);

            // Authors are reached only through the permission rows, so an author stored without a
            // permission for the resolved level is not returned; the result list is never null.
            var authorIds = permissions?.Select(p => p.AuthorFk)?.ToList();

            if (authorIds != null) {
                var all = await Repository.Execute<AuthorModel>(m => authorIds.Contains(m.Id)).ConfigureAwait(false);

                result.AddRange(all);
            }

            return result;
        }

        public async Task<List<IAuthorModel>> LocalTopAuthors(VisibilityType type) {
            var activeLvl = await AuthService.ActiveLevel().ConfigureAwait(false);

            if (activeLvl == null || type == VisibilityType.Public) {
                activeLvl = await AuthService.EveryoneLevel().ConfigureAwait(false);
            }

            var permissions = await Repository.Execute<TopAuthorRankingVisibilityPermission>(m => m.CredentialLevelFk == activeLvl.Id).ConfigureAwait(false);

            var authorIds = new List<int>();

            // Permissions are ordered by RankPosition, so authorIds holds author ids in rank
            // order.
            permissions.OrderBy(p => p.RankPosition).ToList().ForEach(m => {
                authorIds.Add(m.AuthorFk);
            });


            var all = await Repository.Execute<AuthorModel>(m => authorIds.Contains(m.Id)).ConfigureAwait(false);

            // The query result is reordered to match rank. Example: ranks give authorIds [7,4],
            // the repository returns [4,7], and the list becomes [7,4]; ranked ids with no stored
            // author are simply absent.
            return new List<IAuthorModel>(all.OrderBy(d => authorIds.IndexOf(d.Id)).ToList());
        }

        public async Task<IAuthorModel> GetOrCreateAuthor(IAuthorModel remoteAuthor) {
            if (remoteAuthor == null) {
                return null;
            }

            // An existing local author is returned as stored; fields from the remote model are not
            // merged into it.
            var localAuthor = await Repository.QueryFirst<AuthorModel>(m => m.Id == remoteAuthor.Id).ConfigureAwait(false);

            if (localAuthor == null) {
                //Cria o Autor no banco de dados caso ainda não exista
                await remoteAuthor.Insert();

                return remoteAuthor;
            }

            return localAuthor;
        }


        public async Task RemoveAuthorRelationships(IList<IAuthorModel> models) {
            // Authors are handled one after another, each in its own transaction, so a failure
            // partway leaves earlier deletions in place.
            foreach (var model in models) {
                await RemoveAuthorRelationship(model).ConfigureAwait(false);
            }
        }

        public async Task RemoveAuthorRelationship(IAuthorModel model) {
            var author = await Repository.QueryFirst<AuthorModel>(m => m.Id == model.Id).ConfigureAwait(false);

            if (author == null) {
                return;
            }

            // Only the AuthorRelationshipEdition rows pointing at the author are deleted; the
            // author row itself stays.
            var authorRelationship = await Repository.Query<AuthorRelationshipEdition>(m => m.AuthorFk == author.Id).ConfigureAwait(false);

            if (authorRelationship != null) {
                var authorRelationshipsList = authorRelationship.ToList();

                await Repository.InTransaction(transId => {
                    foreach (var r in authorRelationshipsList) {
                        r.Delete(transId);
                    }
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds an in-memory GET request from the service description and appends every custom
        /// parameter; it returns null when there is no service, no download result or no response.
        /// </summary>
        protected virtual async Task<string> RetrieveRemoteContent(Dictionary<string, object> customParams, IUrlServiceModel service) {
            if (service == null) {
                return null;
            }

            var args = await UrlService.Convert(service);

            args.Type = DownloadType.InMemory;
            args.Method = DownloadMethod.GET;

            if (customParams != null) {
                foreach (var key in customParams.Keys) {
                    args.AddParameter(key, customParams[key]);
                }
            }

            var download = await DownloadManager.Execute(args);

            return download?.Response?.Content;
        }

        private async Task<IUrlServiceModel> GetService(VisibilityType type, bool fromCategory) {
            if (type == VisibilityType.Public) {
                // fromCategory selects the by-category endpoint, and the visibility type selects
                // between the public endpoints and those filtered by credential level.
                return await UrlService.ServiceInfo(fromCategory ? ServiceType.AuthorListByCategory : ServiceType.AuthorList);
            } else {
                return await UrlService.ServiceInfo(fromCategory ? ServiceType.AuthorListByCategoryAndCredentialLevel : ServiceType.AuthorListByCredentialLevel);
            }
        }

        public async Task<List<IEditionModel>> PublicEditionsByAuthor(Dictionary<string, object> filter) {
            List<IEditionModel> result = await EditionsByAuthor(ServiceType.PublicEditionsByAuthor, filter);

            // The callback runs even when the result is null, so handlers must accept a null list.
            var task = NewPublicContent?.Invoke(result);
            if (task != null) {
                await task;
            }

            return result;
        }

        public async Task<List<IEditionModel>> PrivateEditionsByAuthor(Dictionary<string, object> filter) {
            List<IEditionModel> result =  await EditionsByAuthor(ServiceType.PrivateEditionsByAuthor, filter);

            var task = NewRestrictedContent?.Invoke(result);
            if (task != null) {
                await task;
            }

            return result;
        }

        private async Task<List<IEditionModel>> EditionsByAuthor(ServiceType serviceType, Dictionary<string, object> filter) {
            var service = await UrlService.ServiceInfo(serviceType);

            // Only the two editions-by-author service types are accepted; any other type, or a
            // service with no info, returns null before any download.
            if (service == null || (serviceType != ServiceType.PublicEditionsByAuthor && serviceType != ServiceType.PrivateEditionsByAuthor)) {
                return null;
            }

            var editions = new List<IEditionModel>();

            try {
                var args = await UrlService.Convert(service);

                // Unlike RetrieveRemoteContent, the HTTP method is not set here, so whatever
                // Convert put into args is used.
                args.Type = DownloadType.InMemory;

                // A null filter throws here, which the catch below turns into an error message and
                // an empty list.
                foreach (var key in filter.Keys) {
                    args.AddParameter(key, filter[key]);
                }

                var download = await DownloadManager.Execute(args);

                // An unsuccessful response returns null, which is distinct from the empty list
                // returned after an exception.
                if (!download.ResponseSuccess) {
                    return null;
                }

                JsonConvert.DeserializeObject<List<WrapperEdition>>(download.Response.Content).ForEach(
                    m => {
                        editions.Add(m.Edition);
                    });

                // The edition service is resolved from the IoC container at call time rather than
                // injected through the constructor.
                await Mvx.IoCProvider.Resolve<Edition.IEditionService>().SynchronizeEditions(editions, false);
            } catch (Exception err) {
                // Errors are reported as a system message instead of being rethrown, and the
                // editions gathered so far are still returned, for example when synchronization
                // fails after parsing.
                IxvelioSystemMessage.Create(SystemMessageType.Error, err).Send();
            }

            return editions;
        }
    }
}
