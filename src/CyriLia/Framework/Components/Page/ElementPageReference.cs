/*
 * Embeds another page inside this element by hosting a page render view. Loading sizes that view
 * to the element, looks up the referenced page model by PageSetId and renders it using the hosting
 * page's orientation and the reference's page id. Focus changes and action lookups are forwarded
 * to the embedded view, so the inner page behaves like part of the outer one.
 */
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Repository;
using MvvmCross;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Components.Page
{
    /// <summary>
    /// Define um controle no qual é exibida outra página
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementPageReference))]
    public class ElementPageReference : ElementBase, IElementPageReference
    {
        private IPageRenderView pageView;
        private IRepository repository;

        public override void CreateViews()
        {
            base.CreateViews();
            pageView = Mvx.IoCProvider.Resolve<IPageRenderView>();
            repository = Mvx.IoCProvider.Resolve<IRepository>();
        }

        /// <summary>
        /// Reads and writes the embedded view's page rect directly, so setting this resizes the
        /// inner page.
        /// </summary>
        public override ICoreRect ElementRect { get => pageView.PageRect; set => pageView.PageRect = value;}

        public override void Dispose(bool disposing)
        {
            pageView?.Dispose();
            pageView = null;
        }

        internal override async Task InternalLoadContent()
        {
            var info = ElementInfo.Rect;
            // The inner page rect takes the element's size at the origin, while the container
            // takes the element's full rect, including its position.
            var rect = CoreRect.Make(0, 0, info.Width, info.Height);
            pageView.PageRect = rect;
            pageView.MasterContainer.Rect = info;

            if (pageView != null && ElementInfo is PageReference reference)
                await LoadPageSetId(reference).ConfigureAwait(false);
        }

        private async Task LoadPageSetId(PageReference reference)
        {
            var model = await repository.QueryFirst<PageModel>(model => model.PageSetId == reference.PageSetId);
            // Nothing renders if no page matches the PageSetId or if the view was disposed while
            // the query ran.
            if (model == null || pageView == null)
                return;

            // The hosting page's orientation and the reference's page id must be set before
            // StartRender, which renders with them.
            pageView.CustomOrientation = PageRender.Orientation;
            pageView.CustomPageConfigId = reference.PageId;

            await pageView.StartRender(model).ConfigureAwait(false);
        }

        public override void Focus(ICoreRect focusRect)
        {
            base.Focus(focusRect);
            pageView?.Focus(focusRect);
        }

        public override void Focus(bool status)
        {
            // Unlike the rect overload, this forwards the focus status to the embedded page before
            // the base handling runs.
            pageView?.Focus(status);
            base.Focus(status);
        }
		
		/// <summary>
		/// Adds the embedded page's actions to this element's own, so actions on the inner page are
		/// offered here too.
		/// </summary>
		public override System.Collections.Generic.List<IElementAction> Actions(ActionType type)
        {
            var actions = base.Actions(type);
            actions.AddRange(pageView.Actions(type));
            return actions;
        }

        public override ICoreView View => pageView?.MasterContainer;
    }
}
