/*
 * Sets up the Android-native HTTP handler that AndroidHttpFactory hands to Flurl: gzip and deflate
 * responses are decompressed, cookies are not stored, and the system proxy is used.
 */
namespace DraleTo.Android
{
    using System.Net;
    using System.Threading.Tasks;

    using global::Android.OS;

    using Javax.Net.Ssl;

    using Xamarin.Android.Net;

    using HttpRequestMessage = System.Net.Http.HttpRequestMessage;

    public class CustomAndroidClient : AndroidClientHandler
    {
        public CustomAndroidClient()
        {
            this.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            this.UseCookies = false;
            this.UseProxy = true;
        }

        protected override Task SetupRequest(HttpRequestMessage request, Java.Net.HttpURLConnection conn)
        {
            if (conn is HttpsURLConnection uRConnection)
            {
                // The TLS socket factory is swapped in only for HTTPS connections below Lollipop;
                // plain HTTP and newer devices keep the default before base setup runs.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
                {
                    uRConnection.SSLSocketFactory = new CustomTlsSslSocketFactory();
                }
            }

            return base.SetupRequest(request, conn);
        }
    }
}
