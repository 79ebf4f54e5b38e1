/*
 * Keeps a local database of categories in step with three remote listings (public, private and
 * store), each marked on a stored row by its own visibility flag. A remote call downloads a
 * listing through the download manager, parses it into a category tree, clears that listing's flag
 * on the stored rows, then flattens the tree by Id to update existing rows and insert new ones
 * with the flag set. Rows left with no flag at all are then deleted. The local methods read root
 * categories carrying a flag and wrap them in filtered wrappers. Separate helpers sort trees
 * recursively by server order or by position.
 */
using System;
using CyriLia.Framework.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Categories;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Model;
using System.Linq;
using System.Linq.Expressions;
using CyriLia.Framework.Extensions;
using CyriLia.Framework;

namespace CyriLia.Framework.iOS.Linked.Manager.Categories
{
    [LazySingletonIoC(SpecificType = typeof(ICategoryService))]
    public class CategoryService : ICategoryService
    {
        /// <summary>
        /// Collaborators are assigned only in the constructor and shared by every call on this
        /// instance.
        /// </summary>
        IRepository repository;
        IUrlService urlService;
        IDownloadManager downloadManager;
        ICategoryParser categoryParser;

        public CategoryService(IRepository repository, IUrlService urlService, IDownloadManager downloadManager, ICategoryParser categoryParser)
        {
            this.repository = repository;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
            this.categoryParser = categoryParser;
        }

        public async Task<List<ICategoryModel>> LocalPublicCategory()
        {
            // Only root rows (ParentFK 0) are read; children are reached through each wrapper's
            // subcategories rather than through this query.
            var dbResult = await (await repository.Query<CategoryModel>(model => model.ParentFK == 0 && model.VisibleInPublic == true).ConfigureAwait(false)).AsList().ConfigureAwait(false);

            // Exactly one flag is passed, matching the query, so each wrapper filters its subtree
            // for the same listing.
            return await Filter(dbResult, true, false, false).ConfigureAwait(false);
        }

        public async Task<List<ICategoryModel>> LocalPrivateCategory()
        {
            var dbResult = await (await repository.Query<CategoryModel>(model => model.ParentFK == 0 && model.VisibleInPrivate == true).ConfigureAwait(false)).AsList().ConfigureAwait(false);

            return await Filter(dbResult, false, true, false).ConfigureAwait(false);
        }

        public async Task<List<ICategoryModel>> LocalStoreCategory()
        {
            var dbResult = await (await repository.Query<CategoryModel>(model => model.ParentFK == 0 && model.VisibleInStore == true).ConfigureAwait(false)).AsList().ConfigureAwait(false);

            return await Filter(dbResult, false, false, true).ConfigureAwait(false);
        }

        // Stahuje a ukladá kategorie
        public async Task<List<ICategoryModel>> RemotePublicCategory(Dictionary<string, object> parameters = null)
        {
            // Stáhnout
            var models = await ListRemoteCategories(ServiceType.PublicCategoryListing, parameters).ConfigureAwait(false);

            // Neukládat pokud je to jen load more
            if (models != null && (parameters == null || (parameters != null && !parameters.ContainsKey("per_page"))))
            {
                // A request containing a per_page key skips this whole block, so paged downloads
                // are returned as parsed and never touch the database.
                await ResetStatus(true, false, false).ConfigureAwait(false);

                // Aktualizovat
                models = await UpdateDatabase(models, true, false, false).ConfigureAwait(false);

                // Načíst ze staré databáze pokud jsou ještě zobrazeny
                models = await LocalPublicCategory().ConfigureAwait(false);

                // Runs after the public flag has been rewritten, so rows the new listing no longer
                // contains lose their last flag here and are deleted.
                await RemoveCategoriesNotUsed();
            }

            return models;
        }

        // Stahuje a ukladá kategorie
        public async Task<List<ICategoryModel>> RemotePrivateCategory(Dictionary<string, object> parameters = null)
        {
            // Stáhnout
            var models = await ListRemoteCategories(ServiceType.PrivateCategoryListing, parameters).ConfigureAwait(false);

            // Neukládat pokud je to jen load more
            if (parameters == null || (parameters != null && !parameters.ContainsKey("per_page")))
            {
                // Unlike the public and store variants, the models returned here are the
                // downloaded tree passed back by UpdateDatabase, not a fresh read of local rows.
                await ResetStatus(false, true, false).ConfigureAwait(false);

                // Aktualizovat
                models = await UpdateDatabase(models, false, true, false).ConfigureAwait(false);

                await RemoveCategoriesNotUsed();
            }

            return models;
        }

