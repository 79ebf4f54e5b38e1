/*
 * Asynchronous contract for favorite pages and favorite editions, each with add, remove, list and
 * sync-marking methods. Pages and editions each have a PendingSync getter that returns one model,
 * plus a SetAsSynchronized overload for that model type, so a caller can fetch a pending item and
 * then mark it as synchronized.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using System.Collections.Generic;
using IFavoritePage = CyriLia.Framework.Model.IFavoritePageModel;
using IPage = CyriLia.Framework.Model.IPageModel;
using IAnnotation = CyriLia.Framework.Model.IAnnotationModel;
using IEdition = CyriLia.Framework.Model.IEditionModel;

namespace CyriLia.Framework.Manager.Favorite
{
    public interface IFavoriteService
    {
        Task<IFavoritePage> FavoritePagePendingSync();
        Task<IFavoritePage> FavoritesPage(int favoriteId);
        Task<List<IFavoritePage>> FavoritesPages(IEdition model);
        /// <summary>
        /// includeDeleted defaults to false, so a call without arguments leaves it unset.
        /// </summary>
        Task<List<IFavoritePage>> FavoritesPages(bool includeDeleted = false);
        Task<bool> RemoveFavoritePage(IFavoritePage model);
        /// <summary>
        /// Removal and adding of pages each come in two overloads, one taking a model and the other
        /// an id.
        /// </summary>
        Task<bool> RemoveFavoritePage(int id);
        Task<bool> AddFavoritePage(IPage page, IEdition edition);
        Task<bool> AddFavoritePage(int pageSetId, IEdition edition);
        Task<bool> SetAsSynchronized(IFavoritePage model);

        Task<IFavoriteEditionModel> FavoriteEditionPendingSync();
        Task<List<IFavoriteEditionModel>> FavoritesEditions(bool includeDeleted = false);
        Task<bool> RemoveFavoriteEdition(IFavoriteEditionModel model);
        Task<bool> RemoveFavoriteEdition(int id);
        Task<bool> AddFavoriteEdition(IEdition edition);
        Task<IEnumerable<IFavoritePage>> FavoritePagesByPagesAndEdition(IEnumerable<IPage> pages, IEdition edition);

        Task<bool> SetAsSynchronized(IFavoriteEditionModel model);
    }
}
