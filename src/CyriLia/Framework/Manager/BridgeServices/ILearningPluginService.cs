/*
 * Declares the learning command handlers. They cover host, user and activity info, offer
 * resolution, local, remote and downloaded offers, downloading and deleting offers and activities,
 * opening the web player or the other player, and sending answers.
 */
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface ILearningPluginService<in TCommand> : ILearningPlugin, ICDVPlugin, IDisposable
    {
        void ApplicationHost(TCommand command);

        void UserInfo(TCommand command);

        void ActivityInfo(TCommand command);

        void Request(TCommand command);

        void RegisterActivityHandler(TCommand command);

        void RegisterOfferHandler(TCommand commad);

        void ResolveOffers(TCommand command);

        void LocalOffers(TCommand command);
        
        void RemoteOffers(TCommand command);

        void DownloadOffers(TCommand command);

        void DeleteOffers(TCommand command);

        void DownloadActivities(TCommand command);

        void DeleteActivities(TCommand command);

        void DownloadedOffers(TCommand command);

        /// <summary>
        /// Marked obsolete. Its note says offers are now registered when their content is received.
        /// </summary>
        [Obsolete("registro de oferta da nova versão é feita recebendo o conteúdo")]
        void RegisterOffer(TCommand command);

        void ResolveOffer(TCommand command);

        void OpenWebPlayer(TCommand command);

        void OpenPlayer(TCommand command);

        void SendAnswer(TCommand command);
    }
}
