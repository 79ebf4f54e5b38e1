/*
 * Lays child elements out inside a scroll view and reports the visible area as the focus whenever
 * a drag, deceleration or zoom settles. Loading places each sub-element either at its own
 * coordinates or right after the previous one on the distributed axes. It then sizes the scroll
 * content to the furthest right and bottom edges and applies paging, zoom limits, double-tap zoom
 * and the starting offset from the scroll info.
 */
using System;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Page
{
    /// <summary>
    /// Define um controle no qual é exibido o conteúdo dentro de um scroll
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementScroll))]
    public class ElementScroll : ElementBase, IElementScroll
    {
        private ICoreScroll masterView;
        private bool disposed;

        public override void CreateViews()
        {
            base.CreateViews();

            masterView = CreateView<ICoreScroll>(true);
            masterView.Name = "ElementScroll";
            masterView.ScrollLock = true;
            masterView.ScrollEndZoom += MasterViewEndZoom;
            masterView.ScrollEndDrag += MasterViewOnScrollEndDrag;
            masterView.ScrollDidEndDecelerating += MasterViewOnScrollDidEndDecelerating;
        }

        /// <summary>
        /// A drag that ends with momentum is left to the deceleration-end handler, so the focus is
        /// reported once, after the view has stopped.
        /// </summary>
        private void MasterViewOnScrollEndDrag(ICoreScroll scroll, bool willDecelerate)
        {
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

        internal override Task InternalLoadContent()
        {
            OrganizerViews();
            return Task.FromResult(0);
        }

        /// <summary>
        /// On each distributed axis a child's position is the sum of the sizes before it. For
        /// example, widths 300, 200 and 400 give X 0, 300 and 500, for a content width of 900. On
        /// axes that are not distributed, the child keeps its own coordinate.
        /// </summary>
        private void OrganizerViews()
        {
            Scroll info = (Scroll)ElementInfo;
            if (info == null)
                return;

            var posX = 0;
            var posY = 0;
            var maxX = 0;
            var maxY = 0;
            ListSubElements.ForEach(elem =>
            {
                var rect = elem.ElementInfo.Rect;
                var x = info.DistributeHorizontal ? posX : rect.X;
                var y = info.DistributeVertical ? posY : rect.Y;
                elem.ElementRect = CoreRect.Make(x, y, rect.Width, rect.Height);

                if (info.DistributeHorizontal)
                    posX += rect.Width;
                if (info.DistributeVertical)
                    posY += rect.Height;

                // Content size tracks the largest far edge, so children placed at their own
                // coordinates still fit inside the scrollable area.
                maxX = Math.Max(maxX, x + rect.Width);
                maxY = Math.Max(maxY, y + rect.Height);
            });

            var size = masterView.ContentSize;
            size.Width = maxX;
            size.Height = maxY;
            masterView.ContentSize = size;
            masterView.PagingEnabled = info.Paging;
            masterView.MaxZoom = (float)info.MaxZoom;
            masterView.MinZoom = (float)info.MinZoom;
            masterView.IsDoubleTapZoomEnabled = info.ZoomEnabled;
            // Jumps to the configured starting offset without animation.
            masterView.ScrollTo(CorePoint.MakePoint(info.Offset.X, info.Offset.Y), false);
        }

        public override ICoreView View => masterView;
    }
}
