using Android.Net;

namespace CyriLia.Framework.Utils
{
    public class UriUtils
    {
        public static string AdjustUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return null;

            var result = Uri.Parse(uri);
            if (string.IsNullOrEmpty(result.Scheme))
            {
                uri = "file://" + uri;
                uri = uri.Replace("////", "///");
                return uri;
            }
            return uri;
        }
    }
}
