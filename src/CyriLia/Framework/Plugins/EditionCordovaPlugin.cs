/*
 * Exposes edition operations to a Cordova web view as a native Android plugin: each public method
 * hands the ICDVCommand it gets from the JavaScript side, unchanged, to an IEditionPluginCommon
 * resolved from the MvvmCross container. Both constructors run Setup, which gives that shared
 * object a back-reference to this plugin. Dispose removes that link before disposing the shared
 * object, so the two are torn down together.
 */
using Android.OS;
using Android.Runtime;
using Android.Util;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Services;
using System;
using System.Net.Http;

namespace CyriLia.Framework.Plugins
{
    /// <summary>
    /// Register gives the managed class this fixed Java class name instead of a generated one.
    /// </summary>
    [Register("EditionCordovaPlugin")]
    [InstanceIoCAttribute(SpecificType = typeof(IEditionPlugin))]
    public class EditionCordovaPlugin : global::Cordova.Droid.CdvPlugin, IEditionPluginServices<ICDVCommand>
    {
        public IEditionPluginCommon Common { get; set; }

        public EditionCordovaPlugin() : base()
        {
            Setup();
        }

        /// <summary>
        /// The Xamarin runtime uses this handle constructor when it wraps an existing Java object,
        /// so it must also run Setup; otherwise Common stays null and every command throws.
        /// </summary>
        public EditionCordovaPlugin(IntPtr handle, Android.Runtime.JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            Setup();
        }

        private void Setup()
        {
            // Common must be set before any command arrives, because none of the forwarding
            // methods checks for null.
            Common = Mvx.IoCProvider.Resolve<IEditionPluginCommon>();
            Common.plugin = this;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            // Dispose may run more than once; after the first run Common is null and this guard
            // returns at once.
            if (Common == null) return;
            
            // Clearing the back-reference first means the shared object no longer points at this
            // plugin while it disposes.
            Common.plugin = null;
            Common.Dispose();
            Common = null;
        }


        public void InsertEditions(ICDVCommand command) => Common.InsertEditions(command);
        
        public void DownloadEditions(ICDVCommand command) => Common.DownloadEditions(command);

        public void DownloadEditionsById(ICDVCommand command) => Common.DownloadEditionsById(command);

        public void DeleteEditionsById(ICDVCommand command) => Common.DeleteEditionsById(command);
        
        public void PublicEditions(ICDVCommand command) => Common.PublicEditions(command);

        public void PublicEditionsByCategory(ICDVCommand command) => Common.PublicEditionsByCategory(command);
        
        public void PrivateEditionsByCategory(ICDVCommand command) => Common.PrivateEditionsByCategory(command);
        
        public void StoreEditionsByCategory(ICDVCommand command) => Common.StoreEditionsByCategory(command);
        
        public void Interests(ICDVCommand command) => Common.Interests(command);

        public void SearchInPublicFacetable(ICDVCommand command) => Common.SearchInPublicFacetable(command);
        
        public void SearchInUserFacetable(ICDVCommand command) => Common.SearchInUserFacetable(command);

        public void PublicEditionsByAuthor(ICDVCommand command) => Common.PublicEditionsByAuthor(command);

        public void PrivateEditionsByAuthor(ICDVCommand command) => Common.PrivateEditionsByAuthor(command);

        public void PublicEditionsByPublisher(ICDVCommand command) => Common.PublicEditionsByPublisher(command);

        public void PrivateEditionsByPublisher(ICDVCommand command) => Common.PrivateEditionsByPublisher(command);

        public void AddRating(ICDVCommand command) => Common.AddRating(command);

        public void SaveRating(ICDVCommand command) => Common.SaveRating(command);

    }
}
