/*
 * Passes alert and OAuth2 commands unchanged to a handler resolved from the IoC container. This
 * happens in either constructor, including the Android runtime's handle-wrapping one. The handler
 * is given a reference to this plugin, which Dispose removes before disposing the handler and
 * dropping it, so a second Dispose finds nothing to release.
 */
using System;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Plugins
{
    /// <summary>
    /// Forwards the alert and OAuth2 commands to the shared IUtilPluginCommon.
    /// </summary>
    [Register("UtilCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IUtilPlugin))]
    public class UtilCordovaPlugin : CdvPlugin, IUtilPluginServices<ICDVCommand>
    {
        private IUtilPluginCommon common;

        public UtilCordovaPlugin() => this.InitialisePlugin();

        public UtilCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) => this.InitialisePlugin();

        private void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<IUtilPluginCommon>();
            this.common.plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // A repeated Dispose returns here, because the first one left the field null.
            if (this.common == null)
                return;

            this.common.plugin = null;
            this.common.Dispose();
            this.common = null;
        }

        public void Alert(ICDVCommand command) => this.common.Alert(command);

        public void OAuth2(ICDVCommand command) => this.common.OAuth2(command);

        public void OAuth2Login(ICDVCommand command) => this.common.OAuth2Login(command);
    }
}
