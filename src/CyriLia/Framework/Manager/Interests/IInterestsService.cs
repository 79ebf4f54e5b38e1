/*
 * Asynchronous contract that reads, posts and updates interests by category ids, and maps an
 * interest model to categories, publishers or authors. The publisher and author lookups also take
 * a dictionary of extra string parameters.
 */
using IInterests = CyriLia.Framework.Manager.Interests.IInterestModel;
using IAuthor = CyriLia.Framework.Model.IAuthorModel;
using ICategory = CyriLia.Framework.Model.ICategoryModel;
using IPublisher = CyriLia.Framework.Model.IPublisherModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Interests
{
    public interface IInterestsService
    {
        /// <summary>
        /// IInterests is an alias of IInterestModel, so all these members use the same interest
        /// type.
        /// </summary>
        Task <List<ICategory>> GetCategoriesFromInterest (IInterests interestModel);
        Task<IInterestModel> GetInterests ();
        Task<IInterestModel> PostInterests (List<int> categoryIds);
        Task<bool> UpdateInterests (List<int> id);

        Task<List<IPublisher>> PublishersFromInterests (IInterests interestModel, Dictionary<string, string> customParams);
        Task<List<IAuthor>> AuthorsFromInterests (IInterests interestModel, Dictionary<string, string> customParams);
    }
}
