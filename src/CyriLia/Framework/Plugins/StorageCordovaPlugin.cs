/*
 * Exposes key-value storage commands (get, insert, and update-or-insert) as a Cordova plugin. It
 * forwards each ICDVCommand to an IStoragePluginCommon resolved from MvvmCross. Construction links
 * storageCommon back to this plugin. Dispose calls the base first, then unlinks, disposes and
 * nulls storageCommon.
 */
using System;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Plugins
{
    
    [Register("StorageCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IStoragePlugin))]
    public class StorageCordovaPlugin : CdvPlugin, IStoragePluginServices<ICDVCommand>
    {
        private IStoragePluginCommon storageCommon;

        public StorageCordovaPlugin() => this.InitialisePlugin();

        public StorageCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) => this.InitialisePlugin();
        
        private void InitialisePlugin()
        {
            this.storageCommon = Mvx.IoCProvider.Resolve<IStoragePluginCommon>();
            this.storageCommon.plugin = this;
        }

        /// <summary>
        /// Method to handle plugin destruction event
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            // A null storageCommon leaves nothing to release, so the method stops after the base
            // call.
            if(this.storageCommon == null)
                return;

            this.storageCommon.plugin = null;
            this.storageCommon?.Dispose();
            this.storageCommon = null;
        }

        public void GetValue(ICDVCommand command) => this.storageCommon.GetValue(command);

        public void InsertValue(ICDVCommand command) => this.storageCommon.InsertValue(command);

        /// <summary>
        /// Differs from InsertValue only in the common method it calls; how an existing key is
        /// treated is decided there.
        /// </summary>
        public void UpdateOrInsertValue(ICDVCommand command) => this.storageCommon.UpdateOrInsertValue(command);
    }
}
