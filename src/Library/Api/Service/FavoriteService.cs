/*
 * Serves the favourites listing and favourite deletion. Favorites wraps each favourite page,
 * serializes its publication and extracts an edition from it. It then synchronizes those editions
 * locally, marks them visible for the route type and saves the changed ones in one transaction.
 * Next it attaches publication info to each matched local edition and returns the serialized list
 * with remote references replaced by local ones. DeleteFavorite looks the favourite up by its
 * numeric id and removes it.
 */
using Library.Api.Interfaces;
using Library.Api.Util;
using Library.Api.Wrapper;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Library.Api.Service
{
    public class FavoriteService : BaseService, IServiceBase
    {
        private IFavoriteService favoriteServices { get; set; }
        private IEditionService editionService { get; set; }
        private IRepository repository { get; set; }
        public FavoriteService() : base()
        {
            favoriteServices = LibraryApiService.InstanceService.Resolve<IFavoriteService>();
            editionService = LibraryApiService.InstanceService.Resolve<IEditionService>();
            repository = LibraryApiService.InstanceService.Resolve<IRepository>();
        }
        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }

        [ServiceApi(PathName = "/{routeType}/favorites.json", Method = DownloadMethod.GET)]
        public async Task<object> Favorites(ServiceApiAttribute service, string routeType)
        {
            string response = null;
            var favorites = await favoriteServices.FavoritesPages(false).ConfigureAwait(false);
            // Keyed by edition, so a key that recurs keeps only the last publication seen for it.
            var editionsToken = new Dictionary<IEditionModel, dynamic>();
            var favoritesList = new List<FavoriteWrapper>();
            foreach (var favorite in favorites)
            {
                var favoriteWrap = new FavoriteWrapper();
                await favoriteWrap.Populate(favorite);
                favoritesList.Add(favoriteWrap);
                // The format writes ISO 8601 with up to seven fractional-second digits, drops
                // trailing zeros and adds the zone designator from K. The listing at the end is
                // serialized with the same settings.
                var token = JsonConvert.SerializeObject(favoriteWrap.Publication, Formatting.None,
                      new JsonSerializerSettings
                      {
                          DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"
                      });

                var edition = await EditionUtil.ExtractEdition(token) as IEditionModel;
                editionsToken[edition] = favoriteWrap.Publication;
            }
            var localEditions = await editionService.SynchronizeEditions(editionsToken.Keys.ToList(), false).ConfigureAwait(false);
            var toUodate = new List<IEditionModel>();
            foreach (var ed in localEditions)
            {
                var found = false;
                // Route types are compared lower-cased, so "Public" matches too. Any other route
                // type changes no flag, and nothing is written.
                if (routeType.ToLower() == "public" && !ed.VisibleInPublic)
                {
                    ed.VisibleInPublic = true;
                    found = true;
                }
                if (routeType.ToLower() == "users" && !ed.VisibleInPrivate)
                {
                    ed.VisibleInPrivate = true;
                    found = true;
                }
                if (routeType.ToLower() == "store" && !ed.VisibleInStore)
                {
                    ed.VisibleInStore = true;
                    found = true;
                }
                // Only editions whose flag actually changed are collected, so ones that are
                // already visible are not rewritten.
                if (found)
                {
                    toUodate.Add(ed);
                }
            }
            if (toUodate.Count > 0)
            {
                // All updates share one transaction handle and are skipped entirely when nothing
                // changed.
                await repository.InTransaction(new Action<int>((trans) =>
                {
                    foreach (var ed in toUodate)
                    {
                        ed.Update(trans);
                    }
                }));
            }

            var tasks = new List<Task>();
            foreach (var m in editionsToken.Keys)
            {
                // Editions are matched by Id. An edition missing from the synchronized result gets
                // no publication info.
                var localEdition = localEditions.Find(ed => ed.Id == m.Id);
                if (localEdition != null)
                {
                    tasks.Add(EditionUtil.InsertEditionInfo(editionsToken[m], localEdition));
                }
            }
            // The info inserts run concurrently and must all finish before the listing is
            // serialized.
            await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
            response = JsonConvert.SerializeObject(favoritesList, Formatting.None,
                  new JsonSerializerSettings
                  {
                      DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"
                  });
            // The "as" cast yields null if the replacement result is not a string.
            return await ReplaceRemoteReferencesToLocal(response).ConfigureAwait(false) as string;
        }

        [ServiceApi(PathName = "/{routeType}/publications/{publicationId}/favorites/{favoriteId}.json", Method = DownloadMethod.DELETE)]
        public async Task<object> DeleteFavorite(ServiceApiAttribute service, string favoriteId)
        {
            // Int32.Parse throws on a non-numeric id or one outside int range. The route's
            // routeType and publicationId are not used.
            var id = Int32.Parse(favoriteId);
            // The route names the favourite by its id (the listing's "id"); RemoveFavoritePage(int)
            // would take it for a page-set id.
            await favoriteServices.RemoveFavoritePage(await favoriteServices.FavoritesPage(id).ConfigureAwait(false)).ConfigureAwait(false);
            // An empty string is returned as the response body.
            return "";
        }
    }
}
