/*
 * Connects a Cordova-style web page to the reader. The page's calls arrive as ICDVCommand objects
 * and are answered on their CallbackIdentifier through ResponseWithStatus or the Send helpers,
 * which wrap payloads as JSON under a key and turn page models into WrapperPage objects. Data
 * comes from the current reader viewer and from the favorite, annotation, highlight and search
 * services, all resolved from the IoC container each time they are used. The page first registers
 * long-lived callbacks with UpdateContent, ReplaceContent, PageActive and the rich-annotation
 * handles. Model changes and user interactions that arrive through the subscriptions made in the
 * constructor are then pushed to those callbacks. Navigation and other UI actions are passed on as
 * Ixvelio messages or messenger publications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using CyriLia.Framework.Components.LaserPointer;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Model.Search;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Repository.Search;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// Registered in the IoC container as IReaderPluginServiceCommon. Each instance keeps its own
    /// registered callbacks, cached search results and debounce tokens, while lastEdition is static
    /// and shared by all instances.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IReaderPluginServiceCommon))]
    public class ReaderPluginServiceCommon : BaseCordovaPlugin, IReaderPluginServiceCommon
    {
        #region Settings Instance

        /// <summary>
        /// Source of user interaction messages. Its NewMessage event is subscribed in
        /// SetupModelDelegate, and it is disposed and set to null in Dispose.
        /// </summary>
        private IRDPMessageInteraction MessageInteraction { get; set; }

        /// <summary>
        /// Source of model change messages for favorites, annotations, highlights and rich
        /// annotations. It is subscribed in SetupModelDelegate and disposed in Dispose.
        /// </summary>
        private IRDPMessageModel MessageModel { get; set; }

        /// <summary>
        /// VIEW
        /// </summary>
        public ICDVView Component { get; set; }

        /// <summary>
        /// Obtem uma variavel para o envio do token de 
        /// identificação das chamadas de js do plugin
        /// </summary>
        private string SendPagesIdentifier { get; set; }

        #endregion

        /// <summary>
        /// Both message sources must be non-null, because SetupModelDelegate subscribes to them
        /// immediately. The two rich-annotation handlers attached here are detached again in
        /// Dispose.
        /// </summary>
        public ReaderPluginServiceCommon(IRDPMessageInteraction interaction, IRDPMessageModel messageModel) {
            this.MessageInteraction = interaction;
            this.MessageModel       = messageModel;

            semaphore = new SemaphoreSlim(1);

            // Registrar delegate.
            // Registrar os dados do modelo delegate para que o plugin possa ouvir as mensagens.
            // e reagir.
            SetupModelDelegate();

            // Rich Annotation
            AnnotationsService.RichAnnotationVisibleUpdate += RichAnnotationChange;
            AnnotationsService.RichAnnotationEditModeUpdate += RichAnnotationEditModeChange;
        }

        /// <summary>
        /// Runs the base disposal first, then detaches the annotation handlers so the service no
        /// longer calls into this instance. It then disposes the search repository and both message
        /// sources and sets each to null, so with the null-conditional calls a second Dispose has
        /// nothing left to release.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            AnnotationsService.RichAnnotationVisibleUpdate -= RichAnnotationChange;
            AnnotationsService.RichAnnotationEditModeUpdate -= RichAnnotationEditModeChange;

            searchRepository?.Dispose();
            searchRepository = null;
            MessageInteraction?.Dispose();
            MessageInteraction = null;
            MessageModel?.Dispose();
            MessageModel = null;
        }

        // serviços
        private IIxvelioContentViewer reader => Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>() as IIxvelioContentViewer;

        /// <summary>
        /// Like reader just above, every service property resolves from the IoC container on each
        /// access, so no service instance is cached in a field. reader is the current IReaderViewer
        /// cast with as, so it is null when the cast fails, which is why callers write reader?.
        /// </summary>
        private IRepository repository => Mvx.IoCProvider.Resolve<IRepository>();

        private IDeviceInfo deviceInfo => Mvx.IoCProvider.Resolve<IDeviceInfo>();

        private IEditionService editionService => Mvx.IoCProvider.Resolve<IEditionService>();

        private Net.IDownloadManager downloadManager => Mvx.IoCProvider.Resolve<Net.IDownloadManager>();

        private IMvxMessenger Messenger => Mvx.IoCProvider.Resolve<IMvxMessenger>();

        private IFavoriteService FavoriteService => Mvx.IoCProvider.Resolve<IFavoriteService>();

        /// <summary>
        /// The constructor subscribes and Dispose unsubscribes through this property, so the
        /// handlers are only detached if both calls resolve the same annotation service instance.
        /// </summary>
        private IAnnotationService AnnotationsService => Mvx.IoCProvider.Resolve<IAnnotationService>();

        private IEpubService EpubService => Mvx.IoCProvider.Resolve<IEpubService>();

        private IHighlightService HighlightService => Mvx.IoCProvider.Resolve<IHighlightService>();

        private IO.ICacheFileNameBuilder CacheFileName => Mvx.IoCProvider.Resolve<IO.ICacheFileNameBuilder>();

        #region Constants

        /// <summary>
        /// JSON keys under which Send wraps each payload, so the page receives objects such as
        /// {"pages": [...]} or {"favorites": [...]}.
        /// </summary>
        private const string KeySections       = "sections";
        private const string KeyPages          = "pages";
        private const string KeyFavorites      = "favorites";
        private const string KeyAnnotations    = "annotations";
        private const string KeyHighlight      = "highlights";
        /// <summary>
        /// The "sessionInfo" key carries the active pages that SyncActivePages pushes.
        /// </summary>
        private const string KeyPageActive     = "sessionInfo";
        private const string KeyFavoritePages  = "favoriteActivePages";
        private const string KeyRichAnnotations= "richAnnotations";
        private const string KeySearch         = "searches";
        private const string KeyLocalPath      = "localPath";

        #endregion

        #region Sections

        /// <summary>
        /// Answers with the edition's portrait sections. The optional JSON argument
        /// {"onlyFirstPage": false} sends every page of each section. If the key is missing or
        /// true, the argument can't be parsed, or there is no argument, only the first page of each
        /// section is sent.
        /// </summary>
        public async void Sections(ICDVCommand command){
            var pages   = reader?.Pages;
            var edition = reader?.Edition;
            if(pages == null || edition == null){
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            bool unique = true;
            // Sections are fetched before the argument is read, so the Sections call runs even
            // when the argument is malformed.
            var lstSections = await edition.Sections(PublicationOrientation.Portrait, pages);

            try{
                // Any failure here is swallowed and leaves unique as true, including a missing
                // argument (the index throws) or invalid JSON.
                var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);
                if(raw.ContainsKey("onlyFirstPage")){
                    unique = Convert.ToBoolean(raw["onlyFirstPage"]);
                }
            }catch(Exception){ }

            if(unique){
                // Example: sections [[p1, p2], [p3]] become [p1, p3]. An empty section gives null
                // from FirstOrDefault.
                var lstPage = lstSections.Select(arg => arg.FirstOrDefault()).ToList();
                // keepCallback false closes the page's callback after this single answer.
                Send(lstPage, KeySections, command.CallbackIdentifier, false);
            }else{
                Send(lstSections, KeySections, command.CallbackIdentifier, false);
            }
        }

        #endregion

        #region Pages

        /// <summary>
        /// Answers with the current reader's portrait pages only. The callback stays open because
        /// Send defaults keepCallback to true.
        /// </summary>
        public void Pages(ICDVCommand command) {
            var pagesModel = reader?.Pages;
            if (pagesModel == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }
            var pubOrientation = PublicationOrientation.Portrait;
            // Filtering to portrait drops any landscape entries, so each page reaches the web page
            // once, in one orientation.
            pagesModel = pagesModel.Where(model => model.Orientation == pubOrientation).ToList();
            Send(pagesModel, KeyPages, command.CallbackIdentifier);
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Delegate notificações
        /// </summary>
        private void SetupModelDelegate() {
            // Each handler is attached before Subscribe is called, so messages that arrive once
            // the subscription starts already have a receiver.
            MessageModel.NewMessage += MessageModel_NewMessage;
            MessageModel.Subscribe();

            MessageInteraction.NewMessage += MessageInteraction_NewMessage;
            MessageInteraction.Subscribe();
        }

        /// <summary>
        /// Ignores objects that are not IRDPMessageModel. The handler is async void, so whoever
        /// raises the event does not wait for the debounced work below.
        /// </summary>
        private async void MessageModel_NewMessage(object obj) {
            if (obj is IRDPMessageModel message)
                await NewIxvelioMessage(message);
        }

        /// <summary>
        /// Ignores anything that is not IRDPMessageInteraction.
        /// </summary>
        private void MessageInteraction_NewMessage(object obj) {
            if (obj is IRDPMessageInteraction message)
                NewUserMessage(message);
        }

        /// <summary>
        /// Nova notificação do usuário
        /// </summary>
        /// <param name="model"></param>
        private void NewUserMessage(IRDPMessageInteraction model) {
            // Only PageActive interactions are handled. They push the current active pages to the
            // callback registered by the PageActive command.
            switch (model.Type) {
                case IXVELIOMessageType.PageActive:
                    SyncActivePages();
                    break;
            }
        }

        /// <summary>
        /// Debounce tokens, one per model kind. Each non-insert change of that kind stores a fresh
        /// token. After the delay, only the message whose token is still current sends the
        /// replacement list.
        /// </summary>
        private int SendBookmarkToken { get; set; }
        private int SendAnnotationsToken { get; set; }
        private int SendHighlightsToken { get; set; }
        private int SendRichAnnotationsToken { get; set; }

        public object IXVELIOSystemMessageType { get; private set; }

        /// <summary>
        /// Routes a model change to the page. An inserted favorite, annotation, highlight or rich
        /// annotation of the open edition is pushed alone on the update callback. Any other change
        /// type causes a full reload on the replace callback after a 500 ms debounce. Models of
        /// other editions and types not listed are ignored.
        /// </summary>
        private async Task NewIxvelioMessage(IRDPMessageModel model)
        {
            // Nothing is sent while no edition is open, since every case compares the model's
            // edition key with reader.Edition.Id.
            if (model.Model == null || reader?.Edition == null) { return; }

            switch (model.Model) {
                case FavoritePageModel favorite when favorite.EditionFK == reader.Edition.Id:
                    if (model.Type == MessageModelType.Inserted) {
                        // The favorite's page is loaded and checked against the edition again
                        // before it is pushed as a one-item page list.
                        var page = await favorite.Page();
                        if (page != null && page.EditionFK == reader.Edition.Id) {
                            var pages = new List<IPageModel> { page };
                            Send(pages, KeyFavorites, resultUpdateCallback);
                        }
                    }
                    else {
                        // Example: two removals 100 ms apart set tokens A and then B. When A's
                        // delay ends, SendBookmarkToken is B, so the first message returns and
                        // only the second reloads the favorites, once.
                        var token = DateTime.Now.GetHashCode();
                        SendBookmarkToken = token;
                        await Task.Delay(TimeSpan.FromMilliseconds(500));
                        if(token != SendBookmarkToken) { return; }

                        // Favorites(string) reads the full list and sends it to
                        // resultReplaceCallback. Send drops it while that callback is still unset.
                        Favorites(resultReplaceCallback);
                    }
                    break;
                case AnnotationModel annotation when annotation.EditionFK == reader.Edition.Id:
                    if (model.Type == MessageModelType.Inserted) {
                        var annotations = new List<IAnnotationModel> { annotation };
                        Send(annotations, KeyAnnotations, resultUpdateCallback);
                    }
                    else {
                        var token = DateTime.Now.GetHashCode();
                        SendAnnotationsToken = token;
                        await Task.Delay(TimeSpan.FromMilliseconds(500));
                        if(token != SendAnnotationsToken) { return; }

                        Annotations(resultReplaceCallback);
                    }
                    break;
                // Highlight models carry their edition key as EditionFk, while the other models
                // use EditionFK.
                case HighlightPdfModel highlight when highlight.EditionFk == reader.Edition.Id:
                    if (model.Type == MessageModelType.Inserted) {
                        var highlights = new List<IHighlightPdfModel> { highlight };
                        Send(highlights, KeyHighlight, resultUpdateCallback);
                    }
                    else {
                        var token = DateTime.Now.GetHashCode();
                        SendHighlightsToken = token;
                        await Task.Delay(TimeSpan.FromMilliseconds(500));
                        if(token != SendHighlightsToken) { return; }

                        Highlights(resultReplaceCallback);
                    }
                    break;
                case RichAnnotationModel richAnnotation when richAnnotation.EditionFK == reader.Edition.Id:
                    if (model.Type == MessageModelType.Inserted) {
                        var wrapper = new WrapperRichAnnotation();
                        // Populate runs before sending, so the pushed item has the same
                        // WrapperRichAnnotation form as the items in SendRichAnnotations' full
                        // list.
                        await wrapper.Populate(richAnnotation);
                        var richAnnotations = new List<WrapperRichAnnotation> { wrapper };
                        Send(richAnnotations, KeyRichAnnotations, resultUpdateCallback);
                    }
                    else {
                        var token = DateTime.Now.GetHashCode();
                        SendRichAnnotationsToken = token;
                        await Task.Delay(TimeSpan.FromMilliseconds(500));
                        if(token != SendRichAnnotationsToken) { return; }

                        SendRichAnnotations(resultReplaceCallback);
                    }
                    break;
            }
        }

        #endregion

        #region Favoritos

        /// <summary>
        /// Returns the edition's favorites limited to page sets that appear in the reader's pages.
        /// Returns an empty list when no edition or pages are loaded.
        /// </summary>
        public async Task<List<IFavoritePageModel>> ListFavorites() {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;
            if (edition == null || pages == null) {
                return new List<IFavoritePageModel>();
            }

            var favorites  = await FavoriteService.FavoritesPages(edition);
            // Grouping by PageSetId first stops ToDictionary from throwing on duplicate keys when
            // several pages share one PageSetId.
            var mapPages   = pages
                .GroupBy(arg => arg.PageSetId)
                .Select(arg => arg.FirstOrDefault())
                .ToDictionary(arg => arg.PageSetId);

            // Example: favorites for sets 3, 7 and 9, with reader pages covering sets 3 and 9,
            // leave 3 and 9.
            favorites.RemoveAll(obj => !mapPages.ContainsKey(obj.PageSetId));
            return favorites;
        }

        /// <summary>
        /// Entry point for the page. The string overload below is also used to push to registered
        /// callbacks.
        /// </summary>
        public void Favorites(ICDVCommand command) {
            Favorites(command.CallbackIdentifier);
        }

        /// <summary>
        /// Loads each favorite's page in turn and sends them under "favorites" with the callback
        /// kept open. When there are no favorites, an empty list is still sent.
        /// </summary>
        public async void Favorites(string callbackIdentifier) {
            var lstPageModels = new List<IPageModel>();
            var favorites     = await ListFavorites();
            if (favorites != null && favorites.Count > 0) {
                foreach (var favorite in favorites) {
                    var page = await favorite.Page();
                    lstPageModels.Add(page);
                }
            }
            Send(lstPageModels, KeyFavorites, callbackIdentifier);
        }

        /// <summary>
        /// Returns without answering when there is no argument. Otherwise the argument is a JSON
        /// list of pages, and the answer under "favoriteActivePages" holds one favorite for each
        /// page whose PageSetId is favorited, in page order.
        /// </summary>
        public async void CheckFavoriteState(ICDVCommand command) {
            if (command.Arguments.Count < 1) { return; }
            var pages       = JsonConvert.DeserializeObject<List<PageModel>>(command.Arguments[0]);
            var favorites   = await ListFavorites();
            var resultLists = pages
                .Join(favorites, p => p.PageSetId, f => f.PageSetId, (p, f) => f)
                .ToList();

            Send(resultLists, KeyFavoritePages, command.CallbackIdentifier, false);
        }

        /// <summary>
        /// The argument must be a plain integer page set id. After the removal, the refreshed
        /// favorites are sent on the same callback, which stays open.
        /// </summary>
        public async void RemoveFavorite(ICDVCommand command) {
            if (command.Arguments.Count == 0 || !int.TryParse(command.Arguments[0], out var pageSetId)) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            await FavoriteService.RemoveFavoritePage(pageSetId);
            Favorites(command.CallbackIdentifier);
        }

        /// <summary>
        /// Toggles favorites for the pages on screen. With exactly one active page, that page is
        /// removed or added. Otherwise the user picks from the active pages in a choice dialog that
        /// starts with the already-favorited pages selected, and the differences are applied. An
        /// alert appears when something was added, and the full list is then pushed to the replace
        /// callback.
        /// </summary>
        public async void AddFavorite(ICDVCommand command) {
            var edition      = reader?.Edition;
            var allFavorites = await FavoriteService.FavoritesPages(edition);
            var pages        = await ActivePages();
            var showMessage  = false;
            var message      = string.Empty;

            // For a single page, an existing favorite is removed without an alert. A new favorite
            // shows the alert only when AddFavoritePage returns true.
            if (pages.Count == 1) {
                var page = pages.First();
                if (allFavorites.Find(obj => obj.PageSetId == page.PageSetId) != null) {
                    await FavoriteService.RemoveFavoritePage(page.PageSetId);
                }
                else {
                    showMessage = await FavoriteService.AddFavoritePage(page, edition);
                }
            }
            else {
                // Filtrar pelos IDs de página selecionados.
                allFavorites.RemoveAll(
                    obj => pages.Find(o => o.PageSetId == obj.PageSetId) == null
                );

                // At this point allFavorites holds only the favorites among the active page sets.
                // Their pages become the initial selection, and any page that fails to load is
                // skipped.
                var activePages = new List<IPageModel>();
                foreach (var favorite in allFavorites) {
                    var page = await favorite.Page();
                    if (page != null) {
                        activePages.Add(page);
                    }
                }

                // Escolha de seleção.
                var result = await ChoicePages(ChoiceType.StatePage, pages, activePages);

                // Example: active pages A and B, A already a favorite, and the user leaves only B
                // selected. A is removed, B is added and the alert is shown. Pages selected in
                // both lists, or in neither, are left unchanged.
                foreach (var page in pages) {
                    // Se já favoritado e desmarcado.
                    // realizar remoção da página
                    if (activePages.Find(obj => obj.Id == page.Id) != null &&
                        result.Find(obj => obj.Id == page.Id) == null) {
                        await FavoriteService.RemoveFavoritePage(page.PageSetId);
                    }
                    else if (activePages.Find(obj => obj.Id == page.Id) == null &&
                             result.Find(obj => obj.Id == page.Id) != null) {
                        await FavoriteService.AddFavoritePage(page, edition);
                        showMessage = true;
                        message = UiMessages.FavoritePageFeedback;
                    }
                }
            }

            if (showMessage) {
                var dialog     = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                dialog.Title   = "Favoritos";
                // When message is empty, as it is after the single-page branch, the default
                // feedback text is used.
                dialog.Message = string.IsNullOrEmpty(message) ? UiMessages.FavoritePageFeedback : message;
                dialog.PositiveLabel = UiMessages.FavoritarButton;
                dialog.Show();
            }

            // The page receives the refreshed list every time, even when nothing changed.
            Favorites(resultReplaceCallback);
        }

        #endregion

        #region Páginas Ativas

        /// <summary>
        /// Collects the page models shown by each active view by looking up the view's left and
        /// right page set ids in the reader's pages. Returns an already-completed task, with an
        /// empty list when there are no active views.
        /// </summary>
        private Task<List<IPageModel>> ActivePages() {
            var result  = new List<IPageModel>();
            var viewer  = reader;
            var anyView = viewer?.ActivePages;
            if (anyView == null) { return Task.FromResult(result); }

            foreach (var view in anyView) {
                var leftPageSetId  = view.LeftPageSetId;
                var rightPageSetId = view.RightPageSetId;

                // Views are skipped while no edition is open.
                if (reader?.Edition == null) { continue; }

                var pages = viewer.Pages;
                // Find returns the first page with that PageSetId. Nothing is added for an id with
                // no page, so a view whose right id matches nothing adds only one entry.
                if (pages?.Find(pm => pm.PageSetId == leftPageSetId) is IPageModel temp1) {
                    result.Add(temp1);
                }

                if (pages?.Find(pm => pm.PageSetId == rightPageSetId) is IPageModel temp2) {
                    result.Add(temp2);
                }
            }

            return Task.FromResult(result);
        }

        #endregion

        #region Annotations

        public void Annotations(ICDVCommand command) {
            Annotations(command.CallbackIdentifier);
        }

        /// <summary>
        /// Sends the edition's annotations whose PageSetId matches one of the reader's pages.
        /// Without an edition or pages, the callback gets JSON_EXCEPTION and stays open.
        /// </summary>
        public async void Annotations(string callbackIdentifier) {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;

            if (edition == null || pages == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callbackIdentifier, true);
                return;
            }

            var annotations = await AnnotationsService.Annotations(edition);
            // Keys are strings because the annotations' PageSetId is compared as text: page set 42
            // becomes the key "42".
            var mapPages    = pages
                .GroupBy(arg => arg.PageSetId)
                .Select(arg => arg.FirstOrDefault())
                .ToDictionary(arg => arg.PageSetId.ToString());

            annotations.RemoveAll(obj => !mapPages.ContainsKey(obj.PageSetId));

            Send(annotations, KeyAnnotations, callbackIdentifier);
        }

        #endregion

        #region Highlights

        public void Highlights(ICDVCommand command) {
            Highlights(command.CallbackIdentifier);
        }

        /// <summary>
        /// Highlights are sent without any page filter. The edition and pages check only decides
        /// between an answer and JSON_EXCEPTION.
        /// </summary>
        public async void Highlights(string callbackIdentifier) {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;

            if (edition == null || pages == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callbackIdentifier, true);
                return;
            }

            var hl = await HighlightService.Models(edition);
            Send(hl, KeyHighlight, callbackIdentifier);
        }

        #endregion

        #region Last Search

        /// <summary>
        /// Resends the last search results for the open edition. It needs ReplaceContent to have
        /// been called and an edition to be open, or it answers JSON_EXCEPTION. If the edition has
        /// changed since the last search, the cached results are cleared first. An empty cache with
        /// a stored query reruns that query instead.
        /// </summary>
        public void LastSearches(ICDVCommand command) {
            IEditionModel edition = null;
            if (string.IsNullOrEmpty(resultReplaceCallback) ||
                reader                          == null ||
                (edition = reader.Edition)      == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            // lastEdition is static and starts at 0, so on the first call in a process any nonzero
            // edition id clears the cache.
            if (edition.Id != lastEdition) {
                resultSearches.Clear();
            }

            // lastQuery is a static member of SearchRepository, read without opening a repository.
            var query = SearchRepository.lastQuery;
            if (resultSearches?.Count <= 0 && !string.IsNullOrEmpty(query)) {
                Search(query, command.CallbackIdentifier);
                return;
            }

            Send(resultSearches, KeySearch, command.CallbackIdentifier, false);
        }

        #endregion

        #region Search

        /// <summary>
        /// searchResults is what SearchClean publishes. resultSearches caches the pages found by
        /// the last search, and LastSearches resends it.
        /// </summary>
        private List<SearchResult> searchResults   = new List<SearchResult>();
        private List<IPageModel> resultSearches    = new List<IPageModel>();

        /// <summary>
        /// The query is Arguments[0]. An empty query shows an alert and answers with the current
        /// cached results, keeping the callback open.
        /// </summary>
        public void Search(ICDVCommand command) {
            var query = command.Arguments[0];
            if (string.IsNullOrEmpty(query)) {
                var alert  = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                alert.Title   = "Busca";
                alert.Message = "Preencha o campo de busca para pesquisar algo.";
                alert.Show();

                Send(resultSearches, KeySearch, command.CallbackIdentifier);
            }
            else {
                Search(query, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Each search replaces the previous repository and opens the edition's search database.
        /// When the file cannot be opened, the page is answered with JSON_EXCEPTION and a download alert
        /// is shown. The alert wording depends on connectivity.
        /// </summary>
        public async void Search(string query, string callback) {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;
            if (edition == null || pages == null) { return; }

            // The edition is recorded and the cached results are cleared before the database is
            // opened, so a failed open leaves an empty cache for LastSearches.
            lastEdition = edition.Id;
            resultSearches.Clear();

            // Any repository left from an earlier search is released before a new one is resolved.
            searchRepository?.Dispose();
            searchRepository = Mvx.IoCProvider.Resolve<ISearchRepository>();
            var url = edition.SearchFilePath;
            var bdConnected = await searchRepository.SetDatabaseFile(url);

            if (!bdConnected) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callback, false);
                var message    = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                message.Title  = UiMessages.SearchDownloadTitle;
                message.Message = Mvx.IoCProvider.Resolve<Net.INetworkReachabilty>().HasInternet()
                    ? UiMessages.SearchDownloadMessage
                    : UiMessages.SearchDownloadMessageWithOffline;
                
                message.PositiveLabel = UiMessages.SearchButton;
                message.Show();
                return;
            }

            var results = await searchRepository.Search(query);

            // Results are reduced to one per PageSetId so that ToDictionary accepts them. Only the
            // set of keys is used below.
            var ids = results
                .GroupBy(arg => arg.PageSetId)
                .Select(arg => arg.FirstOrDefault())
                .ToDictionary(arg => arg.PageSetId);

            // Example: hits in page sets 4, 4 and 12 keep this edition's portrait pages of sets 4
            // and 12.
            var temp = pages.FindAll(model => ids.ContainsKey(model.PageSetId)
                                              && model.EditionFK == edition.Id
                                              && model.Orientation == PublicationOrientation.Portrait);

            resultSearches.AddRange(temp);
            // Answered with keepCallback false, which closes the callback.
            Send(resultSearches, KeySearch, callback, false);

            // When there are matches, the full ungrouped results go to listeners through the
            // messenger and the repository is released. With no matches, the repository stays open
            // until the next search, CleanSearches or Dispose.
            if (resultSearches.Count > 0) {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.SearchResult, results));
                searchRepository.Dispose();
                searchRepository = null;
            }
        }

        /// <summary>
        /// Clears the cached page results, answers OK and publishes SearchClean. It then has a
        /// repository clean its search and disposes it, resolving a new repository first if none is
        /// open.
        /// </summary>
        public void CleanSearches(ICDVCommand command) {
            resultSearches?.Clear();
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.SearchClean, searchResults));
            searchRepository = searchRepository ?? Mvx.IoCProvider.Resolve<ISearchRepository>();
            searchRepository?.CleanSearch();
            searchRepository?.Dispose();
            searchRepository = null;
        }

        #endregion

        #region OpenVellaRenWebsite

        /// <summary>
        /// Answers OK first, then opens a fixed external address through the device info service.
        /// </summary>
        public void OpenVellaRenWebsite(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
            deviceInfo.OpenExternalUrl("http://www.bookvendor.example", true);
        }

        #endregion

        #region BackToShelf

        /// <summary>
        /// Answers OK before sending BackToShelf, so the page's callback completes before the
        /// message is sent.
        /// </summary>
        public void BackToShelf(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            IxvelioMessageInteraction.Create(IXVELIOMessageType.BackToShelf, null).Send();
        }

        #endregion

        /// <summary>
        /// Goes to the label of the first portrait page through GoToIndex. If there are no pages or
        /// the label is empty, the answer is JSON_EXCEPTION.
        /// </summary>
        public async void BackToCover(ICDVCommand command) {
            var pages = reader?.Pages;
            if (pages == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            var pubOrientation = PublicationOrientation.Portrait;
            pages = pages.Where(model => model.Orientation == pubOrientation).ToList();
            var firstPageLabel = pages.FirstOrDefault()?.PageLabel;
            if (string.IsNullOrEmpty(firstPageLabel)) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.GoToIndex, firstPageLabel).Send();
        }

        /// <summary>
        /// Arguments[0] is passed unchanged as the GoToIndex target.
        /// </summary>
        public void GoToIndex(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.GoToIndex, command.Arguments[0]).Send();
        }

        /// <summary>
        /// Answers OK at once, then asks for confirmation. The edition is captured before the
        /// dialog opens, so confirming deletes the edition that was open when the command arrived.
        /// </summary>
        public void DeleteEdition(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            var globalInstances = Mvx.IoCProvider.Resolve<IGlobalInstances>();
            var readerViewer = globalInstances.Get<IReaderViewer>();
            var model  = readerViewer?.Edition;
            var dialog = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            dialog.Title  = UiMessages.RemoveEditionTitle;
            dialog.Message = UiMessages.RemoveEditionMessage;
            dialog.NegativeLabel = UiMessages.RemoveEditionMessageButtonCancel;
            dialog.PositiveLabel = UiMessages.RemoveEditionMessageButtonConfirm;
            dialog.Show((view, button) => {
                if (button == AlertButtonResult.Positive) {
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.DeleteEdition, model).Send();
                }
            });
        }

        /// <summary>
        /// Toggles the laser pointer state held by LaserPointerService, then answers OK.
        /// </summary>
        public void LaserPointer(ICDVCommand command) {
            LaserPointerService.ChangeStatus();
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }

        /// <summary>
        /// Answers with the current state in its lowercase string form.
        /// </summary>
        public void CheckLaserPointer(ICDVCommand command) {
            var laserState = LaserPointerService.Status();
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier,
                laserState.ToString().ToLower(), false);
        }

        /// <summary>
        /// Always answers "false".
        /// </summary>
        public void ShowBackToShelfButton(ICDVCommand command) {
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "false", false);
        }

        /// <summary>
        /// Answers OK, then sends a LeftPanel interaction with no payload.
        /// </summary>
        public void OpenSideMenu(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            IxvelioMessageInteraction.Create(IXVELIOMessageType.LeftPanel, null).Send();
        }

        public void CloseSideMenu(ICDVCommand command) {
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);

            IxvelioMessageInteraction.Create(IXVELIOMessageType.LeftPanel, null).Send();
        }

        /// <summary>
        /// Long-lived callbacks registered by the page. Pushes from NewIxvelioMessage, AddFavorite and
        /// LastSearches depend on them. Until the page calls UpdateContent or ReplaceContent, sends
        /// to a null callback are dropped by Send.
        /// </summary>
        string resultUpdateCallback, resultReplaceCallback;

        /// <summary>
        /// keepCallback true keeps the page's callback open, so later inserts can be pushed to it
        /// many times. Calling again replaces the stored id.
        /// </summary>
        public void UpdateContent(ICDVCommand command) {
            resultUpdateCallback = command.CallbackIdentifier;
            ResponseWithStatus(CDVResponseStatus.OK, resultUpdateCallback, true);
        }

        /// <summary>
        /// Works like UpdateContent, but stores the callback used for full-list replacements.
        /// </summary>
        public void ReplaceContent(ICDVCommand command) {
            resultReplaceCallback = command.CallbackIdentifier;
            ResponseWithStatus(CDVResponseStatus.OK, resultReplaceCallback, true);
        }

        public void ShowPage(ICDVCommand command) {
            // The page may pass ids either bare or prefixed, so "PageModel42" and "42" both parse
            // to 42. Anything else, or no argument, is answered with JSON_EXCEPTION.
            if (command.Arguments.Count == 0 || !int.TryParse(command.Arguments[0].Replace("PageModel", ""), out var pageId)) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            ShowPage(pageId, command.CallbackIdentifier);
        }

        /// <summary>
        /// Looks the page up by its Id, not its PageSetId, and opens its page set. In landscape,
        /// the page's Relationship value is opened instead. The side panel is closed before the
        /// OpenPage request [pageSetId, "true"] is published.
        /// </summary>
        public async void ShowPage(int pageId, string callback) {
            var pages = reader?.Pages;
            var item  = pages?.Find(model => model.Id == pageId);
            if (item == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callback, false);
                return;
            }
            var pageSetId = item.PageSetId;

            // O align page == 1 muda no epub o a ordem da página, compensando
            // na visão de leitura.
            if (reader.Orientation == InterfaceOrientation.Landscape) {
                pageSetId = item.Relationship;
            }

            ResponseWithStatus(CDVResponseStatus.OK, callback, false);

            // Fecha o painel lateral (indice)
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.ClosePanel));

            // Envia a notificação para mudar de página.
            var pageRequest = new[] {pageSetId.ToString(), "true"};
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.OpenPage, pageRequest));
        }

        /// <summary>
        /// Parses the argument the same way as ShowPage, but treats the number as a page set id.
        /// </summary>
        public void ShowPageSet(ICDVCommand command) {
            if (command.Arguments.Count == 0 || !int.TryParse(command.Arguments[0].Replace("PageModel", ""), out var pageId)) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            ShowPageSet(pageId, command.CallbackIdentifier);
        }

        /// <summary>
        /// Example: in landscape, page set 5 whose first matching page has Relationship 4 opens 4.
        /// In portrait it opens 5.
        /// </summary>
        public void ShowPageSet(int pageSetId, string callback) {
            var pages = reader?.Pages;
            var item  = pages?.Find(model => model.PageSetId == pageSetId);
            if (item == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callback, false);
                return;
            }

            // O align page == 1 muda no epub o a ordem da página, compensando
            // na visão de leitura.
            if (reader.Orientation == InterfaceOrientation.Landscape) {
                pageSetId = item.Relationship;
            }

            ResponseWithStatus(CDVResponseStatus.OK, callback, false);

            // Fecha o painel lateral (indice)
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.ClosePanel));

            // Envia a notificação para mudar de página.
            var pageRequest = new[] {pageSetId.ToString(), "true"};
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new IxvelioMessageInteraction(IXVELIOMessageType.OpenPage, pageRequest));
        }

        /// <summary>
        /// An empty argument list gets ERROR rather than JSON_EXCEPTION. Otherwise the URL opens
        /// externally and the page gets OK.
        /// </summary>
        public void OpenUrl(ICDVCommand command) {
            if (command.Arguments.Count == 0) {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
                return;
            }

            var url = command.Arguments[0];
            deviceInfo.OpenExternalUrl(url, true);
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }

        public void Download(ICDVCommand command) {
            // Missing arguments are answered with JSON_EXCEPTION. A URL without "http" returns without
            // answering the page at all.
            if (command.Arguments.Count == 0) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                return;
            }

            var url = command.Arguments[0];
            if (!url.Contains("http")) {
                return;
            }

            // Describes a GET download saved to disk.
            var request = Mvx.IoCProvider.Resolve<Net.IDownloadArgs>();
            request.Url = url;
            request.Method = Net.DownloadMethod.GET;
            request.Type = Net.DownloadType.InDisk;
            // The callback runs when the download finishes. A success sends {"localPath":
            // fullPath} and closes the callback, and a failure sends JSON_EXCEPTION.
            request.Callback = result => {
                if (result.ResponseSuccess) {
                    Send(result.FullPath, KeyLocalPath, command.CallbackIdentifier, false);
                }
                else {
                    ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, false);
                }
            };

            // The page is answered from the callback above when the download ends, not here.
            downloadManager.Request(request);
        }

        /// <summary>
        /// Static, so shared by every instance.
        /// </summary>
        private static Int32 lastEdition;
        private SemaphoreSlim semaphore;
        // REPOSITORY
        private ISearchRepository searchRepository = null;

        /// <summary>
        /// Serializes a list and answers the callback with OK. Each page becomes a populated
        /// WrapperPage, one at a time, but only when the list is exactly List&lt;IPageModel&gt; or
        /// List&lt;List&lt;IPageModel&gt;&gt;. Other lists are serialized as they are. A null or
        /// empty jsonKey sends the bare array; otherwise the array is sent as {jsonKey: array}.
        /// Nothing is sent when the list or the callback is null.
        /// </summary>
        private async void Send<T>(List<T> list, string jsonKey, string callbackId, bool keepCallback = true) {
            if (list == null || callbackId == null) {
                return;
            }

            // List<T> is invariant, so these casts succeed only when T is exactly IPageModel or
            // List<IPageModel>. A List<PageModel>, for example, is not wrapped.
            var pageList    = list as List<IPageModel>;
            var listPages   = list as List<List<IPageModel>>;
            object obj      = list;
            if (pageList != null) {
                List<WrapperPage> wrapper = new List<WrapperPage>();
                foreach(var pageModel in pageList){
                    var w = new WrapperPage();
                    await w.Populate(pageModel);
                    wrapper.Add(w);
                }
                obj = wrapper;
            }

            if (listPages != null) {
                var resultList = new List<List<WrapperPage>>();
                foreach (var iterator in listPages) {
                    List<WrapperPage> wrapper = new List<WrapperPage>();
                    foreach(var pageModel in iterator){
                        var w = new WrapperPage();
                        await w.Populate(pageModel);
                        wrapper.Add(w);
                    }
                    resultList.Add(wrapper);
                }
                obj = resultList;
            }

            var sendFeedback = "";
            if (string.IsNullOrEmpty(jsonKey)) {
                sendFeedback = JsonConvert.SerializeObject(obj);
            }
            else {
                sendFeedback = JsonConvert.SerializeObject(new Dictionary<string, object> {{jsonKey, obj}});
            }
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, sendFeedback, keepCallback);

            // Sessão de nova página.
            sessionId = DateTime.Now.GetHashCode();
        }

        /// <summary>
        /// Serializes a single value as {jsonKey: value}. Unlike the list overload, it sends
        /// nothing when the key is null. Download's local path uses this overload because a string
        /// does not bind to List&lt;T&gt;.
        /// </summary>
        private void Send<T>(T obj, string jsonKey, string callbackId, bool keepCallback = true) {
            if ((obj == null) || (jsonKey == null) || (callbackId == null)) {
                return;
            }
            var sendFeedback = JsonConvert.SerializeObject(new Dictionary<string, object> { { jsonKey, obj } });
            ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, sendFeedback, keepCallback);
        }

        private int sessionId = -1;

        public void Initialize() {
        }

        /// <summary>
        /// Callback ids registered by the two handle commands. The annotation service events push
        /// state to them.
        /// </summary>
        public string RichAnnotationChangeCallback { get; private set; }
        public string RichAnnotationEditModelChangeCallback { get; private set; }

        public void RichAnnotations(ICDVCommand command) {
            SendRichAnnotations(command.CallbackIdentifier);
        }

        /// <summary>
        /// A non-numeric or missing id is answered with JSON_EXCEPTION. A known id navigates to its page
        /// set before answering OK.
        /// </summary>
        public async void ShowRichAnnotation(ICDVCommand command) {
            IRichAnnotationModel model = null;
            var id = 0;
            try {
                id = Convert.ToInt32(command.Arguments[0]);
            } catch (Exception) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, true);
                return;
            }

            model = await AnnotationsService.RichAnnotation(id);
            if (model != null) {
                // Opens the annotation's page set as text, with "true" as the second element, the
                // same request shape ShowPage uses.
                var message = new[] {$"{model.PageSetId}", "true"};
                IxvelioMessageInteraction.Create(IXVELIOMessageType.OpenPage, message).Send();
            }
            // The callback is kept open in every answer here.
            ResponseWithStatus(model == null ? CDVResponseStatus.JSON_EXCEPTION : CDVResponseStatus.OK, command.CallbackIdentifier, true);
        }

        /// <summary>
        /// Only switches the service into edit mode. The page gets no answer.
        /// </summary>
        public void AddRichAnnotation(ICDVCommand command) {
            AnnotationsService.RichAnnotationEditMode = true;
        }

        /// <summary>
        /// The parameter is compared with the page Id. Returns false when there
        /// is no edition, no pages or no match, or when the service returns null.
        /// </summary>
        private async Task<bool> AddRichAnnotation(int pageId) {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;
            if (edition == null || pages == null) { return false; }

            var page = pages.Find(page1 => page1.Id == pageId);
            if (page == null) { return false;}

            var result = await AnnotationsService.AddRichAnnotation(page);
            return result != null;
        }

        /// <summary>
        /// With one active page, a rich annotation is added there directly. With several or none,
        /// the pages are sent as a bare array (null key) to the callback, closing it, and false is
        /// returned.
        /// </summary>
        private async Task<bool> RichAnnotationOptions(string callback) {
            var pages      = await ActivePages();
            if (pages.Count == 1) {
                var page = pages.First();
                return await AddRichAnnotation(page.Id);
            }
            Send(pages, null, callback, false);
            return false;
        }

        /// <summary>
        /// Sends only rich annotations with non-empty content, each populated into a
        /// WrapperRichAnnotation, and keeps the callback open.
        /// </summary>
        private async void SendRichAnnotations(string callback)
        {
            var edition = reader?.Edition;
            var pages   = reader?.Pages;
            if (reader == null || pages == null) {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, callback, true);
                return;
            }

            var annotations = await AnnotationsService.RichAnnotations(edition);
            var result      = new List<WrapperRichAnnotation>();
            foreach (var annotation in annotations) {
                if (!string.IsNullOrEmpty(annotation.Content)) {
                    var wrapper = new WrapperRichAnnotation();
                    await wrapper.Populate(annotation);
                    result.Add(wrapper);
                }
            }
            Send(result, KeyRichAnnotations, callback);
        }

        /// <summary>
        /// After removal, the remaining list is sent on the same callback. An id that fails to
        /// convert also reports a Crash system message before the JSON_EXCEPTION.
        /// </summary>
        public async void RemoveRichAnnotation(ICDVCommand command) {
            var id = 0;
            try {
                id = Convert.ToInt32(command.Arguments[0]);
            } catch (Exception ex) {
                IxvelioSystemMessage.Create(SystemMessageType.Crash, ex).Send();
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier, true);
                return;
            }

            await AnnotationsService.RemoveRichAnnotation(id);

            SendRichAnnotations(command.CallbackIdentifier);
        }

        /// <summary>
        /// Pushes "true" or "false" to the registered callback when the service reports a
        /// visibility change. It does nothing until RichAnnotationChangeHandle has registered a
        /// callback.
        /// </summary>
        private void RichAnnotationChange(bool obj) {
            if (string.IsNullOrEmpty(RichAnnotationChangeCallback)) { return; }
            ResponseWithStatusAsString(CDVResponseStatus.OK, RichAnnotationChangeCallback, obj.ToString().ToLower(), true);
        }

        /// <summary>
        /// Flips the service flag and answers OK. The new state reaches the page through
        /// RichAnnotationChange when the service raises its event.
        /// </summary>
        public void RichAnnotationChangeVisibility(ICDVCommand command) {
            var visible = AnnotationsService.RichAnnotationVisible;
            AnnotationsService.RichAnnotationVisible = !visible;
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }

        /// <summary>
        /// Registers the callback and immediately pushes the current state, so the page starts in
        /// sync.
        /// </summary>
        public void RichAnnotationChangeHandle(ICDVCommand command) {
            RichAnnotationChangeCallback = command.CallbackIdentifier;
            var visible = AnnotationsService.RichAnnotationVisible;
            RichAnnotationChange(visible);
        }

        /// <summary>
        /// Uses the same toggle pattern for edit mode. The page learns the new state through
        /// RichAnnotationEditModeChange.
        /// </summary>
        public void RichAnnotationChangeEditMode(ICDVCommand command) {
            var editMode = AnnotationsService.RichAnnotationEditMode;
            AnnotationsService.RichAnnotationEditMode = !editMode;
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
        }

        public void RichAnnotationEditModeChangeHandle(ICDVCommand command) {
            RichAnnotationEditModelChangeCallback = command.CallbackIdentifier;
            var editMode = AnnotationsService.RichAnnotationEditMode;
            RichAnnotationEditModeChange(editMode);
        }

        private void RichAnnotationEditModeChange(bool obj) {
            if (string.IsNullOrEmpty(RichAnnotationEditModelChangeCallback)) { return; }
            ResponseWithStatusAsString(CDVResponseStatus.OK, RichAnnotationEditModelChangeCallback, obj.ToString().ToLower(), true);
        }

        /// <summary>
        /// Shows a page choice through a ChoicePage system message and waits for its
        /// SelectionResult to complete. Pages in selectedPages start out selected.
        /// </summary>
        private async Task<List<IPageModel>> ChoicePages(ChoiceType choiceType, List<IPageModel> pages,
            List<IPageModel> selectedPages = null) {
            var pageChoice = Mvx.IoCProvider.Resolve<IReaderPageChoice>();
            pageChoice.ChoiceType = choiceType;
            if (selectedPages != null) {
                pageChoice.InitSelection.AddRange(selectedPages);
            }

            pageChoice.Options.AddRange(pages);
            IxvelioSystemMessage.Create(SystemMessageType.ChoicePage, pageChoice).Send();
            return await pageChoice.SelectionResult;
        }

        /// <summary>
        /// Registers the callback for active-page pushes and sends the current set at once. Later
        /// PageActive interactions send it again.
        /// </summary>
        public void PageActive(ICDVCommand command) {
            SendPagesIdentifier = command.CallbackIdentifier;
            SyncActivePages();
        }

        /// <summary>
        /// Sends under "sessionInfo" with the callback kept open. Does nothing before PageActive
        /// has registered an id.
        /// </summary>
        private async void SyncActivePages() {
            if (string.IsNullOrEmpty(SendPagesIdentifier)) { return; }
            Send(await ActivePages(), KeyPageActive, SendPagesIdentifier);
        }
    }
}
