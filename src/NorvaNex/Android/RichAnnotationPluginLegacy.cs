/*
 * Cordova plugin that keeps a RichAnnotationPluginCommon and forwards every bridge command and the
 * model to it. The shared object gets a back reference to this plugin on creation, which Dispose
 * clears. The URL hooks allow all requests and navigation and never open URLs externally.
 */
using Cordova.Droid;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Model;
using System;

namespace NorvaNex.Android
{
    public class RichAnnotationPluginLegacy : CdvPlugin, IRichAnnotationPlugin
    {
        public RichAnnotationPluginCommon Common { get; set; }

        public IRichAnnotationModel Model
        {
            get { return Common?.Model; }
            // Unlike the getter, the setter needs Common to exist, which no longer holds after
            // Dispose.
            set { Common.Model = value; }
        }

        public RichAnnotationPluginLegacy()
        {
            InitialisePlugin();
        }

        /// <summary>
        /// Constructor used by the Xamarin runtime when a Java-side instance needs a managed peer;
        /// it sets up Common the same way.
        /// </summary>
        public RichAnnotationPluginLegacy(IntPtr handle, global::Android.Runtime.JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            InitialisePlugin();
        }

        public void InitialisePlugin()
        {
            Common = new RichAnnotationPluginCommon();
            Common.Plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Common?.Dispose();
            // Clearing the back reference breaks the link between plugin and shared object so
            // neither keeps the other reachable.
            if (Common != null)
            {
                Common.Plugin = null;
            }
            Common = null;
        }

        public void GetContent(ICDVCommand command)
        {
            // The command handlers below all delegate to Common and rely on it being set, as it is
            // from construction until Dispose.
            Common.GetContent(command);
        }

        public void SetContent(ICDVCommand command)
        {
            Common.SetContent(command);
        }

        public void PageScale(ICDVCommand command)
        {
            Common.PageScale(command);
        }

        public void Close(ICDVCommand command)
        {
            Common.Close(command);
        }

        public void RegisterToolsHandler(ICDVCommand command)
        {
            Common.RegisterToolsHandler(command);
        }

        public void PreviewPage(ICDVCommand command)
        {
            Common.PreviewPage(command);
        }

        public void RegisterConnectionStatus(ICDVCommand command)
        {
            Common.RegisterConnectionStatus(command);
        }

        public override Java.Lang.Boolean ShouldAllowRequest(string url)
        {
            return new Java.Lang.Boolean(true);
        }

        public override Java.Lang.Boolean ShouldOpenExternalUrl(string url)
        {
            return new Java.Lang.Boolean(false);
        }

        public override Java.Lang.Boolean ShouldAllowBridgeAccess(string url)
        {
            // Bridge access is decided by the default policy and the other plugins.
            return null;
        }

        public override Java.Lang.Boolean ShouldAllowNavigation(string url)
        {
            return new Java.Lang.Boolean(true);
        }
    }
}