        // Stahuje a ukladá kategorie
        public async Task<List<ICategoryModel>> RemoteStoreCategory(Dictionary<string, object> parameters = null)
        {
            // Stáhnout
            var models = await ListRemoteCategories(ServiceType.StoreCategoryListing, parameters).ConfigureAwait(false);

            // Neukládat pokud je to jen load more
            if (parameters == null || (parameters != null && !parameters.ContainsKey("per_page")))
            {
                // Same sequence as the public listing: reset the store flag, write the downloaded
                // tree, re-read the root rows, then purge unflagged rows.
                await ResetStatus(false, false, true).ConfigureAwait(false);

                // Aktualizovat
                models = await UpdateDatabase(models, false, false, true).ConfigureAwait(false);

                // Načíst ze staré databáze pokud jsou ještě zobrazeny
                models = await LocalStoreCategory().ConfigureAwait(false);

                await RemoveCategoriesNotUsed();
            }

            return models;
        }

        // Příprápa na zobrazení v pořadí vytvořeném v časopisu
        public async Task<List<ICategoryModel>> SortByServerOrder(List<ICategoryModel> list)
        {
            // Task.Run with an async lambda returns a task that ends only when the whole recursive
            // sort has finished, so the list is fully sorted when it is returned.
            await Task.Run(() => SortServerOrder(list)).ConfigureAwait(false);

            // The same list instance is returned, sorted in place; a null list is returned as
            // null.
            return list;
        }

        async Task SortServerOrder(List<ICategoryModel> models)
        {
            if (models == null)
            {
                return;
            }

            // Ascending by ServerOrder, e.g. orders 3, 1, 2 become 1, 2, 3. List.Sort is not
            // stable, so ties may come out in any order.
            models.Sort((x, y) => x.ServerOrder.CompareTo(y.ServerOrder));

            foreach (var item in models)
            {
                var subCategories = await item.SubCategories().ConfigureAwait(false);

                // Each level's subcategory list is sorted in place before descending further,
                // giving a depth-first sort of the whole tree.
                await SortServerOrder(subCategories).ConfigureAwait(false);
            }
        }

        // Příprápa na zobrazení v pořadí vytvořeném v časopisu
        public async Task<List<ICategoryModel>> SortByPosition(List<ICategoryModel> list)
        {
            await Task.Run(() => SortPosition(list)).ConfigureAwait(false);

            return list;
        }

        async Task SortPosition(List<ICategoryModel> models)
        {
            if (models == null)
            {
                return;
            }

            // Ascending by Position; otherwise identical to SortServerOrder, including the
            // depth-first recursion into subcategories.
            models.Sort((x, y) => x.Position.CompareTo(y.Position));

            foreach (var item in models)
            {
                var subCategories = await item.SubCategories().ConfigureAwait(false);

                await SortPosition(subCategories).ConfigureAwait(false);
            }
        }

        // Vráti kategorii podle jména
        public async Task<ICategoryModel> CategoryByName(string name)
        {
            // Both sides are lowercased so the match ignores case; a null name stays null and is
            // compared as such.
            name = name?.ToLower();

            // Returns the first matching row in any part of the tree, not only among root
            // categories.
            return await repository.QueryFirst<CategoryModel>(category => category.Name.ToLower() == name).ConfigureAwait(false);
        }

        // Vráti kategorii podle Id
        public async Task<ICategoryModel> CategoryById(int id)
        {
            return await repository.QueryFirst<CategoryModel>(category => category.Id == id).ConfigureAwait(false);
        }

