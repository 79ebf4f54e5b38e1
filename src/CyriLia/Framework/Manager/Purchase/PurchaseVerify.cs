/*
 * Checks a store purchase signature against a key read from configuration and, when it passes,
 * records the signed data in a ticket model for that product. The key is written to the shared
 * static AndroidPurchase.PurchaseKey before each check. Verified tickets are kept in Models, so a
 * repeat verification for the same product updates one model instead of adding another.
 */
using Plugin.InAppBilling.Abstractions;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Purchase
{
    public class PurchaseVerify : IInAppBillingVerifyPurchase
    {
        public Dictionary<string, IPurchaseTicketModel> Models { get; }

        public PurchaseVerify()
        {
            Models = new Dictionary<string, IPurchaseTicketModel>();
        }

        public PurchaseVerify(IPurchaseTicketModel model)
        {
            Models = new Dictionary<string, IPurchaseTicketModel>();
            Models[model.ProductId] = model;
        }
        
        public async Task<bool> VerifyPurchase (string signedData, string signature, string productId = null, string transactionId = null)
        {
            // The store's public key is the one the config holds.
            AndroidPurchase.PurchaseKey = await MvvmCross.Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<string>(ConfigType.AndroidPurchaseKey).ConfigureAwait(false);
            // A failed check returns before Models is touched.
            if (!Plugin.InAppBilling.InAppBillingImplementation.InAppBillingSecurity.VerifyPurchase
                 (
                     AndroidPurchase.PurchaseKey,
                     signedData,
                     signature
                 ))
            {
                return false;
            }

            IPurchaseTicketModel model = null;

            // productId must not be null here, because Dictionary keys cannot be null.
            if (Models.ContainsKey(productId))
            {
                model = Models[productId];
            }
            else
            {

                model = MvvmCross.Mvx.IoCProvider.Resolve<IPurchaseTicketModel>();
                model.ProductId = productId;

                Models[productId] = model;
            }

            // These fields are overwritten on every successful verification of the product.
            model.ProviderId = transactionId;
            model.Signature = signature;
            model.Data = signedData;

            return true;
        }
    }
}
