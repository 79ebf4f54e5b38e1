using System.Collections.Generic;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Learning
{
    /// <summary>
    /// The offers parsed from a GetOffers reply, with the reply itself.
    /// </summary>
    public class LearningContentRemoteResponse : ILearningContentRemoteResponse
    {
        public LearningContentRemoteResponse(List<IOfferModel> offers, string serverResponse)
        {
            Offers = offers;
            ServerResponse = serverResponse;
        }

        public List<IOfferModel> Offers { get; }

        public string ServerResponse { get; }
    }
}
