/*
 * Renders one page model into a native view tree. StartRender(IPageModel) checks access, settles
 * the download status, loads the rich pack and picks the page layout by config id or orientation.
 * It then builds elements recursively from that layout's subs into a fresh render container inside
 * MasterContainer. A one-slot semaphore keeps a full render and RemoveAllElements from
 * interleaving, and rich pack downloads are paused while it is held. While content is blocked or
 * missing, a status overlay is shown; when the service raises PagesDownloaded for the same page,
 * StartRender runs again. Dynamic pages opened by events are tracked in Dynamics and disposed
 * either directly or when their animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Page.Layers;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC]
    public class PageRenderView : IPageRenderView
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PageRenderView));
        private readonly IRichPackService richPackService;
        private readonly IDeviceInfo deviceInfo;
        private readonly IPageUtilities pageUtilities;
        private readonly IContentAccessService contentAccess;
        /// <summary>
        /// Overlay currently shown for the blocked or downloading state. RemovePageStatus detaches
        /// it, and the ShowStatus methods replace it.
        /// </summary>
        private IPageViewStatus pageStatus = null;
        private ICoreRect pageRect = default(ICoreRect);
        private PublicationOrientation orientation;
        /// <summary>
        /// Count of one: it is held across StartRender(IPageModel) and RemoveAllElements, so a
        /// teardown waits for a running render to finish.
        /// </summary>
        private SemaphoreSlim processing;
        /// <summary>
        /// Stamp written by ShowStatusDownload. After its awaited Setup, it shows the overlay only
        /// if no later call has overwritten the stamp.
        /// </summary>
        private int pageToken = 0;

        public ICoreView MasterContainer 
        { 
            get; 
            private set;
        }

        public IPageLayerManager LayerManager 
        { 
            get; 
            private set;
        }

        public bool LayerManagerDisabled 
        {
            get;
            set;
        }
        
         /// <summary>
        /// Página principal
        /// </summary>
        public IPageRenderView RootPage
        {
            get;
            set;
        }

        /// <summary>
        /// Páginas abertas como resultado de algum evento
        /// </summary>
        public List<IPageRenderView> Dynamics
        {
            get;
            set;
        }

        /// <summary>
        /// Container de todos componentes da página
        /// </summary>
        public IElementBase RenderContainer
        {
            get;
            set;
        }

        /// <summary>
        /// Todos componentes da página
        /// </summary>
        public List<IElementBase> Elements 
        { 
            get;
            set;
        }

        /// <summary>
        /// Setting the rect derives RenderArea with the same size at the origin. For example, (100,
        /// 50, 768, 1024) gives (0, 0, 768, 1024), and the container is resized to match.
        /// </summary>
        public virtual ICoreRect PageRect
        {
            get { return pageRect; }
            set 
            { 
                pageRect = value;
                RenderArea = CoreRect.Make(0, 0, pageRect.Width, pageRect.Height);
                UpdateRenderContainerSize(RenderArea );
            }
        }

        public ICoreRect RenderArea
        {
            get;
            set;
        }

        /// <summary>
        /// Evento disparado depois de finalizar o processo de renderização
        /// </summary>
        public event PageRender PageRenderCompleted;




        /// <summary>
        /// Orientação da página, se esse valor for igual a 
        /// PublicationOrientation.Default retorna a orientação
        /// definida pelo modelo
        /// </summary>
        public PublicationOrientation CustomOrientation
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved in order: CustomOrientation unless Undefined, then the root page's value for a
        /// page whose RootPage is another page, then the Model's, then the stored field. The setter
        /// writes only that last fallback.
        /// </summary>
        public PublicationOrientation Orientation
        {
            get 
            {
                if (CustomOrientation != PublicationOrientation.Undefined)
                {
                    return CustomOrientation;
                }
                if (RootPage != null && RootPage != this)
                {
                    return RootPage.Orientation;
                }
                if (Model != null)
                {
                    return Model.Orientation;
                }
                return orientation;
            }
            set { orientation = value; }
        }

        /// <summary>
        /// Acesso ao rich pack baixado
        /// </summary>
        public IRichPack RichPack
        {
            get;
            private set;
        }

        public virtual IPageModel Model
        {
            get;
            set;
        }

        public bool RenderCompleted
        {
            get;
            private set;
        }

        public bool HasFocus 
        { 
            get;
            private set;
        }

        private bool Disposed
        {
            get;
            set;
        }

        private bool Initialize
        {
            get;
            set;
        }

        public bool RenderInitialized
        {
            get;
            set;
        }
        
        public string CustomPageConfigId { get; set; }
        public string CustomPageId { get; set; }

        /// <summary>
        /// A page starts as its own root with Undefined custom orientation, and it listens for
        /// PagesDownloaded from construction onward.
        /// </summary>
        public PageRenderView(ICoreView masterContainer, IRichPackService richPackService, IDeviceInfo deviceInfo, IPageUtilities pageUtilities, IContentAccessService contentAccess)
        {
            MasterContainer = masterContainer;
            MasterContainer.Name = nameof(PageRenderView) + "|" + nameof(MasterContainer);

            RootPage = this;
            CustomOrientation = PublicationOrientation.Undefined;

            Dynamics = new List<IPageRenderView>();
            Elements = new List<IElementBase>();

            processing = new SemaphoreSlim(1);

            this.richPackService = richPackService;
            this.pageUtilities = pageUtilities;
            this.contentAccess = contentAccess;
            this.deviceInfo = deviceInfo;

            SetupDelegates();
        }

        /// <summary>
        /// The Disposed flag makes repeat calls return at once. It is set before the awaited
        /// teardown, so render steps that check it stop adding elements.
        /// </summary>
        public async void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;

            // The subclass hook runs first. RemoveAllElements then waits on the semaphore until
            // any render in progress releases it.
            Dispose(true);
            await RemoveAllElements(true);
            RemoveDelegates();

            LayerManager?.Dispose();
            LayerManager = null;

            MasterContainer?.Dispose();
            MasterContainer = null;

            Dynamics?.Clear();
            Dynamics = null;

            Elements?.Clear();
            Elements = null;

            pageStatus?.Dispose();
            pageStatus = null;

            RootPage = null;

            RichPack = null;
            Model = null;
        }

        public virtual void Dispose(bool disposing)
        { }

        #region Page Set

		/// <summary>
		/// Taken from the first page-reference element when one exists. With none, it is the
		/// Model's PageSetId, or 0 when there is no model.
		/// </summary>
		public int LeftPageSetId
		{
			get
			{
	            var pageReferences = Elements.Select(el => el as ElementPageReference).Where(el => el != null).ToList();

				int num = 0;
	            if(pageReferences.Count == 0)
	            {
	                if(Model != null)
	                {
	                    num = Model.PageSetId;
	                }
	            }
	            else
	            {
	                num = ((PageReference)pageReferences[0].ElementInfo).PageSetId;
	            }
				return num;
			}
		}

		/// <summary>
		/// Non-zero only when exactly two page-reference elements exist. It reads the second one,
		/// so a single reference gives 0.
		/// </summary>
		public int RightPageSetId
		{
			get
			{
				int num = 0;

	            var pageReferences = Elements.Select(el => el as ElementPageReference).Where(el => el != null).ToList();

	            if (pageReferences.Count == 2)
	            {
	                num = ((PageReference)pageReferences[1].ElementInfo).PageSetId;
	            }

				return num;
			}
		}

        #endregion

        void SetupDelegates()
        {
            richPackService.PagesDownloaded += RichPackServiceOnPagesDownloaded;
        }

        void RemoveDelegates()
        {
            richPackService.PagesDownloaded -= RichPackServiceOnPagesDownloaded;
            richPackService.PagesDownloaded -= RichPackServiceOnPagesDownloaded;
        }

        /// <summary>
        /// Resumes a render that was started (Initialize) but not finished, and only for the
        /// downloaded page whose Id matches the current Model.
        /// </summary>
        private async void RichPackServiceOnPagesDownloaded(IPageModel page)
        {
            if (Initialize && !RenderCompleted && Model?.Id == page.Id)
            {
                await StartRender(page).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// RenderInitialized lets a later StartRender for the same model return true without
        /// rebuilding.
        /// </summary>
        void RegisterStartRender()
        {
            RenderInitialized = true;
            RenderCompleted = false;
        }

        /// <summary>
        /// The field is cleared before awaiting Hidden, so a ShowStatus call running meanwhile
        /// installs its own overlay rather than reusing this one.
        /// </summary>
        async Task RemovePageStatus()
        {
            var page = this.pageStatus;
            this.pageStatus = null;

            if(page == null)
            {
               return;
            }

            await page.Hidden();
            page?.Dispose();
        }

        /// <summary>
        /// Shows nothing, apart from a warning, when no blocked overlay is registered in the IoC
        /// container.
        /// </summary>
        async Task ShowStatusBlocked()
        {
            await this.RemovePageStatus();

            if (!Mvx.IoCProvider.CanResolve<IPageViewStatusBlocked>())
            {
                log.Warn("IPageViewStatusBlocked não encontrado");
                return;
            }

            var page = Mvx.IoCProvider.Resolve<IPageViewStatusBlocked>();
            this.pageStatus = page;

            // Shows the overlay only if Setup succeeded and no other call replaced pageStatus
            // during the await; otherwise it is disposed.
            if (await page.Setup(this) && page == this.pageStatus)
            {
                if (page != null)
                {
                    await page.Show();
                }
                return;
            }

            page?.Dispose();
        }

        async Task ShowStatusDownload()
        {
            await this.RemovePageStatus();

            if (!Mvx.IoCProvider.CanResolve<IPageViewStatusDownload>())
            {
                log.Warn("IPageViewStatusDownload não encontrado");
                return;
            }

            // After RemovePageStatus the field is null, unless another call set it while Hidden
            // was awaited; in that case that overlay is reused.
            if (this.pageStatus == null)
            {
                this.pageStatus = Mvx.IoCProvider.Resolve<IPageViewStatusDownload>();
            }

            // The current time's hash serves as a call stamp that is compared after Setup.
            var token = DateTime.Now.GetHashCode();
            this.pageToken = token;

            await this.pageStatus.Setup(this);

            if (token == this.pageToken && this.pageStatus != null)
            {
                await this.pageStatus.Show();
            }
        }

        /// <summary>
        /// Returns true when the page is already initialized or renders fully now. It returns false
        /// when access is blocked, the model is missing, the page is still downloading, the rich
        /// pack is absent or the layout id is not found.
        /// </summary>
        public async Task<bool> StartRender(IPageModel page)
        {
            // Bloqueia renderizacao de outras paginas
            await processing.WaitAsync();

            ((RichPackService)richPackService).PauseDownloads();

            // The semaphore wait and the download pause happen before this block, and both are
            // undone in finally on every return path, including the early ones.
            try
            {
                // A repeat request for the same model after a render has begun is a no-op success.
                if (page.Equals(Model) && RenderInitialized)
                {
                    return true;
                }
                RichPack = null;

                if (!await contentAccess.CanUse(page))
                {
                    await ShowStatusBlocked();
                    return false;
                }

                // From here on, a PagesDownloaded event for this page may re-enter StartRender.
                Initialize = true;

                // The Model is replaced by the service's corrected copy. RenderCompleted being set
                // here means another render already finished.
                Model = await richPackService.CorrectDownloadStatus(page);
                if (Model == null || RenderCompleted)
                {
                    return false;
                }

                // While the page is not yet downloaded, a download overlay is shown and the page
                // is moved up in priority. The PagesDownloaded handler later brings control back.
                if (Model.DownloadStatus != EditionDownloadStatus.Downloaded)
                {
                    await ShowStatusDownload();
                    Model = await richPackService.RequestPriority(page);
                    return false;
                }

                // Without a custom config id, the layout id is "portrait" when Orientation is
                // Portrait and "landscape" for any other value. It is read before Orientation is
                // assigned below.
                var pageId = CustomPageConfigId;
                if (string.IsNullOrEmpty(pageId))
                {
                    pageId = Orientation == PublicationOrientation.Portrait ? "portrait" : "landscape";
                    Model = await richPackService.RequestPriority(page);
                }

                // A missing rich pack on a live page triggers a download and returns false;
                // rendering resumes through the PagesDownloaded handler.
                RichPack = await richPackService.LoadRichPack(Model);

                if (RichPack == null || Disposed)
                {
                    if (!Disposed)
                    {
                        await richPackService.DownloadPage(Model);
                    }
                    return false;
                }

                Orientation = page.Orientation;

                // retorna o modelo de página do rich pack
                var pageRichPack = RichPack.PageList.Find(page1 => page1.Id == pageId);
                if (pageRichPack == null)
                {
                    return false;
                }

                // The overlay is removed only after the whole element tree has been built and
                // loaded.
                await StartRender(pageRichPack.Subs);

                await RemovePageStatus();
            }
            finally
            {
                // libera para renderizar outras paginas
                processing.Release();
                ((RichPackService)richPackService).ResumeDownloads();
            }

            return true;
        }

        /// <summary>
        /// This overload takes no semaphore itself. Called from StartRender(IPageModel), it runs
        /// inside that method's lock.
        /// </summary>
        public async Task StartRender(List<ISub> subElements)
        {
            if (MasterContainer == null || Disposed)
            {
                return;
            }

            RegisterStartRender();

            // Recreating the container disposes the previous one and clears Elements, so no
            // elements from an earlier render survive.
            await CreateNewRenderContainer();
            RenderContainer.ElementRect = RenderArea;
            await RenderContainer.Prepare();
            await RenderContainerOnInitializeListen(RenderContainer, subElements);

            RenderCompleted = true;
            PageRenderCompleted?.Invoke();
        }

        #region Element Process

		/// <summary>
		/// Builds top-level subs in order once the container view is prepared. It stops if the page
		/// was disposed during the awaits, then loads content, focuses and sets up layers.
		/// </summary>
		async Task RenderContainerOnInitializeListen(IElementBase element, List<ISub> subElements)
        {
            await RenderContainer.View.PrepareView;

            foreach (var sub in subElements)
            {
                await CreateElement(RenderContainer, sub);
            }

            if(Disposed || RenderContainer == null)
            {
                return;
            }

			// Computed after all elements exist, because HasPageReference scans Elements. The
			// PageCompleted and PageLoaded messages are sent only when no element is a page
			// reference.
			var hasReference = HasPageReference();

			if (!hasReference)
			{
				IxvelioMessageInteraction.Create(IXVELIOMessageType.PageCompleted, Model).Send();
			}

            await RenderContainer.LoadContent();
            RenderContainer?.Focus(true);

            await LoadLayers();

			if (!hasReference)
			{
	            IxvelioMessageInteraction.Create(IXVELIOMessageType.PageLoaded, Model).Send();
			}
        }

        /// <summary>
        /// Ignored until a render completes. Losing focus also closes every dynamic page.
        /// </summary>
        public void Focus(bool withFocus)
        {
            if (!RenderCompleted)
            {
                return;
            }

            RenderContainer?.Focus(withFocus);

            if (!withFocus)
                RemoveAllDynamics();
        }

        /// <summary>
        /// Forwards the rect to both the element tree and the layer manager, provided rendering has
        /// completed.
        /// </summary>
        public void Focus(ICoreRect rect)
        {
            if (!RenderCompleted)
            {
                return;
            }

            RenderContainer?.Focus(rect);
            LayerManager?.Focus(rect);
        }

        /// <summary>
        /// Returns an empty list when there is no render container.
        /// </summary>
        public List<IElementAction> Actions(ActionType type)
        {
            var actions = new List<IElementAction>();
            if (RenderContainer != null)
            {
                actions = RenderContainer.Actions(type);
            }

            return actions;
        }

        #endregion

        #region Render Container

        /// <summary>
        /// Replaces the container with a new ElementView sized to RenderArea and attaches it to
        /// MasterContainer. Once disposed, no container is created or attached.
        /// </summary>
        async Task CreateNewRenderContainer(bool destroyViews = true)
        {
            RemoveOldRenderContainer(destroyViews);

            if (RenderContainer == null && !Disposed)
            {
                RenderContainer = new ElementView();
                RenderContainer.View.Name = nameof(RenderContainer);
            }

            UpdateRenderContainerSize(RenderArea);

            if (RenderContainer != null)
            {
                MasterContainer.AddSubView(RenderContainer.View);
                await RenderContainer.Prepare();
            }
        }

        void RemoveOldRenderContainer(bool destroyViews = true)
        {
            RenderContainer?.Dispose();
            RenderContainer = null;
            Elements?.Clear();
        }

        /// <summary>
        /// Children whose rect equalled the old container rect follow the resize, and others keep
        /// theirs. For example, with the container and one child at 768x1024, resizing to 1024x768
        /// changes both, while a 200x200 child stays.
        /// </summary>
        void UpdateRenderContainerSize(ICoreRect renderArea)
        {
            if (RenderContainer == null)
            {
                return;
            }

            var rect = RenderContainer.View.Rect;
            RenderContainer.View.Rect = renderArea;
            foreach (var element in RenderContainer.ListSubElements)
            {
                var elementRect = element.View.Rect;
                if (Equals(rect, elementRect))
                {
                    element.View.Rect = renderArea;
                }
            }
        }

        /// <summary>
        /// Waits on the semaphore, so it runs only between renders. It resets Initialize,
        /// RenderCompleted and RenderInitialized so the next StartRender builds the page again.
        /// </summary>
        public async Task RemoveAllElements(bool destroyViews = true)
        {
            await processing.WaitAsync();

			// MediasReleased is sent only for pages without page-reference elements, matching the
			// messages sent during rendering.
			if (!HasPageReference())
			{
				IxvelioMessageInteraction.Create(IXVELIOMessageType.MediasReleased, Model).Send();
			}

            LayerManager?.Dispose();
            LayerManager = null;

            RemoveAllDynamics(null, true);
            RemoveOldRenderContainer(destroyViews);

            pageStatus?.Dispose();
            pageStatus = null;

            Initialize = false;

            RenderCompleted = false;
            RenderInitialized = false;

            processing.Release();
        }
        #endregion

        #region Elements

        /// <summary>
        /// Recursive: builds one sub and its children and taps, then adds the result to the
        /// container. A disposed page, a denied sub or a type with no element mapping adds nothing.
        /// </summary>
        internal async Task CreateElement(IElementBase container, ISub element)
        {
            if (Disposed)
            {
                return;
            }

            if (!await contentAccess.CanRender(element))
            {
                return;
            }

            var subContainer = pageUtilities.ElementFromSub(element);

            if (subContainer == null)
            {
                return;
            }

			subContainer.PageRender = this;
            subContainer.ElementInfo = element;
            if (subContainer?.View != null)
            {
                subContainer.View.ClipsToBounds = element.ClipView;
            }

            // True only for top-level elements placed directly in the render container.
            var root = container == RenderContainer;
            var viewRect = element.Rect;
            // Root scroll, page-reference and web view elements shorter than the render area are
            // stretched to its full height on a copied rect. For example, a 768x600 scroll in a
            // 1024-tall area becomes 768x1024; its width and position are kept.
            if ((element is Scroll || element is PageReference || element is WebView) && (viewRect.Height < RenderArea.Height) && root)
            {
                viewRect = CoreRect.Copy(element.Rect);
                viewRect.Height = RenderArea.Height;
            }
            else if (!subContainer.AcceptSubElement)
            {
                if (element.Childs.Count > 0 || element.Taps.Count > 0)
                {
                    var elementRef = subContainer;
                    subContainer = pageUtilities.ElementFromSub(typeof(View));
                    subContainer.ElementInfo = elementRef.ElementInfo;

                    await subContainer.AddSubElement(elementRef);

                    elementRef.ElementRect = CoreRect.Make(0, 0, viewRect.Width, viewRect.Height);
                }
            }

            // In the wrapped case, Elements receives the wrapper, and it takes the sub's rect.
            Elements.Add(subContainer);
            subContainer.ElementRect = viewRect;

            if(element.Color != null)
            {
                if (subContainer?.View != null)
                {
                    subContainer.View.SetBackgroundColor(element.Color);
                }
            }

            // Children and taps are attached before this element joins its container, so the
            // subtree is complete when it is added.
            foreach (var sub in element.Childs)
            {
                await CreateElement(subContainer, sub);
            }

            await CreateTapRegions(subContainer, element);

            if (!await container.AddSubElement(subContainer))
            {
                subContainer.Dispose();
            }
        }

        /// <summary>
        /// Each permitted tap becomes an element at its RectLink with alpha 0.01, so it is nearly
        /// transparent over the content. Taps that are denied or have no element mapping are
        /// skipped.
        /// </summary>
        internal async Task CreateTapRegions(IElementBase element, ISub elementInfo)
        {
            if (elementInfo?.Taps == null || Disposed)
            {
                return;
            }

            foreach (var tap in elementInfo.Taps)
            {
                if (!await contentAccess.CanRender(tap))
                {
                    continue;
                }

                var viewRect = tap.RectLink;
                var subContainer = pageUtilities.ElementFromSub(tap);
                if (subContainer == null)
                {
                    continue;
                }

                subContainer.ElementInfo = tap;
                subContainer.PageRender = this;
                subContainer.View.Rect = viewRect;
                subContainer.View.Alpha = 0.01f;
                if (!await element.AddSubElement(subContainer))
                {
                    subContainer.Dispose();
                }
            }
        }

        #endregion

        #region Pages Dynamics

        public bool HasDynamic(IPageRenderView pageView)
        {
            return Dynamics.Contains(pageView);
        }

        /// <summary>
        /// The dynamic page shares this page's Model, and its master view is registered with the
        /// render container.
        /// </summary>
        public void AddDynamic(IPageRenderView pageView)
        {
            Dynamics.Add(pageView);
            pageView.Model = Model;
            RenderContainer?.AddViewReference(pageView.MasterContainer);
        }

        /// <summary>
        /// Asks the root page to remove this page, or asks itself when RootPage is not a
        /// PageRenderView.
        /// </summary>
        public void RemoveFromContext(ICoreViewAnimation animation = null, bool destroyView = true)
        {
            (RootPage as PageRenderView ?? this).RemoveDynamic(this, animation, destroyView);
        }

        /// <summary>
        /// Iterates over a copy because RemoveDynamic removes entries from Dynamics.
        /// </summary>
        public void RemoveAllDynamics(ICoreViewAnimation animation = null, bool destroyViews = true)
        {
            if (Dynamics == null)
            {
                return;
            }

            foreach (var page in Dynamics.ToList())
            {
                RemoveDynamic(page, animation, destroyViews);
            }

            Dynamics?.Clear();
        }

        /// <summary>
        /// The page leaves Dynamics at once. Unregistering its view and disposing it happen
        /// immediately when there is no animation or no master view; otherwise they run when the
        /// 0.3 animation ends.
        /// </summary>
        public void RemoveDynamic(IPageRenderView pageView, ICoreViewAnimation animation = null, bool destroyView = true)
        {
            if (pageView == null)
            {
                return;
            }

            Dynamics?.Remove(pageView);

            void callback()
            {
                RenderContainer?.RemoveViewReference(pageView.MasterContainer);
                pageView?.Dispose();            
            }

            if (animation == null || pageView.MasterContainer == null)
            {
                callback();
                return;
            }

            pageView?.MasterContainer?.ApplyAnimation(animation, 0.3f, 0, CoreTransition.Block, end: callback);
        }

        #endregion

        #region Layers

        /// <summary>
        /// Layers load only with a model that has an edition, a rich pack and no page references.
        /// They also need Elements to be null or non-empty, and no existing manager.
        /// </summary>
        async Task LoadLayers()
        {
            if(Model == null)
            {
                return;
            }

            var edition = await Model.Edition();

			if(edition == null || (Elements != null && Elements.Count == 0) || HasPageReference() || RichPack == null)
			{
				return;
			}

            if (LayerManager != null)
            {
                return;
            }

            LayerManager = Mvx.IoCProvider.Resolve<IPageLayerManager>();
            LayerManager.Setup(this);
            LayerManager?.LoadLayers();
        }
        #endregion

        /// <summary>
        /// A null Elements gives a null count, and the comparison then yields false.
        /// </summary>
        private bool HasPageReference()
        {
            var pageReferences = Elements?.Select(el => el as ElementPageReference).Where(el => el != null).ToList();
            return pageReferences?.Count > 0;
        }

        /// <summary>
        /// Exposes the master container as the page's view.
        /// </summary>
        public ICoreView View => MasterContainer;
    }
}
