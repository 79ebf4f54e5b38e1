/*
 * Models a category tree. Each node references its parent by ParentFK and holds its children in
 * InternalSubCategories, which sqlite-net extensions inserts and deletes in cascade. Id is not
 * auto-incremented, so it must arrive with the data, such as the JSON id field, and nested
 * "subcategories" deserialize straight into the child list. Parent and children are loaded lazily
 * through GetChildrenReference and cached. The add and remove methods change only the in-memory
 * list and the child's ParentFK.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using CyriLia.Framework.Extensions.Sqlite.Attributes;

namespace CyriLia.Framework.Model
{
	[InstanceIoC(SpecificType = typeof(ICategoryModel))]
	public class CategoryModel : Repository.Model, ICategoryModel
	{
        [PrimaryKey]
        [MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [ForeignKey(typeof(CategoryModel))]
        [MergeIgnore]
        public int ParentFK { get; set; }

        [ManyToOne]
        [MergeIgnore]
        [JsonIgnore]
        public CategoryModel InternalParent { get; set; }

        /// <summary>
        /// Fetches and caches the parent on the first call. If the lookup yields null, as for a
        /// root, the fetch is repeated on every call, because the cache test is a null check.
        /// </summary>
        public async Task<ICategoryModel> Parent()
        {
            if (InternalParent == null)
            {
                var parent = await GetChildrenReference<CategoryModel>(nameof(InternalParent)).ConfigureAwait(false);
                InternalParent = parent;
            }
            return InternalParent;
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "position")]
        public int Position { get; set; }

        public int ServerOrder { get; set; }

        [JsonProperty(PropertyName = "slug")]
        public string Slug { get; set; }

        [JsonIgnore]
        [MergeIgnore]
        public bool VisibleInStore { get; set; }

        [JsonIgnore]
        [MergeIgnore]
        public bool VisibleInPublic { get; set; }

        [JsonIgnore]
        [MergeIgnore]
        public bool VisibleInPrivate { get; set; }

        [JsonProperty(PropertyName = "subcategories")]
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<CategoryModel> InternalSubCategories { get; set; }
        /// <summary>
        /// Used by every list operation, so once loaded the same list is reused;
        /// GetChildrenReference receives a new empty list as its second argument.
        /// </summary>
        private async Task<List<CategoryModel>> GetOrCreateSubCategories()
        {
            if (InternalSubCategories == null)
            {
                var list = await GetChildrenReference<List<CategoryModel>>(nameof(InternalSubCategories), new List<CategoryModel>()).ConfigureAwait(false);
                InternalSubCategories = list;

            }
            return InternalSubCategories;
        }
        /// <summary>
        /// Returns a copy typed as the interface, so adding to or removing from the result leaves
        /// the stored children unchanged.
        /// </summary>
        public async Task<List<ICategoryModel>> SubCategories()
        {
            return new List<ICategoryModel>(await GetOrCreateSubCategories().ConfigureAwait(false));
        }

        /// <summary>
        /// Adds the categories one after another in list order, awaiting each.
        /// </summary>
        public async Task AddSubCategories(List<ICategoryModel> categories)
        {
            foreach (var category in categories)
            {
                await AddSubCategory(category).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sets the child's ParentFK to this node's Id before adding it; if this node's Id is still
        /// 0, the child gets 0 too.
        /// </summary>
        public async Task AddSubCategory(ICategoryModel model)
        {
            var list = await GetOrCreateSubCategories().ConfigureAwait(false);

            model.ParentFK = Id;
            list.Add(model as CategoryModel);
        }

        /// <summary>
        /// Removes every child whose Id matches, then resets the given model's ParentFK to 0 even
        /// if no entry was found.
        /// </summary>
        public async Task RemoveSubCategory(ICategoryModel model)
        {
            var list = await GetOrCreateSubCategories().ConfigureAwait(false);

            list.RemoveAll(categoryModel => categoryModel.Id == model.Id);

            model.ParentFK = default(int);
        }

    }
}
