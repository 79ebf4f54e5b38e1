// Stand-in for the Plugin.InAppBilling store billing library (not served here). The stand-in store
// is unpaid: it holds no purchase, refuses every purchase request as not paid and restores nothing.
// It answers product queries from its small catalogue below (the products the store editions of the
// stand-in server carry, with the store's title and price). Only a test's own call to
// SetPurchaseForTest puts a purchase in it; nothing
// else (no start, setting, environment variable or date) does. Purchases it hands out still pass
// the app's verifier, and the signature check is a real RSA check against the key it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public partial class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>
        /// The store's catalogue, keyed by product id.
        /// </summary>
        private static readonly Dictionary<string, InAppBillingProduct> catalogue = new[]
        {
            new InAppBillingProduct { ProductId = "pub.chemistry_basics", Name = "Chemistry Basics", Description = "Clara Nunes", LocalizedPrice = "R$ 29,90", CurrencyCode = "BRL" },
        }.ToDictionary(p => p.ProductId);

        private readonly List<(ItemType Type, InAppBillingPurchase Purchase, string SignedData, string Signature)> purchases =
            new List<(ItemType, InAppBillingPurchase, string, string)>();

        /// <summary>
        /// For tests only: the store now holds this purchase, with the signed data and signature
        /// the store would give it. Disposing the result takes the purchase out again.
        /// </summary>
        public IDisposable SetPurchaseForTest(ItemType itemType, InAppBillingPurchase purchase, string signedData, string signature)
        {
            var held = (itemType, purchase, signedData, signature);
            lock (purchases)
            {
                purchases.Add(held);
            }

            return new Removal(() => { lock (purchases) purchases.Remove(held); });
        }

        private sealed class Removal : IDisposable
        {
            private readonly Action remove;

            public Removal(Action remove) { this.remove = remove; }

            public void Dispose() => remove();
        }

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(productIds.Where(catalogue.ContainsKey).Select(id => catalogue[id]).ToList());
        }

        public async Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            var result = new List<InAppBillingPurchase>();
            foreach (var held in Held(itemType))
            {
                if (await Verified(held, verifyPurchase).ConfigureAwait(false))
                    result.Add(held.Purchase);
            }

            return result;
        }

        public async Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            var held = Held(itemType).FirstOrDefault(p => p.Purchase.ProductId == productId);
            if (held.Purchase == null)
                throw new InAppBillingPurchaseException(PurchaseError.PaymentInvalid, "Not paid: the stand-in store holds no purchase of " + productId);

            return await Verified(held, verifyPurchase).ConfigureAwait(false) ? held.Purchase : null;
        }

        private List<(ItemType Type, InAppBillingPurchase Purchase, string SignedData, string Signature)> Held(ItemType itemType)
        {
            lock (purchases)
            {
                return purchases.Where(p => p.Type == itemType).ToList();
            }
        }

        private static async Task<bool> Verified((ItemType Type, InAppBillingPurchase Purchase, string SignedData, string Signature) held, IInAppBillingVerifyPurchase verifyPurchase)
        {
            return verifyPurchase == null
                || await verifyPurchase.VerifyPurchase(held.SignedData, held.Signature, held.Purchase.ProductId, held.Purchase.Id).ConfigureAwait(false);
        }

        /// <summary>
        /// The store's signature check: signature is the Base64 SHA1withRSA signature of the signed
        /// data, publicKey the app's Base64 X.509 RSA public key. Anything missing or malformed
        /// fails the check.
        /// </summary>
        public static class InAppBillingSecurity
        {
            public static bool VerifyPurchase(string publicKey, string signedData, string signature)
            {
                if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature))
                    return false;

                try
                {
                    using (var rsa = RSA.Create())
                    {
                        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                        return rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature),
                            HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
