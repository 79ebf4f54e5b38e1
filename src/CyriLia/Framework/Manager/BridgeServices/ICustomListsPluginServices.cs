/*
 * Declares the custom-lists command handlers. Each takes one TCommand and returns void, so no
 * result comes back as a return value. They cover public and private author and publisher lists,
 * optionally by category, reading history, new and most-read lists, personalized lists from create
 * to delete, interests, and publishers or authors drawn from interests.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface ICustomListsPluginServices<in TCommand> : ICustomListsPlugin, ICDVPlugin, IDisposable
    {
        /// <summary>
        /// Public and Private handlers come in pairs with identical signatures, so only the name
        /// selects the visibility.
        /// </summary>
        void PublicAuthors(TCommand command);

        void PrivateAuthors(TCommand command);

        void PublicAuthorsByCategory(TCommand command);

        void PrivateAuthorsByCategory(TCommand command);

        void PublicTopAuthors(TCommand command);

        void PrivateTopAuthors(TCommand command);

        void PublicPublishers(TCommand command);

        void PrivatePublishers(TCommand command);

        void PublicPublishersByCategory(TCommand command);

        void PrivatePublishersByCategory(TCommand command);

        void ContinueReadingList(TCommand command);

        void GetHistoryReadingById(TCommand command);
        
        void NewReleasesList(TCommand command);

        void MostReadList(TCommand command);

        void UserPersonalizedLists(TCommand command);

        void UserPersonalizedList(TCommand command);

        void CreateUserPersonalizedList(TCommand command);

        void UpdateUserPersonalizedList(TCommand command);

        void DeleteUserPersonalizedList(TCommand command);

        void RemoveEditionsUserPersonalizedList(TCommand command);

        void InterestsList(TCommand command);

        void PostInterests(TCommand command);

        void UpdateInterests(TCommand command);

        void PublishersFromInterests(TCommand command);

        void AuthorsFromInterests(TCommand command);

        void ChangeUserListName(TCommand command);
    }
}
