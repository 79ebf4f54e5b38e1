/*
 * Supplies Flurl with HttpClients that each wrap a fresh CustomAndroidClient; the handler argument
 * passed in goes unused.
 */
namespace DraleTo.Android
{
    using System.Net.Http;

    using Flurl.Http.Configuration;

    public class AndroidHttpFactory : DefaultHttpClientFactory
    {
        public override HttpClient CreateHttpClient(HttpMessageHandler handler)
        {
            return new HttpClient(new CustomAndroidClient());
        }
    }
}
