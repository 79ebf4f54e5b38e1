namespace CyriLia.Framework.Components.Page
{
    using System;
    using System.Threading.Tasks;
    using MvvmCross;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Config;
    using CyriLia.Framework.Net;
    using IXVELIOMenuStandard.SharedUtilities;

    /// <summary>
    /// Overlay laid over a whole page or element: a mask in the download-mask colours with a
    /// centred box holding a label. It is hidden until Show fades it in.
    /// </summary>
    public abstract class PageViewStatus : IPageViewStatus
    {
        private const int BoxWidth = 200;
        private const int BoxHeight = 100;

        protected IConfigManager ConfigManager { get; }

        protected ICoreView Container { get; private set; }

        protected ICoreView Box { get; private set; }

        protected ICoreLabel Label { get; private set; }

        protected bool Disposed { get; private set; }

        public ICoreView View { get; private set; }

        protected PageViewStatus(IConfigManager configManager)
        {
            ConfigManager = configManager;
        }

        public virtual Task<bool> Setup(IPageRenderView pageview)
        {
            return BuildOverlay(pageview?.MasterContainer);
        }

        /// <summary>
        /// Builds the overlay over container once; false when there is nothing to lay it over.
        /// </summary>
        protected async Task<bool> BuildOverlay(ICoreView container)
        {
            if (Disposed || container == null)
                return false;

            if (View != null)
                return Container == container;

            Container = container;

            string backgroundColor = await ConfigManager.GetValue<string>(ConfigType.DownloadMaskBgColor, true);
            string foregroundColor = await ConfigManager.GetValue<string>(ConfigType.DownloadMaskFrColor, true);

            // A "#RRGGBB" colour is made half transparent, as the download mask does.
            if (backgroundColor?.Length == 7)
                backgroundColor = backgroundColor.Replace("#", "#80");

            if (Disposed)
                return false;

            View = Mvx.IoCProvider.Resolve<ICoreView>();
            View.Name = GetType().Name;
            View.SetBackgroundColor(backgroundColor);
            View.Hidden(true);

            Box = Mvx.IoCProvider.Resolve<ICoreView>();
            Box.Name = GetType().Name + "|Box";
            Box.SetBackgroundColor(backgroundColor);
            Box.CornerRadius = 7;

            int row = BoxHeight / 4;
            int col = BoxWidth / 10;

            Label = Mvx.IoCProvider.Resolve<ICoreLabel>();
            Label.Name = GetType().Name + "|Label";
            Label.TextColor = foregroundColor;
            Label.FontSize = 13;
            Label.Alignment = CoreLabelAlignment.Center;
            Label.Rect = CoreRect.Make(col, row, col * 8, row);

            Box.AddSubView(Label);
            SetupBox(Box, col, row);
            View.AddSubView(Box);

            container.AddSubView(View);
            View.Rect = View.FullRect();
            CenterBox();
            container.ListenSizeUpdate += CenterBox;

            return true;
        }

        /// <summary>
        /// Adds what the box shows besides the label; the box is split in 4 rows of 10 columns.
        /// </summary>
        protected virtual void SetupBox(ICoreView box, int col, int row)
        {
        }

        private void CenterBox()
        {
            if (Box == null || Container == null)
                return;

            var rect = Container.Rect;
            Box.Rect = CoreRect.Make(rect.Width / 2 - BoxWidth / 2, rect.Height / 2 - BoxHeight / 2, BoxWidth, BoxHeight);
        }

        /// <summary>
        /// Fades the overlay in; the fade is not waited for.
        /// </summary>
        public Task Show()
        {
            if (View == null || Disposed)
                return Task.FromResult(0);

            View.BringToFront();
            View.Alpha = 0.1f;
            View.Hidden(false);
            View.ApplyAnimation(new CoreViewAnimation { FloatValue = 1f, Type = CoreViewAnimationType.Alpha }, 0.3f, 0f, CoreTransition.EaseOut, null, null);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Hides the overlay at once, since the caller disposes it right after.
        /// </summary>
        public Task Hidden()
        {
            if (View != null && !Disposed)
                View.Hidden(true);

            return Task.FromResult(0);
        }

        public void Dispose()
        {
            if (Disposed)
                return;

            Disposed = true;
            Dispose(true);

            if (Container != null)
                Container.ListenSizeUpdate -= CenterBox;

            View?.RemoveFromSuperView();
            View?.Dispose();
            View = null;
            Box = null;
            Label = null;
            Container = null;
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Shown while a page (or an element's asset) downloads: the label and a progress bar follow
    /// the download registered under the token in the download progress central. A page's token
    /// is its PageToken, the id its rich pack is downloaded under.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IPageViewStatusDownload))]
    public class PageViewStatusDownload : PageViewStatus, IPageViewStatusDownload
    {
        private readonly IDownloadProgressCentral progressCentral;
        private ICoreProgressView progressView;
        private string token;

        public PageViewStatusDownload(IConfigManager configManager, IDownloadProgressCentral progressCentral) : base(configManager)
        {
            this.progressCentral = progressCentral;
        }

        public override async Task<bool> Setup(IPageRenderView pageview)
        {
            string pageToken = pageview?.Model == null ? null : await pageview.Model.PageToken();
            return await Setup(pageview?.MasterContainer, pageToken);
        }

        public async Task<bool> Setup(ICoreView viewContainer, string downloadProgressToken)
        {
            if (!await BuildOverlay(viewContainer))
                return false;

            UpdateProgress(0);

            if (!string.IsNullOrEmpty(downloadProgressToken) && token == null)
            {
                token = downloadProgressToken;
                progressCentral.SubscribeOnLiveProgressNotification(token, OnProgress);
            }

            return true;
        }

        protected override void SetupBox(ICoreView box, int col, int row)
        {
            progressView = Mvx.IoCProvider.Resolve<ICoreProgressView>();
            progressView.Name = nameof(PageViewStatusDownload) + "|Progress";
            progressView.Rect = CoreRect.Make(col, row * 2, col * 8, row);
            progressView.Progress = 0;
            box.AddSubView(progressView);
        }

        /// <summary>
        /// A null progress (a download that ended or was cancelled) leaves the overlay as it is.
        /// </summary>
        private void OnProgress(IDownloadProgress progress)
        {
            if (Disposed || progress == null)
                return;

            UpdateProgress((int)(Math.Max(0f, Math.Min(1f, progress.Progress)) * 100));
        }

        private void UpdateProgress(int percent)
        {
            if (Label != null)
                Label.Text = percent > 0 ? "Baixando" : "Aguarde";

            if (progressView != null)
                progressView.Progress = percent;
        }

        protected override void Dispose(bool disposing)
        {
            progressView = null;
        }
    }

    /// <summary>
    /// Shown over a page the user may not use (the content access check refused it); the page is
    /// not rendered under it.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IPageViewStatusBlocked))]
    public class PageViewStatusBlocked : PageViewStatus, IPageViewStatusBlocked
    {
        public PageViewStatusBlocked(IConfigManager configManager) : base(configManager)
        {
        }

        public override async Task<bool> Setup(IPageRenderView pageview)
        {
            if (!await base.Setup(pageview))
                return false;

            Label.Text = UiMessages.LoadEditionFailNotAuthorized;
            return true;
        }
    }
}
