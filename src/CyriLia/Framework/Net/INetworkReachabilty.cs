/*
 * Covers network status: internet and Wi-Fi checks, network type, IP addresses, a settable
 * CustomStatus function and change callbacks.
 */
using System;

namespace CyriLia.Framework.Net
{
    public interface INetworkReachabilty
    {
        Func<bool> CustomStatus { get; set; }
        bool HasInternet();
        IXVELIONetworkType GetCurrentNetworkType();
        Action<bool> StatusChanged { get; set; }
        Action ConnectivityTypeChanged { get; set; }
        string LocalIpAddress();
        string ExternalIpAddress { get; }
        bool IsOnWiFiConnection();
    }
}
