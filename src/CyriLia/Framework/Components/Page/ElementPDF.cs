/*
 * Displays a PDF inside a page element and draws search hits and saved highlights over it.
 * CreateViews builds a master container that holds the PDF view. It also wires a long-press action
 * to start text selection and hooks the PDF view's highlight and annotation events. Loading
 * renders either a rich-pack PDF from its URL or a named asset, downloading the asset first if
 * needed. It then subscribes to messenger messages, draws search hits for the current page and
 * loads that page's stored highlights. Search hits become child views of the master container,
 * scaled from PDF coordinates to the element's size, and are kept in a list so they can be
 * disposed when results change or the element is disposed.
 */
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Assets;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Model.Search;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository.Search;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Components.Page
{
    /// <summary>
    /// Define um controle no qual é exibido um pdf
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementPDF))]
    public class ElementPDF : ElementBase, IElementPDF
    {
        /// <summary>
        /// Overlay views for the current search hits; each one is also a subview of masterView, and
        /// the list is cleared only after its views are disposed.
        /// </summary>
        private List<ICoreView> searchAreas;
        private ICoreView masterView;
        private ICorePDF pdf;
        /// <summary>
        /// Resolved again on every access, so it always reflects the reader the global instances
        /// hold at that moment.
        /// </summary>
        private IReaderViewer reader => Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>();
        private IElementAction selection;
        private ISearchRepository searchRepository;
        /// <summary>
        /// Non-null only while subscribed; the subscribe and unsubscribe methods check it to avoid
        /// registering twice or releasing twice.
        /// </summary>
        private MvxSubscriptionToken msgToken;
        /// <summary>
        /// Set by Dispose; LoadHighlights checks it because its service call can finish after the
        /// element has been disposed.
        /// </summary>
        private bool disposed;

        public override void CreateViews()
        {
            base.CreateViews();
            // The list must exist before any load or messenger callback reaches UpdateView or
            // LimparSelecao.
            searchAreas = new List<ICoreView>();

            masterView = CreateView<ICoreView>(true);
            masterView.Name = "ElementPDf|MasterView";
            pdf = CreateView<ICorePDF>(true);
            pdf.Name = "ElementPDf|Pdf";

            // SetupSelection returns early when this action is null, so the element still works
            // without long-press selection.
            selection = CreateAction(ActionType.LongPress, "Anotações");

            masterView.AddSubView(pdf);
            pdf.Rect = pdf.FullRect();
            SetupSelection();
            RegisterHandler();
        }
		
        private void SetupSelection()
        {
            if (selection == null)
                return;
            
            selection.ActionTouchListen += StartSelection;
            selection.ReceiveListen += ReceiveAction;
        }

        private void RegisterHandler()
        {
            pdf.NewHighlight += HandlerNewHighlight;
            pdf.NewAnnotation += HandlerNewAnnotation;
        }

        /// <summary>
        /// The PDF view decides whether the long press is taken as a new selection, and its answer
        /// is passed back to the action.
        /// </summary>
        private bool ReceiveAction(IElementAction action)
        {
            return pdf.AcceptNewSelection();
        }

        /// <summary>
        /// The long-press touch point becomes the starting point of the selection in the PDF view.
        /// </summary>
        private void StartSelection(IElementAction action, ICorePoint location)
        {
            pdf.InitSelection(location);
        }

        /// <summary>
        /// Runs at most once, and only for managed disposal; unsubscribing first means no further
        /// search messages reach the element while its overlays are being disposed.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposed || !disposing)
                return;

            UnsubscribeMessengerEvents();
            disposed = true;
            RemoveAllSearchArea();
            selection?.Dispose();
            selection = null;
        }

        /// <summary>
        /// SearchHits messages carry a result list that is filtered down to this page, and
        /// ClearSelection messages remove the current overlays.
        /// </summary>
        private void SubscribeMessengerEvents()
        {
            if (msgToken != null)
                return;

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            msgToken = messenger.Subscribe<IxvelioMessageInteraction>(message =>
            {
                if (message.Type == IXVELIOMessageType.SearchHits)
                {
                    // The payload is cast directly, so a SearchHits message must carry a
                    // List<ISearchResult>.
                    var result = (List<ISearchResult>)message.Data;
                    UpdateSearchResult(result);
                }
                else if (message.Type == IXVELIOMessageType.ClearSelection)
                    LimparSelecao();
            });
        }

        private void LimparSelecao()
        {
            CleanSearchAreas(searchAreas);
            searchAreas.Clear();
        }

        private void UnsubscribeMessengerEvents()
        {
            if (msgToken == null)
                return;

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token is unsubscribed and disposed, then cleared so that a later subscribe can
            // register again.
            messenger.Unsubscribe<IxvelioMessageInteraction>(msgToken);
            msgToken.Dispose();
            msgToken = null;
        }

        internal override Task InternalLoadContent()
        {
            // Load is started without being awaited, so the returned task completes before the
            // PDF, search hits or highlights have loaded.
            Load();
            return Task.FromResult(0);
        }

        /// <summary>
        /// The PDF is rendered first because UpdateView reads the PDF's size to scale hit boxes. If
        /// ElementInfo matches neither type, nothing is rendered, but the subscription, search and
        /// highlight steps still run.
        /// </summary>
        private async void Load()
        {
            if (ElementInfo is Manager.RichPacks.SubElements.PDF info)
                await Render(info);
            else if (ElementInfo is PdfAsset asset)
                await Render(asset);

            SubscribeMessengerEvents();
            await UpdateSearchResult();
            await LoadHighlights(PageRender?.Model);
        }

        /// <summary>
        /// Only the part of the URL before the first '#' is loaded; for example, "doc.pdf#page=3"
        /// loads "doc.pdf". The view takes the element's size, placed at the origin.
        /// </summary>
        private async Task Render(Manager.RichPacks.SubElements.PDF element)
        {
            pdf.Rect = CoreRect.Make(0, 0, element.Rect.Width, element.Rect.Height);
            string[] urlPdf = element.Url.Split('#');
            await pdf.Load(urlPdf[0]);
        }

        /// <summary>
        /// Returns without rendering if no asset has the given name or if its download fails. After
        /// that it asks the asset service to process the asset into a PDF service and loads the
        /// element's page from it.
        /// </summary>
        private async Task Render(PdfAsset element)
        {
            var assetService = Mvx.IoCProvider.Resolve<IAssetsService>();
            var asset = await assetService.AssetByName(element?.Asset);
            if (asset == null)
                return;

            if (!await assetService.Initialized(asset))
            {
                await ShowDownloadProgress(asset?.Token());
                if (!await assetService.Load(asset, true, true))
                    return;
                await RemoveDownloadProgress();
            }

            var info = element.Rect;
            var arguments = Mvx.IoCProvider.Resolve<IAssetArguments>();
            arguments.Name = element.Asset;
            pdf.Rect = CoreRect.Make(0, 0, info.Width, info.Height);
            var svc = await assetService.ProcessAsset<ICorePdfService>(arguments);
            // When processing yields no service, the PDF view is left unloaded.
            if(svc != null)
                await pdf.Load(svc, element.Page);
        }
        
        public override void Focus(ICoreRect focusRect)
        {
            base.Focus(focusRect);
            // After the base focus handling, the PDF view re-renders only the focused area.
            pdf.RenderArea(focusRect);
        }

        /// <summary>
        /// The page shows the master container rather than the PDF view itself, so the hit overlays
        /// added to it appear together with the PDF.
        /// </summary>
        public override ICoreView View => masterView;

        private void RemoveAllSearchArea()
        {
            searchAreas.ForEach(view => view.Dispose());
            searchAreas.Clear();
        }

        /// <summary>
        /// Reuses the list-based path with a single-item list, and does nothing when the database
        /// has no result for this page.
        /// </summary>
        private async Task UpdateSearchResult()
        {
            var searchResult = await RequestSearchResult();
            if (searchResult == null)
                return;

            UpdateSearchResult(new List<ISearchResult> { searchResult });
        }

        /// <summary>
        /// A result matches when its PageSetId equals the page's, or, for a landscape page, when it
        /// equals the page's Relationship. Only the first matching result is drawn.
        /// </summary>
        private void UpdateSearchResult(List<ISearchResult> lstSearchResults)
        {
            if (PageRender?.Model == null)
                return;

            var pageModel = PageRender.Model;
            
            var pageResult = lstSearchResults.Find(searchResult =>
                searchResult.PageSetId == pageModel.PageSetId ||
                pageModel.Orientation == PublicationOrientation.Landscape && pageModel.Relationship == searchResult.PageSetId);
            if (pageResult != null)
                UpdateView(pageResult);
        }

        /// <summary>
        /// Old overlays are disposed before new ones are drawn. Word boxes are in PDF coordinates
        /// and are scaled on each axis by element size over PDF size. For example, an element 600
        /// wide showing a PDF 1200 wide gives escalW 0.5, so a word at X 400 is drawn at X 200.
        /// </summary>
        private async void UpdateView(ISearchResult result)
        {
            CleanSearchAreas(searchAreas);
            searchAreas.Clear();

            var rect = ElementInfo.Rect;
            var size = await pdf.Size();
            float escalW = rect.Width / (float)size.Width;
            float escalH = rect.Height / (float)size.Height;

            foreach (var word in result.Words)
            {
                var view = Mvx.IoCProvider.Resolve<ICoreView>();
                view.Name = "PdfHit" + word.X + word.Y;
                view.SetBackgroundColor("#4CFFFF2C");
                // The int casts truncate scaled values, so each box can shift by up to one unit.
                view.Rect = CoreRect.Make((int)(word.X * escalW), (int)(word.Y * escalH), (int)(word.W * escalW), (int)(word.H * escalH));
                searchAreas.Add(view);
                masterView.AddSubView(view);
            }
        }

        /// <summary>
        /// Opens the edition's search file through a fresh repository, queries it by this page's
        /// PageSetId and disposes the repository before returning. Returns null when there is no
        /// edition or page model, or when the result is not a SearchResult.
        /// </summary>
        private async Task<SearchResult> RequestSearchResult()
        {
            var edition = reader?.Edition;
            if (edition == null || PageRender?.Model == null)
                return null;

            var searchFile = edition.SearchFilePath;
            var pageModel = PageRender.Model;

            searchRepository = Mvx.IoCProvider.Resolve<ISearchRepository>();
            await searchRepository.SetDatabaseFile(searchFile);
            var result = await searchRepository.SearchFromPage(pageModel.PageSetId);
            searchRepository.Dispose();

            return result as SearchResult;
        }

        /// <summary>
        /// Only disposes the views; each caller clears the list afterwards.
        /// </summary>
        private void CleanSearchAreas(List<ICoreView> oldList)
        {
            oldList.ForEach(view => view.Dispose());
        }

        #region HandlerNewAnnotation

        private Task<IAnnotationModel> HandlerNewAnnotation(IAnnotationModel model)
        {
            return null;
        }

        private async Task LoadAnnotations(IPageModel page)
        {
            var service = Mvx.IoCProvider.Resolve<IAnnotationService>();
            var list = await service.Annotations(page);
            foreach (var annotation in list)
                await pdf?.Load(annotation);
        }

        #endregion

        #region HandlerNewHighlight

        /// <summary>
        /// Links a new highlight to the current page through the highlight service; with no page
        /// model, the highlight is returned unlinked.
        /// </summary>
        private async Task<IHighlightPdfModel> HandlerNewHighlight(IHighlightPdfModel model)
        {
            var page = PageRender?.Model;
            if (page == null)
                return model;

            model = await Mvx.IoCProvider.Resolve<IHighlightService>().LinkTo(model, page).ConfigureAwait(false);
            return model;
        }

        /// <summary>
        /// The disposed and pdf checks come after the service await because the element may be torn
        /// down while the highlights are being fetched.
        /// </summary>
        private async Task LoadHighlights(IPageModel page)
        {
            if (page == null)
                return;

            var highlights = await Mvx.IoCProvider.Resolve<IHighlightService>().Models(page);
            if (pdf == null || highlights == null || disposed)
                return;

            await pdf.Load(highlights);
        }

        #endregion
    }

    /// <summary>
    /// Registers the same PDF behaviour under the IElementPdfAsset interface.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementPdfAsset))]
    public class ElementPdfAsset : ElementPDF, IElementPdfAsset
    {

    }
}
