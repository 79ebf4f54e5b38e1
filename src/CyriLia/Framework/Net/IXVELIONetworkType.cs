/*
 * Three connectivity states; NoNetwork is 0 and so the default value.
 */
namespace CyriLia.Framework.Net
{
    public enum IXVELIONetworkType
    {
        NoNetwork, WiFiNetwork, MobileNetwork
    }
}
