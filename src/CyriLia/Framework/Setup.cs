using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utils;

namespace CyriLia.Framework
{
    /// <summary>
    /// Registers the platform's own services before the app starts: the device facts, connectivity,
    /// unzipping and the editions under download.
    /// </summary>
    public class Setup : MvxAppCompatSetup<App>
    {
        protected override void InitializeFirstChance()
        {
            var context = Android.App.Application.Context;
            Mvx.IoCProvider.RegisterSingleton<IDeviceInfo>(new AndroidDeviceInfo(context));
            Mvx.IoCProvider.RegisterSingleton<INetworkReachabilty>(new AndroidNetworkReachability(context));
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IZipHelper, ZipHelper>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IEditionProgressCentral, EditionProgressCentral>();
        }
    }
}
