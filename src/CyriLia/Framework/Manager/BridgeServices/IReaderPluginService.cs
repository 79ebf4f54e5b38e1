/*
 * Declares the page reader command handlers, each a void method taking one TCommand. They span
 * navigation by section, page and index, and favourites, annotations and highlights. They also
 * cover searches and their history, content updates and replacement, shelf and cover navigation,
 * the side menu, a laser pointer and rich annotations.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IReaderPluginService<in TCommand> : IReaderPlugin, ICDVPlugin, IDisposable
    {
        void Sections(TCommand command);

        void Pages(TCommand command);

        void Favorites(TCommand command);

        void RemoveFavorite(TCommand command);

        void AddFavorite(TCommand command);

        void Annotations(TCommand command);

        void Highlights(TCommand command);

        void LastSearches(TCommand command);

        void Search(TCommand command);

        void CleanSearches(TCommand command);

        void UpdateContent(TCommand command);

        void ReplaceContent(TCommand command);

        void ShowPageSet(TCommand command);

        void ShowPage(TCommand command);

        void OpenUrl(TCommand command);

        void Download(TCommand command);

        void OpenVellaRenWebsite(TCommand command);

        void BackToShelf(TCommand command);

        void GoToIndex(TCommand command);

        void ShowBackToShelfButton(TCommand command);

        void OpenSideMenu(TCommand command);

        void CloseSideMenu(TCommand command);

        void DeleteEdition(TCommand command);

        void BackToCover(TCommand command);

        void LaserPointer(TCommand command);

        void CheckLaserPointer(TCommand command);

        void PageActive(TCommand command);

        void CheckFavoriteState(TCommand command);

        // Rich Annotation
        void RichAnnotations(TCommand command);

        /// <summary>
        /// Show, add and remove for rich annotations are marked obsolete with no message.
        /// RichAnnotations and the visibility and edit-mode handlers are left unmarked.
        /// </summary>
        [Obsolete]
        void ShowRichAnnotation(TCommand command);

        [Obsolete]
        void AddRichAnnotation(TCommand command);

        [Obsolete]
        void RemoveRichAnnotation(TCommand command);

        /// <summary>
        /// RichAnnotationChangeVisibility and RichAnnotationChangeEditMode each sit beside a
        /// Handle-named handler with the same signature, so only the name tells them apart.
        /// </summary>
        void RichAnnotationChangeVisibility(TCommand command);

        void RichAnnotationChangeHandle(TCommand command);

        void RichAnnotationChangeEditMode(TCommand command);
        
        void RichAnnotationEditModeChangeHandle(TCommand command);
    }
}
