/*
 * Describes a node in a category tree. ParentFK goes with an async Parent lookup, and
 * subcategories can be read, added singly or in bulk, and removed. Position and ServerOrder are
 * separate orderings, and three flags set visibility in the store, public and private listings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface ICategoryModel : IModel
    {
        int ParentFK { get; set; }
        Task<ICategoryModel> Parent();
        string Name { get; set; }

        string Slug { get; set; }
        
        int Position { get; set; }
        int ServerOrder { get; set; }

        Boolean VisibleInStore { get; set; }
        Boolean VisibleInPublic { get; set; }
        Boolean VisibleInPrivate { get; set; }

        Task<List<ICategoryModel>> SubCategories();
        Task AddSubCategories(List<ICategoryModel> categories);
        Task AddSubCategory(ICategoryModel model);
        Task RemoveSubCategory(ICategoryModel model);
    }
}
