using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.iOS.Linked.Manager.Categories
{
    /// <summary>
    /// A stored category as one listing shows it: its fields are the category's own, but its
    /// subcategory tree keeps only the categories visible in that listing (see Filter). It is not
    /// a table of its own.
    /// </summary>
    [IxvelioIgnoreModel]
    public class CategoryWrapper : Repository.Model, ICategoryModel
    {
        private CategoryModel category;

        private List<ICategoryModel> subCategories = new List<ICategoryModel>();

        /// <summary>
        /// Wraps the category and, recursively, its whole stored subcategory tree.
        /// </summary>
        public async Task Setup(CategoryModel model)
        {
            category = model;
            Id = model.Id;
            subCategories = new List<ICategoryModel>();

            foreach (var sub in await model.SubCategories().ConfigureAwait(false))
            {
                var wrapper = new CategoryWrapper();
                await wrapper.Setup((CategoryModel)sub).ConfigureAwait(false);
                subCategories.Add(wrapper);
            }
        }

        /// <summary>
        /// Drops, at every level, the subcategories visible in none of the requested listings
        /// (public, private, store).
        /// </summary>
        public async Task Filter(bool publ, bool priv, bool store)
        {
            subCategories.RemoveAll(c => !((publ && c.VisibleInPublic) || (priv && c.VisibleInPrivate) || (store && c.VisibleInStore)));

            foreach (var sub in subCategories)
            {
                await ((CategoryWrapper)sub).Filter(publ, priv, store).ConfigureAwait(false);
            }
        }

        public int ParentFK { get => category.ParentFK; set => category.ParentFK = value; }

        public Task<ICategoryModel> Parent()
        {
            return category.Parent();
        }

        public string Name { get => category.Name; set => category.Name = value; }

        public string Slug { get => category.Slug; set => category.Slug = value; }

        public int Position { get => category.Position; set => category.Position = value; }

        public int ServerOrder { get => category.ServerOrder; set => category.ServerOrder = value; }

        public bool VisibleInStore { get => category.VisibleInStore; set => category.VisibleInStore = value; }

        public bool VisibleInPublic { get => category.VisibleInPublic; set => category.VisibleInPublic = value; }

        public bool VisibleInPrivate { get => category.VisibleInPrivate; set => category.VisibleInPrivate = value; }

        /// <summary>
        /// A copy of the filtered subcategories, as CategoryModel gives a copy of its own.
        /// </summary>
        public Task<List<ICategoryModel>> SubCategories()
        {
            return Task.FromResult(new List<ICategoryModel>(subCategories));
        }

        public async Task AddSubCategories(List<ICategoryModel> categories)
        {
            foreach (var model in categories)
            {
                await AddSubCategory(model).ConfigureAwait(false);
            }
        }

        public async Task AddSubCategory(ICategoryModel model)
        {
            await category.AddSubCategory(model).ConfigureAwait(false);
            subCategories.Add(model);
        }

        public async Task RemoveSubCategory(ICategoryModel model)
        {
            subCategories.RemoveAll(c => c.Id == model.Id);
            await category.RemoveSubCategory(model).ConfigureAwait(false);
        }
    }
}
