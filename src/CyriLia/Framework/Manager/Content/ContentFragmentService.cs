/*
 * Decides whether the user may read an edition or a page, based on edition fragments in the local
 * repository, and refreshes those fragments from a remote service. Local fragment lists and
 * per-page access answers are each cached in memory for five seconds, with a timestamp dictionary
 * beside each cache. One SemaphoreSlim guards every cache read and write. RemoteFragments
 * downloads the fragment list as JSON, fills derived fields on each fragment, and replaces the
 * stored fragments for the edition in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Content
{
    [LazySingletonIoC(SpecificType = typeof(IContentFragmentService))]
    public class ContentFragmentService : IContentFragmentService
    {
        private IRepository repository;
        private IAuthService authService;
        private IUrlService urlService;
        private IDownloadManager downloadManager;
        /// <summary>
        /// With a count of one it acts as a mutex over the caches, held only while dictionaries are
        /// read or written, never across repository or network calls.
        /// </summary>
        private SemaphoreSlim fragmentSemaphore;
        /// <summary>
        /// Fragment lists keyed by edition id; the matching Log entry stores the insertion time
        /// used for the five-second expiry.
        /// </summary>
        private Dictionary<int, List<IEditionFragment>> EditionFragmentsCache { get; set; }
        private Dictionary<int, DateTime> EditionFragmentsCacheLog { get; set; }
        private Dictionary<int, IEditionModel> EditionCache { get; set; }
        private Dictionary<int, DateTime> EditionCacheLog { get; set; }

        /// <summary>
        /// Access answers keyed by PageSetId concatenated with Orientation, with insertion times in
        /// the Log dictionary.
        /// </summary>
        private Dictionary<string, bool> PageAccessCache { get; set; }
        private Dictionary<string, DateTime> PageAccessCacheLog { get; set; }

        public ContentFragmentService(IRepository repository,IAuthService authService,IUrlService urlService,IDownloadManager downloadManager)
        {
            this.repository = repository;
            this.authService = authService;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
            fragmentSemaphore = new SemaphoreSlim(1);
            EditionFragmentsCache = new Dictionary<int, List<IEditionFragment>>();
            EditionFragmentsCacheLog = new Dictionary<int, DateTime>();

            EditionCache = new Dictionary<int,IEditionModel>();
            EditionCacheLog = new Dictionary<int, DateTime>();

            PageAccessCache = new Dictionary<string, bool>();
            PageAccessCacheLog = new Dictionary<string, DateTime>();
        }

        public async Task<bool> CanAccess(IEditionModel model)
        {
            if (model == null)
                return false;

            var fragments = await LocalFragments(model.Id);
            bool canAccess = false;
            foreach (var fragment in fragments)
            {
                // An edition is accessible when any fragment is a sample or rented. Rental
                // expiration is not checked here, unlike in the page overload below.
                if (fragment.Sample == false && fragment.Rented == false) continue;
                canAccess = true;
                break;
            }
            return canAccess;
        }

        public async Task<bool> CanAccess(IPageModel model)
        {
            if (model == null)
                return false;

            var saveCacheResult = await CanAccessFromCache(model).ConfigureAwait(false);

            // A cached answer less than five seconds old skips the repository query.
            if (saveCacheResult != null)
                return saveCacheResult.Value;

            
            var pageSetId = model.PageSetId.ToString();
            bool canRead = false;

            var fragments = await LocalFragments(model.EditionFK).ConfigureAwait(false);

            DateTime nowDate = DateTime.Now;
            foreach (var editionFragmentModel in fragments) 
            {
                if (!editionFragmentModel.PageSets.Contains(pageSetId)) continue;
                if (editionFragmentModel.Rented || editionFragmentModel.Sample)
                {
                    // && binds tighter than ||, so a sample fragment grants access regardless of
                    // expiration, while a rented one does so only when its expiration is set and
                    // later than now. A rental that expired a second ago is skipped.
                    if (editionFragmentModel.ExpirationAsDateTime != null &&
                        editionFragmentModel.ExpirationAsDateTime > nowDate || editionFragmentModel.Sample)
                    {
                        canRead = true;
                        break;
                    }

                }
            }

            // Both true and false are cached, so a denial is also reused for five seconds.
            await SaveAccessOnCache(model, canRead).ConfigureAwait(false);

            return canRead;
        }

        public async Task<List<IEditionFragment>> LocalFragments(int editionId)
        {
            var editionFragmentFromCache = await FragmentFromCache(editionId).ConfigureAwait(false);

            if (editionFragmentFromCache != null)
                return editionFragmentFromCache;
          
            var level = await authService.ActiveLevel().ConfigureAwait(false);

            // All fragments with this EditionFK are loaded. The list is cached even when empty,
            // and the returned list is the cached object itself, so a caller that modifies it
            // changes the cache.
            var result = await repository.Query<EditionFragmentModel>(f => f.EditionFK == editionId).ConfigureAwait(false);
            var startListRead = await result.AsList().ConfigureAwait(false);

            var list = new List<IEditionFragment>(startListRead);

            await SaveFragmentOnCache(editionId,list);

            return list;
        }

        public async Task<List<IEditionFragment>> RemoteFragments(IEditionModel edition)
        {
            var fragmentList = new List<IEditionFragment>();
            AppSettings.Set(ConfigType.HttpServerRequestedEdition,edition.Isbn);

            // The edition variable is replaced by the loaded model; its Id is what UpdateData uses
            // later.
            edition = await Mvx.Resolve<IEditionService>().LoadEditionWithModel(edition);

            var fragmentsDownloadInfo = await urlService.ServiceInfo(ServiceType.EditionFragments);
            // Returns null when the service info is unavailable, but an empty list when the
            // download fails or returns no content.
            if (fragmentsDownloadInfo == null) return null;

            // The TaskCompletionSource turns the callback-based download into an awaitable. The
            // callback sets a result in both branches, so the await completes once the callback
            // runs.
            var customTask = new TaskCompletionSource<string>();

            var requestArgs = Mvx.Resolve<IDownloadArgs>();
            requestArgs.Method = DownloadMethod.GET;
            requestArgs.Type = DownloadType.InMemory;
            requestArgs.UrlServiceModel = fragmentsDownloadInfo;
            requestArgs.Callback = delegate(IDownloadResult requestResult)
                                   {
                                       if (requestResult.ResponseSuccess)
                                           customTask.SetResult(requestResult.Response.Content);
                                       else
                                           customTask.SetResult(null);
                                   };
            downloadManager.RequestService(requestArgs);

            var content = await customTask.Task.ConfigureAwait(false);
            
            if (string.IsNullOrEmpty(content))
                return fragmentList;

            return await UpdateData(edition, content);
        }

        private async Task<List<IEditionFragment>> UpdateData(IEditionModel edition, string content)
        {
            // Each fragment is enriched inside its own try. A fragment that throws is reported and
            // still inserted below, without the fields that follow the failing statement.
            var fragmentList = JsonConvert.DeserializeObject<List<EditionFragmentModel>>(content);
            var level = await authService.ActiveLevel().ConfigureAwait(false);

            var result = new List<IEditionFragment>();

            foreach (var frag in fragmentList)
            {
                try
                {
                    // The page set id is the text before the first '-' in the first PageSets
                    // entry; for "1234-5" it is 1234.
                    var p1Array = frag.PageSets[0].Split('-');
                    var pageset = Convert.ToInt32(p1Array[0]);

                    var results = await repository.Execute<PageModel>(p => p.PageSetId == pageset).ConfigureAwait(false);
                    PageModel pageResult = null;
                    // When several pages share the set, the landscape one supplies the thumbnail;
                    // if none is landscape, Find returns null and Thumb stays null.
                    if (results.Count > 1)
                        pageResult = results.Find(obj => obj.Orientation == PublicationOrientation.Landscape);
                    else
                        pageResult = results.FirstOrDefault();

                    frag.Thumb = pageResult?.ThumbUri;
                    frag.CredentialLevelFK = level.Id;
                    frag.EditionFK = edition.Id;
                    frag.Signature = frag.ComputeSignature();
                }
                catch (Exception ex)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                }

            }

            // The current fragments may come from the five-second cache. That cache is not
            // refreshed after the insert, so LocalFragments can return the pre-update list for up
            // to five seconds.
            var localFragments = await LocalFragments(edition.Id).ConfigureAwait(false);
            var currentFragments = localFragments;

            // Deleting the old rows and inserting the new ones in one transaction replaces the
            // stored set as a whole.
            await repository.InTransaction(transaction =>
            {
                foreach (var current in currentFragments)
                    current.Delete(transaction);

                foreach (var f in fragmentList)
                    f.Insert(transaction);

            }).ConfigureAwait(false);

            result.AddRange(fragmentList);
            return result;
        }


        private async Task<bool?> CanAccessFromCache(IPageModel model)
        {
            await fragmentSemaphore.WaitAsync();
            // The key joins the two values as text; PageSetId 12 with Landscape orientation gives
            // "12Landscape".
            var key = string.Concat(model.PageSetId, model.Orientation);
            bool? validCache = null;

            if (PageAccessCache.ContainsKey(key))
            {
                // An entry stays valid for five seconds. Saved at t, it hits at t+4s and misses at
                // t+6s, and the stale entry remains until it is overwritten.
                if (PageAccessCacheLog[key].Add(TimeSpan.FromSeconds(5)) >= DateTime.Now)
                {
                    validCache = PageAccessCache[key];
                }  
            }

            fragmentSemaphore.Release();

            return validCache;
        }

        private async Task SaveAccessOnCache(IPageModel model,bool access)
        {
            await fragmentSemaphore.WaitAsync();
            var key = string.Concat(model.PageSetId, model.Orientation);

            // The old entry is removed first because Dictionary.Add throws on a duplicate key.
            if (PageAccessCache.ContainsKey(key))
            {
                PageAccessCacheLog.Remove(key);
                PageAccessCache.Remove(key);
            }

            PageAccessCache.Add(key,access);
            PageAccessCacheLog.Add(key,DateTime.Now);

            fragmentSemaphore.Release();
        }

        private async Task<List<IEditionFragment>> FragmentFromCache(int editionId)
        {
            await fragmentSemaphore.WaitAsync();

            List<IEditionFragment> fragments = null;

            if (EditionFragmentsCache.ContainsKey(editionId))
            {
                // Same five-second window as the page cache; a stale list returns null, which
                // makes LocalFragments query the repository again.
                if (EditionFragmentsCacheLog[editionId].Add(TimeSpan.FromSeconds(5)) >= DateTime.Now)
                {
                    fragments = EditionFragmentsCache[editionId];
                }
            }

            fragmentSemaphore.Release();

            return fragments;
        }

        private async Task SaveFragmentOnCache(int editionId, List<IEditionFragment> fragments)
        {
            await fragmentSemaphore.WaitAsync();

            // Removing first lets Add succeed when the edition is already cached and also resets
            // its timestamp.
            if (EditionFragmentsCache.ContainsKey(editionId))
            {
                EditionFragmentsCache.Remove(editionId);
                EditionFragmentsCacheLog.Remove(editionId);
            }

            EditionFragmentsCache.Add(editionId,fragments);
            EditionFragmentsCacheLog.Add(editionId,DateTime.Now);

            fragmentSemaphore.Release();
        }
    }
}
