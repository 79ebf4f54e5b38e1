using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Components.Pdf
{
    /// <summary>
    /// Shared half of a PDF view: shows one page of a document (through an ICorePdfService) as an
    /// image stretched over the view, renders a zoomed area again at its own resolution, selects the
    /// words under a touch, turns the selection into a highlight and draws the stored highlights
    /// over the page. The platform half shows the selection options, copies the text and opens the
    /// editors.
    /// </summary>
    public abstract class CorePdfMaker : ICorePdfMaker
    {
        /// <summary>Colour of the selection overlay.</summary>
        private const string SelectionColor = "#663399FF";

        /// <summary>Highlights are drawn in their own colour over the page, seen through.</summary>
        private const float HighlightAlpha = 0.35f;

        private readonly ICorePDF pdfView;
        private readonly Dictionary<int, ICoreImageView> highlightViews = new Dictionary<int, ICoreImageView>();
        private readonly Dictionary<int, IHighlightPdfModel> highlights = new Dictionary<int, IHighlightPdfModel>();
        private ICoreImageView pageImage;
        private ICoreImageView areaImage;
        private ICoreImageView selectionImage;
        private ICoreSize pageSize;
        private IRDPMessageModel modelMessages;
        private bool ownsService;
        private bool disposed;

        /// <summary>The service of the open document, or null.</summary>
        protected ICorePdfService ActiveService { get; private set; }

        /// <summary>The words selected on the page, or null.</summary>
        protected ICorePdfSel Selection { get; private set; }

        /// <summary>The page of the document this view shows.</summary>
        protected int currentPage;

        public Func<IAnnotationModel, Task<IAnnotationModel>> NewAnnotation { get; set; }

        public Func<IHighlightPdfModel, Task<IHighlightPdfModel>> NewHighlight { get; set; }

        protected CorePdfMaker(ICorePDF pdfView)
        {
            this.pdfView = pdfView;
        }

        #region Document

        /// <summary>
        /// Opens the document at uri with a service of its own and shows its first page.
        /// </summary>
        public async Task Load(string uri)
        {
            var service = Mvx.IoCProvider.Resolve<ICorePdfService>();
            if (!await service.Load(uri))
            {
                service.Dispose();
                LoadFail();
                return;
            }

            ReleaseService();
            ActiveService = service;
            ownsService = true;
            currentPage = 0;
            await RenderPage();
        }

        /// <summary>
        /// Shows a page of a document another part opened; the service stays theirs.
        /// </summary>
        public async Task Load(ICorePdfService service, int page)
        {
            ReleaseService();
            ActiveService = service;
            ownsService = false;
            currentPage = page;
            if (service == null || !await service.Initialized())
            {
                LoadFail();
                return;
            }

            await RenderPage();
        }

        public void LoadFail()
        {
            pageImage?.LoadFail();
        }

        public void Unload()
        {
            RemoveSelection();
            RemoveHighlights();
            SafeDispose(areaImage);
            areaImage = null;
            pageImage?.Unload();
            ReleaseService();
        }

        /// <summary>
        /// The page size in PDF units (zero without a document).
        /// </summary>
        public async Task<ICoreSize> Size()
        {
            if (pageSize == null && ActiveService != null)
                pageSize = await ActiveService.PageSize(currentPage);

            return pageSize ?? CoreSize.Zero();
        }

        private async Task RenderPage()
        {
            var size = await Size();
            var scale = ScaleX();
            if (size.Width <= 0 || size.Height <= 0 || scale <= 0)
            {
                LoadFail();
                return;
            }

            var bitmap = await ActiveService.RenderPage(CoreRect.Make(0, 0, size.Width, size.Height), scale, currentPage);
            if (disposed)
            {
                bitmap?.Dispose();
                return;
            }

            if (bitmap == null)
            {
                LoadFail();
                return;
            }

            if (pageImage == null)
                pageImage = AddImage(pdfView.FullRect());
            pageImage.Load(bitmap);
        }

        /// <summary>
        /// Renders the focused area (in view coordinates) again at the resolution it is seen at, over
        /// the page; a focus on the whole view drops that area.
        /// </summary>
        public async void RenderArea(ICoreRect focusRect)
        {
            var full = pdfView.FullRect();
            if (ActiveService == null || focusRect == null || focusRect.Width <= 0 || focusRect.Height <= 0 ||
                (focusRect.Width >= full.Width && focusRect.Height >= full.Height))
            {
                SafeDispose(areaImage);
                areaImage = null;
                return;
            }

            var scaleX = ScaleX();
            var scaleY = ScaleY();
            if (scaleX <= 0 || scaleY <= 0)
                return;

            // The area fills the screen once zoomed, so it is rendered at the screen's width.
            var screen = Mvx.IoCProvider.Resolve<IDeviceInfo>().GetScreenSize();
            var zoom = Math.Max(1f, Math.Min(4f, screen.Width / (float)focusRect.Width));
            var area = CoreRect.Make((int)(focusRect.X / scaleX), (int)(focusRect.Y / scaleY), (int)Math.Ceiling(focusRect.Width / scaleX), (int)Math.Ceiling(focusRect.Height / scaleY));
            var bitmap = await ActiveService.RenderPage(area, scaleX * zoom, currentPage);
            if (bitmap == null || disposed)
            {
                bitmap?.Dispose();
                return;
            }

            if (areaImage == null)
                areaImage = AddImage(focusRect);
            areaImage.Rect = CoreRect.Copy(focusRect);
            areaImage.Load(bitmap);
            areaImage.BringToFront();
        }

        #endregion

        #region Selection

        /// <summary>
        /// A new selection is taken while a page is shown.
        /// </summary>
        public bool AcceptNewSelection()
        {
            return !disposed && ActiveService != null && pageSize != null && pageSize.Width > 0;
        }

        /// <summary>
        /// Selects the word under the point (view coordinates), shows it and offers the selection
        /// options next to it.
        /// </summary>
        public async void InitSelection(ICorePoint point)
        {
            if (point == null || !AcceptNewSelection())
                return;

            var start = ToPage(point);
            var selection = await ActiveService.Select(start, CorePoint.Copy(start), currentPage);
            RemoveSelection();
            if (selection == null || selection.StartIndex < 0 || selection.EndIndex < 0 || disposed)
            {
                selection?.Dispose();
                return;
            }

            Selection = selection;
            var bitmap = await ActiveService.RenderSelection(selection, SelectionColor, currentPage, ScaleX());
            if (bitmap == null || disposed || Selection != selection)
            {
                bitmap?.Dispose();
                return;
            }

            selectionImage = AddImage(pdfView.FullRect());
            selectionImage.Load(bitmap);

            var area = await ActiveService.SelectionArea(selection, currentPage);
            if (Selection != selection)
                return;

            ShowSelectionOptions(selectionImage, area == null ? null : ToView(area));
        }

        /// <summary>
        /// Shows what can be done with the selection (copy, highlight, note) next to it.
        /// </summary>
        protected abstract void ShowSelectionOptions(ICoreView target, ICoreRect targetRect = null);

        /// <summary>
        /// Copies the selected text (the platform has the clipboard).
        /// </summary>
        protected virtual void CopyText()
        {
        }

        protected void RemoveSelection()
        {
            var selection = Selection;
            Selection = null;
            SafeDispose(selectionImage);
            selectionImage = null;
            SafeDispose(selection);
        }

        #endregion

        #region Highlights

        /// <summary>
        /// Turns the selection into a highlight of the page: stored with its positions, text and the
        /// first colour, linked to the page by NewHighlight, and drawn. Null without a selection.
        /// </summary>
        protected async Task<IHighlightPdfModel> AddHighlight()
        {
            var selection = Selection;
            var service = ActiveService;
            if (selection == null || service == null)
                return null;

            var highlightService = Mvx.IoCProvider.Resolve<IHighlightService>();
            var startPoint = selection.StartPosition ?? CorePoint.Zero();
            var endPoint = selection.EndPosition ?? startPoint;
            var model = await highlightService.Create(HighlightPosition.Make(startPoint, selection.StartIndex), HighlightPosition.Make(endPoint, selection.EndIndex));
            if (model == null)
            {
                RemoveSelection();
                return null;
            }

            model.Color = highlightService.ColorOptions.FirstOrDefault();
            model.ReferenceContent = await service.TextSelected(selection, currentPage);
            if (NewHighlight != null)
                model = await NewHighlight(model) ?? model;
            else
                await highlightService.RegisterUpdate(model);

            RemoveSelection();
            await Load(model);
            return model;
        }

        public async Task<bool> Load(IHighlightPdfModel model)
        {
            if (model == null || ActiveService == null || disposed)
                return false;

            if (model.Deleted)
            {
                RemoveHighlight(model.Id);
                return false;
            }

            var start = HighlightPosition.Make(model.StartPosition);
            var end = HighlightPosition.Make(model.EndPosition);
            if (start == null || end == null || start.CharIndex < 0 || end.CharIndex < 0)
                return false;

            var selection = Mvx.IoCProvider.Resolve<ICorePdfSel>();
            selection.StartIndex = Math.Min(start.CharIndex, end.CharIndex);
            selection.EndIndex = Math.Max(start.CharIndex, end.CharIndex);
            selection.StartPosition = HighlightPosition.Convert(start);
            selection.EndPosition = HighlightPosition.Convert(end);
            var bitmap = await ActiveService.RenderSelection(selection, model.Color ?? SelectionColor, currentPage, ScaleX());
            selection.Dispose();
            if (bitmap == null || disposed)
            {
                bitmap?.Dispose();
                return false;
            }

            RemoveHighlight(model.Id);
            var view = AddImage(pdfView.FullRect());
            view.Alpha = HighlightAlpha;
            view.Load(bitmap);
            highlightViews[model.Id] = view;
            highlights[model.Id] = model;
            ListenModels();
            return true;
        }

        public async Task<bool> Load(List<IHighlightPdfModel> models)
        {
            var loaded = models != null;
            foreach (var model in models ?? new List<IHighlightPdfModel>())
                loaded &= await Load(model);

            return loaded;
        }

        public virtual void Edit(IHighlightPdfModel model)
        {
        }

        /// <summary>
        /// Pin notes of a page are drawn by the pin-notes layer, not over the PDF.
        /// </summary>
        public Task<bool> Load(IAnnotationModel model)
        {
            return Task.FromResult(false);
        }

        public virtual void Edit(IAnnotationModel model)
        {
        }

        /// <summary>
        /// A shown highlight that is deleted disappears; one that is changed is drawn again.
        /// </summary>
        private void ListenModels()
        {
            if (modelMessages != null)
                return;

            modelMessages = Mvx.IoCProvider.Resolve<IRDPMessageModel>();
            modelMessages.NewMessage += message =>
            {
                if (message is IRDPMessageModel modelMessage && modelMessage.Model is IHighlightPdfModel model &&
                    highlights.ContainsKey(model.Id) &&
                    (modelMessage.Type == MessageModelType.Updated || modelMessage.Type == MessageModelType.Removed))
                {
                    if (model.Deleted || modelMessage.Type == MessageModelType.Removed)
                        RemoveHighlight(model.Id);
                    else if (model.Color != highlights[model.Id].Color || !ReferenceEquals(model, highlights[model.Id]))
                        _ = Load(model);
                }
            };
            modelMessages.Subscribe();
        }

        private void RemoveHighlight(int id)
        {
            if (highlightViews.TryGetValue(id, out var view))
                SafeDispose(view);
            highlightViews.Remove(id);
            highlights.Remove(id);
        }

        private void RemoveHighlights()
        {
            foreach (var id in highlightViews.Keys.ToList())
                RemoveHighlight(id);
        }

        #endregion

        #region Helpers

        private float ScaleX()
        {
            var rect = pdfView.Rect;
            return pageSize == null || pageSize.Width <= 0 || rect == null ? 0 : rect.Width / (float)pageSize.Width;
        }

        private float ScaleY()
        {
            var rect = pdfView.Rect;
            return pageSize == null || pageSize.Height <= 0 || rect == null ? 0 : rect.Height / (float)pageSize.Height;
        }

        /// <summary>A point of the view (absolute or in percent of it) in PDF units of the page.</summary>
        private ICorePoint ToPage(ICorePoint point)
        {
            var rect = pdfView.Rect;
            float x = point.X, y = point.Y;
            if (point.Percentage)
            {
                x = x * rect.Width / 100f;
                y = y * rect.Height / 100f;
            }

            return CorePoint.MakePoint((int)(x / ScaleX()), (int)(y / ScaleY()));
        }

        /// <summary>A rectangle in PDF units of the page in view coordinates.</summary>
        private ICoreRect ToView(ICoreRect rect)
        {
            var scaleX = ScaleX();
            var scaleY = ScaleY();
            return CoreRect.Make((int)(rect.X * scaleX), (int)(rect.Y * scaleY), (int)Math.Ceiling(rect.Width * scaleX), (int)Math.Ceiling(rect.Height * scaleY));
        }

        private ICoreImageView AddImage(ICoreRect rect)
        {
            var image = Mvx.IoCProvider.Resolve<ICoreImageView>();
            image.AdjustSize = false;
            image.UserInteraction = false;
            pdfView.AddSubView(image);
            image.Rect = rect;
            return image;
        }

        private void ReleaseService()
        {
            var service = ActiveService;
            ActiveService = null;
            pageSize = null;
            if (ownsService)
                SafeDispose(service);
            ownsService = false;
        }

        /// <summary>
        /// Disposes a view or native object of this maker, removing views from the PDF view first;
        /// a failure is reported, never thrown.
        /// </summary>
        public void SafeDispose(IDisposable instance)
        {
            if (instance == null)
                return;

            try
            {
                (instance as ICoreView)?.RemoveFromSuperView();
                instance.Dispose();
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed || !disposing)
                return;

            Unload();
            disposed = true;
            modelMessages?.UnSubscribe();
            modelMessages = null;
            SafeDispose(pageImage);
            pageImage = null;
        }

        #endregion
    }
}
