/*
 * Forwards Cordova purchase commands for listening to products, buying and restoring to a common
 * object given at construction, which gets this plugin as its back-reference.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Plugins
{
    [Android.Runtime.Register("PurchaseCordovaPlugin")]
    [InstanceIoC(SpecificType = typeof(IPurchasePlugin))]
    public class PurchaseCordovaPlugin : global::Cordova.Droid.CdvPlugin, IPurchasePluginServices<ICDVCommand>, IPurchasePlugin
    {
        private IPurchasePluginServiceCommon Common { get; set; }

        public PurchaseCordovaPlugin(IPurchasePluginServiceCommon common)
        {
            this.Common = common;
			this.Common.plugin = this;
        }

        /// <summary>
        /// base.Dispose runs before the common object is disposed and set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.Common?.Dispose();
            this.Common = null;
        }

        #region IPurchasePluginServices implementation

        /// <summary>
        /// The as-cast gives null when the common object does not implement IPurchasePluginServices
        /// of ICDVCommand, and the call then throws, so the object passed in must implement it.
        /// </summary>
        public void ProductsListener(ICDVCommand command)
        {
            (this.Common as IPurchasePluginServices<ICDVCommand>).ProductsListener(command);
        }

        public void PurchaseProduct(ICDVCommand command)
        {
            (this.Common as IPurchasePluginServices<ICDVCommand>).PurchaseProduct(command);
        }

        public void RestorePurchases(ICDVCommand command)
        {
            (this.Common as IPurchasePluginServices<ICDVCommand>).RestorePurchases(command);
        }

        #endregion
    }
}
