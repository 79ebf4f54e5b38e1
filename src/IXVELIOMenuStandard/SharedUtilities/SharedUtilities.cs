/*
 * Static helpers that move the reader and manage page bookmarks, resolving every service through
 * MenuService.InstanceService, so a MenuService must exist first. For Ixvelio content, navigation
 * sends a PageSetNavigation message whose data is the page-set id as text followed by "true". For
 * Epub content it calls the viewer's NavigateToChapter directly. ToggleFavoriteEdition combines
 * ActivePages, the favorite service and ChoicePages, which posts a ShowForChoice system message
 * and waits for the user's selection. ConfirmDelete likewise waits on an alert.
 */
using System.Linq;
using CyriLia.Framework;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Model;
using IXVELIOMenuStandard.Service;
using System.Threading.Tasks;
using CyriLia.Framework.Notification;
using System.Collections.Generic;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.IO;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Utilities.Enum;

namespace IXVELIOMenuStandard.SharedUtilities
{
    public class SharedUtilities
    {
        /// <summary>
        /// Goes the to page using IHighlightBaseModel object to find pageset 
        /// </summary>
        /// <returns>The to page.</returns>
        public static async Task GoToPage(IHighlightBaseModel model)
        {
            var globalInstances = MenuService.InstanceService.Resolve<IGlobalInstances>();
            var readerViewer = globalInstances.Get<IReaderViewer>();

            // Both type checks must hold. A PDF highlight while an Epub viewer is open, or any
            // other pairing, navigates nowhere, and the task still completes.
            if (model is IHighlightPdfModel highLightPDFModel && readerViewer is IIxvelioContentViewer ixvelioContentViewer)
            {
                int pagesetId = highLightPDFModel.PageSet;

                var editionService = MenuService.InstanceService.Resolve<IEditionService>();
                // ConfigureAwait(false) lets the rest of this branch, including the message send,
                // continue on a thread-pool thread rather than the caller's context.
                var activePage = await editionService.PageFromPageSetId(pagesetId).ConfigureAwait(false);

                // In portrait mode a landscape page holding the highlight is reached through its
                // related page-set id.
                if (ixvelioContentViewer.Orientation == InterfaceOrientation.Portrait && activePage.Orientation == PublicationOrientation.Landscape)
                {
                    pagesetId = activePage.Relationship;
                }

                // Example: page set 12 is sent as { "12", "true" }.
                var data = new[] { pagesetId.ToString(), "true" };
                var messageManager = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();
                messageManager.Type = IXVELIOMessageType.PageSetNavigation;
                messageManager.Data = data;
                messageManager.Send();
            }

            // This is checked independently of the PDF case. An Epub highlight carries its own
            // chapter index and position, which are passed straight to the viewer.
            if (model is IHighlightEpubModel epubModel && readerViewer is IEpubContentViewer epubContentViewer)
            {
                var progress = epubModel.Position;
                var chapterIndex = epubModel.ChapterIndex;

                // The stored position is passed here, whereas the page-set overload passes true.
                epubContentViewer.NavigateToChapter(chapterIndex, progress);
            }
        }

