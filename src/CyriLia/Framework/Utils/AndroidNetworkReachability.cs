/*
 * Reports connectivity from the active network that Android's ConnectivityManager gives, and turns
 * connectivity broadcasts into callbacks. The constructor records the current online state and
 * network type as baselines and then registers the instance as a receiver for connectivity
 * changes. OnReceive takes fresh readings and compares them with those baselines, invoking
 * StatusChanged only when the online state flips and ConnectivityTypeChanged only when the type
 * differs. CustomStatus, when set, replaces the online answer but never the type.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.Content;
using Android.Net;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.Utils
{
    /// <summary>
    /// Connectivity as the phone reports it: online, Wi-Fi or mobile, and the changes, which come as
    /// connectivity broadcasts.
    /// </summary>
    public class AndroidNetworkReachability : BroadcastReceiver, INetworkReachabilty
    {
        private readonly Context context;
        private bool lastStatus;
        private IXVELIONetworkType lastType;

        public AndroidNetworkReachability(Context context)
        {
            this.context = context;
            // These baselines are what OnReceive compares against, so the first broadcast fires a
            // callback only if the state differs from the state at construction.
            lastStatus = HasInternet();
            lastType = GetCurrentNetworkType();
            context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public Func<bool> CustomStatus { get; set; }

        public Action<bool> StatusChanged { get; set; }

        public Action ConnectivityTypeChanged { get; set; }

        /// <summary>
        /// Read fresh on every access. It is null when the service is unavailable or there is no
        /// active network.
        /// </summary>
        private NetworkInfo ActiveNetwork => (context.GetSystemService(Context.ConnectivityService) as ConnectivityManager)?.ActiveNetworkInfo;

        public bool HasInternet()
        {
            if (CustomStatus != null)
                return CustomStatus();
            // No active network counts as offline.
            return ActiveNetwork?.IsConnected ?? false;
        }

        public IXVELIONetworkType GetCurrentNetworkType()
        {
            var network = ActiveNetwork;
            // A network that is present but not connected is reported as NoNetwork. Any connected
            // type other than Wifi, such as Ethernet, is reported as MobileNetwork.
            if (network == null || !network.IsConnected)
                return IXVELIONetworkType.NoNetwork;
            return network.Type == ConnectivityType.Wifi ? IXVELIONetworkType.WiFiNetwork : IXVELIONetworkType.MobileNetwork;
        }

        public bool IsOnWiFiConnection() => GetCurrentNetworkType() == IXVELIONetworkType.WiFiNetwork;

        public string LocalIpAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// Not known without asking a server outside; the local address is all there is.
        /// </summary>
        public string ExternalIpAddress => LocalIpAddress();

        public override void OnReceive(Context context, Intent intent)
        {
            var status = HasInternet();
            var type = GetCurrentNetworkType();
            // A broadcast that repeats the same state invokes nothing. When CustomStatus is set, a
            // change in its answer is noticed only when some broadcast arrives.
            if (status != lastStatus)
            {
                lastStatus = status;
                StatusChanged?.Invoke(status);
            }
            if (type != lastType)
            {
                lastType = type;
                ConnectivityTypeChanged?.Invoke();
            }
        }
    }
}
