/*
 * Manages a user's favorite pages and favorite editions in the repository, limited to the
 * credential levels that the auth service reports as active. Most reads keep only rows whose
 * CredentialLevelFk is among the active level ids, and by default skip rows flagged Deleted.
 * Removing a favorite is a soft delete that sets Deleted and registers an update. Adding first
 * reuses a matching row before inserting a new one. For sync, the pending-sync methods pick a
 * record changed since its last sync, and SetAsSynchronized records the sync and writes it back.
 * Page favorite changes are also pushed with SyncNow and announced with a user-interaction
 * message, while edition changes are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Favorite
{
    [LazySingletonIoC]
    public class FavoriteService : IFavoriteService
    {
        private readonly IRepository repository;
        private readonly IAuthService authService;

        public FavoriteService(IRepository repository, IAuthService authService)
        {
            this.repository = repository;
            this.authService = authService;
        }

        /// <summary>
        /// Picks a page favorite that needs syncing: one whose LastUpdate is later than LastSync,
        /// or whose LastSync is still DateTime.MinValue because it was never synced. All rows are
        /// loaded and neither credential level nor Deleted is checked, so soft-deleted rows qualify
        /// too.
        /// </summary>
        public async Task<IFavoritePageModel> FavoritePagePendingSync()
        {
            var favoritePages = await repository.GetAll<FavoritePageModel>().ConfigureAwait(false);
            return favoritePages.Find(model => model.LastUpdate > model.LastSync
                                                || model.LastSync == DateTime.MinValue);
        }

        /// <summary>
        /// Matches on the favorite's own Id, not its PageSetId, and only among non-deleted rows in
        /// an active credential level.
        /// </summary>
        public async Task<IFavoritePageModel> FavoritesPage(int favoriteId)
        {
            // The active level ids are gathered into a plain list first, so the query predicate
            // only needs a Contains membership test.
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));
            return await repository.QueryFirst<FavoritePageModel>(m => !m.Deleted
                                                           && m.Id == favoriteId
                                                           && list.Contains(m.CredentialLevelFk)
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the non-deleted favorites for an edition, matched by numeric Id or by Uid. The
        /// Uid != null guard stops an edition without a Uid from matching every favorite whose
        /// EditionUid is also null.
        /// </summary>
        public async Task<List<IFavoritePageModel>> FavoritesPages(IEditionModel model)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));
            var query =
                await repository.Query<FavoritePageModel>(
                    m => !m.Deleted
                         && ( m.EditionFK == model.Id ||  (model.Uid != null && m.EditionUid == model.Uid  )  )
                         && list.Contains(m.CredentialLevelFk)
                ).ConfigureAwait(false);
            // The rows are copied into a new list because List<FavoritePageModel> cannot be
            // returned as List<IFavoritePageModel>.
            var array = await query.AsList().ConfigureAwait(false);
            return new List<IFavoritePageModel>(array);
        }

        /// <summary>
        /// Inner join on PageSetId. A page with no favorite drops out, and a page matching two
        /// favorites yields both.
        /// </summary>
        public async Task<IEnumerable<IFavoritePageModel>> FavoritePagesByPagesAndEdition(
            IEnumerable<IPageModel> pages, IEditionModel edition)
        {
            var list = await FavoritesPages(edition);
            return
                pages.Join(list,
                             p => p.PageSetId,
                             f => f.PageSetId,
                             (p, f) => new {p, f})
                .Where(a => !a.f.Deleted)
                .Select(a => a.f)
                .ToList();
        }

        /// <summary>
        /// With includeDeleted true, soft-deleted rows are returned as well, but still only for
        /// active credential levels.
        /// </summary>
        public async Task<List<IFavoritePageModel>> FavoritesPages(bool includeDeleted = false)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));

            IQuery<FavoritePageModel> query = null;
            if (includeDeleted)
            {
                query = await repository.Query<FavoritePageModel>(
                         m => list.Contains(m.CredentialLevelFk)
                         ).ConfigureAwait(false);
            }
            else
            {
                query = await repository.Query<FavoritePageModel>(
                         m => !m.Deleted
                         && list.Contains(m.CredentialLevelFk)
                ).ConfigureAwait(false);
            }
            var array = await query.AsList().ConfigureAwait(false);
            return new List<IFavoritePageModel>(array);
        }

        /// <summary>
        /// A null model returns false with no message. Otherwise the order is: flag the row,
        /// register the update, persist it, push it with SyncNow, then announce FavoriteRemoved.
        /// </summary>
        public async Task<bool> RemoveFavoritePage(IFavoritePageModel model)
        {
            if (model == null) return false;

            model.Deleted = true;
            model.RegisterUpdate();
            await model.Update();
            await model.SyncNow();

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.FavoriteRemoved, model).Send();
            return true;
        }

        /// <summary>
        /// The id here is a PageSetId. The lookup takes the first non-deleted favorite with that
        /// page set, with no edition or credential-level filter.
        /// </summary>
        public async Task<bool> RemoveFavoritePage(int id)
        {
            var model = await repository.QueryFirst<FavoritePageModel>( fav => fav.PageSetId == id && fav.Deleted == false);
            return await RemoveFavoritePage(model).ConfigureAwait(false);
        }

        /// <summary>
        /// A landscape page is favorited under its Relationship value instead of its own PageSetId.
        /// </summary>
        public async Task<bool> AddFavoritePage(IPageModel page, IEditionModel edition)
        {
            var pageSetId = page.PageSetId;
            if (page.Orientation == PublicationOrientation.Landscape)
            {
                pageSetId = page.Relationship;
            }
            return await AddFavoritePage(pageSetId, edition);
        }

        /// <summary>
        /// Searches the active levels for a favorite with this page set and edition, including
        /// deleted ones, and only the first match is considered. A deleted match is revived and the
        /// method returns true. A live match returns false because the page is already a favorite.
        /// If nothing matches, a new row is inserted.
        /// </summary>
        public async Task<bool> AddFavoritePage(int pageSetId, IEditionModel edition)
        {
            var list = new List<int>();
            (await authService.ActiveLevels()).ForEach(obj => list.Add(obj.Id));
            var array = await (await repository.Query<FavoritePageModel>(
                     m => list.Contains(m.CredentialLevelFk)
                     && m.PageSetId == pageSetId
                     && (m.EditionFK == edition.Id || (edition.Uid != null && m.EditionUid == edition.Uid))
                    )).AsList();

            if (array?.Count > 0)
            {
                var item = array[0];
                if (item.Deleted)
                {
                    item.Deleted = false;
                    item.RegisterUpdate();
                    await item.Update();
                    await item.SyncNow();
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.FavoriteAdded, item).Send();
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // When there is no single active level, the new favorite is stored under the everyone
            // level.
            var credential = await authService.ActiveLevel() ?? await authService.EveryoneLevel();

            // The page is loaded only to copy its Orientation onto the new favorite.
            var page = await repository.QueryFirst<PageModel>(p => p.PageSetId == pageSetId);

            var favorite = new FavoritePageModel()
            {
                CredentialLevelFk = credential.Id,
                PageSetId = pageSetId,
                EditionFK = edition.Id,
                EditionUid = edition.Uid,
                Orientation = page.Orientation
            };
            favorite.RegisterUpdate();
            await favorite.Insert();
            favorite.SyncNow();
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.FavoriteAdded, favorite).Send();
            return true;
        }

        /// <summary>
        /// Records the sync time with RegisterSync, then writes the row back through the
        /// repository.
        /// </summary>
        public async Task<bool> SetAsSynchronized(IFavoritePageModel model)
        {
            model.RegisterSync();
            return await repository.Update(model as FavoritePageModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same pending-sync rule as FavoritePagePendingSync, but for edition favorites.
        /// </summary>
        public async Task<IFavoriteEditionModel> FavoriteEditionPendingSync()
        {
            var arrayList = await repository.GetAll<FavoriteEditionModel>().ConfigureAwait(false);
            return arrayList.Find(model => model.LastUpdate > model.LastSync
                                           || model.LastSync == DateTime.MinValue);
        }

        public async Task<List<IFavoriteEditionModel>> FavoritesEditions(bool includeDeleted = false)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));

            IQuery<FavoriteEditionModel> query = null;
            if (includeDeleted)
            {
                query = await repository.Query<FavoriteEditionModel>(
                         m => list.Contains(m.CredentialLevelFk)
                         ).ConfigureAwait(false);
            }
            else
            {
                query = await repository.Query<FavoriteEditionModel>(
                         m => !m.Deleted
                         && list.Contains(m.CredentialLevelFk)
                ).ConfigureAwait(false);
            }

            var array = await query.AsList().ConfigureAwait(false);
            return new List<IFavoriteEditionModel>(array);
        }

        /// <summary>
        /// Removal goes by the model's EditionFK, so every favorite of that edition in the active
        /// levels is removed, not only this row.
        /// </summary>
        public Task<bool> RemoveFavoriteEdition(IFavoriteEditionModel model)
        {
            return RemoveFavoriteEdition(model.EditionFK);
        }

        /// <summary>
        /// Soft-deletes every favorite for the edition within the active levels in one
        /// InTransaction call, and returns false when there are none. Rows that are already deleted
        /// are updated again.
        /// </summary>
        public async Task<bool> RemoveFavoriteEdition(int id)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));
            var query = await repository.Query<FavoriteEditionModel>(
                         m => m.EditionFK == id
                         && list.Contains(m.CredentialLevelFk)
                ).ConfigureAwait(false);

            var result = (await query.AsList().ConfigureAwait(false));
            if (result == null || result.Count == 0) return false;
            // The callback passes the transaction id to each Update so that all rows are written
            // in the same transaction.
            await repository.InTransaction((transactionId) =>
            {
                foreach (var item in result)
                {
                    item.RegisterUpdate();
                    item.Deleted = true;
                    item.Update(transactionId);
                }
            });
            return true;
        }

        public Task<bool> AddFavoriteEdition(IEditionModel edition)
        {
            return AddFavoriteEdition(edition.Id);
        }

        /// <summary>
        /// Any existing rows for the edition in the active levels, deleted or not, are all set
        /// live, and the method returns true. Unlike pages, an edition that is already a favorite
        /// still yields true. Otherwise a new row is inserted without an EditionUid, and there is
        /// no SyncNow or message.
        /// </summary>
        public async Task<bool> AddFavoriteEdition(int editionId)
        {
            var list = new List<int>();
            (await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => list.Add(obj.Id));
            var query = await repository.Query<FavoriteEditionModel>(
                         m => list.Contains(m.CredentialLevelFk)
                         && m.EditionFK == editionId
                ).ConfigureAwait(false);

            var result = (await query.AsList().ConfigureAwait(false));
            if (result != null && result.Count > 0)
            {
                await repository.InTransaction((obj) =>
                {
                    foreach (var item in result)
                    {
                        item.RegisterUpdate();
                        item.Deleted = false;
                        item.Update(obj);
                    }
                }).ConfigureAwait(false);
                return true;
            }
            // Falls back to the everyone level when no active level is returned, as
            // AddFavoritePage does.
            var credential = await authService.ActiveLevel().ConfigureAwait(false) ?? await authService.EveryoneLevel().ConfigureAwait(false);

            var favorite = new FavoriteEditionModel()
            {
                CredentialLevelFk = credential.Id,
                EditionFK = editionId,
            };
            favorite.RegisterUpdate();
            await favorite.Insert().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Same as the page overload: RegisterSync, then a repository update of the edition
        /// favorite.
        /// </summary>
        public async Task<bool> SetAsSynchronized(IFavoriteEditionModel model)
        {
            model.RegisterSync();
            return await repository.Update(model as FavoriteEditionModel).ConfigureAwait(false);
        }
    }
}
