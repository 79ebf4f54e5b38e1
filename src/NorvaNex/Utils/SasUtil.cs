using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace NorvaNex.Utils
{
    /// <summary>
    /// Shared access signature for the Event Hubs REST API.
    /// </summary>
    public static class SasUtil
    {
        /// <summary>
        /// Lifetime of a token; one is built for every post.
        /// </summary>
        static readonly TimeSpan Validity = TimeSpan.FromHours(1);

        /// <summary>
        /// "SharedAccessSignature sr=&lt;encoded resource uri&gt;&amp;sig=&lt;encoded signature&gt;&amp;se=&lt;expiry&gt;&amp;skn=&lt;key name&gt;",
        /// where the signature is the base64 HMAC-SHA256, keyed with the UTF-8 key, of the encoded
        /// resource uri, a line feed and the expiry in seconds since 1970 UTC.
        /// </summary>
        public static string SasToken(string eventHubNamespace, string keyName, string key)
        {
            var resourceUri = WebUtility.UrlEncode($"https://{eventHubNamespace}.servicebus.windows.net/");
            var expiry = (EpochTimeUtil.GetNowEpochUtc() / 1000 + (long)Validity.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            var stringToSign = resourceUri + "\n" + expiry;

            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }

            return $"SharedAccessSignature sr={resourceUri}&sig={WebUtility.UrlEncode(signature)}&se={expiry}&skn={keyName}";
        }
    }
}
