/*
 * Asynchronous contract for publishers. They are listed by visibility type, optionally within a
 * category, with extra dictionary parameters. The contract also offers get-or-create from a remote
 * publisher model and public or private edition lists filtered by a dictionary.
 */
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using CyriLia.Framework.Manager.Tasks;

namespace CyriLia.Framework.Manager.Publisher
{
	public interface IPublisherService
	{
        Task<IList<IPublisherModel>> GetPublishers(Dictionary<string, object> customParams, VisibilityType type);
        Task<IList<IPublisherModel>> GetPublishers(int category, Dictionary<string, object> customParams, VisibilityType type);
        Task<IList<IPublisherModel>> LocalPublishers(VisibilityType type);
        Task<IPublisherModel> GetOrCreatePublisher(IPublisherModel remotePublisher);

        Task<List<IEditionModel>> PublicEditionsByPublisher(Dictionary<string, object> filter);
        Task<List<IEditionModel>> PrivateEditionsByPublisher(Dictionary<string, object> filter);
	}
}
