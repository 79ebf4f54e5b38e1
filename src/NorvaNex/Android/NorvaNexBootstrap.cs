/*
 * Empty Android bootstrap for RichLayer; Preserve keeps its members from linker removal.
 */
namespace NorvaNex.Android
{
    [global::Android.Runtime.PreserveAttribute(AllMembers=true)]
    public class NorvaNexBootstrap : CyriLia.Framework.IxvelioModuleBootstrap<RichLayer>
    {

    }
}