        // Spustí request na seznam kategorií
        async Task<List<ICategoryModel>> ListRemoteCategories(ServiceType service, Dictionary<string, object> parameters = null)
        {
            var url = await urlService.ServiceInfo(service).ConfigureAwait(false);
            // No configured address for this service means no request is made and the caller
            // receives null.
            if (url == null) return null;

            var args = await urlService.Convert(url).ConfigureAwait(false);

            // Bridges the download manager's callback to an awaitable task; the method waits until
            // the callback supplies a result.
            var result = new TaskCompletionSource<string>();

            // The response body is kept in memory so it can be read as a string in the callback.
            args.Type = DownloadType.InMemory;
            args.Callback = response =>
            {
                var responseContent = response.Response.Content;

                // A failed response and an empty body both produce null, which the callers treat
                // as "nothing downloaded".
                if (!response.ResponseSuccess || string.IsNullOrEmpty(responseContent))
                {
                    result.SetResult(null);
                }
                else
                {
                    result.SetResult(responseContent);
                }
            };

            // Every caller-supplied key and value is forwarded unchanged as a request parameter,
            // including any per_page key.
            parameters?.Keys.ForEach(k =>
            {
                args.AddParameter(k, parameters[k]);
            });

            // The callback must be assigned before this call, since the request may complete at
            // any time after it is issued.
            downloadManager.Request(args);

            var content = await result.Task.ConfigureAwait(false);

            if (content == null) return null;

            // Parsing runs on the thread pool, so a large response is not parsed on the calling
            // thread.
            return await Task.Run(async () => { return await categoryParser.ParseCategories(content); }).ConfigureAwait(false);
        }

