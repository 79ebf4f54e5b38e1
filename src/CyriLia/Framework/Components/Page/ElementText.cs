/*
 * Builds a text element: a container view serves as the element's View and holds one text view,
 * which is given the full rect right after it is added.
 */
namespace CyriLia.Framework.Components.Page
{
    using MvvmCross;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Components.ServicesBridge.Views;
    using CyriLia.Framework.Manager;
    using CyriLia.Framework.Manager.BridgeServices;
    using CyriLia.Framework.Manager.RichPacks.SubElements;
    using CyriLia.Framework.Manager.WebviewPluginService;

    [InstanceIoC(SpecificType = typeof(IElementText))]
    public class ElementText : ElementBase, IElementText
    {
        public override ICoreView View
        {
            get { return this.masterContainer; }
        }

        private ICoreView masterContainer;

        private ICoreText coreText;
        private bool disposed;
        public override void CreateViews()
        {
            base.CreateViews();
            this.masterContainer = this.CreateView<ICoreView>();

            this.coreText = this.CreateView<ICoreText>();
            this.coreText.Name = "ElementText|Text";

            // The text view is attached to the container before its Rect is set from FullRect.
            this.masterContainer.AddSubView(this.coreText);
            this.coreText.Rect = this.coreText.FullRect();
        }
    }
}
