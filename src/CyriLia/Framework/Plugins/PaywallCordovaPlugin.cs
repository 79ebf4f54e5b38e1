/*
 * Exposes the paywall service to Cordova's web layer on Android. When built, the plugin resolves
 * an IPaywallPluginCommon from the MvvmCross container and links that object back to itself
 * through its plugin property. Each public method then hands its command object to the method of
 * the same name on it. Dispose undoes the link, and Execute refuses all work when no service was
 * resolved.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Plugins;
using MvvmCross;
using Android.Runtime;

[assembly: Cordova.Android.Core.Attributes.Plugin("PaywallCordovaPlugin", typeof(CyriLia.Framework.Plugins.PaywallCordovaPlugin))]

namespace CyriLia.Framework.Plugins
{
    /// <summary>
    /// The Java-visible name given here is the same as the name in the assembly-level Plugin
    /// attribute above; InstanceIoC names IPaywallPlugin as the specific type.
    /// </summary>
    [Android.Runtime.RegisterAttribute("PaywallCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IPaywallPlugin))]
    public class PaywallCordovaPlugin : global::Cordova.Droid.CdvPlugin, IPaywallPluginServices<ICDVCommand>
    {
        /// <summary>
        /// Shared paywall logic that does the real work; it stays null when the container had no
        /// registration, and becomes null again after Dispose.
        /// </summary>
        private IPaywallPluginCommon common;

        /// <summary>
        /// Both constructors run the same setup, so a plugin created from managed code and one
        /// activated from Java through the handle constructor end up in the same state.
        /// </summary>
        public PaywallCordovaPlugin()
        {
            InitialisePlugin();
        }

        /// <summary>
        /// Activation constructor taking a JNI handle and its ownership, both passed straight to
        /// the base class.
        /// </summary>
        public PaywallCordovaPlugin(IntPtr handle, Android.Runtime.JniHandleOwnership jniHandle) : base(handle, jniHandle)
        {
            InitialisePlugin();
        }

        /// <summary>
        /// Base disposal runs first. Then the back reference on common is cleared before common is
        /// disposed, so the shared object no longer points at this plugin while it tears down.
        /// Nulling the field makes a second Dispose skip the block.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (common != null)
            {
                common.plugin = null;
                common?.Dispose();
                common = null;
            }
        }

        private void InitialisePlugin()
        {
            // With no service registered the plugin is still built, and answers every command as
            // an invalid action (see Execute).
            if (!Mvx.IoCProvider.CanResolve<IPaywallPluginCommon>())
                return;
            // The back reference set next lets the shared object reach this plugin; Dispose clears
            // it again.
            common = Mvx.IoCProvider.Resolve<IPaywallPluginCommon>();
            common.plugin = this;
        }

        public override bool Execute(string p0, string p1, Org.Apache.Cordova.CallbackContext p2)
        {
            // When common is null this returns false without calling base.Execute; otherwise the
            // base result is returned as is.
            return common != null && base.Execute(p0, p1, p2);
        }

        /// <summary>
        /// Each method below passes its command unchanged to the matching method on common, adds no
        /// checks of its own and returns nothing, so all of them rely on common being set.
        /// </summary>
        public void Authenticate(ICDVCommand command)
        {
            common.Authenticate(command);
        }

        public void ResetPassword(ICDVCommand command)
        {
            common.ResetPassword(command);
        }

        public void RegisterTokenUser(ICDVCommand command)
        {
            common.RegisterTokenUser(command);
        }

        public void Logout(ICDVCommand command)
        {
            common.Logout(command);
        }

        public void GetInstitutions(ICDVCommand command)
        {
            common.GetInstitutions(command);
        }

        public void RegisterUser(ICDVCommand command)
        {
            common.RegisterUser(command);
        }

        public void RegisterLogoutHandler(ICDVCommand command)
        {
            common.RegisterLogoutHandler(command);
        }

        public void RegisterCreditsHandler(ICDVCommand command)
        {
            common.RegisterCreditsHandler(command);
        }

        public void GetMemoryDiskUsage(ICDVCommand command)
        {
            common.GetMemoryDiskUsage(command);
        }

        public void GetUserCredits(ICDVCommand command)
        {
            common.GetUserCredits(command);
        }

        public void IsFirstAccess(ICDVCommand command)
        {
            common.IsFirstAccess(command);
        }

        public void FinishIntro(ICDVCommand command)
        {
            common.FinishIntro(command);
        }

        public void AuthenticateWithCustomParameters(ICDVCommand command)
        {
            common.AuthenticateWithCustomParameters(command);
        }

        public void AuthenticateWithContent(ICDVCommand command)
        {
            common.AuthenticateWithContent(command);
        }

        public void RefreshUserInfo(ICDVCommand command)
        {
            common.RefreshUserInfo(command);
        }

        public void BuyProduct(ICDVCommand commnad)
        {
            common.BuyProduct(commnad);
        }

        public void RestorePurchases(ICDVCommand command)
        {
            common.RestorePurchases(command);
        }
    }
}