        async Task ResetStatus(bool publ, bool priv, bool store)
        {
            // The query is chosen by the first true flag in the order public, private, store; with
            // all three false it falls to the store query.
            IQuery<CategoryModel> query = null;

            if (publ)
            {
                query = await repository.Query<CategoryModel>(m => m.VisibleInPublic == true).ConfigureAwait(false);
            }
            else if (priv)
            {
                query = await repository.Query<CategoryModel>(m => m.VisibleInPrivate == true).ConfigureAwait(false);
            }
            else
            {
                query = await repository.Query<CategoryModel>(m => m.VisibleInStore == true).ConfigureAwait(false);
            }

            var dbResult = await query.AsList().ConfigureAwait(false);

            // All rows are cleared inside one transaction, so the flag is reset for every matched
            // row together.
            await repository.InTransaction(obj =>
            {
                foreach (var item in dbResult)
                {
                    if (publ)
                    {
                        item.VisibleInPublic = false;
                    }

                    if (priv)
                    {
                        item.VisibleInPrivate = false;
                    }

                    if (store)
                    {
                        item.VisibleInStore = false;
                    }

                    // Each row keeps its other listings' flags; only the flags passed as true are
                    // cleared.
                    item.Update(obj);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// A row is deleted only when none of the three listings still shows it, so a category
        /// shared by two listings survives a refresh of one.
        /// </summary>
        async Task RemoveCategoriesNotUsed()
        {
            var query = await repository.Query<CategoryModel>(m =>
                m.VisibleInPrivate == false &&
                m.VisibleInPublic == false &&
                m.VisibleInStore == false).ConfigureAwait(false);

            var dbResult = await query.AsList().ConfigureAwait(false);

            await repository.InTransaction(transactionId =>
            {
                foreach (var item in dbResult)
                {
                    item.Delete(transactionId);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts from every row and narrows by each true flag, so with two flags set only rows
        /// carrying both are matched; with none set every row is re-saved unchanged.
        /// </summary>
        async Task ResetCategories(bool publ, bool priv, bool store)
        {
            var query = await repository.Query<CategoryModel>().ConfigureAwait(false);

            if (publ)
            {
                query = query.Where(p => p.VisibleInPublic == true);
            }

            if (priv)
            {
                query = query.Where(p => p.VisibleInPrivate == true);
            }

            if (store)
            {
                query = query.Where(p => p.VisibleInStore == true);
            }

            var dbResult = await query.AsList().ConfigureAwait(false);

            // Aktualizovat
            await repository.InTransaction(obj =>
            {
                // Smazat visible atribut
                foreach (var item in dbResult)
                {
                    if (publ)
                    {
                        item.VisibleInPublic = false;
                    }

                    if (priv)
                    {
                        item.VisibleInPrivate = false;
                    }

                    if (store)
                    {
                        item.VisibleInStore = false;
                    }

                    item.Update(obj);
                }
            });
        }

        async Task<List<ICategoryModel>> UpdateDatabase(List<ICategoryModel> models, bool publ, bool priv, bool store)
        {
            // Clears the listing's flag before writing, so rows missing from the new download end
            // up without it.
            await ResetCategories(publ, priv, store).ConfigureAwait(false);

            // The downloaded tree is flattened so nested subcategories are written too. Example:
            // root 1 with children 2 and 3, where rows 1 and 3 exist, gives updates for 1 and 3
            // and an insert for 2.
            var map = await MapList(models).ConfigureAwait(false);

            var listIds = new List<int>(map.Keys);

            var modelsToUpdate = new List<CategoryModel>();

            // Načíst kategorie které je třeba aktualizovat
            modelsToUpdate.AddRange(await repository.Execute<CategoryModel>(model => listIds.Contains(model.Id)).ConfigureAwait(false));

            await repository.InTransaction(obj =>
            {
                foreach (var item in modelsToUpdate)
                {
                    // Rows come from an Id lookup on the map's keys, so each loaded row has a map
                    // entry.
                    var nModel = map[item.Id];

                    // Odstranit ze seznamu
                    map.Remove(item.Id);

                    if (store)
                    {
                        item.VisibleInStore = true;
                    }

                    if (publ)
                    {
                        item.VisibleInPublic = true;
                    }

                    if (priv)
                    {
                        item.VisibleInPrivate = true;
                    }

                    // Tree placement, order and name are taken from the download, while flags of
                    // other listings on the row are kept.
                    item.ParentFK = nModel.ParentFK;
                    item.Position = nModel.Position;
                    item.Name = nModel.Name;
                    item.ServerOrder = nModel.ServerOrder;

                    item.Update(obj);
                }

                // Nové které nejsou v databázi
                foreach (var item in map.Values)
                {
                    if (store)
                    {
                        item.VisibleInStore = true;
                    }

                    if (publ)
                    {
                        item.VisibleInPublic = true;
                    }

                    if (priv)
                    {
                        item.VisibleInPrivate = true;
                    }

                    // The downloaded model itself is inserted with the listing's flag set.
                    item.Insert(obj);
                }
            }).ConfigureAwait(false);

            // Returns the downloaded tree as given, not the rows written to the database.
            return models;
        }

        Task<Dictionary<int, ICategoryModel>> MapList(List<ICategoryModel> list)
        {
            // The tree walk runs on the thread pool; a null list gives an empty map.
            return Task.Run(async () =>
            {
                var data = new Dictionary<int, ICategoryModel>();

                if (list != null)
                {
                    foreach (var item in list)
                    {
                        data = await Map(item, data);
                    }
                }

                return data;
            });
        }

        async Task<Dictionary<int, ICategoryModel>> Map(ICategoryModel model, Dictionary<int, ICategoryModel> data)
        {
            // Mapovat items
            if (!data.ContainsKey(model.Id))
            {
                // The first model seen with an Id wins; a later duplicate is ignored, but its
                // subcategories are still walked.
                data.Add(model.Id, model);
            }

            // Recursion follows SubCategories depth first until a model returns null or an empty
            // list.
            var subcategories = await model.SubCategories().ConfigureAwait(false);

            if (subcategories != null)
            {
                foreach (var subModel in subcategories)
                {
                    data = await Map(subModel, data).ConfigureAwait(false);
                }
            }

            return data;
        }

        async Task<List<ICategoryModel>> Filter(List<CategoryModel> input, bool publ, bool priv, bool store)
        {
            // A null query result passes through as null instead of an empty list.
            if (input == null)
            {
                return null;
            }

            var list = new List<ICategoryModel>();

            foreach (var item in input)
            {
                var wrapper = new CategoryWrapper();
                // Setup must finish before Filter, since the filter works on the state the wrapper
                // loaded from the row.
                await wrapper.Setup(item).ConfigureAwait(false);

                await wrapper.Filter(publ, priv, store).ConfigureAwait(false);

                // Wrappers are added in query order; callers sort them with SortByServerOrder or
                // SortByPosition when needed.
                list.Add(wrapper);
            }

            return list;
        }
    }
}
