/*
 * Contract for learning activities and offers: the active pair, registration, opening players,
 * downloading and deleting content, download status, answers and interactions. Download and Delete
 * each accept activity ids, activity models or offer models.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Learning
{
    public interface ILearningService
    {
        Action<IActivityModel> ActivityDownloadStatusUpdate { get; set; }

        /// <summary>
        /// ActiveActivity and ActiveOffer return their values directly, unlike the members that
        /// return a Task.
        /// </summary>
        IActivityModel ActiveActivity();

        IOfferModel ActiveOffer();

        bool RegisterOffer(IOfferModel model);
        bool RegisterActivity(IActivityModel model);
        bool UnregisterActivity(IActivityModel model);

        /// <summary>
        /// OpenWebPlayer takes two URL strings rather than a model.
        /// </summary>
        void OpenWebPlayer(string contentManagerUrl, string sideMenuUrl);
        void OpenPlayer(IOfferModel model);
        Task<string> ActivityLocalPath(IActivityModel model);
        Task Download (List<int> activities);
        Task Download (List<IActivityModel> models);
        Task Download (List<IOfferModel> models);
        Task Delete (List<int> activities);
        Task Delete (List<IActivityModel> models);
        Task Delete (List<IOfferModel> models);
        Task<List<IOfferModel>> DownloadedOffers ();
        Task<List<IActivityModel>> DownloadedActivities (IOfferModel offer = null);
        Task<ILearningDownloadStatus> ActivitiesDownloadStatus (IOfferModel offer = null);
        /// <summary>
        /// ActivitiesDownloadStatus identifies the offer either by model, which defaults to null,
        /// or by server id, which defaults to -1.
        /// </summary>
        Task<ILearningDownloadStatus> ActivitiesDownloadStatus (int offerServerId = -1);

        Task SendActivityAnswer(Dictionary<string, object> answer);
        Task<bool> RegisterInteraction (IActivityInteractionModel model);

    }
}
