/*
 * Wraps one page view resolved from the IoC container and exposes the same load and preview flags
 * as the group view, forwarding each call to that page. SetupView runs without being awaited from
 * the constructor and from the Pages setter. It waits for the view's PrepareView, sets Initialize
 * and replays any Load or LoadPreview requested meanwhile. Assigning Pages rebinds the model,
 * clears both loaded states and restarts setup.
 */
using System;

namespace CyriLia.Framework.Components.Reader.ReaderDefault
{
    using MvvmCross;
    using CyriLia.Framework.Components.Page;
    using CyriLia.Framework.Components.Primitive;
    using Log;
    using CyriLia.Framework.Model;

    public class ReaderDefaultSingleView : ICoreViewController, IDisposable
    {
        private bool pagesLoaded;
        private float minimumPageSize;
        public ICoreSize Size;
        private static readonly ILog log = LogManager.GetLogger(typeof(ReaderDefaultSingleView));

        public event FocusHandler FocusListen;

        public IPageView CurrentPageView { get; private set; }

        public IPageView CurrentOrFirstPageView => CurrentPageView;

        public bool ContentLoaded { get; private set; }

        public bool RequestContent { get; private set; }

        public bool Initialize { get; private set; }

        public bool RequestPreview { get; private set; }

        public bool PreviewLoaded { get; private set; }

        public IPageModel Pages
        {
            // Reads and writes the model of the single page view.
            get => CurrentPageView?.Model;
            set
            {
                // CurrentPageView must not be null here; the setter dereferences it directly,
                // which fails after Dispose.
                CurrentPageView.Model = value;
                UnLoad();
                UnLoadPreview();
                SetupView();
            }
        }

        public ReaderDefaultSingleView()
        {
            Size = new CoreSize(0, 0);
            CurrentPageView = Mvx.IoCProvider.Resolve<IPageView>();
            CurrentPageView.View.AnchorX = 0;
            CurrentPageView.View.AnchorY = 0;
            SetupView();
        }

        public void Dispose()
        {
            CurrentPageView?.Dispose();
            CurrentPageView = null;
        }

        /// <summary>
        /// async void: a Load called before PrepareView completes only sets RequestContent and
        /// returns; this method then calls Load again once ready.
        /// </summary>
        private async void SetupView()
        {
            if (CurrentPageView == null || CurrentPageView.View == null)
                return;

            await CurrentPageView.View.PrepareView;
            Initialize = true;

            if (RequestContent)
                Load();
            if (RequestPreview)
                LoadPreview();
        }

        private void UpdateFocus()
        {
        }

        private IPageView CreatePage()
        {
            var page = Mvx.IoCProvider.Resolve<IPageView>();
            page.View.AnchorX = 0;
            page.View.AnchorY = 0;

            return page;
        }

        public void Load()
        {
            RequestContent = true;

            // E.g. on a second Load with ContentLoaded true, only RequestContent is set and the
            // page isn't asked to load again.
            if (!Initialize || (Initialize && ContentLoaded))
                return;

            ContentLoaded = true;
            // After a successful Load, CurrentPageView keeps its content until UnLoad is called.
            CurrentPageView?.LoadContent();
            UpdateFocus();
        }

        public void UnLoad()
        {
            RequestContent = false;
            // Initialize stays set, so a following Load loads content immediately.
            ContentLoaded = false;
            CurrentPageView?.UnloadContent();
        }

        public void LoadPreview()
        {
            RequestPreview = true;
            if (!Initialize || (Initialize && PreviewLoaded))
                return;

            PreviewLoaded = true;
            CurrentPageView?.LoadPreview();
        }

        public void UnLoadPreview()
        {
            RequestPreview = false;
            PreviewLoaded = false;
            CurrentPageView?.UnLoadPreview();
        }

        /// <summary>
        /// Null after Dispose.
        /// </summary>
        public ICoreView View => CurrentPageView?.View;
    }
}
