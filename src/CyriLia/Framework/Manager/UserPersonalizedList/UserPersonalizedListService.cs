/*
 * Manages a user's personalized lists of editions, stored as list rows plus
 * UserPersonalizedListRelationshipEdition link rows that join a list id to an edition id. Lists
 * are owned by the active credential level from the auth service, and reads skip rows flagged
 * Deleted. RemoveEditions only flags links Deleted, while ReplaceEditions and DeleteUserList call
 * Delete on them, and the add paths revive flagged links instead of inserting duplicates. Link
 * changes run inside repository.InTransaction, after which the list model is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.UserPersonalizedList
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IUserPersonalizedListService))]
    public class UserPersonalizedListService : IUserPersonalizedListService
    {
        private readonly IAuthService authService;
        private readonly IRepository repository;
        private readonly IDownloadManager downloadManager;
        private readonly IUrlService urlService;

        public UserPersonalizedListService(IAuthService authService, IRepository repository, IDownloadManager downloadManager, IUrlService urlService)
        {
            this.authService = authService;
            this.repository = repository;
            this.downloadManager = downloadManager;
            this.urlService = urlService;
        }

        /// <summary>
        /// Returns null rather than an empty list when no user is active, so callers must check for
        /// null; otherwise the user's lists not flagged Deleted are returned.
        /// </summary>
        public async Task<List<IUserPersonalizedListModel>> GetCurrentUserPersonalizedLists()
        {
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);

            if (activeUser is null)
            {
                return null;
            }

            return new List<IUserPersonalizedListModel>(await repository.Execute<UserPersonalizedListModel>(m => m.CredentialLevelFk == activeUser.Id && !m.Deleted).ConfigureAwait(false));
        }

        /// <summary>
        /// No Deleted filter here, so a list removed by DeleteUserList is still found by its id.
        /// </summary>
        public async Task<IUserPersonalizedListModel> GetPersonalizedList(int id)
        {
            return await repository.QueryFirst<UserPersonalizedListModel>(m => m.Id == id).ConfigureAwait(false);
        }

        /// <summary>
        /// When a model is passed in, name is ignored and only its owner is set from the active
        /// user; the list row is inserted first so that its Id exists for the link rows.
        /// </summary>
        public async Task<IUserPersonalizedListModel> CreateUserList(List<int> editionIds, string name, IUserPersonalizedListModel newUserList = null)
        {
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            var dateNow = DateTime.Now;
            if (newUserList is null)
            {
                newUserList = new UserPersonalizedListModel
                {
                    Name = name,
                    Created = dateNow
                };
            }
            newUserList.CredentialLevelFk = activeUser.Id;

            await newUserList.Insert();

            // A null or empty id list yields a list with no links and opens no transaction.
            if (editionIds is null || editionIds.Count < 1)
            {
                return newUserList;
            }

            await repository.InTransaction(transactionId =>
            {
                foreach (var editionId in editionIds)
                {
                    // All links share the one timestamp taken before the list was inserted.
                    var insert = new UserPersonalizedListRelationshipEdition
                    {
                        Created = dateNow,
                        LastUpdate = dateNow,
                        EditionFk = editionId,
                        UserPersonalizedListFk = newUserList.Id
                    };

                    insert.Insert(transactionId);
                }
            });

            return newUserList;
        }

        /// <summary>
        /// Makes the live links equal editionIds. Example: existing links 1, 2 and 3 (flagged
        /// Deleted), editionIds 2, 3, 4: link 1 goes to toRemove, 3 is revived, 4 is inserted and 2
        /// is left untouched.
        /// </summary>
        public async Task<bool> ReplaceEditions(IUserPersonalizedListModel model, List<int> editionIds)
        {
            var oldRelationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id).ConfigureAwait(false);

            // An id counts as new only if no link row exists for it at all, flagged or not, so
            // flagged rows are revived below rather than duplicated.
            var newIds = editionIds.FindAll(i => oldRelationships.Find(o => o.EditionFk == i) == null);
            var toRemove = oldRelationships.FindAll(o => !editionIds.Contains(o.EditionFk));

            await repository.InTransaction(transactionId =>
            {
                foreach (var removeObj in toRemove)
                {
                    removeObj.Delete(transactionId);
                }

                foreach (var relation in oldRelationships.FindAll(o => o.Deleted && editionIds.Contains(o.EditionFk)))
                {
                    relation.Deleted = false;
                    relation.LastUpdate = DateTime.Now;
                    relation.Update(transactionId);
                }

                foreach (var newId in newIds)
                {
                    new UserPersonalizedListRelationshipEdition
                    {
                        Created = DateTime.Now,
                        LastUpdate = DateTime.Now,
                        EditionFk = newId,
                        UserPersonalizedListFk = model.Id
                    }.Insert(transactionId);
                }
            }).ConfigureAwait(false);

            // The result is whatever the model's Update reports; the transaction result is not
            // returned.
            return await model.Update().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds editions without removing any. Example: existing links 1 and 2 (flagged Deleted),
        /// editionIds 2, 5: 2 is revived, 5 is inserted and 1 stays.
        /// </summary>
        public async Task<bool> InsertEditions(IUserPersonalizedListModel model, List<int> editionIds)
        {
            var oldRelationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id).ConfigureAwait(false);

            // Links flagged Deleted by RemoveEditions are undeleted, so their pending removal is
            // dropped and the edition shows up in GetEditionIds again.
            var newIds = editionIds.FindAll(i => oldRelationships.Find(o => o.EditionFk == i) == null);

            await repository.InTransaction(transactionId =>
            {
                foreach (var relation in oldRelationships.FindAll(o => o.Deleted && editionIds.Contains(o.EditionFk)))
                {
                    relation.Deleted = false;
                    relation.LastUpdate = DateTime.Now;
                    relation.Update(transactionId);
                }

                foreach (var newId in newIds)
                {
                    new UserPersonalizedListRelationshipEdition
                    {
                        Created = DateTime.Now,
                        LastUpdate = DateTime.Now,
                        EditionFk = newId,
                        UserPersonalizedListFk = model.Id
                    }.Insert(transactionId);
                }
            }).ConfigureAwait(false);
            
            // The list's own timestamp is bumped so the change is visible on the list row.
            model.LastUpdate = DateTime.Now;

            return await model.Update().ConfigureAwait(false);
        }

        public async Task<bool> RemoveEditions(IUserPersonalizedListModel model, List<int> editionIds)
        {
            // Returns false without touching the store when there is nothing to remove.
            if (editionIds is null || editionIds.Count == 0)
            {
                return false;
            }

            // Only links for the given ids are loaded; ids with no link are silently ignored.
            var oldRelationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id && editionIds.Contains(m.EditionFk)).ConfigureAwait(false);

            await repository.InTransaction(transactionId =>
            {
                foreach (var oldRelationship in oldRelationships)
                {
                    oldRelationship.LastUpdate = DateTime.Now;
                    // A soft delete, so a later InsertEditions or ReplaceEditions revives this row
                    // instead of inserting a new one.
                    oldRelationship.Deleted = true;
                    oldRelationship.Update(transactionId);
                }
            }).ConfigureAwait(false);

            model.LastUpdate = DateTime.Now;

            return await model.Update().ConfigureAwait(false);
        }

        /// <summary>
        /// The links go through Delete, but the list row itself is only flagged Deleted, which
        /// hides it from GetCurrentUserPersonalizedLists while GetPersonalizedList still finds it.
        /// </summary>
        public async Task<bool> DeleteUserList(IUserPersonalizedListModel model)
        {
            var oldRelationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id).ConfigureAwait(false);
            await repository.InTransaction(transactionId =>
            {
                foreach (var oldRelationship in oldRelationships)
                {
                    oldRelationship.Delete(transactionId);
                }
            }).ConfigureAwait(false);
            model.Deleted = true;
            model.LastUpdate = DateTime.Now;
            return await model.Update().ConfigureAwait(false);
        }

        public async Task<List<int>> GetEditionIds(IUserPersonalizedListModel model)
        {
            return await GetEditionIds(model.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// Collects the edition ids of links not flagged Deleted; the list is empty when the list
        /// has none.
        /// </summary>
        public async Task<List<int>> GetEditionIds(int modelId)
        {
            var ids = new List<int>();
            var relationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == modelId && !m.Deleted).ConfigureAwait(false);
            relationships.ForEach(m =>
            {
                ids.Add(m.EditionFk);
            });

            return ids;
        }

        public async Task<List<IEditionModel>> GetEditions(IUserPersonalizedListModel model)
        {
            return await GetEditions(model.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// Two queries: first the live link ids, then the EditionModel rows whose Id is among them;
        /// a linked id with no edition row is simply absent from the result.
        /// </summary>
        public async Task<List<IEditionModel>> GetEditions(int modelId)
        {
            var ids = new List<int>();
            var relationships = await repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == modelId && !m.Deleted).ConfigureAwait(false);
            relationships.ForEach(m =>
            {
                ids.Add(m.EditionFk);
            });

            return new List<IEditionModel>(await repository.Execute<EditionModel>(m => ids.Contains(m.Id)).ConfigureAwait(false));
        }
    }
}
