/*
 * Answers the web view's navigation checks. AuthorizeContent and AuthorizeLink both approve every
 * url, null included, without looking at it. The injected device info is only stored.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(INavigationAccessPluginCommon))]
    public class NavigationAccessPluginCommon : BaseCordovaPlugin, INavigationAccessPluginCommon
    {
        private IDeviceInfo DeviceInfo { get; set; }

        public NavigationAccessPluginCommon(IDeviceInfo deviceInfo)
        {
            this.DeviceInfo = deviceInfo;
        }

        public bool AuthorizeContent(string url)
        {
            return true;
        }

        public bool AuthorizeLink(string url)
        {
            return true;
        }

        public void Initialize() { }
    }
}
