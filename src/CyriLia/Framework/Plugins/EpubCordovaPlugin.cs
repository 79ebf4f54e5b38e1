/*
 * Connects the e-book reader's web commands to an IEpubPluginCommon resolved from MvvmCross. These
 * cover returning to the shelf, colour and font style, font size, orientation, deletion, links,
 * summaries, chapters and highlights. Each command method forwards its ICDVCommand untouched, so
 * behaviour and replies are decided by common. The plugin and common are linked at construction
 * and unlinked at Dispose.
 */
using System;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Plugins
{
    [Android.Runtime.Preserve(AllMembers = true), Android.Runtime.Register("EpubCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IEpubPlugin))]
    public class EpubCordovaPlugin : CdvPlugin, IEpubPluginService<ICDVCommand>
    {
        private IEpubPluginCommon common;
        
        public EpubCordovaPlugin() => this.InitialisePlugin();

        /// <summary>
        /// Both constructors run InitialisePlugin, so common is set whether the object is created
        /// from managed code or through a JNI handle.
        /// </summary>
        public EpubCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle) =>
            this.InitialisePlugin();

        /// <summary>
        /// Method to handle plugin destruction event
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if(this.common == null)
                return;
            
            // Clearing plugin before Dispose leaves common without a path back to this instance.
            // Common is then dropped, so later calls here would hit a null field.
            this.common.plugin = null;
            this.common?.Dispose();
            this.common = null;
        }

        private void InitialisePlugin()
        {
            this.common = Mvx.IoCProvider.Resolve<IEpubPluginCommon>();
            this.common.plugin = this;
        }

        public void BackToShelf(ICDVCommand command) => this.common.BackToShelf(command);

        public void ChangeColorStyle(ICDVCommand command) => this.common.ChangeColorStyle(command);

        public void ChangeFontStyle(ICDVCommand command) => this.common.ChangeFontStyle(command);

        public void ChangeReadingOrientation(ICDVCommand command) => this.common.ChangeReadingOrientation(command);

        public void DecreaseFontSize(ICDVCommand command) => this.common.DecreaseFontSize(command);

        public void DeleteEdition(ICDVCommand command) => this.common.DeleteEdition(command);

        public void IncreaseFontSize(ICDVCommand command) => this.common.IncreaseFontSize(command);
        
        public void OpenUrl(ICDVCommand command) => this.common.OpenUrl(command);

        public void Summaries(ICDVCommand command) => this.common.Summaries(command);

        public void GoToChapter(ICDVCommand command) => this.common.GoToChapter(command);

        public void GoToHighlight(ICDVCommand command) => this.common.GoToHighlight(command);

        public void Highlights(ICDVCommand command) => this.common.Highlights(command);
    }
}
