/*
 * Drives the app's purchase plugin and library API through AppHost.Exec. The tests check that the
 * store product is listed with its price, that a purchase or restore either stores a ticket that
 * authorizes the store edition or leaves it locked, and that a changed or expired ticket no longer
 * grants access. Every access check reads the edition through StoreEdition, which searches the
 * store with a LibraryApiPlugin request. SignedStore puts a freshly generated RSA public key in
 * the config and registers a purchase signed with it on the billing implementation; on dispose it
 * puts the previous key back. Tickets a test creates are deleted in finally blocks, so later tests
 * in the shared "app" collection do not find them.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Purchases: the store edition's product with its price, purchase and restore through
    /// the purchase plugin, and the tickets that open the edition. The store edition is the server's
    /// "Chemistry Basics" (product pub.chemistry_basics), as the shelf page finds it in the store.
    /// </summary>
    [Collection("app")]
    public class PurchaseTests
    {
        /// <summary>
        /// StoreEdition picks the edition by this id, and each purchase command passes it as its
        /// single JSON argument.
        /// </summary>
        private const string Product = "pub.chemistry_basics";
        private readonly AppHost app = AppHost.Instance;
        private readonly IRepository repository = Mvx.IoCProvider.Resolve<IRepository>();

        /// <summary>
        /// Before each test, waits up to 20 seconds for the main service info, which the store
        /// requests below go through.
        /// </summary>
        public PurchaseTests()
        {
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.MAIN_BASENAME).Result != null, TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void StoreProductIsListedWithItsPriceAndAnUnpaidPurchaseLeavesTheEditionLocked()
        {
            // StoreEdition throws unless exactly one publication in the search result has this
            // product id.
            Assert.Equal(Product, (string)StoreEdition()["product_id"]);
            // The product answer's Message is a JSON object whose price is the localized string
            // the store shows.
            var product = JObject.Parse(Process(new { pathname = "/store/product/" + Product, method = "POST" }).Message);
            Assert.Equal("R$ 29,90", (string)product["price"]);
            // ProductsListener keeps its callback, so the plugin can answer again later; only this
            // first message is checked.
            var listed = app.Exec("PurchasePlugin", "ProductsListener", "[]");
            Assert.True(listed.KeepCallback);
            var entry = JArray.Parse(listed.Message).Single(p => (string)p["product_id"] == Product);
            Assert.Equal(("Chemistry Basics", "R$ 29,90", false), ((string)entry["title"], (string)entry["price"], (bool)entry["purchased"]));

            // No purchase has been set on the billing implementation in this test, so the purchase
            // answers JsonException and the edition stays unauthorized.
            Assert.Equal(PluginResult.Status.JsonException, app.Exec("PurchasePlugin", "PurchaseProduct", $"[\"{Product}\"]").ResultStatus);
            Assert.False((bool)StoreEdition()["access_authorized"]);

            // A restore with nothing to restore shows the no-content message and leaves access
            // off.
            Assert.Equal(UiMessages.RestorePurchasesSuccessNoContent, Restore());
            Assert.False((bool)StoreEdition()["access_authorized"]);
        }

        [Fact]
        public async Task TestSetPurchaseBecomesATicketWhosePassphraseChecksAndAChangedTicketIsRefused()
        {
            // The inner using is disposed first, so the test purchase is cleared before
            // SignedStore writes the previous key back.
            using (var store = new SignedStore())
            using (store.Set(Product, "order-ticket"))
            {
                // The purchase is signed with the key now in the config, so it checks, the plugin
                // answers Ok and a ticket with the order id as ProviderId is stored.
                Assert.Equal(PluginResult.Status.Ok, app.Exec("PurchasePlugin", "PurchaseProduct", $"[\"{Product}\"]").ResultStatus);
                var ticket = await repository.QueryFirst<PurchaseTicketModel>(t => t.ProviderId == "order-ticket");
                try
                {
                    Assert.Equal(Product, ticket.ProductId);
                    // A valid ticket's stored Passphrase equals the one computed from its fields;
                    // the change below breaks exactly this.
                    Assert.Equal(ticket.ComputePassphrase(), ticket.Passphrase);
                    Assert.True((bool)StoreEdition()["access_authorized"]);

                    // Changed behind the app's back into a code ticket, which would open every edition.
                    ticket.Type = PaymentType.Code;
                    // Only Type changed while Passphrase was kept, so the stored ticket no longer
                    // matches its own computed passphrase.
                    await repository.Update(ticket);
                    // The restore still reports success, since the store holds the purchase; the
                    // checks after it show the changed ticket does not authorize the edition.
                    Assert.Equal(UiMessages.RestorePurchasesSuccess, Restore());
                    var stored = await repository.Get<PurchaseTicketModel>(ticket.Id);
                    Assert.NotEqual(stored.ComputePassphrase(), stored.Passphrase);
                    Assert.False((bool)StoreEdition()["access_authorized"]);
                }
                finally
                {
                    // Deleted even on failure, so no other test finds the edition authorized.
                    await repository.Delete(ticket);
                }
            }
        }

        [Fact]
        public async Task PurchaseWhoseSignatureDoesNotCheckLeavesNoTicket()
        {
            // With forged set, the purchase data handed to the billing implementation differs from
            // the data that was signed.
            using (var store = new SignedStore())
            using (store.Set(Product, "order-forged", forged: true))
            {
                // The signature does not check, so the plugin answers JsonException and stores no
                // ticket for this order.
                Assert.Equal(PluginResult.Status.JsonException, app.Exec("PurchasePlugin", "PurchaseProduct", $"[\"{Product}\"]").ResultStatus);
                Assert.Null(await repository.QueryFirst<PurchaseTicketModel>(t => t.ProviderId == "order-forged"));
                Assert.False((bool)StoreEdition()["access_authorized"]);
            }
        }

        [Fact]
        public async Task ExpiredSubscriptionTicketNoLongerGrantsAccess()
        {
            // Validated 40 days ago and expired 10 days ago: a subscription that ran out before
            // now.
            var ticket = new PurchaseTicketModel
            {
                ProductId = Product,
                ProviderId = "order-subscription",
                Type = PaymentType.Subscription,
                Validation = DateTime.Now.AddDays(-40),
                Expiration = DateTime.Now.AddDays(-10)
            };
            // The passphrase is correct, so the expiration is the only reason left for access to
            // be refused.
            ticket.Passphrase = ticket.ComputePassphrase();
            await repository.Insert(ticket);
            try
            {
                // The purchase service reads its tickets afresh after a restore.
                Restore();
                // Confirms the service holds the ticket, so the refusal below comes from its
                // expiration and not from a missing ticket.
                Assert.Contains(await Mvx.IoCProvider.Resolve<IPurchaseService>().Tickets(), t => t.ProviderId == "order-subscription");
                Assert.False((bool)StoreEdition()["access_authorized"]);
            }
            finally
            {
                await repository.Delete(ticket);
            }
        }

        /// <summary>
        /// The command object is serialized to JSON and wrapped in a one-element array without
        /// formatting, as the page sends it.
        /// </summary>
        private PluginResult Process(object command) =>
            app.Exec("LibraryApiPlugin", "Process", new JArray(JObject.FromObject(command)).ToString(Formatting.None));

        /// <summary>
        /// The store edition as the page finds it in the store, with the app's access answer.
        /// </summary>
        private JToken StoreEdition() =>
            JObject.Parse(Process(new { pathname = "/store/publications/search.json", method = "GET", parameters = new[] { new { name = "q", value = "chemistry" } } }).Message)["publications"]
                .Single(p => (string)p["product_id"] == Product);

        /// <summary>
        /// Restores through the page, closes the dialog that answers and returns its message.
        /// </summary>
        private string Restore()
        {
            // The plugin answers Ok at once; the outcome arrives as an alert titled
            // RestorePurchasesTitle.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("PurchasePlugin", "RestorePurchases", "[]").ResultStatus);
            AlertDialog dialog = null;
            // Polls up to 10 seconds for the last showing alert with that title; the lambda stores
            // it in dialog as it checks.
            Assert.True(AppHost.WaitFor(() => (dialog = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => d.Title == UiMessages.RestorePurchasesTitle)) != null, TimeSpan.FromSeconds(10)));
            // The positive button is pressed on the main thread; the message is read from the same
            // dialog object afterwards.
            AppHost.OnMain(() => dialog.Press(DialogButtonType.Positive));
            return dialog.Message;
        }

        /// <summary>
        /// A key pair made here, whose public half is the store key in the config the app reads, and
        /// purchases signed with it put on the stand-in store.
        /// </summary>
        private sealed class SignedStore : IDisposable
        {
            /// <summary>
            /// A new 2048-bit key for each SignedStore; purchases signed with it check only while
            /// its public half is the configured key.
            /// </summary>
            private readonly RSA key = RSA.Create(2048);
            private readonly IConfigManager config = Mvx.IoCProvider.Resolve<IConfigManager>();
            /// <summary>
            /// The key configured before this store, or empty when none was; written back on
            /// Dispose.
            /// </summary>
            private readonly string previous;

            public SignedStore()
            {
                // Result and Wait block on the config tasks, so the new key is saved before any
                // purchase is set.
                previous = config.GetValue<string>(ConfigType.AndroidPurchaseKey).Result ?? string.Empty;
                // Base64 of the DER-encoded SubjectPublicKeyInfo is the form in which the app
                // reads the store key.
                config.SaveConfig(ConfigType.AndroidPurchaseKey, Convert.ToBase64String(key.ExportSubjectPublicKeyInfo())).Wait();
            }

            public IDisposable Set(string productId, string orderId, bool forged = false)
            {
                // The purchase data as JSON: order id, product id, purchaseState 0 and token
                // "token-" plus the order id, the same values as the InAppBillingPurchase below.
                var data = $"{{\"orderId\":\"{orderId}\",\"productId\":\"{productId}\",\"purchaseState\":0,\"purchaseToken\":\"token-{orderId}\"}}";
                // Signed over the UTF-8 bytes with SHA-1 and PKCS#1 v1.5 padding.
                var signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
                var purchase = new InAppBillingPurchase { Id = orderId, ProductId = productId, PurchaseToken = "token-" + orderId, State = PurchaseState.Purchased };
                // A forged purchase passes data with purchaseState 1 while the signature covers
                // purchaseState 0; the caller disposes the returned registration.
                return ((InAppBillingImplementation)CrossInAppBilling.Current).SetPurchaseForTest(ItemType.InAppPurchase, purchase,
                    forged ? data.Replace("purchaseState\":0", "purchaseState\":1") : data, signature);
            }

            public void Dispose()
            {
                // The previous key goes back first; the RSA key is released after.
                config.SaveConfig(ConfigType.AndroidPurchaseKey, previous).Wait();
                key.Dispose();
            }
        }
    }
}
