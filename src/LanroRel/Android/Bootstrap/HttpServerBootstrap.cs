using Android.Runtime;
using LanroRel;

namespace LanroRel.Android.Bootstrap
{
    /// <summary>
    /// Bootstrap for this module.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class HttpServerBootstrap : CyriLia.Framework.IxvelioModuleBootstrap<AndroidHttpServer>
    {

    }
}
