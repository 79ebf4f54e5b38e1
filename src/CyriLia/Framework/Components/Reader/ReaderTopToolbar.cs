/*
 * Top toolbar that registers itself in the global instances when its view is created and removes
 * that entry before the base disposal runs.
 */
using MvvmCross;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Reader
{
    public class ReaderTopToolbar : ReaderToolbar
    {
        public override ToolbarType ToolbarType { 
            get {
                return Components.Reader.ToolbarType.Top;
            }
        }

        public override ICoreView Create()
        {
			Mvx.IoCProvider.Resolve<IGlobalInstances>().Set(this);

			return base.Create();
        }

        public override void Dispose()
        {
			Mvx.IoCProvider.Resolve<IGlobalInstances>().Remove<ReaderTopToolbar>();
            base.Dispose();
        }
    }
}
