/*
 * Exposes the reader service to Cordova's web layer on Android in the same way as the paywall
 * plugin. When the plugin is built, IReaderPluginServiceCommon is resolved from the MvvmCross
 * container and given a back reference to the plugin through its plugin property. Every public
 * method forwards its command object to the same-named method on that service. Unlike the paywall
 * plugin, setup does not check whether the service is registered, and Execute is not overridden,
 * so commands go straight to the base class handling.
 */
using System;
using Cordova;
using Cordova.Droid;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Plugins;
using MvvmCross;
using Android.Runtime;

[assembly: Cordova.Android.Core.Attributes.Plugin("ReaderCordovaPlugin", typeof(CyriLia.Framework.Plugins.ReaderCordovaPlugin))]

namespace CyriLia.Framework.Plugins
{
    /// <summary>
    /// The name registered for Java is the same as in the assembly-level Plugin attribute;
    /// InstanceIoC names IReaderPlugin as the specific type.
    /// </summary>
    [Android.Runtime.RegisterAttribute("ReaderCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IReaderPlugin))]
    public class ReaderCordovaPlugin : global::Cordova.Droid.CdvPlugin, IReaderPluginService<ICDVCommand>
    {
        /// <summary>
        /// Shared reader logic doing the actual work; set during construction and cleared to null
        /// by Dispose.
        /// </summary>
        private IReaderPluginServiceCommon common;

        /// <summary>
        /// Constructor for managed creation; the handle constructor below serves Java-side
        /// activation, and both run the same setup.
        /// </summary>
        public ReaderCordovaPlugin() : base()
        {
            InitialisePluginService();
        }

        public ReaderCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            InitialisePluginService();
        }

        private void InitialisePluginService()
        {
            // Resolve is called without a CanResolve check, so building any instance depends on
            // IReaderPluginServiceCommon being registered first.
            common = Mvx.IoCProvider.Resolve<IReaderPluginServiceCommon>();
            // Back reference from the shared object to this plugin; Dispose removes it before
            // disposing the shared object.
            common.plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            // Same teardown order as the paywall plugin: base first, then unlink, dispose and null
            // common, so repeated calls skip the block.
            base.Dispose(disposing);
            if (common != null)
            {
                common.plugin = null;
                common?.Dispose();
                common = null;
            }
        }

        /// <summary>
        /// Every method from here on is a one-line forward of the command to common. This class
        /// adds no checks and returns nothing, so all handling of the command lies with common.
        /// </summary>
        public void Sections(ICDVCommand command)
        {
            common.Sections(command);
        }

        public void Pages(ICDVCommand command)
        {
            common.Pages(command);
        }

        /// <summary>
        /// Favorites, RemoveFavorite and AddFavorite go to three separate methods on common; this
        /// class keeps no favorite state between the calls.
        /// </summary>
        public void Favorites(ICDVCommand command)
        {
            common.Favorites(command);
        }

        public void RemoveFavorite(ICDVCommand command)
        {
            common.RemoveFavorite(command);
        }

        public void AddFavorite(ICDVCommand command)
        {
            common.AddFavorite(command);
        }

        public void Annotations(ICDVCommand command)
        {
            common.Annotations(command);
        }

        /// <summary>
        /// The search commands share no state in this class; each call is forwarded on its own.
        /// </summary>
        public void LastSearches(ICDVCommand command)
        {
            common.LastSearches(command);
        }

        public void Search(ICDVCommand command)
        {
            common.Search(command);
        }

        public void CleanSearches(ICDVCommand command)
        {
            common.CleanSearches(command);
        }

        public void UpdateContent(ICDVCommand command)
        {
            common.UpdateContent(command);
        }

        public void ReplaceContent(ICDVCommand command)
        {
            common.ReplaceContent(command);
        }

        /// <summary>
        /// Navigation commands pass straight through; this class does not track the current page,
        /// section or index.
        /// </summary>
        public void ShowPage(ICDVCommand command)
        {
            common.ShowPage(command);
        }

        public void ShowPageSet(ICDVCommand command)
        {
            common.ShowPageSet(command);
        }

        public void GoToIndex(ICDVCommand command)
        {
            common.GoToIndex(command);
        }

        public void OpenUrl(ICDVCommand command)
        {
            common.OpenUrl(command);
        }

        public void Download(ICDVCommand command)
        {
            common.Download(command);
        }

        public void OpenVellaRenWebsite(ICDVCommand command)
        {
            common.OpenVellaRenWebsite(command);
        }

        public void BackToShelf(ICDVCommand command)
        {
            common.BackToShelf(command);
        }

        public void BackToCover(ICDVCommand command)
        {
            common.BackToCover(command);
        }

        public void ShowBackToShelfButton(ICDVCommand command)
        {
            common.ShowBackToShelfButton(command);
        }

        public void OpenSideMenu(ICDVCommand command)
        {
            common.OpenSideMenu(command);
        }

        public void CloseSideMenu(ICDVCommand command)
        {
            common.CloseSideMenu(command);
        }

        public void DeleteEdition(ICDVCommand command)
        {
            common.DeleteEdition(command);
        }

        /// <summary>
        /// LaserPointer and CheckLaserPointer forward independently; nothing in this class links
        /// one call to the other.
        /// </summary>
        public void LaserPointer(ICDVCommand command)
        {
            common.LaserPointer(command);
        }

        public void Highlights(ICDVCommand command)
        {
            common.Highlights(command);
        }

        public void PageActive(ICDVCommand command)
        {
            common.PageActive(command);
        }

        public void CheckLaserPointer(ICDVCommand command)
        {
            common.CheckLaserPointer(command);
        }

        public void RichAnnotations(ICDVCommand command)
        {
            common.RichAnnotations(command);
        }

        /// <summary>
        /// Obsolete only makes C# callers get a compiler warning; the method still forwards, so it
        /// keeps working for anything that invokes it.
        /// </summary>
        [Obsolete]
        public void ShowRichAnnotation(ICDVCommand command)
        {
            common.ShowRichAnnotation(command);
        }

        [Obsolete]
        public void AddRichAnnotation(ICDVCommand command)
        {
            common.AddRichAnnotation(command);
        }

        [Obsolete]
        public void RemoveRichAnnotation(ICDVCommand command)
        {
            common.RemoveRichAnnotation(command);
        }

        /// <summary>
        /// The remaining rich annotation commands are not marked Obsolete and forward the same way
        /// as the rest.
        /// </summary>
        public void RichAnnotationChangeVisibility(ICDVCommand command)
        {
            common.RichAnnotationChangeVisibility(command);
        }

        public void CheckFavoriteState(ICDVCommand command)
        {
            common.CheckFavoriteState(command);
        }

        public void RichAnnotationChangeHandle(ICDVCommand command)
        {
            common.RichAnnotationChangeHandle(command);
        }

        public void RichAnnotationChangeEditMode(ICDVCommand command)
        {
            common.RichAnnotationChangeEditMode(command);
        }

        public void RichAnnotationEditModeChangeHandle(ICDVCommand command)
        {
            common.RichAnnotationEditModeChangeHandle(command);
        }
    }
}
