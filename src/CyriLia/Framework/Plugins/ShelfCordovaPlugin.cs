/*
 * Exposes a Cordova plugin for shelf, edition, search and bookmark commands, most of which forward
 * the ICDVCommand unchanged to an IShelfPluginCommon resolved from the MvvmCross container.
 * InitialisePlugin sets that object's plugin field back to this instance and creates an empty
 * redirect map. RegisterRedirect is handled locally: it stores prefix-to-target pairs in the map,
 * and ShouldAllowNavigation later reads the same map to rewrite a matching URL, load the rewritten
 * one into the WebView and block the original navigation. The InterceptCommnad property keeps its
 * delegate on common rather than in this class.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Cordova.Droid;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Plugins
{
	/// <summary>
	/// Register gives the Java-side class the name ShelfCordovaPlugin; Preserve keeps all members
	/// through linking.
	/// </summary>
	[InstanceIoC(SpecificType = typeof(IShelfPlugin))]
	[Preserve(Conditional = true, AllMembers = true)]
	[Register("ShelfCordovaPlugin")]
	public class ShelfCordovaPlugin : CdvPlugin, IShelfPluginServices<ICDVCommand>
	{
		/// <summary>
		/// There is no CanResolve check before resolving, so if the container cannot supply this
		/// service the constructor fails with it; the field is null only after Dispose.
		/// </summary>
		private IShelfPluginCommon common;

	    public ShelfCordovaPlugin()
		{
			InitialisePlugin();
		}

		/// <summary>
		/// Runtime-wrapping constructor; it builds the same state as the default one, including a
		/// fresh empty RedirectMap.
		/// </summary>
		public ShelfCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle)
		{
			InitialisePlugin();
		}

		/// <summary>
		/// Here base.Dispose runs first and the shared object is released afterwards.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The as-cast lets disposal be skipped when the resolved object does not implement
			// IDisposable; nulling the field makes a repeated Dispose a no-op for this block.
			if (common != null) {
				common.plugin = null;
				(common as IDisposable)?.Dispose();
				common = null;
			}
		}

		#region services

		/// <summary>
		/// RedirectMap is assigned only here, so RegisterRedirect and ShouldAllowNavigation depend
		/// on this running in both constructors.
		/// </summary>
		private void InitialisePlugin()
		{
            common = Mvx.IoCProvider.Resolve<IShelfPluginCommon>();
			common.plugin = this;
			RedirectMap = new Dictionary<string, string>();
		}

		/// <summary>
		/// Pass-through like the other service methods: the reply to the web side comes from
		/// common.
		/// </summary>
		public void RedownloadBanca (ICDVCommand command)
		{
			common.RedownloadBanca(command);
		}
		public void OnPauseReceived (ICDVCommand command)
		{
			common.OnPauseReceived(command);
		}

		public void OnResumeReceived (ICDVCommand command)
		{
			common.OnResumeReceived(command);
		}

		public void OpenUrl(ICDVCommand command)
		{
			common.OpenUrl(command);
		}

		public void RegisterUpdateValuesHandler (ICDVCommand command)
		{
			common.RegisterUpdateValuesHandler(command);
		}

		public void RegisterReplaceValuesHandler(ICDVCommand command)
		{
			common.RegisterReplaceValuesHandler(command);
		}

		public void RegisterOfflineStatus(ICDVCommand command)
		{
			common.RegisterOfflineStatus(command);
		}

		public void RegisterConnectionStatus(ICDVCommand command)
		{
			common.RegisterConnectionStatus(command);
		}

		public void GetCategories(ICDVCommand command)
		{
			common.GetCategories(command);
		}

		public void GetFavorites(ICDVCommand command)
		{
			common.GetFavorites(command);
		}

		public void GetPins(ICDVCommand command)
		{
			common.GetPins(command);
		}

		public void Annotations(ICDVCommand command)
		{
			common.Annotations(command);
		}

		public void GetEditionsWithCategory(ICDVCommand command)
		{
			common.GetEditionsWithCategory(command);
		}

		public void GetOldestEdition(ICDVCommand command)
		{
			common.GetOldestEdition(command);
		}

		public void GetDownloadedEditions(ICDVCommand command)
		{
			common.GetDownloadedEditions(command);
		}

		public void GetEditionsStorage(ICDVCommand command)
		{
			common.GetEditionsStorage(command);
		}

		public void GetListEditionsOnPage(ICDVCommand command)
		{
			common.GetListEditionsOnPage(command);
		}

		public void RemoveEdition(ICDVCommand command)
		{
			common.RemoveEdition(command);
		}

        public void OpenEdition(ICDVCommand command)
        {
            common.OpenEdition(command);
        }

	    public void OpenEditionWithCustomDomain(ICDVCommand command)
	    {
	        common.OpenEditionWithCustomDomain(command);
	    }   
	    public void SearchInEditions(ICDVCommand command)
        {
            common.SearchInEditions(command);
        }

        public void SearchInMetadata(ICDVCommand command)
        {
            common.SearchInMetadata(command);
        }

        public void SearchInStore(ICDVCommand command)
        {
            common.SearchInStore(command);
        }

        public void RegisterUpdatePublicationsProgressHandler(ICDVCommand command)
        {
            common.RegisterUpdatePublicationsProgressHandler(command);
        }

        public void GetEditionsWithFilters(ICDVCommand command)
        {
            common.GetEditionsWithFilters(command);
        }

        public void GetPublicEditions(ICDVCommand command)
        {
            common.GetPublicEditions(command);
        }

        public void GetPublicEditionsByCategory(ICDVCommand command)
        {
            common.GetPublicEditionsByCategory(command);
        }

        public void GetEditionsByCategory(ICDVCommand command)
        {
            common.GetEditionsByCategory(command);
        }

        public void GetStoreEditions(ICDVCommand command)
        {
            common.GetStoreEditions(command);
        }

        public void GetEditionFragments(ICDVCommand command)
        {
            common.GetEditionFragments(command);
        }

        public void RemoveFavorite(ICDVCommand command)
        {
            common.RemoveFavorite(command);
        }

        public void AddFavorite(ICDVCommand command)
        {
            common.AddFavorite(command);
        }

        public void RemoveAnnotation(ICDVCommand command)
        {
            common.RemoveAnnotation(command);
        }

        public void GetDownloadedFragments(ICDVCommand command)
        {
            common.GetDownloadedFragments(command);
        }

        public void NetworkStatus(ICDVCommand command)
        {
            common.NetworkStatus(command);
        }

        public void OpenEditionFragment(ICDVCommand command)
        {
            common.OpenEditionFragment(command);
        }

        public void GetStoreCategories(ICDVCommand command)
        {
            common.GetStoreCategories(command);
        }

        public void PublicCategories(ICDVCommand command)
        {
            common.PublicCategories(command);
        }

        public void UserCategories(ICDVCommand command)
        {
            common.UserCategories(command);
        }

        public void StoreCategories(ICDVCommand command)
        {
            common.StoreCategories(command);
        }

        public void GetEditionsByStoreCategory(ICDVCommand command)
        {
            common.GetEditionsByStoreCategory(command);
        }

        public void GetBookmarks(ICDVCommand command)
        {
            common.GetBookmarks(command);
        }

        public void CreateBookmark(ICDVCommand command)
        {
            common.CreateBookmark(command);
        }

        public void RemoveBookmark(ICDVCommand command)
        {
            common.RemoveBookmark(command);
        }        
        
        #endregion

        #region redirect navigate


	    /// <summary>
	    /// Maps a URL prefix to the text that replaces it; it starts empty, so until
	    /// RegisterRedirect succeeds ShouldAllowNavigation always defers to the base class.
	    /// </summary>
	    private Dictionary<string, string> RedirectMap;

        /// <summary>
        /// Expects the arguments [prefix, target]. With fewer than two, or with either one null or
        /// empty, it replies ERROR and leaves the map unchanged. Registering an existing prefix
        /// again overwrites its target, where Add alone would throw on the duplicate key.
        /// </summary>
        public void RegisterRedirect (ICDVCommand command)
		{

		    if (command.Arguments.Count < 2) {
		        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
		        return;
		    }

		    // The null-conditional turns a null argument into a null string, which the next check
		    // rejects along with an empty one.
		    String redirect = command.Arguments[0]?.ToString();
		    String target = command.Arguments[1]?.ToString();

		    if (string.IsNullOrEmpty(redirect) || string.IsNullOrEmpty(target))
		    {
		        ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
		        return;
		    }

		    if( RedirectMap.ContainsKey(redirect) ) { 
                RedirectMap.Remove( redirect ); 
            } 

            RedirectMap.Add( redirect, target ); 

		    // OK is sent only after the pair is stored, so a web-side caller that waits for it can
		    // navigate right away.
		    ResponseWithStatus( CDVResponseStatus.OK, command.CallbackIdentifier );

        }

        /// <summary>
        /// The value is stored on common, which is an IShelfPlugin. After Dispose common is null
        /// and both accessors throw NullReferenceException.
        /// </summary>
        public Func<ICDVCommand, bool> InterceptCommnad
        {
            get => common.InterceptCommnad;
            set => common.InterceptCommnad = value;
        }

        #endregion
        
        #region not shelf methods

        /// <summary>
        /// Forwarded to common in the same way as the service methods above.
        /// </summary>
        public void OpenActivity(ICDVCommand command)
        {
            common.OpenActivity(command);
        }

        public void ShelfViewAppear(ICDVCommand command)
        {
            common.ShelfViewAppear(command);
        }

        public void ShelfViewDisappear(ICDVCommand command)
        {
            common.ShelfViewDisappear(command);
        }

        public void SearchInPublicEditions(ICDVCommand command)
        {
            common.SearchInPublicEditions(command);
        }

        public void SearchInUserEditions(ICDVCommand command)
        {
            common.SearchInUserEditions(command);
        }

        public void SearchInStoreEditions(ICDVCommand command)
        {
            common.SearchInStoreEditions(command);
        }

        public void SearchInPublicMetadata(ICDVCommand command)
        {
            common.SearchInPublicMetadata(command);
        }
         public void SearchInUserMetadata(ICDVCommand command)
        {
            common.SearchInUserMetadata(command);
        }

        public void SearchInStoreMetadata(ICDVCommand command)
        {
            common.SearchInStoreMetadata(command);
        }

        public void Highlights(ICDVCommand command)
        {
            common.Highlights(command);
        }

        public void RemoveHighlight(ICDVCommand command)
        {
            common.RemoveHighlight(command);
        }

        public void EditionSectionProgress(ICDVCommand command)
        {
            common.EditionSectionProgress(command);
        }

        public void EditionSections(ICDVCommand command)
        {
            common.EditionSections(command);
        }

        public void DownloadEditionSections(ICDVCommand command)
        {
            common.DownloadEditionSections(command);
        }

        public void DeleteEditionSections(ICDVCommand command)
        {
            common.DeleteEditionSections(command);
        }

        public void DownloadEdition(ICDVCommand command)
        {
            common.DownloadEdition(command);
        }

        public void DeleteEdition(ICDVCommand command)
        {
            common.DeleteEdition(command);
        }

	    public void GetLocalEdition(ICDVCommand command)
	    {
	        common.GetLocalEdition(command);
	    }   

        /// <summary>
        /// Last forwarding method; as with the others, the result comes from common.
        /// </summary>
        public void ShowRoute(ICDVCommand command)
        {
            common.ShowRoute(command);
        }

	    #endregion


        /// <summary>
        /// p0 is treated as the URL being navigated to; returning false stops that navigation once
        /// a replacement load has been started.
        /// </summary>
        public override Java.Lang.Boolean ShouldAllowNavigation(string p0)
        {
            foreach (var key in RedirectMap.Keys)
            {

                // Ordinal comparison at index 0 makes this a case-sensitive prefix test; a key
                // found later in the string does not match.
                if (p0.IndexOf(key, StringComparison.Ordinal) == 0)
                {
                    String redirect = RedirectMap[key];

                    String realURL = p0.Replace(key, redirect).Replace("/?", "?");

                    // The rewritten URL is loaded into this plugin's WebView instead of the one
                    // requested.
                    WebView.LoadUrlIntoView(realURL, false);

                    // Cast to Java.Lang.Boolean because the override returns the Java boxed type;
                    // false blocks the original navigation.
                    return (Java.Lang.Boolean)false;
                }
            }
            // No prefix matched, so the decision is left to the base class.
            return base.ShouldAllowNavigation(p0);
        }


    }
}
