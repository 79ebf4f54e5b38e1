/*
 * Exposes the modal to Cordova as a plugin whose close command and CloseModal callback live on a
 * common object resolved from the MvvmCross IoC container. Both constructors resolve that object
 * and set its plugin back to this instance.
 */
using System;
using MvvmCross;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Plugins
{
    [InstanceIoC(SpecificType = typeof(IModalPlugin))]
    [Android.Runtime.Register("ModalCordovaPlugin")]
    public class ModalCordovaPlugin : global::Cordova.Droid.CdvPlugin, IModalPluginServices<ICDVCommand>, IModalPlugin
    {
        IModalPluginCommon common;

        public Action CloseModal
        {
            get
            {
                return this.common.CloseModal;
            }
            set
            {
                this.common.CloseModal = value;
            }
        }

        public ModalCordovaPlugin()
        {
            this.InitialisePlugin();
        }
        /// <summary>
        /// Used when the Android runtime wraps an existing Java object through its JNI handle; it
        /// runs the same initialisation so the common object is set on this path too.
        /// </summary>
        public ModalCordovaPlugin(IntPtr handle, Android.Runtime.JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            this.InitialisePlugin();
        }
        /// <summary>
        /// The common object is unhooked and disposed before base.Dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.common != null)
            {
                this.common.plugin = null;
                this.common.Dispose();
                this.common = null;
            }
            base.Dispose(disposing);
        }
        public void InitialisePlugin()
        {
            // Resolves through the global MvvmCross container, so IoC setup must be done before
            // the plugin is constructed.
            this.common = MvvmCross.Mvx.IoCProvider.Resolve<IModalPluginCommon>();
            this.common.plugin = this;
        }

        public void Close(ICDVCommand command)
        {
            this.common.Close(command);
        }

    }
}
