/*
 * Declares asynchronous category access in public, private and store forms, each read locally or
 * fetched remotely. It also provides two sort orders and single lookups by name or by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Categories
{
    public interface ICategoryService
    {
        Task<List<ICategoryModel>> LocalPublicCategory();

        Task<List<ICategoryModel>> LocalPrivateCategory();

        Task<List<ICategoryModel>> LocalStoreCategory();

        /// <summary>
        /// On the three remote reads, filters defaults to null, so a bare call such as
        /// RemotePublicCategory() is valid.
        /// </summary>
        Task<List<ICategoryModel>> RemotePublicCategory(Dictionary<string, object> filters = null);

        Task<List<ICategoryModel>> RemotePrivateCategory(Dictionary<string, object> filters = null);

        Task<List<ICategoryModel>> RemoteStoreCategory(Dictionary<string, object> filters = null);

        Task<List<ICategoryModel>> SortByPosition(List<ICategoryModel> list);

        Task<List<ICategoryModel>> SortByServerOrder(List<ICategoryModel> list);

        Task<ICategoryModel> CategoryByName(string name);

        Task<ICategoryModel> CategoryById(int id);
    }
}
