/*
 * Exposes a Cordova plugin whose public command methods each pass the ICDVCommand unchanged to an
 * ILearningPluginCommon resolved from the MvvmCross IoC container. Both constructors run
 * InitialisePlugin, which resolves that object and sets its plugin field to this instance, so the
 * shared object can reach back to the plugin. Dispose breaks that link and releases the object.
 * Execute returns false without calling the base class when nothing was resolved.
 */
using System;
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
	/// Preserve with AllMembers keeps every member through linking, and Register gives the
	/// Java-side class the name LearningCordovaPlugin.
	/// </summary>
	[InstanceIoC(SpecificType = typeof(ILearningPlugin))]
	[Preserve(Conditional=true,AllMembers=true)]
	[Register ("LearningCordovaPlugin")]
    public class LearningCordovaPlugin : CdvPlugin, ILearningPluginService<ICDVCommand>
	{
		/// <summary>
		/// Null when the container had no registration, and again after Dispose; Execute checks it
		/// before passing anything on.
		/// </summary>
		private ILearningPluginCommon common;

		public LearningCordovaPlugin()
		{
			InitialisePlugin();
		}

		/// <summary>
		/// Used by the Xamarin runtime when it wraps an existing Java object; it wires the shared
		/// service the same way as the default constructor.
		/// </summary>
		public LearningCordovaPlugin(IntPtr handle, JniHandleOwnership jniHandle) : base(handle, jniHandle)
		{
			InitialisePlugin();
		}

		/// <summary>
		/// The back-reference is cleared before disposing so the shared object no longer holds this
		/// plugin, and the field is nulled so a second Dispose call skips the block.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (common != null) {
				common.plugin = null;
				common.Dispose();
				common = null;
			}
			base.Dispose(disposing);
		}

        #region services

        private void InitialisePlugin()
		{
			// With no service registered the plugin is still built, and answers every command as
			// an invalid action (see Execute).
			if (!Mvx.IoCProvider.CanResolve<ILearningPluginCommon>())
				return;
		    common = Mvx.IoCProvider.Resolve<ILearningPluginCommon>();
			common.plugin = this;		
		}

		/// <summary>
		/// With common null the base class never sees the command and false is returned; otherwise
		/// the base result is returned as is.
		/// </summary>
		public override bool Execute(string p0, string p1, Org.Apache.Cordova.CallbackContext p2)
		{
			return common != null && base.Execute(p0, p1, p2);
		}

		/// <summary>
		/// Like each method below, a pure pass-through: any reply to the web side is produced by
		/// common, not here.
		/// </summary>
		public void ApplicationHost (ICDVCommand command)
		{
			common.ApplicationHost(command);
		}

		public void UserInfo (ICDVCommand command)
		{
			common.UserInfo(command);
		}

		public void Request (ICDVCommand command)
		{
			common.Request(command);
		}
	    
		public void ActivityInfo(ICDVCommand command)
		{
			common.ActivityInfo(command);
		}
		public void RegisterActivityHandler (ICDVCommand command)
		{
			common.RegisterActivityHandler(command);
		}		
		public void RegisterOfferHandler (ICDVCommand commad)
		{
			common.RegisterOfferHandler(commad);
		}
		public void ResolveOffers(ICDVCommand command)
		{
			common.ResolveOffers(command);
		}

		public void LocalOffers(ICDVCommand command)
		{
			common.LocalOffers(command);
		}

		public void RemoteOffers(ICDVCommand command)
		{
			common.RemoteOffers(command);
		}

		public void DownloadOffers(ICDVCommand command)
		{
			common.DownloadOffers(command);
		}

		public void DeleteOffers(ICDVCommand command)
		{
			common.DeleteOffers(command);
		}

	    public void DownloadActivities(ICDVCommand command)
	    {
	        common.DownloadActivities(command);
	    }

	    public void DeleteActivities(ICDVCommand command)
	    {
	        common.DeleteActivities(command);
	    }

        public void DownloadedOffers(ICDVCommand command)
		{
			common.DownloadedOffers(command);
		}

		public void RegisterOffer(ICDVCommand command)
		{
			common.RegisterOffer(command);
		}

		public void ResolveOffer(ICDVCommand command)
		{    
			common.ResolveOffer(command);
		}

	    public void OpenWebPlayer(ICDVCommand command)
	    {
	       common.OpenWebPlayer(command);
	    }

	    public void SendAnswer(ICDVCommand command)
	    {
	       common.SendAnswer(command);
	    }

        public void OpenPlayer(ICDVCommand command)
	    {
	        common.OpenPlayer(command);
	    }

	    #endregion
        
	}
}
