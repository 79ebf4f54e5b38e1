/*
 * Pairs the offers from a remote call with the raw server response string.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Learning
{
    public interface ILearningContentRemoteResponse
    {
        List<IOfferModel> Offers { get; }

        string ServerResponse { get; }
    }
}
