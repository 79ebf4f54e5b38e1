/*
 * Builds the simplest page element: a single plain core view that serves as its View, with no
 * content or events of its own.
 */
namespace CyriLia.Framework.Components.Page
{
    using MvvmCross;
    using CyriLia.Framework.Components.Primitive;

    [InstanceIoC(SpecificType = typeof(IElementView))]
    public class ElementView : ElementBase, IElementView
    {
        private ICoreView masterView;
        private bool disposed;

        public override ICoreView View
        {
            get { return this.masterView; }
        }

        public override void CreateViews()
        {
            base.CreateViews();
            this.masterView = this.CreateView<ICoreView>();
            this.masterView.Name = "ElementView";
        }
    }
}
