using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Org.Apache.Cordova;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Purchases (issue 19): the store's products with their prices, purchase and restore through the
    /// purchase plugin, and the tickets that grant access.
    /// </summary>
    [Collection("app")]
    public class PurchaseTests
    {
        private readonly AppHost app = AppHost.Instance;
        private readonly IRepository repository = Mvx.IoCProvider.Resolve<IRepository>();

        [Fact]
        public void StoreProductsAreListedWithPricesAndAnUnpaidPurchaseLeavesTheEditionLocked()
        {
            var product = app.Exec("LibraryApiPlugin", "Process", $"[{{\"origin\":\"{app.ServerUrl}\",\"pathname\":\"/store/product/calnotor.edition.102\",\"method\":\"POST\"}}]");
            Assert.Contains("\"price\":\"R$ 19,90\"", product.Message);
            var listed = app.Exec("PurchasePlugin", "ProductsListener", "[]");
            Assert.True(listed.KeepCallback);
            Assert.Contains("\"product_id\":\"calnotor.edition.102\",\"title\":\"Cartas do Farol\",\"description\":\"Edição digital\",\"price\":\"R$ 19,90\",\"purchased\":false", listed.Message);

            Assert.Equal(PluginResult.Status.JsonException, app.Exec("PurchasePlugin", "PurchaseProduct", "[\"calnotor.edition.102\"]").ResultStatus);
            Assert.False(CanUse("calnotor.edition.102"));

            Assert.Equal(UiMessages.RestorePurchasesSuccessNoContent, Restore());
            Assert.False(CanUse("calnotor.edition.102"));
        }

        [Fact]
        public async Task TestSetPurchaseBecomesATicketWhosePassphraseChecksAndAChangedTicketIsRefused()
        {
            using (var store = new SignedStore())
            using (store.Set("test.ticket", "order-ticket"))
            {
                Assert.Equal(PluginResult.Status.Ok, app.Exec("PurchasePlugin", "PurchaseProduct", "[\"test.ticket\"]").ResultStatus);
                var ticket = await repository.QueryFirst<PurchaseTicketModel>(t => t.ProductId == "test.ticket");
                try
                {
                    Assert.Equal("order-ticket", ticket.ProviderId);
                    Assert.Equal(ticket.ComputePassphrase(), ticket.Passphrase);
                    Assert.True(CanUse("test.ticket"));

                    // Changed behind the app's back into a code ticket, which would open every edition.
                    ticket.Type = PaymentType.Code;
                    await repository.Update(ticket);
                    Assert.Equal(UiMessages.RestorePurchasesSuccess, Restore());
                    var stored = await repository.Get<PurchaseTicketModel>(ticket.Id);
                    Assert.NotEqual(stored.ComputePassphrase(), stored.Passphrase);
                    Assert.False(CanUse("test.ticket"));
                    Assert.False(CanUse("test.other"));
                }
                finally
                {
                    await repository.Delete(ticket);
                }
            }
        }

        [Fact]
        public async Task PurchaseWhoseSignatureDoesNotCheckLeavesNoTicket()
        {
            using (var store = new SignedStore())
            using (store.Set("test.forged", "order-forged", forged: true))
            {
                Assert.Equal(PluginResult.Status.JsonException, app.Exec("PurchasePlugin", "PurchaseProduct", "[\"test.forged\"]").ResultStatus);
                Assert.Null(await repository.QueryFirst<PurchaseTicketModel>(t => t.ProductId == "test.forged"));
                Assert.False(CanUse("test.forged"));
            }
        }

        [Fact]
        public async Task ExpiredSubscriptionTicketNoLongerGrantsAccess()
        {
            var ticket = new PurchaseTicketModel
            {
                ProductId = "test.subscription",
                ProviderId = "order-subscription",
                Type = PaymentType.Subscription,
                Validation = DateTime.Now.AddDays(-40),
                Expiration = DateTime.Now.AddDays(-10)
            };
            ticket.Passphrase = ticket.ComputePassphrase();
            await repository.Insert(ticket);
            try
            {
                // The purchase service reads its tickets afresh after a restore.
                Restore();
                Assert.Contains(await Mvx.IoCProvider.Resolve<IPurchaseService>().Tickets(), t => t.ProviderId == "order-subscription");
                Assert.False(CanUse("test.subscription"));
            }
            finally
            {
                await repository.Delete(ticket);
            }
        }

        /// <summary>
        /// Restores through the page, closes the dialog that answers and returns its message.
        /// </summary>
        private string Restore()
        {
            Assert.Equal(PluginResult.Status.Ok, app.Exec("PurchasePlugin", "RestorePurchases", "[]").ResultStatus);
            AlertDialog dialog = null;
            Assert.True(AppHost.WaitFor(() => (dialog = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => d.Title == UiMessages.RestorePurchasesTitle)) != null, TimeSpan.FromSeconds(10)));
            AppHost.OnMain(() => dialog.Press(DialogButtonType.Positive));
            return dialog.Message;
        }

        private static bool CanUse(string productId)
        {
            return Task.Run(() => Mvx.IoCProvider.Resolve<IContentAccessService>().CanUse(new EditionModel { ProductId = productId })).Result;
        }

        /// <summary>
        /// A key pair made here, whose public half is the store key in the config the app reads, and
        /// purchases signed with it put on the stand-in store.
        /// </summary>
        private sealed class SignedStore : IDisposable
        {
            private readonly RSA key = RSA.Create(2048);
            private readonly IConfigManager config = Mvx.IoCProvider.Resolve<IConfigManager>();
            private readonly string previous;

            public SignedStore()
            {
                previous = config.GetValue<string>(ConfigType.AndroidPurchaseKey).Result ?? string.Empty;
                config.SaveConfig(ConfigType.AndroidPurchaseKey, Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())).Wait();
            }

            public IDisposable Set(string productId, string orderId, bool forged = false)
            {
                var data = $"{{\"orderId\":\"{orderId}\",\"productId\":\"{productId}\",\"purchaseState\":0,\"purchaseToken\":\"token-{orderId}\"}}";
                var signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
                var purchase = new InAppBillingPurchase { Id = orderId, ProductId = productId, PurchaseToken = "token-" + orderId, State = PurchaseState.Purchased };
                return ((InAppBillingImplementation)CrossInAppBilling.Current).SetPurchaseForTest(ItemType.InAppPurchase, purchase,
                    forged ? data.Replace("purchaseState\":0", "purchaseState\":1") : data, signature);
            }

            public void Dispose()
            {
                config.SaveConfig(ConfigType.AndroidPurchaseKey, previous).Wait();
                key.Dispose();
            }
        }
    }
}
