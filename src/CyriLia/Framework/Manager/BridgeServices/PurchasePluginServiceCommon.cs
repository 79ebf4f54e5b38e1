/*
 * Relays store products to the JavaScript side and runs purchase commands. The constructor
 * subscribes to product and ticket events, and Dispose removes those subscriptions.
 * ProductsListener records a callback id and sends the current product list. After that, every
 * product or ticket event sends the full list again on the same callback. PurchaseProduct and
 * RestorePurchases turn the service's boolean result into OK or JSON_EXCEPTION.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IPurchasePluginServiceCommon))]
    public class PurchasePluginServiceCommon : BaseCordovaPlugin, IPurchasePluginServiceCommon
    {
        private IPurchaseService PurchaseService { get; set; }

        /// <summary>
        /// Stays empty until ProductsListener runs, so events raised before then send nothing.
        /// </summary>
        private string ProductsListenerKey { get; set; }

        public PurchasePluginServiceCommon(IPurchaseService purchaseService)
        {
            this.PurchaseService = purchaseService;

            // The service keeps references to these handlers, and through them to this plugin,
            // until Dispose removes them.
            this.PurchaseService.ProductRegistered += this.SendProducts;
            this.PurchaseService.ProductUpdated += this.SendProducts;

            this.PurchaseService.TicketRegistered += this.TicketsChanged;
            this.PurchaseService.TicketUpdated += this.TicketsChanged;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.PurchaseService.ProductRegistered -= this.SendProducts;
            this.PurchaseService.ProductUpdated -= this.SendProducts;

            this.PurchaseService.TicketRegistered -= this.TicketsChanged;
            this.PurchaseService.TicketUpdated -= this.TicketsChanged;
        }

        public void Initialize() { }

        /// <summary>
        /// Listens the products.
        /// </summary>
        /// <param name="command">Command.</param>
        public void ProductsListener(ICDVCommand command)
        {
            // A second listener call replaces the key, so only the latest callback receives
            // product lists.
            this.ProductsListenerKey = command.CallbackIdentifier;

            this.SendProducts();
        }

        /// <summary>
        /// Purchases the product.
        /// </summary>
        /// <param name="command">Command.</param>
        public async void PurchaseProduct(ICDVCommand command)
        {
            try
            {
                // The first argument is the product id. A missing argument throws and is reported
                // as JSON_EXCEPTION.
                var productId = command.Arguments[0];

                var product = new PurchaseProductModel
                {
                    ProductId = productId
                };

                var result = await this.PurchaseService.Purchase(product);

                // A false result from the service is reported with the same status as an
                // exception.
                this.ResponseWithStatus(result ? CDVResponseStatus.OK : CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
            catch
            {
                this.ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Restores the purchases.
        /// </summary>
        /// <param name="command">Command.</param>
        public async void RestorePurchases(ICDVCommand command)
        {
            var result = await this.PurchaseService.Restore();
            // True becomes OK; false becomes JSON_EXCEPTION, matching PurchaseProduct.
            this.ResponseWithStatus(result ? CDVResponseStatus.OK : CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
        }

        private async void SendProducts(List<IPurchaseProductModel> products = null)
        {
            if (string.IsNullOrEmpty(this.ProductsListenerKey))
            {
                return;
            }

            // Product events pass their own list, which is used as is. A null list, from
            // ProductsListener or a ticket change, is replaced by a fresh query of the service.
            products = products ?? await this.PurchaseService.Products();

            var wrappers = new List<WrapperPurchase>();

            // Products are wrapped one at a time, each Populate awaited in turn. An empty list
            // serializes to "[]".
            foreach (var p in products)
            {
                var w = new WrapperPurchase();
                await w.Populate(p);
                wrappers.Add(w);
            }

            var json = JsonConvert.SerializeObject(wrappers);
            // Sent with the same trailing flag as the setup-progress pushes, reusing the stored
            // callback id.
            this.ResponseWithStatusAsString(CDVResponseStatus.OK, this.ProductsListenerKey, json, true);
        }

        private void TicketsChanged(List<IPurchaseTicketModel> tickets)
        {
            // The ticket list itself is ignored; any ticket change re-sends the full product list.
            this.SendProducts();
        }
    }
}
