/*
 * Exposes application-level commands (sub-domain change, setting and reading config) as an Android
 * Cordova plugin. It hands each ICDVCommand unchanged to an IApplicationPluginCommon resolved from
 * the MvvmCross container. Both constructors resolve that object and give it a back-reference to
 * this plugin. Dispose clears the reference and releases the object, so the command methods work
 * only between construction and disposal.
 */
using System;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Plugins
{
    [Android.Runtime.Preserve(AllMembers = true), Android.Runtime.Register("ApplicationPlugin")]
    [InstanceIoC(SpecificType = typeof(IApplicationPlugin))]
    public class ApplicationCordovaPlugin : CdvPlugin, IApplicationPluginServices<ICDVCommand>
    {
        private IApplicationPluginCommon common;
        
        public ApplicationCordovaPlugin() => this.InitialisePlugin();

        /// <summary>
        /// Java interop constructor, used when the runtime builds the managed peer from an existing
        /// handle. It must initialise common as well.
        /// </summary>
        public ApplicationCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) =>
            this.InitialisePlugin();

        /// <summary>
        /// Method to handle plugin destruction event
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if(this.common == null)
                return;

            this.common.plugin = null;
            this.common?.Dispose();
            this.common = null;
        }

        private void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<IApplicationPluginCommon>();
            this.common.plugin = this;
        }

        public void ChangeSubDomain(ICDVCommand command) => this.common.ChangeSubDomain(command);

        public void SetConfig(ICDVCommand command) => this.common.SetConfig(command);

        public void GetConfig(ICDVCommand command) => this.common.GetConfig(command);
    }
}