        /// <summary>
        /// Goes to page.
        /// </summary>
        /// <returns>The to page.</returns>
        /// <param name="pageSetId">Page set Identifier.</param>
        public static Task GoToPage(int pageSetId)
        {
            var globalInstances = MenuService.InstanceService.Resolve<IGlobalInstances>();
            var readerViewer = globalInstances.Get<IReaderViewer>();

            // With no open reader there is nothing to navigate.
            if (readerViewer == null)
            {
                return Task.CompletedTask;
            }

            if (readerViewer is IIxvelioContentViewer ixvelioContentViewer)
            {
                var data = new[] { pageSetId.ToString(), "true" };
                var messageManager = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();
                messageManager.Type = IXVELIOMessageType.PageSetNavigation;
                messageManager.Data = data;
                messageManager.Send();
            }

            // For Epub the argument is read as a chapter index, which matches
            // SummarySectionWrapper storing chapter.Index in PageSetId.
            if (readerViewer is IEpubContentViewer epubContentViewer)
            {
                int chapterIndex = pageSetId;
                epubContentViewer.NavigateToChapter(chapterIndex, true);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Goes to page.
        /// </summary>
        /// <returns>The to page.</returns>
        /// <param name="page">Page.</param>
        public static Task GoToPage(IPageModel page)
        {
            // A null page completes at once, and for viewers that are not Ixvelio content this
            // overload sends nothing.
            if (page == null)
            {
                return Task.CompletedTask;
            }

            var iReaderViewer = MenuService.InstanceService.Resolve<IGlobalInstances>().Get<IReaderViewer>();
            var pageSetId = page.PageSetId;

            // Example: in a portrait viewer, a landscape page with PageSetId 7 and Relationship 8
            // navigates to page set 8, while a portrait page keeps its own id.
            if (iReaderViewer.Orientation == InterfaceOrientation.Portrait && page.Orientation == PublicationOrientation.Landscape)
            {
                pageSetId = page.Relationship;
            }

            if (iReaderViewer is IIxvelioContentViewer ixvelioContentViewer)
            {
                var data = new[] { pageSetId.ToString(), "true" };
                var messageManager = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();

                messageManager.Type = IXVELIOMessageType.PageSetNavigation;
                messageManager.Data = data;
                messageManager.Send();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the local or download thumb.
        /// </summary>
        /// <returns>The local or download thumb.</returns>
        /// <param name="model">Model.</param>
        public static async Task<string> GetLocalOrDownloadThumb(IThumbModel model)
        {
            var cacheFileNameBuilder = MenuService.InstanceService.Resolve<ICacheFileNameBuilder>();
            // Resolve is awaited before ThumbLocal is read. When ThumbLocal is still null,
            // ThumbUri is returned instead, or null if both are.
            await cacheFileNameBuilder.Resolve(model);
            return model.ThumbLocal ?? model.ThumbUri;
        }

        /// <summary>
        /// Activs the pages.
        /// </summary>
        /// <returns>The pages.</returns>
        public static List<IPageModel> ActivePages()
        {
            var iReaderView = MenuService.InstanceService.Resolve<IGlobalInstances>().Get<IReaderViewer>();
            var activePageModels = new List<IPageModel>();
            var contentViewer = iReaderView as IIxvelioContentViewer;
            var activePageView = contentViewer?.ActivePages?.FirstOrDefault();

            // Returns null, not an empty list, when the viewer is not Ixvelio content or shows no
            // page view; ToggleFavoriteEdition stops on null.
            if (activePageView == null)
            {
                return null;
            }

            // Only the first active page view is read. Its left and right page-set ids are looked
            // up in the viewer's pages, giving zero, one or two models, left first.
            var leftPageSetId = activePageView.LeftPageSetId;
            var rightPageSetId = activePageView.RightPageSetId;
            var pages = contentViewer?.Pages;
            var pageModel = pages?.Find(pm => pm.PageSetId == leftPageSetId);

            if (pageModel != null)
            {
                activePageModels.Add(pageModel);
            }

            pageModel = pages?.Find(pm => pm.PageSetId == rightPageSetId);

            if (pageModel != null)
            {
                activePageModels.Add(pageModel);
            }

            return activePageModels;
        }

        /// <summary>
        /// Opens the reader's page picker. Preselected pages go into InitSelection and the choices
        /// into Options, and a ShowForChoice system message carries the picker as data. The task
        /// completes with whatever list the picker's SelectionResult yields.
        /// </summary>
        public static async Task<List<IPageModel>> ChoicePages(ChoiceType choiceType, List<IPageModel> pages, List<IPageModel> selectedPages = null)
        {
            var alert = MenuService.InstanceService.Resolve<IReaderPageChoice>();
            alert.ChoiceType = choiceType;

            if (selectedPages != null)
            {
                alert.InitSelection.AddRange(selectedPages);
            }

            alert.Options.AddRange(pages);

            //Notificando o reader sobre a exibição do menu
            var systemMsg = MenuService.InstanceService.Resolve<IRDPSystemMessage>();
            systemMsg.Type = SystemMessageType.ShowForChoice;
            systemMsg.Data = alert;
            systemMsg.Send();

            return await alert.SelectionResult;
        }

        /// <summary>
        /// Currents the page is favorited.
        /// </summary>
        /// <returns>The page is favorited.</returns>
        /// <param name="pageModel">Page model.</param>
        public static async Task<bool> CurrentPageIsFavorited(IEditionModel edition, IPageModel pageModel)
        {
            var favoriteService = MenuService.InstanceService.Resolve<IFavoriteService>();
            var favoritePages = await favoriteService.FavoritesPages(edition);

            // A missing favorites list counts as not favorited; otherwise the page is matched by
            // PageSetId.
            if (favoritePages == null)
            {
                return false;
            }

            if (favoritePages.Find(obj => obj.PageSetId == pageModel.PageSetId) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Toggles bookmarks for the visible Ixvelio pages; only Ixvelio content is handled. A single
        /// visible page toggles at once; two pages open a choice prompt and each page's state is
        /// set to match the selection.
        /// </summary>
        public static async Task ToggleFavoriteEdition(IEditionModel edition)
        {
            // This decides the closing alert text. It stays false unless AddFavoritePage runs, so
            // removals alone report "removed", and with two pages it holds the result of the last
            // add.
            var favoriteStatus = false;

            if (edition.ContentType == ContentType.Ixvelio)
            {
                var favoriteService = MenuService.InstanceService.Resolve<IFavoriteService>();
                var favoritePages = await favoriteService.FavoritesPages(edition);
                var pages = ActivePages();

                if (pages == null)
                {
                    // With no visible Ixvelio page, return without any alert.
                    return;
                }

                if (pages.Count == 1)
                {
                    var page = pages.First();

                    // With one page, toggle directly by PageSetId without a prompt.
                    if (favoritePages.Find(obj => obj.PageSetId == page.PageSetId) != null)
                    {
                        await favoriteService.RemoveFavoritePage(page.PageSetId);
                    }
                    else
                    {
                        favoriteStatus = await favoriteService.AddFavoritePage(page, edition);
                    }
                }
                else
                {
                    //Garantindo que a lista contenha apenas páginas que fazem 
                    //parte da top bar
                    favoritePages.RemoveAll(obj => pages.Find(o => o.PageSetId == obj.PageSetId) == null);

                    // Models of the visible pages that are already favorites. They preselect the
                    // prompt and form the before state that is compared with the result.
                    var activePages = new List<IPageModel>();

                    foreach (var item in favoritePages)
                    {
                        var page = await item.Page();

                        // A favorite whose Page() yields null is left out, so it is treated as not
                        // favorited.
                        if (page != null)
                        {
                            activePages.Add(page);
                        }
                    }

                    //Apresenta a tela de confirmação para o usuário, selecionando
                    //as opções que já foram favoritadas
                    var result = await ChoicePages(ChoiceType.Bookmark, pages, activePages);

                    // Each visible page is compared by Id before and after. Favorited but not
                    // selected is removed, selected but not favorited is added, and anything else
                    // is unchanged. Example: left is favorited and the user selects only right, so
                    // left is removed and right is added.
                    foreach (var page in pages)
                    {
                        if (activePages.Find(obj => obj.Id == page.Id) != null && result.Find(obj => obj.Id == page.Id) == null)
                        {
                            //Remove favorite page
                            await favoriteService.RemoveFavoritePage(page.PageSetId);
                        }
                        else if (activePages.Find(obj => obj.Id == page.Id) == null && result.Find(obj => obj.Id == page.Id) != null)
                        {
                            favoriteStatus = await favoriteService.AddFavoritePage(page, edition);
                        }
                    }
                }

                // This is shown after every path that reaches here, even when the selection
                // changed nothing.
                var alert = MenuService.InstanceService.Resolve<ICoreAlertView>();
                alert.Title = UiMessages.FavoriteTitle;
                alert.Message = favoriteStatus ? UiMessages.FavoritePageAdded : UiMessages.FavoritePageRemoved;
                alert.PositiveLabel = UiMessages.FavoritarButton;
                alert.Show();
            }
        }

        // Exclusão de uma anotação
        public static Task<bool> ConfirmDelete()
        {
            // The returned task stays pending until the user presses an alert button. Only the
            // positive button yields true; any other yields false.
            var task = new TaskCompletionSource<bool>();

            var alert = MenuService.InstanceService.Resolve<ICoreAlertView>();
            alert.Title = UiMessages.DeleteHighlightAlertTitle;
            alert.Message = UiMessages.DeleteNoteAlertMessage;
            alert.CancelLabel = UiMessages.Cancel;
            alert.PositiveLabel = UiMessages.Remover;

            alert.Show((view, button) =>
            {
                bool confirmed = (button == AlertButtonResult.Positive);
                task.SetResult(confirmed);
            });

            return task.Task;
        }
    }
}
