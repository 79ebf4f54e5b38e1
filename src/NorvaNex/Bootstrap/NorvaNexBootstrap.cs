/*
 * Declares the framework module bootstrap for NorvaNex.RichLayer, keeping its members from being
 * stripped by the linker.
 */
using Android.Runtime;

namespace NorvaNex.Bootstrap
{
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public class NorvaNexBootstrap : CyriLia.Framework.IxvelioModuleBootstrap<NorvaNex.RichLayer>
    {
        public NorvaNexBootstrap()
        {

        }
    }
}
