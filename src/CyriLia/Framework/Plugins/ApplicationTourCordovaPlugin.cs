/*
 * Exposes the application tour to Cordova as a plugin that hands each command, the progress update
 * and both callbacks to a common object received in the constructor. That object gets this plugin
 * as its back-reference, so it can reach the Cordova side, and after Dispose the plugin holds no
 * common object, so no member may be used then.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Utilities;
using MvvmCross;

namespace CyriLia.Framework.Plugins
{
    [Android.Runtime.Preserve(AllMembers = true)]
    [InstanceIoC(SpecificType = typeof(IApplicationTourPlugin))]
    [Android.Runtime.Register("ApplicationTourPlugin")]
    public class ApplicationTourCordovaPlugin : global::Cordova.Droid.CdvPlugin, IApplicationTourServices<ICDVCommand>, IApplicationTourPlugin
    {
        private IApplicationTourCommon Common { get; set; }

        public ApplicationTourCordovaPlugin(IApplicationTourCommon common)
        {
            this.Common = common;
			this.Common.plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Here base.Dispose runs first, then the back-reference is cleared before the common
            // object is disposed, so that object no longer points at this plugin.
            if (this.Common != null)
            {
                this.Common.plugin = null;
                this.Common?.Dispose();
                this.Common = null;
            }
        }

        #region IApplicationTourPlugin implementation

        /// <summary>
        /// Completed and SetupAuthorized keep no state on the plugin; reading or setting them reads
        /// or sets the delegate stored on the common object.
        /// </summary>
        public Action Completed
        {
            get
            {
                return this.Common.Completed;
            }
            set
            {
                this.Common.Completed = value;
            }
        }

        public Action<Boolean> SetupAuthorized
        {
            get
            {
                return this.Common.SetupAuthorized;
            }
            set
            {
                this.Common.SetupAuthorized = value;
            }
        }

        public void AuthorizeSetup(ICDVCommand command)
        {
            this.Common.AuthorizeSetup(command);
        }

        public void ListenAppSetupProgress(ICDVCommand command)
        {
            this.Common.ListenAppSetupProgress(command);
        }

        public void TourCompleted(ICDVCommand command)
        {
            this.Common.TourCompleted(command);
        }

        public void UpdateSetupProgress(int progress)
        {
            this.Common.UpdateSetupProgress(progress);
        }

        #endregion
    }
}
