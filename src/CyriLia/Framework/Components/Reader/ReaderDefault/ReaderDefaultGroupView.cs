/*
 * Lays out a list of page models as page views stacked top to bottom inside one scroll view. It
 * tracks which pages overlap the visible area and loads or unloads their content and previews on
 * request. Load and LoadPreview record a request flag and, while not initialised, run SetupView.
 * SetupView waits on PrepareView, binds views to models in Populate, then sizes and zooms the
 * scroll content in OrganizeComponents. Scroll events drive UpdateFocus, and the ends of drags,
 * zooms and deceleration pass the visible rectangle to every active page. Changing Index or Pages
 * calls UnLoad, which clears Initialize, so the next Load rebuilds everything.
 */
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader.ReaderDefault
{
    using System.Collections.Generic;
    using System.Linq;
    using MvvmCross;
    using CyriLia.Framework.Components.Page;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Config;
    using Log;
    using CyriLia.Framework.Model;

    public class ReaderDefaultGroupView : ICoreViewController, IDisposable
    {
        private ICoreScroll masterView;
        private bool pagesLoaded;
        private float minimumPageSize;
        private int _index;
        private List<IPageModel> pages;
        public ICoreSize Size;
        private static readonly ILog log = LogManager.GetLogger(typeof(ReaderDefaultGroupView));

        public event FocusHandler FocusListen;

        /// <summary>
        /// Pool of every page view created here, reused by position in Populate and disposed in
        /// Dispose.
        /// </summary>
        private List<IPageView> AllViews { get; set; }
        /// <summary>
        /// Views bound to Pages in the same order; OrganizeComponents does nothing unless both
        /// counts match.
        /// </summary>
        public List<IPageView> ActivePages { get; set; }
        /// <summary>
        /// Visible set from the last UpdateFocus, kept so the next call can diff against it.
        /// </summary>
        private List<IPageView> VisibleViews { get; }

        public bool ContentLoaded { get; private set; }

        public bool RequestContent { get; private set; }

        public bool Initialize { get; private set; }

        public bool RequestPreview { get; private set; }

        public bool PreviewLoaded { get; private set; }

        /// <summary>
        /// Half of the padding added in fit mode; Focus subtracts these to turn scroll coordinates
        /// into page coordinates.
        /// </summary>
        private int OffsetX { get; set; }
        private int OffsetY { get; set; }

        public int Index
        {
            get => _index;
            // Unloading happens only when the index actually changes, so assigning the same value
            // keeps loaded content.
            set
            {
                if (_index != value)
                {
                    UnLoad();
                    UnLoadPreview();
                }

                _index = value;
            }
        }

        private IConfigManager _configManager;

        public List<IPageModel> Pages
        {
            get => pages ?? (pages = new List<IPageModel>());
            set
            {
                // List<T> compares by reference here, so assigning a different list with the same
                // models still unloads everything.
                if ((pages != null) && pages.Equals(value))
                    return;
                pages = value;
                UnLoad();
                UnLoadPreview();
            }
        }

        /// <summary>
        /// Resolved from the IoC container on first use and then cached.
        /// </summary>
        private IConfigManager ConfigManager => _configManager ?? (_configManager = Mvx.IoCProvider.Resolve<IConfigManager>());

        public ReaderDefaultGroupView()
        {
            Size = new CoreSize(0, 0);

            masterView = Mvx.IoCProvider.Resolve<ICoreScroll>();
            masterView.Name = "GroupView|Scroll";

            masterView.IsDoubleTapZoomEnabled = true;
            masterView.ScrollDidScroll += MasterViewOnScrollDidScroll;
            masterView.ScrollEndZoom += MasterViewEndZoom;
            masterView.ScrollEndDrag += MasterViewOnScrollEndDrag;
            masterView.ScrollDidEndDecelerating += MasterViewOnScrollDidEndDecelerating;
            masterView.ListenSizeUpdate += MasterView_ListenSizeUpdate;

            // VisibleViews must exist before Pages is assigned, because the Pages setter calls
            // UnLoad, which clears it without a null check.
            VisibleViews = new List<IPageView>();
            AllViews = new List<IPageView>();
            ActivePages = new List<IPageView>();
            Pages = new List<IPageModel>();
            CreateReusableViews();
        }

        private void MasterView_ListenSizeUpdate()
        {
            // Not awaited; the layout runs in the background after each size update.
            OrganizeComponents();
        }

        public void Dispose()
        {
            if (masterView != null)
            {
                masterView.ScrollDidScroll -= MasterViewOnScrollDidScroll;
                masterView.ScrollEndZoom -= MasterViewEndZoom;
                masterView.ScrollEndDrag -= MasterViewOnScrollEndDrag;
                masterView.ScrollDidEndDecelerating -= MasterViewOnScrollDidEndDecelerating;
                masterView.ListenSizeUpdate -= MasterView_ListenSizeUpdate;
            }

            masterView?.Dispose();
            masterView = null;
            AllViews?.ForEach(view => view.Dispose());
            AllViews = null;
            ActivePages?.Clear();
            VisibleViews?.Clear();
        }

        private async Task SetupView()
        {
            if (masterView == null)
                return;
            await masterView.PrepareView;
            // Initialize must be true before OrganizeComponents, which returns early otherwise;
            // Populate must fill ActivePages first.
            Initialize = true;
            await Populate();
            await OrganizeComponents();

            // When reached from Load, RequestContent is already true, so this nested Load does the
            // loading and the outer Load then returns on ContentLoaded.
            if (RequestContent)
                Load();
            if (RequestPreview)
                LoadPreview();
        }

        private void MasterViewOnScrollDidScroll(ICoreScroll scroll, ICorePoint offset)
        {
            UpdateFocus();
        }

        private void MasterViewOnScrollEndDrag(ICoreScroll scroll, bool willDecelerate)
        {
            // With momentum, focusing waits for the deceleration end event instead.
            if (!willDecelerate)
                Focus(scroll.VisibleArea);
        }

        private void MasterViewEndZoom(ICoreScroll scroll)
        {
            Focus(scroll.VisibleArea);
        }

        private void MasterViewOnScrollDidEndDecelerating(ICoreScroll scroll)
        {
            Focus(scroll.VisibleArea);
        }

        private void Focus(ICoreRect focusRect)
        {
            // Changes the passed rectangle in place.
            focusRect.X -= OffsetX;
            focusRect.Y -= OffsetY;

            foreach (var view in ActivePages)
                view.Focus(focusRect);
        }

        private void UpdateFocus()
        {
            var pages = VisiblePages();
            // SequenceEqual is order-sensitive, so the same pages in the same order skip all work.
            if (VisibleViews != null && pages.SequenceEqual(VisibleViews))
                return;

            foreach (var view in VisibleViews)
            {
                if (!pages.Contains(view))
                    view.UnloadContent();
            }

            foreach (var view in pages)
            {
                if (!VisibleViews.Contains(view))
                {
                    // Only newly visible pages load content, get focus and raise FocusListen, once
                    // per entry into view.
                    view.LoadContent();
                    view.Focus(true);
                    FocusListen?.Invoke(this, view, view.Model);
                }
            }

            VisibleViews.Clear();
            VisibleViews.AddRange(pages);
        }

        private List<IPageView> VisiblePages()
        {
            var offset = masterView.ContentOffSet;
            var pages = new List<IPageView>();
            // Only the vertical extent matters: both rectangles start at X 0. Page rects are
            // scaled by ZoomScale, e.g. a page at Y 1000, height 1000 at scale 0.5 covers 500 to
            // 1000, which overlaps a view at offset Y 600 with height 800.
            var visibleScrollRect = CoreRect.Make(0, offset.Y, masterView.Rect.Width, masterView.Rect.Height);
            var scale = masterView.ZoomScale;

            foreach (var page in ActivePages)
            {
                var rect = page.PageRect;
                var newRect = CoreRect.Make(0, (int)(rect.Y * scale), (int)(rect.Width * scale), (int)(rect.Height * scale));
                if (CoreRect.Intersect(visibleScrollRect, newRect))
                    pages.Add(page);
            }

            return pages;
        }

        internal virtual void CreateReusableViews()
        {
            // Pre-creates one view; Populate creates more on demand.
            for (var i = 0; i < 1; i++)
                CreatePage();
        }

        private IPageView CreatePage()
        {
            var page = Mvx.IoCProvider.Resolve<IPageView>();
            page.View.AnchorX = 0;
            page.View.AnchorY = 0;
            AllViews.Add(page);

            return page;
        }

        private async Task Populate()
        {
            if (masterView == null || Pages == null)
                return;
            await masterView.PrepareView;
            var hideAll = new HashSet<IPageView>(AllViews);
            var expectedRect = masterView.Rect;
            ActivePages.Clear();

            for (var i = 0; i < Pages.Count; i++)
            {
                IPageView pageView = null;
                var model = Pages[i];
                if (AllViews.Count > i)
                    pageView = AllViews[i];
                if (pageView == null)
                    pageView = CreatePage();

                pageView.Model = model;
                pageView.View.Hidden(false);
                hideAll.Remove(pageView);
                ActivePages.Add(pageView);
            }

            foreach (var notUsedPage in hideAll)
            {
                notUsedPage.Model = null;
                notUsedPage.View.Hidden(true);
            }
        }

        private async Task OrganizeComponents()
        {
            if (!Initialize || masterView == null || Pages == null || Pages.Count <= 0)
                return;
            await masterView.PrepareView;

            // posY accumulates the stacked content height and maxWidth the widest page.
            int maxWidth = 0, posY = 0;

            if (ActivePages.Count != Pages.Count)
                return;

            for (var i = 0; i < ActivePages.Count; i++)
            {
                var pageView = ActivePages[i];
                var model = Pages[i];

                var thumbSize = new CoreSize(model.Frame);
                pageView.ThumbSize = thumbSize;
                var width = thumbSize.Width;
                // With several pages each height loses 1, e.g. two 1000x1500 pages give heights
                // 1499 and total height 2998.
                var height = ActivePages.Count > 1 ? thumbSize.Height - 1 : thumbSize.Height;
                var pageRect = CoreRect.Make(0, posY, width, height);
                masterView.AddSubView(pageView.View);
                pageView.PageRect = pageRect;

                posY += pageRect.Height;
                maxWidth = Math.Max(maxWidth, width);
            }

            // Fitting the whole content defaults to on for a single page; a HorizontalFitZoom
            // config value overrides it.
            var fitPage = ActivePages.Count <= 1;
            var config = await ConfigManager.GetConfig(ConfigType.HorizontalFitZoom);
            if (config != null)
                fitPage = config.ValueAsBool;

            if (View == null)
                return;

            var rect = View.Rect;

            var scaleX = (float)rect.Width/maxWidth;
            var scaleHeight = (float)rect.Height / posY;
            // Without fitting, only the width fits, so tall content scrolls vertically.
            var scaleMin = fitPage ? Math.Min(scaleX, scaleHeight) : scaleX;

            if (fitPage)
            {
                // Spare space in content units at the fitted scale. View 800x600, one page
                // 1000x1500: scaleMin is min(0.8, 0.4) = 0.4, offsetX = (800 - 400) / 0.4 = 1000,
                // offsetY = 0.
                var offsetX = (int)((rect.Width - maxWidth * scaleMin) / scaleMin);
                var offsetY = (int)((rect.Height - posY * scaleMin) / scaleMin);

                maxWidth += offsetX;
                posY += offsetY;

                // Half the padding on each side centres the pages; in the example the page moves
                // right by 500 in content 2000 wide.
                OffsetX = offsetX / 2;
                OffsetY = offsetY / 2;

                foreach (var pageView in ActivePages)
                {
                    // The cast requires every active page view to also implement IPageRenderView.
                    var pv = (IPageRenderView)pageView;
                    var pageRect = pv.PageRect;

                    pageRect.X = OffsetX;
                    pageRect.Y += OffsetY;
                    pv.PageRect = pageRect;
                }
            }            

            // Recomputed on the padded size; in the example 800/2000 and 600/1500 both give 0.4.
            scaleX = (float)rect.Width / maxWidth;
            scaleHeight = (float)rect.Height / posY;
            scaleMin = fitPage ? Math.Min(scaleX, scaleHeight) : scaleX;
            
            // ContentSize is applied while zoom is 1; only then is the fitted scale set as both
            // the minimum and current zoom, and the view returns to the top-left.
            masterView.MinZoom = 1;
            masterView.ZoomScale = 1;
            masterView.ContentSize = CoreSize.Make(maxWidth, posY);
            masterView.MinZoom = scaleMin;
            masterView.MaxZoom = 5;
            masterView.ZoomScale = scaleMin;
            masterView.ScrollTo(new CorePoint(0, 0), false);
        }

        /// <summary>
        /// async void: callers can't await it, and setup may still be running when it returns.
        /// </summary>
        public async void Load()
        {
            RequestContent = true;

            if (!Initialize)
                await SetupView();

            // Returns when setup couldn't complete (no scroll view) or content is already loaded.
            if (!Initialize || (Initialize && ContentLoaded))
                return;

            ContentLoaded = true;
            UpdateFocus();
        }

        public void UnLoad()
        {
            RequestContent = false;
            ContentLoaded = false;
            // Clearing Initialize forces the next Load or LoadPreview to repopulate and lay out
            // again.
            Initialize = false;
            VisibleViews.Clear();
            AllViews?.ForEach(view => view.UnloadContent());
        }

        public async void LoadPreview()
        {
            RequestPreview = true;
            if (!Initialize)
                await SetupView();

            if (!Initialize || (Initialize && PreviewLoaded))
                return;

            PreviewLoaded = true;
            // Previews load on every active page, not only the visible ones.
            foreach (var view in ActivePages)
            {
                view.LoadPreview();
            }
        }

        public void UnLoadPreview()
        {
            RequestPreview = false;
            PreviewLoaded = false;
            ActivePages?.ForEach(view => view.UnLoadPreview());
        }

        /// <summary>
        /// The scroll view itself; null after Dispose.
        /// </summary>
        public ICoreView View => masterView;
    }
}
