/*
 * Manages a user's named lists of editions, which are addressed by integer id. A list is created
 * from ids and a name, and can reuse a model passed in optionally. Its editions can then be
 * replaced, extended or reduced, and each of these calls reports success. Lookups return the
 * current user's lists, one list by id, or the editions of a list as ids or as models, given
 * either the model or its id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.UserPersonalizedList
{
    public interface IUserPersonalizedListService
    {
        Task<IUserPersonalizedListModel> CreateUserList(List<int> editionIds, string name, IUserPersonalizedListModel newUserList = null);
        Task<bool> ReplaceEditions(IUserPersonalizedListModel model, List<int> editionIds);
        Task<bool> InsertEditions(IUserPersonalizedListModel model, List<int> editionIds);
        Task<bool> RemoveEditions(IUserPersonalizedListModel model, List<int> editionIds);
        
        Task<bool> DeleteUserList(IUserPersonalizedListModel model);

        Task<List<IUserPersonalizedListModel>> GetCurrentUserPersonalizedLists();
        Task<IUserPersonalizedListModel> GetPersonalizedList(int id);
        
        Task<List<int>> GetEditionIds(IUserPersonalizedListModel model);
        Task<List<int>> GetEditionIds(int modelId);
        
        Task<List<IEditionModel>> GetEditions(IUserPersonalizedListModel model);
        Task<List<IEditionModel>> GetEditions(int modelId);
    }
}
