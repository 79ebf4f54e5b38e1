/*
 * Each command is handed straight to a shared handler, which is resolved from the IoC container in
 * both constructors. One constructor is used when the app creates the plugin. The other is the
 * Android runtime's handle-and-ownership constructor for wrapping an existing Java object. Both
 * link the handler back to this plugin. Dispose runs the base disposal first, then clears that
 * link and disposes the handler.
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
    /// Forwards the message-bus commands to the shared IGlobalMessagePluginCommon, which keeps the
    /// channel subscriptions across web views.
    /// </summary>
    [Register("GlobalMessageCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IGlobalMessagePlugin))]
    public class GlobalMessageCordovaPlugin : CdvPlugin, IGlobalMessageServices<ICDVCommand>
    {
        private IGlobalMessagePluginCommon common;

        public GlobalMessageCordovaPlugin() => this.InitialisePlugin();

        public GlobalMessageCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) => this.InitialisePlugin();

        private void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<IGlobalMessagePluginCommon>();
            // The back reference lets the shared handler reach this plugin. Dispose clears it
            // before disposing the handler.
            this.common.plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // After the first Dispose the field is null, so a later call stops here instead of
            // disposing the handler twice.
            if (this.common == null)
                return;

            this.common.plugin = null;
            this.common.Dispose();
            this.common = null;
        }

        public void Subscribe(ICDVCommand command) => this.common.Subscribe(command);

        public void Unsubscribe(ICDVCommand command) => this.common.Unsubscribe(command);

        public void SendMessage(ICDVCommand command) => this.common.SendMessage(command);
    }
}
