// Stand-in for the Android host's Xamarin.Android.Net: the HTTP handler that runs over Java's
// HttpURLConnection on the phone runs over .NET's own handler here; there is no Java connection to set up.
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected virtual Task SetupRequest(HttpRequestMessage request, Java.Net.HttpURLConnection conn) => Task.CompletedTask;
    }
}
