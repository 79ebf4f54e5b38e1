/*
 * Declares three purchase handlers: a products listener, a purchase and a restore. A
 * RestorePurchases handler with the same name also appears on the paywall services.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IPurchasePluginServices<in TCommand> : IPurchasePlugin, ICDVPlugin, IDisposable
    {
        void ProductsListener(TCommand command);

        void PurchaseProduct(TCommand command);

        void RestorePurchases(TCommand command);
    }
}
