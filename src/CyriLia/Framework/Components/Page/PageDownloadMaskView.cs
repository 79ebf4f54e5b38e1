/*
 * Shows a semi-transparent overlay with a label and a progress bar over a page while its content
 * downloads. PageView must be set before showing. ShowDownloadMask builds the views on first use,
 * centres a 200x100 container on the page's thumb size, scales it, then fades the mask in. After
 * each await it rechecks that RemoveDownloadMask has not cleared RequesProgress. DownloadProgress
 * moves the bar and switches the label text when progress first becomes positive. Colours come
 * from the config manager.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC(SpecificType = typeof(IPageDownloadMaksView))]
    public class PageDownloadMaskView : IPageDownloadMaksView
    {
        private ICoreView downloadMask;
        private ICoreView progressContainer;
        private ICoreProgressView progressView;
        private ICoreLabel labelView;

        private IPageView pageView;

        private int loadToken;
        private int downloadProgress;
        /// <summary>
        /// True from ShowDownloadMask until RemoveDownloadMask. The show sequence stops at its next
        /// checkpoint once it turns false.
        /// </summary>
        private bool RequesProgress { get; set; }

        public IPageView PageView
        {
            get { return this.pageView; }
            set
            {
                this.loadToken = -1;
                this.pageView = value;
            }
        }

        private IConfigManager ConfigManager { get; }

        public PageDownloadMaskView(IConfigManager configManager)
        {
            ConfigManager = configManager;
        }

        /// <summary>
        /// Unsubscribes the size listener before disposing the mask, then disposes each child view.
        /// It clears PageView, which also resets loadToken.
        /// </summary>
        public void Dispose()
        {
            this.loadToken = -1;

            if (this.downloadMask != null)
            {
                this.downloadMask.ListenSizeUpdate -= this.AdjustProgressViewPosition;
                this.downloadMask.Dispose();
                this.downloadMask = null;
            }
            this.progressContainer?.Dispose(); this.progressContainer = null;
            this.progressView?.Dispose(); this.progressView = null;
            this.labelView?.Dispose(); this.labelView = null;

            this.PageView = null;
        }

        private async Task SetupDownloadMask()
        {
            var containerRect = new CoreRect(0, 0, 200, 100);
            // Centres the container on the thumb: e.g. a thumb of 800x600 gives X = 400 - 100 =
            // 300 and Y = 300 - 50 = 250.
            containerRect.X = (this.PageView.ThumbSize.Width / 2) - (containerRect.Width / 2);
            containerRect.Y = (this.PageView.ThumbSize.Height / 2) - (containerRect.Height / 2);

            // Splits the container into a grid: row = 100/4 = 25 and col = 200/10 = 20. The label
            // then sits at (20,25) and the bar at (20,50), each 160x25.
            int row = containerRect.Height / 4;
            int col = containerRect.Width / 10;

            string backgroundColor = await ConfigManager.GetValue<string>(ConfigType.DownloadMaskBgColor, true);
            string foregroundColor = await ConfigManager.GetValue<string>(ConfigType.DownloadMaskFrColor, true);

            // A 7-character colour such as "#336699" becomes "#80336699", gaining an alpha byte in
            // front.
            if (backgroundColor?.Length == 7)
            {
                backgroundColor = backgroundColor.Replace("#", "#80"); //Apply opacity
            }

            // The views are built only once; later calls only reposition and rescale the
            // container.
            if (this.downloadMask == null)
            {
                this.downloadMask = Mvx.IoCProvider.Resolve<ICoreView>();
                this.downloadMask.Rect = CoreRect.Make(this.PageView.ThumbSize);
                this.downloadMask.SetBackgroundColor(backgroundColor);
                this.downloadMask.Name = "DownloadMask";
                // The mask starts nearly transparent and hidden; ShowDownloadMask later unhides it
                // and animates alpha to 1.
                this.downloadMask.Alpha = 0.1f;
                this.downloadMask.Hidden(true);

                this.progressContainer = Mvx.IoCProvider.Resolve<ICoreView>();
                this.progressContainer.Name = "progressContainer";
                this.progressContainer.SetBackgroundColor(backgroundColor);
                this.progressContainer.CornerRadius = 7;

                this.labelView = Mvx.IoCProvider.Resolve<ICoreLabel>();
                this.labelView.Name = "PageDownloadMaskView|labelView";
                this.labelView.TextColor = foregroundColor;
                this.labelView.FontSize = 13;
                this.labelView.Alignment = CoreLabelAlignment.Center;
                this.labelView.Rect = CoreRect.Make(col, row, col * 8, row);

                this.progressView = Mvx.IoCProvider.Resolve<ICoreProgressView>();
                this.progressView.Name = "PageDownloadMaskView|progressView";
                this.progressView.Rect = CoreRect.Make(col, row * 2, col * 8, row);
                this.progressView.Progress = 0;

                // Both the mask and the page view are awaited until prepared before the subviews
                // are attached.
                await this.downloadMask.PrepareView;
                await this.PageView.View.PrepareView;

                this.progressContainer.AddSubView(this.labelView);
                this.progressContainer.AddSubView(this.progressView);

                this.downloadMask.AddSubView(this.progressContainer);

                this.PageView.View.AddSubView(this.downloadMask);
            }

            this.progressContainer.Rect = containerRect;

            var pageRect = this.PageView.View.Rect;
            var masterRect = this.PageView.View.ConvertRect(pageRect, null);
            // Scale is the page Rect width divided by that width converted to the root space (null
            // target), e.g. 400 over 800 gives 0.5.
            float scale = (float)pageRect.Width / (float)masterRect.Width;

            this.progressContainer.Scale = scale;
        }

        /// <summary>
        /// Sets RequesProgress first, so a RemoveDownloadMask call during any await makes the
        /// remaining steps return without showing the mask. The stored progress is applied to the
        /// label before the 0.3 s fade-in.
        /// </summary>
        public async void ShowDownloadMask()
        {
            this.RequesProgress = true;

            if (this.PageView?.View == null) return;

            await this.PageView.View.PrepareView;
            if (!this.RequesProgress || this.PageView?.View == null) return;
            await this.SetupDownloadMask();
            if (!this.RequesProgress || this.downloadMask == null) return;
            this.downloadMask.Rect = this.downloadMask.FullRect();
            await this.downloadMask.PrepareView;
            if (!this.RequesProgress || this.downloadMask == null) return;

            this.AdjustProgressViewPosition();
            this.AdjustProgressInfo(this.downloadProgress);

            this.downloadMask.Hidden(false);
            this.downloadMask.ApplyAnimation(new CoreViewAnimation { FloatValue = 1f, Type = CoreViewAnimationType.Alpha }, 0.3f, 0f, CoreTransition.EaseOut, null, null);
        }

        /// <summary>
        /// Clears the request flag even when nothing is shown. Without animation the mask is hidden
        /// at once; otherwise alpha fades to 0 over 0.3 s and the mask is hidden on completion if
        /// it still exists.
        /// </summary>
        public void RemoveDownloadMask(bool animated = true)
        {
            this.RequesProgress = false;

            if (this.downloadMask == null || this.downloadMask.IsHidden) return;

            if (!animated) { this.downloadMask.Hidden(true); return; }

            this.downloadMask.ApplyAnimation(
                new CoreViewAnimation { FloatValue = 0, Type = CoreViewAnimationType.Alpha }, 0.3f, 0f,
                CoreTransition.EaseOut, null,
                () => { if (this.downloadMask == null) return; this.downloadMask.Hidden(true); }
            );
        }

        public int DownloadProgress
        {
            get { return this.downloadProgress; }
            set
            {
                // The label changes only while the stored progress is still 0. A non-positive
                // value keeps the waiting text and the first positive value switches it; later
                // values move only the bar. For example, 0→35 switches the label, while 35→60 just
                // moves the bar.
                if (this.downloadProgress == 0 && value <= 0)
                {
                    this.AdjustProgressInfo(0);
                }
                else if (value > 0 && this.downloadProgress == 0)
                {
                    this.AdjustProgressInfo(value);
                }

                this.downloadProgress = value;

                if (this.progressView != null) this.progressView.Progress = this.downloadProgress;
            }
        }

        private void AdjustProgressInfo(int progress)
        {
            if (this.labelView != null)
                this.labelView.Text = progress > 0 ? "Baixando" : "Aguarde";
        }

        private void AdjustProgressViewPosition() { }
    }
}
