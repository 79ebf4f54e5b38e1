// Stand-in for the Android host's Android.Net and Android.Telephony: URIs, the network state (connected over Wi-Fi unless a test
// says otherwise; a change is broadcast as CONNECTIVITY_CHANGE), and the phone's device id.
using System;
using Android.Content;

namespace Android.Net
{
    /// <summary>A URI as Android splits it: scheme, host and path (decoded).</summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        public abstract string Scheme { get; }
        public abstract string Host { get; }
        public abstract string Path { get; }

        private sealed class StringUri : Uri
        {
            private readonly string text;
            private readonly string scheme, authority, path;

            public StringUri(string text)
            {
                this.text = text ?? throw new ArgumentNullException(nameof(text));
                var rest = text;
                var hash = rest.IndexOf('#');
                if (hash >= 0) rest = rest.Substring(0, hash);
                var colon = rest.IndexOf(':');
                var slash = rest.IndexOf('/');
                if (colon > 0 && (slash < 0 || colon < slash)) { scheme = rest.Substring(0, colon); rest = rest.Substring(colon + 1); }
                var q = rest.IndexOf('?');
                if (q >= 0) rest = rest.Substring(0, q);
                if (rest.StartsWith("//", StringComparison.Ordinal))
                {
                    var end = rest.IndexOf('/', 2);
                    authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                    rest = end < 0 ? "" : rest.Substring(end);
                }
                path = System.Uri.UnescapeDataString(rest);
            }

            public override string Scheme => scheme;
            public override string Host { get { if (authority == null) return null; var a = authority.Substring(authority.IndexOf('@') + 1); var c = a.LastIndexOf(':'); return c >= 0 && !a.EndsWith("]", StringComparison.Ordinal) ? a.Substring(0, c) : a; } }
            public override string Path => path;
            public override string ToString() => text;
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public bool IsConnected => true;
    }

    /// <summary>The network: <see cref="Connected"/> and <see cref="Type"/> are the switches a test flips; each change is broadcast
    /// as <see cref="ConnectivityAction"/>.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal static readonly ConnectivityManager Instance = new ConnectivityManager();
        private static bool connected = true;
        private static ConnectivityType type = ConnectivityType.Wifi;

        /// <summary>Whether the device is online (default true).</summary>
        public static bool Connected { get => connected; set { if (connected != value) { connected = value; Changed(); } } }

        /// <summary>The kind of network when online (default Wi-Fi).</summary>
        public static ConnectivityType Type { get => type; set { if (type != value) { type = value; Changed(); } } }

        private static void Changed() => Android.App.Application.Context.SendBroadcast(new Intent(ConnectivityAction));

        /// <summary>The network in use, or null when offline.</summary>
        public NetworkInfo ActiveNetworkInfo => connected ? new NetworkInfo(type) : null;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Instance = new TelephonyManager();

        /// <summary>The device's id (the same as Settings.Secure android_id).</summary>
        public string DeviceId => Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId);
    }
}
