// Stand-in for the Android host's Android.Net and Android.Telephony: URIs, the network state (connected over Wi-Fi unless a test
// says otherwise; a change is broadcast as CONNECTIVITY_CHANGE), and a phone with no calls.
using System;
using Android.Content;

namespace Android.Net
{
    /// <summary>A URI as Android parses it: scheme, authority, path, query and fragment.</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public abstract string Scheme { get; }
        public abstract string Authority { get; }
        public abstract string Host { get; }
        public abstract string Path { get; }
        public abstract string Query { get; }
        public abstract string Fragment { get; }
        public abstract string LastPathSegment { get; }

        public string GetQueryParameter(string key)
        {
            foreach (var pair in (Query ?? "").Split('&'))
            {
                var eq = pair.IndexOf('=');
                var name = System.Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                if (name == key) return eq < 0 ? "" : System.Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return null;
        }

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly string scheme, authority, path, query, fragment;

            public StringUri(string text)
            {
                this.text = text ?? throw new ArgumentNullException(nameof(text));
                var rest = text;
                var hash = rest.IndexOf('#');
                if (hash >= 0) { fragment = System.Uri.UnescapeDataString(rest.Substring(hash + 1)); rest = rest.Substring(0, hash); }
                var colon = rest.IndexOf(':');
                var slash = rest.IndexOf('/');
                if (colon > 0 && (slash < 0 || colon < slash)) { scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
                var q = rest.IndexOf('?');
                if (q >= 0) { query = rest.Substring(q + 1); rest = rest.Substring(0, q); }
                if (rest.StartsWith("//", StringComparison.Ordinal))
                {
                    var end = rest.IndexOf('/', 2);
                    authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                    rest = end < 0 ? "" : rest.Substring(end);
                }
                path = System.Uri.UnescapeDataString(rest);
            }

            public override string Scheme => scheme;
            public override string Authority => authority;
            public override string Host { get { if (authority == null) return null; var a = authority.Substring(authority.IndexOf('@') + 1); var c = a.LastIndexOf(':'); return c >= 0 && !a.EndsWith("]", StringComparison.Ordinal) ? a.Substring(0, c) : a; } }
            public override string Path => path;
            public override string Query => query;
            public override string Fragment => fragment;
            public override string LastPathSegment { get { var parts = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries); return parts.Length == 0 ? null : parts[parts.Length - 1]; } }
            public override string ToString() => text;
        }
    }

    public enum ConnectivityType { None = -1, Mobile = 0, Wifi = 1, Ethernet = 9 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type, bool connected) { Type = type; IsConnected = connected; }
        public ConnectivityType Type { get; }
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : Type == ConnectivityType.Mobile ? "MOBILE" : Type.ToString().ToUpperInvariant();
        public bool IsConnected { get; }
        public bool IsConnectedOrConnecting => IsConnected;
        public bool IsAvailable => IsConnected;
    }

    /// <summary>The network: <see cref="Connected"/> and <see cref="Type"/> are the switches a test flips (each change is broadcast).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        private static bool connected = true;
        private static ConnectivityType type = ConnectivityType.Wifi;

        /// <summary>Whether the device is online (default true).</summary>
        public static bool Connected { get => connected; set { if (connected != value) { connected = value; Changed(); } } }

        /// <summary>The kind of the network when online (default Wi-Fi).</summary>
        public static ConnectivityType Type { get => type; set { if (type != value) { type = value; Changed(); } } }

        private static void Changed() => Android.App.Application.Context.SendBroadcast(new Intent(ConnectivityAction));

        public NetworkInfo ActiveNetworkInfo => connected ? new NetworkInfo(type, true) : null;

        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => new NetworkInfo(networkType, connected && type == networkType);
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Instance = new TelephonyManager();
        public string DeviceId => Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId);
        public string NetworkOperatorName => "";
        public string SimOperatorName => "";
        public string NetworkCountryIso => "br";
    }
}
