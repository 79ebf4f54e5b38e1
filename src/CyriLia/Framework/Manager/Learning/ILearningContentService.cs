/*
 * Contract for learning offers covering local and remote listing, updates from JSON and lookup of
 * offers, offer trees, contexts and activities by id. OffersUpdated is a settable callback that
 * receives a list of offers.
 */
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace CyriLia.Framework.Manager.Learning
{
	public interface ILearningContentService
	{
        Action<List<IOfferModel>> OffersUpdated { get; set; }
		Task<List<IOfferModel>> LocalOffers();
		Task<ILearningContentRemoteResponse> RemoteOffers(Dictionary<string, object> filters);
		Task<IOfferModel> ResolveOffer(int offerId);
		Task<List<IOfferModel>> UpdateOffers(string json, ICredentialLevelModel customCredential = null, bool allStructure = true);
		Task<IOfferModel> UpdateOffer(string json, ICredentialLevelModel customCredential = null);
		/// <summary>
		/// ExtractModels returns no values; it fills the three lists the caller passes in, which
		/// the caller then reads once the task completes.
		/// </summary>
		Task ExtractModels(List<IOfferModel> offers, List<IOfferTreeModel> outTreeOffers, List<IContextModel> outContexts, List<IActivityModel> outActivities);
        Task<List<IContextModel>> ContextBefore(IActivityModel model);
		/// <summary>
		/// Each id lookup defaults createIfNotExist to true.
		/// </summary>
		Task<IOfferModel> Offer(int id, bool createIfNotExist = true);
		Task<IOfferTreeModel> OfferTree(int id, bool createIfNotExist = true);
        Task<IContextModel> Context(int id, bool createIfNotExist = true);
        Task<IActivityModel> Activity(int id, bool createIfNotExist = true);
        Task<IActivityModel> Activity(IEditionModel model);
	}	
}
