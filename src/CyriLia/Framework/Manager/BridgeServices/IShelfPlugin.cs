/*
 * Declares the shelf plugin. IShelfPlugin holds one interception hook, and IShelfPluginServices
 * adds the shelf command handlers. These cover pause, resume and connection notices, and value and
 * progress handler registration. They also cover categories, edition listings and searches,
 * favourites, annotations, highlights, bookmarks, downloading and deleting editions, sections and
 * fragments, and opening editions, activities and URLs.
 */
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Models;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IShelfPlugin : ICDVPlugin, IDisposable
    {
        /// <summary>
        /// A Func over ICDVCommand that returns bool. Assigning with = replaces the previous
        /// interceptor. If delegates are combined with +=, invoking returns only the last one's
        /// result.
        /// </summary>
        System.Func<ICDVCommand, bool> InterceptCommnad { get; set; }

    }
    public interface IShelfPluginServices<in TCommand> : IShelfPlugin, ICDVPlugin, IDisposable
    {
        void RedownloadBanca(TCommand command);

        /// <summary>
        /// Obsolete with no message. RegisterConnectionStatus, which follows, has the same
        /// signature.
        /// </summary>
        [Obsolete]
        void RegisterOfflineStatus(TCommand command);

        void RegisterConnectionStatus(TCommand command);

        void OnPauseReceived(TCommand command);

        void OnResumeReceived(TCommand command);

        void OpenUrl(TCommand command);

        void RegisterUpdateValuesHandler(TCommand command);

        void RegisterReplaceValuesHandler(TCommand command);

        /// <summary>
        /// GetCategories and GetStoreCategories are obsolete with no message. PublicCategories,
        /// UserCategories and StoreCategories are the unmarked category handlers.
        /// </summary>
        [Obsolete]
        void GetCategories(TCommand command);

        [Obsolete]
        void GetStoreCategories(TCommand command);

        void PublicCategories(TCommand command);

        void UserCategories(TCommand command);

        void StoreCategories(TCommand command);

        void GetEditionsWithCategory(TCommand command);

        void GetOldestEdition(TCommand command);

        void GetFavorites(TCommand command);

        /// <summary>
        /// Obsolete with no message, so calls still compile but raise a warning.
        /// </summary>
        [Obsolete]
        void GetPins(TCommand command);

        void Annotations(TCommand command);

        void GetEditionsWithFilters(TCommand command);

        void GetStoreEditions(TCommand command);

        void GetDownloadedEditions(TCommand command);

        void GetEditionsStorage(TCommand command);

        void GetListEditionsOnPage(TCommand command);

        void OpenEdition(TCommand command);

        void OpenEditionWithCustomDomain(TCommand command);

        void OpenActivity(TCommand command);

        /// <summary>
        /// These three older searches are obsolete. Their notes point to the SearchIn handlers that
        /// are split by public, user and store scope, declared further down.
        /// </summary>
        [Obsolete("Usar SearchInPublicEditions, SearchInUserEditions...")]
        void SearchInEditions(TCommand command);

        [Obsolete("Usar SearchInPublicMetadata, SearchInUserMetadata...")]
        void SearchInMetadata(TCommand command);

        [Obsolete("Usar SearchInPublicMetadata, SearchInUserMetadata...")]
        void SearchInStore(TCommand command);

        void RegisterUpdatePublicationsProgressHandler(TCommand command);

        void Highlights(TCommand command);

        void RemoveHighlight(TCommand command);

        void GetPublicEditions(TCommand command);

        void GetPublicEditionsByCategory(TCommand command);

        void GetEditionsByCategory(TCommand command);

        void GetEditionsByStoreCategory(TCommand command);

        void GetEditionFragments(TCommand command);
        
        void RemoveFavorite(TCommand command);

        void AddFavorite(TCommand command);

        void RemoveAnnotation(TCommand command);

        void GetDownloadedFragments(TCommand command);

        void NetworkStatus(TCommand command);

        void OpenEditionFragment(TCommand command);

        void GetBookmarks(TCommand command);

        void CreateBookmark(TCommand command);

        void RemoveBookmark(TCommand command);

        void RegisterRedirect(TCommand command);

        void ShelfViewAppear(TCommand command);

        void ShelfViewDisappear(TCommand command);

        /// <summary>
        /// Six searches split by scope (public, user or store) and by target (editions or
        /// metadata). These are the replacements named in the obsolete search notes.
        /// </summary>
        void SearchInPublicEditions(TCommand command);

        void SearchInUserEditions(TCommand command);

        void SearchInStoreEditions(TCommand command);

        void SearchInPublicMetadata(TCommand command);

        void SearchInUserMetadata(TCommand command);

        void SearchInStoreMetadata(TCommand command);

        void DownloadEditionSections(TCommand command);

        void DeleteEditionSections(TCommand command);

        void DownloadEdition(TCommand command);

        void DeleteEdition(TCommand command);

        /// <summary>
        /// RemoveEdition is obsolete with no message, alongside the unmarked DeleteEdition handler.
        /// </summary>
        [Obsolete]
        void RemoveEdition(TCommand command);

        void EditionSections(TCommand command);

        void EditionSectionProgress(TCommand command);

        void GetLocalEdition(TCommand command);

        void ShowRoute(TCommand command);
    }
}
