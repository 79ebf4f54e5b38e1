/*
 * Builds a loading overlay from views resolved through the MvvmCross IoC container: a mask that
 * holds a centered container, which holds a spinner and a message label. The constructor assembles
 * the tree and starts the asynchronous layout in InitSetup. InitSetup reads background and text
 * colors from configuration, waits for the views to be prepared, sizes the container and its
 * children, then reveals them and sets started. Show attaches the mask to a host view, and later
 * mask size changes re-run the whole layout. Dispose nulls every view, and InitSetup re-checks for
 * that after each await so it can abandon the layout.
 */
using System;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Utilities;
using MvvmCross;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Components.Reader
{
    public class ReaderLoading
    {
        /// <summary>
        /// The mask is the outermost view, so it is the one that Show attaches and SendtoFront
        /// raises.
        /// </summary>
        public ICoreView View { 
            get {
                return mask;
            }
        }

        private ICoreView mask;

        private ICoreView container;
        private ICoreInfiniteProgressView progress;
        private ICoreLabel message;

        private bool started;

        public ReaderLoading()
        {
            mask = Mvx.IoCProvider.Resolve<ICoreView>();
            // Size changes do nothing until the first layout has set started, and after that they
            // repeat the full layout.
            mask.ListenSizeUpdate += delegate {
                AdjustProgressViewPosition();
            };
            mask.Name = "ReaderLoading|Mask";

            container = Mvx.IoCProvider.Resolve<ICoreView>();
            container.Name = "ReaderLoading|Container";
            container.AccessibilityInfo("Carregando", "Aguarde, carregando edição");

			progress = Mvx.IoCProvider.Resolve<ICoreInfiniteProgressView>();
            progress.Name = "ReaderLoading|progress";
            // Spinner and label stay hidden until InitSetup has positioned them, so they never
            // appear at their unset default rects.
            progress.Hidden(true);

			message = Mvx.IoCProvider.Resolve<ICoreLabel>();
            message.Name = "ReaderLoading|message";
            message.Hidden(true);

            container.AddSubView(message);
            container.AddSubView(progress);

            mask.AddSubView(container);

            InitSetup();
        }

        public void Dispose()
        {
            progress?.Dispose();
            progress = null;

            message?.Dispose();
            message = null;

            container?.Dispose();
            container = null;
            
            mask?.Dispose();
            mask = null;
        }

        private async void InitSetup()
        {
            // mask and container backgroundColor
            var configManager = Mvx.IoCProvider.Resolve<IConfigManager>();
            var backgroundColor = await configManager.GetValue<string>(ConfigType.ReaderLoadingBackgroundColor, true);
            var textColor = await configManager.GetValue<string>(ConfigType.ReaderLoadingTextColor, true);

            // Dispose may run while the configuration reads are pending, so a nulled view ends the
            // layout here instead of throwing.
            if (container == null || mask == null || message == null)
                return;

            await container.PrepareView;
            if (mask == null)
                return;
            await mask.PrepareView;
            if (container == null || mask == null || message == null || progress == null)
                return;

            mask.SetBackgroundColor(backgroundColor);

            // rect mask
            var maskRect = mask.Rect;

            // get scale factor
            IDeviceInfo deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            // The container is at most 400 by 180 dpi-adjusted units and never larger than the
            // mask: if the adjusted width is above a 300-wide mask, the container is 300 wide.
            var newWidth = Math.Min(deviceInfo.AdjustDpi(400), maskRect.Width);
            var newHeight = Math.Min(deviceInfo.AdjustDpi(180), maskRect.Height);

            // container location
            var containerRect = new CoreRect(	maskRect.Width / 2 - newWidth / 2, maskRect.Height / 2 - newHeight / 2, newWidth, newHeight, false);

            // Vertical layout uses eighths of the container height and horizontal layout uses
            // tenths of its width. For a height of 160, block is 20, so the spinner's top is at 60
            // and the label sits at 100 with a height of 20. The label spans columns 1 to 9, which
            // leaves one column of margin on each side.
            var block = containerRect.Height / 8;
            var itemWidth = containerRect.Width / 10;
            container.Rect = containerRect;

            // progress
            var progressSize = deviceInfo.AdjustDpi(40);
            // The spinner is centered horizontally within the container.
            progress.Rect = CoreRect.Make(containerRect.Width / 2 - progressSize / 2, block * 3, progressSize, progressSize);

            // message
            message.Rect = CoreRect.Make(itemWidth, block * 5, itemWidth * 8, block);
            message.FontSize = 13;
            // Every layout pass resets the text, including the passes caused by size changes.
            message.Text = UiMessages.LoadingEdition;
            message.TextColor = textColor;
            message.Alignment = CoreLabelAlignment.Center;

            progress.Hidden(false);
            message.Hidden(false);

            // Only from this point on do size changes and Show trigger a re-layout.
            started = true;
        }

        /// <summary>
        /// Any text set here is overwritten by the next layout pass, and that includes a first
        /// layout that has not yet finished.
        /// </summary>
        public void SetMessageText(string message) {
            this.message.Text = message;
        }

        /// <summary>
        /// Re-runs the whole of InitSetup, including the configuration reads, and does not use the
        /// rect argument. Until the first layout has finished it does nothing.
        /// </summary>
        public void AdjustProgressViewPosition(ICoreRect rect = null)
        {
            if (!started)
                return;

            InitSetup();
        }

        public async void Show(ICoreView view) {

            await view.PrepareView;

            // This check matters because the method awaits the host view before it touches the
            // mask.
            if (mask == null)
                return; // this may have been disposed of by the time the prepare is completed
            
            view.AddSubView(mask);

            // adjust view location
            mask.Rect = mask.FullRect();
            AdjustProgressViewPosition(view.Rect);
        }
       
        public void SendtoFront() {
            // After Dispose the mask is null and this call does nothing.
            mask?.BringToFront();
        }
    }
}
