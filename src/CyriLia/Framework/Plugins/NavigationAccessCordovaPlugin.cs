/*
 * Lets a common object given at construction decide which URLs the Cordova web view may load,
 * navigate to, open externally or give bridge access. Requests, navigations and bridge access all
 * go through AuthorizeContent, while external URLs go through AuthorizeLink; each result is cast
 * to a Java Boolean for the Cordova overrides.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Plugins
{
    [Android.Runtime.Register("NavigationAccessCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(INavigationAccessPlugin))]
    public class NavigationAccessCordovaPlugin : global::Cordova.Droid.CdvPlugin, INavigationAccessPluginServices<ICDVCommand>, INavigationAccessPlugin
    {
        private INavigationAccessPluginCommon Common { get; set; }

        public NavigationAccessCordovaPlugin(INavigationAccessPluginCommon common)
        {
            this.Common = common;
			this.Common.plugin = this;
        }

        /// <summary>
        /// The back-reference is cleared before the common object is disposed and dropped, and
        /// base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.Common != null)
            {
                this.Common.plugin = null;
            }

            this.Common?.Dispose();
            this.Common = null;
            base.Dispose(disposing);
        }

        public override Java.Lang.Boolean ShouldAllowRequest(string p0)
        {
            return (Java.Lang.Boolean)this.Common.AuthorizeContent(p0);
        }

        public override Java.Lang.Boolean ShouldAllowNavigation(string p0)
        {
            return (Java.Lang.Boolean)this.Common.AuthorizeContent(p0);
        }

        /// <summary>
        /// External links use a separate check from in-app content, so one URL can be allowed by
        /// one check and refused by the other.
        /// </summary>
        public override Java.Lang.Boolean ShouldOpenExternalUrl(string p0)
        {
            return (Java.Lang.Boolean)this.Common.AuthorizeLink(p0);
        }
        public override Java.Lang.Boolean ShouldAllowBridgeAccess(string p0)
        {
            return (Java.Lang.Boolean)this.Common.AuthorizeContent(p0);
        }
    }
}
