/*
 * Android implementation registered as the singleton IDownloadResquetService; its constructor
 * points Flurl's global settings at AndroidHttpFactory and turns cookies off, so later Flurl
 * requests go through CustomAndroidClient. Preserve keeps all members from linker removal.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using CyriLia.Framework.Utilities;
using Flurl.Http;
using CyriLia.Framework.Net;
using CyriLia.Framework;

namespace DraleTo.Android
{
    [global::Android.Runtime.PreserveAttribute(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IDownloadResquetService))]
    public class FlurlServiceAndroid : FlurlService
    {
        public FlurlServiceAndroid(IDeviceInfo deviceInfo) : base(deviceInfo)
        {
            FlurlHttp.Configure(settings =>
            {
                (settings as Flurl.Http.Configuration.ClientFlurlHttpSettings).HttpClientFactory = new AndroidHttpFactory();
                settings.CookiesEnabled = false;
            });
        }
    }
}
