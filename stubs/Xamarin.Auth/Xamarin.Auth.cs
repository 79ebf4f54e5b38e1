// Stand-in for Xamarin.Auth (not served here): the OAuth2 sign-in library. No browser exists here, so
// the sign-in page is never shown: whoever plays the page hands the authenticator the URLs it loads
// (OnPageLoading), and when the redirect URL comes back it completes with what that URL carries
// (access token, code, … as account properties) or fails with the error it names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    /// <summary>
    /// Gives the user name of a signed-in account from its properties.
    /// </summary>
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    /// <summary>
    /// A signed-in account: its user name and the properties the provider returned.
    /// </summary>
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username ?? "";
            Properties = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }

        /// <summary>
        /// The account as "__username__=…&amp;key=value…", every part URL-encoded.
        /// </summary>
        public string Serialize()
        {
            var parts = new List<string> { "__username__=" + Uri.EscapeDataString(Username) };
            parts.AddRange(Properties.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return string.Join("&", parts);
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        /// <summary>
        /// False when the user cancelled the sign-in.
        /// </summary>
        public bool IsAuthenticated => Account != null;

        public Account Account { get; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public AuthenticatorErrorEventArgs(Exception exception) : this(exception?.Message)
        {
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// OAuth2 sign-in through the provider's authorize page. Implicit flow (response_type=token)
    /// without an access-token URL, code flow (response_type=code) with one.
    /// </summary>
    public class OAuth2Authenticator
    {
        private readonly string clientId;
        private readonly string scope;
        private readonly Uri authorizeUrl;
        private readonly Uri redirectUrl;
        private readonly Uri accessTokenUrl;
        private readonly GetUsernameAsyncFunc getUsernameAsync;
        private readonly string requestState = Guid.NewGuid().ToString("N");
        private bool finished;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            this.clientId = clientId;
            this.scope = scope;
            this.authorizeUrl = authorizeUrl ?? throw new ArgumentNullException(nameof(authorizeUrl));
            this.redirectUrl = redirectUrl ?? throw new ArgumentNullException(nameof(redirectUrl));
            this.accessTokenUrl = accessTokenUrl;
            this.getUsernameAsync = getUsernameAsync;
        }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>
        /// The authorize page's URL: client_id, redirect_uri, response_type, scope and state, plus
        /// whatever OnCreatingInitialUrl adds.
        /// </summary>
        public virtual Task<Uri> GetInitialUrlAsync()
        {
            var query = new Dictionary<string, string>
            {
                { "client_id", clientId },
                { "redirect_uri", redirectUrl.OriginalString },
                { "response_type", accessTokenUrl == null ? "token" : "code" },
                { "scope", scope },
                { "state", requestState },
            };
            OnCreatingInitialUrl(query);

            var builder = new UriBuilder(authorizeUrl);
            var existing = builder.Query.TrimStart('?');
            var added = string.Join("&", query.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            builder.Query = string.IsNullOrEmpty(existing) ? added : existing + "&" + added;
            return Task.FromResult(builder.Uri);
        }

        protected virtual void OnCreatingInitialUrl(IDictionary<string, string> query)
        {
        }

        /// <summary>
        /// The sign-in page, opened in the browser.
        /// </summary>
        public global::Android.Content.Intent GetUI(global::Android.Content.Context context)
        {
            return new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(GetInitialUrlAsync().Result.AbsoluteUri));
        }

        /// <summary>
        /// Called with each URL the sign-in page loads. The redirect URL ends the sign-in: an
        /// "error" parameter fails it, anything else completes it with the parameters of its query
        /// and fragment as the account's properties.
        /// </summary>
        public virtual void OnPageLoading(Uri url)
        {
            if (finished || url == null || !url.AbsoluteUri.StartsWith(redirectUrl.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
                return;

            var properties = Parameters(url.Query).Concat(Parameters(url.Fragment))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);

            if (properties.TryGetValue("error", out var error))
            {
                properties.TryGetValue("error_description", out var description);
                OnError(description ?? error);
                return;
            }

            _ = OnRetrievedAccountPropertiesAsync(properties);
        }

        private void OnError(string message)
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
        }

        private async Task OnRetrievedAccountPropertiesAsync(IDictionary<string, string> properties)
        {
            finished = true;
            try
            {
                var username = getUsernameAsync == null ? "" : await getUsernameAsync(properties).ConfigureAwait(false);
                Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(username, properties)));
            }
            catch (Exception e)
            {
                Error?.Invoke(this, new AuthenticatorErrorEventArgs(e));
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> Parameters(string part)
        {
            foreach (var pair in (part ?? "").TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf('=');
                var key = Uri.UnescapeDataString((index < 0 ? pair : pair.Substring(0, index)).Replace('+', ' '));
                var value = index < 0 ? "" : Uri.UnescapeDataString(pair.Substring(index + 1).Replace('+', ' '));
                yield return new KeyValuePair<string, string>(key, value);
            }
        }
    }
}
