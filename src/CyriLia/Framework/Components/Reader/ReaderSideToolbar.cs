/*
 * Side toolbar that registers itself in the global instances when its view is created, and removes
 * that registration by type before the base disposal releases the view and unsubscribes.
 */
using MvvmCross;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Reader
{
    /// <summary>
    /// Side toolbar, registered in the global instances while its view exists.
    /// </summary>
    public class ReaderSideToolbar : ReaderToolbar
    {
        public override ToolbarType ToolbarType { 
            get {
                return Components.Reader.ToolbarType.Side;
            }
        }

        public override ICoreView Create()
        {
			// Registration happens before base.Create, so the instance is findable before its web
			// view exists.
			Mvx.IoCProvider.Resolve<IGlobalInstances>().Set(this);

			return base.Create();
        }

        public override void Dispose()
        {
			Mvx.IoCProvider.Resolve<IGlobalInstances>().Remove<ReaderSideToolbar>();
            base.Dispose();
        }
    }
}
