/*
 * Wraps the in-app billing plugin so that purchases, restores and product lookups are saved
 * through the repository as product and ticket records. Public calls go through private billing
 * helpers that hold Semaphore while connected. They then go through the two Register overloads,
 * which split their input into update and insert lists by stored id, write both in one transaction
 * and post change events to the synchronization context captured at construction. Ticket reads use
 * a ten-minute in-memory cache guarded by SemaphoreCache, which ticket registration clears.
 * Semaphore allows one holder and is not reentrant, so product registration, which fetches product
 * info under Semaphore, runs after a billing helper has released it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Purchase
{
    abstract public class PurchaseService : IPurchaseService
    {
        /// <summary>
        /// Guards LastData and LastCache, and is kept apart from Semaphore so that cache reads do
        /// not wait on billing connections.
        /// </summary>
        private SemaphoreSlim SemaphoreCache = new SemaphoreSlim(1);

        private IRepository Repository { get; set; }
        private IAuthService AuthService { get; set; }
        /// <summary>
        /// Serializes billing sessions with a count of one, so a holder must release it before
        /// calling anything that waits on it again, such as UpdateProductInfo.
        /// </summary>
        private SemaphoreSlim Semaphore { get; set; }
        private SynchronizationContext Context { get; set; }
        public Action<List<IPurchaseProductModel>> ProductRegistered { get; set; }
        public Action<List<IPurchaseProductModel>> ProductUpdated { get; set; }
        public Action<List<IPurchaseTicketModel>> TicketRegistered { get; set; }
        public Action<List<IPurchaseTicketModel>> TicketUpdated { get; set; }

        abstract public Task<Boolean> ValidadePurchases();

        public PurchaseService(IRepository repository, IAuthService authService)
        {
            this.Repository = repository;
            this.AuthService = authService;
            this.Semaphore = new SemaphoreSlim(1);
            // Captured on the constructing thread; the Register overloads post their change events
            // here, so listeners run on this context rather than on the pool thread left by
            // ConfigureAwait(false).
            this.Context = SynchronizationContext.Current;
        }

        public async Task<Boolean> Restore()
        {
            var notification = IxvelioSystemMessage.Create(SystemMessageType.LongTimeTask);
            notification.Send();

            var result = false;
            var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alert.Title = UiMessages.RestorePurchasesTitle;

            try
            {
                var tickets = await this.InternalRestore();
                // Zero restored tickets still counts as success but shows the no-content message;
                // any exception from InternalRestore selects the failure message instead.
                alert.Message = tickets.Count > 0 ? UiMessages.RestorePurchasesSuccess : UiMessages.RestorePurchasesSuccessNoContent;
                result = true;
            } catch (Exception)
            {
                alert.Message = UiMessages.RestorePurchasesFailed;
            }

            alert.PositiveLabel = UiMessages.RestorePurchasesOption;
            alert.Show();

            // The finalized message is sent on both paths, since exceptions are caught above.
            notification = IxvelioSystemMessage.Create(SystemMessageType.LongTimeTaskFinalized);
            notification.Send();
            return result;
        }

        public async Task<Boolean> Purchase(IPurchaseProductModel product)
        {
            var notification = IxvelioSystemMessage.Create(SystemMessageType.LongTimeTask);
            notification.Send();

            var result = false;

            try
            {
                // Anything other than a subscription is bought as a one-off in-app purchase.
                var type = product.Type == PaymentType.Subscription ? ItemType.Subscription : ItemType.InAppPurchase;
                var ticket = await Purchase(product.ProductId, type).ConfigureAwait(false);
                if (ticket != null)
                {
                    // The product is registered after Purchase(string) has released Semaphore,
                    // because product registration waits on it inside UpdateProductInfo.
                    await Register(new List<IPurchaseProductModel>() { product }).ConfigureAwait(false);
                    var tickets = await Register(new List<IPurchaseTicketModel>() { ticket }).ConfigureAwait(false);
                    // True only when the ticket was newly inserted, or was already stored and its
                    // stored passphrase still matched.
                    result = tickets.Count == 1;
                }
            }
            catch (Exception)
            {

            }

            notification = IxvelioSystemMessage.Create(SystemMessageType.LongTimeTaskFinalized);
            notification.Send();
            return result;
        }

        public async Task<Boolean> IsPurchased(IPurchaseProductModel product)
        {
            // Only active tickets count, and they are matched by product id alone.
            var tickets = await this.Tickets(true).ConfigureAwait(false);
            return tickets.Find(t => t.ProductId == product.ProductId) != null;
        }

        public async Task<List<IPurchaseProductModel>> Register(List<IPurchaseProductModel> products)
        {
            try
            {
                var ids = products.Select(m => m.ProductId);

                var sel = await (await this.Repository.Query<PurchaseProductModel>().ConfigureAwait(false))
                    .Where(c => ids.Contains(c.ProductId))
                    .AsList()
                    .ConfigureAwait(false);

                var update = new List<PurchaseProductModel>(sel);
                var result = new List<IPurchaseProductModel>();
                // Products whose ProductId is not yet stored become inserts; stored rows are
                // updated from their repository copies, not from the passed models.
                var insert = products.FindAll(m => update.Find(mu => mu.ProductId == m.ProductId) == null);
                // Store info is fetched before the transaction so that title, price, currency and
                // description are saved with the rows.
                await this.UpdateProductInfo(insert.Concat(update).ToList()).ConfigureAwait(false);

                await Repository.InTransaction(delegate (int trans)
                {
                    update.ForEach(delegate (PurchaseProductModel m)
                    {
                        m.Update(trans);
                        result.Add(m);
                    });

                    insert.ForEach(delegate (IPurchaseProductModel m)
                    {
                        m.Insert(trans);
                        result.Add(m);
                    });
                });

                // ProductRegistered receives the inserted input models, and ProductUpdated
                // receives a copy of the stored rows that were rewritten.
                Context.Post(delegate (object s)
                {
                    this.ProductRegistered?.Invoke(insert);
                    this.ProductUpdated?.Invoke(new List<IPurchaseProductModel>(update));
                }, null);
            }
            catch (Exception)
            {

            }

            // A passed product that matched a stored row was not itself priced above, because only
            // its stored copy was; this second lookup fills such models, and it also runs when the
            // block above threw.
            if (products.Find(m => string.IsNullOrEmpty(m.Price)) != null)
            {
                await this.UpdateProductInfo(products).ConfigureAwait(false);
            }

            // Returns the passed list, not the stored rows.
            return products;
        }

        public async Task<List<IPurchaseProductModel>> Products()
        {
            return new List<IPurchaseProductModel>(await this.Repository.GetAll<PurchaseProductModel>());
        }

        public async Task<List<IPurchaseTicketModel>> Tickets(Boolean onlyActives = false)
        {
            var result = new List<IPurchaseTicketModel>();
            var tickets = await this.AllData().ConfigureAwait(false);

            if (onlyActives)
            {
                var actived = new List<IPurchaseTicketModel>();
                foreach (var model in tickets)
                {
                    // A ticket counts only when it is valid and its stored passphrase equals a
                    // fresh computation, so rows changed outside this code drop out.
                    if (model.IsValid() && model.Passphrase == model.ComputePassphrase())
                    {
                        // Non-subscriptions stay active once valid. A subscription needs
                        // Validation <= now <= Expiration: validated yesterday and expiring
                        // tomorrow is active, while a Validation in the future is not.
                        if (model.Type != PaymentType.Subscription
                            || (!(model.Expiration < DateTime.Now)
                                && !(model.Expiration < model.Validation)
                                && !(model.Validation > DateTime.Now)))
                        {
                            actived.Add(model);
                        }
                    }
                }

                tickets = actived;
            }

            result.AddRange(tickets);
            return result;
        }

        async private Task<List<IPurchaseTicketModel>> InternalRestore()
        {
            // Held through both restores and the ticket registration, then released before product
            // registration, which waits on it.
            await Semaphore.WaitAsync();
            List<IPurchaseProductModel> products = null;

            var allData = new List<IPurchaseTicketModel>();
            try
            {

                var tickets = await this.Restore(ItemType.InAppPurchase).ConfigureAwait(false);

                if (tickets != null)
                {
                    allData.AddRange(tickets);
                }

                // Restore(ItemType) returns null after a failed connection or an error, so either
                // kind may add nothing.
                tickets = await this.Restore(ItemType.Subscription).ConfigureAwait(false);

                if (tickets != null)
                {
                    allData.AddRange(tickets);
                }

                var result = new List<IPurchaseTicketModel>();

                // Keeps the first ticket for each ProviderId, so a purchase returned by both
                // queries is registered once.
                foreach (var p in allData)
                {
                    if (result.Find(c => c.ProviderId == p.ProviderId) == null)
                    {
                        result.Add(p);
                    }
                }

                await this.Register(result).ConfigureAwait(false);
                // Bare product models that carry only ProductId; their details come from
                // UpdateProductInfo during registration.
                products = result.Select(p => this.Convert(p)).ToList();
            }
            catch (Exception)
            {
            }
            finally
            {
                Semaphore.Release();
            }

            if (products != null)
            {
                await this.Register(products).ConfigureAwait(false);
            }

            // Returns every restored ticket, including the duplicates dropped above.
            return allData;
        }

        async private Task<List<IPurchaseTicketModel>> Register(List<IPurchaseTicketModel> products)
        {
            try
            {
                // The active credential level, when there is one, is stamped on new tickets.
                var level = await this.AuthService.ActiveLevel().ConfigureAwait(false);
                var ids = products.Select(m => m.ProviderId);
                var legacy = await (await this.Repository.Query<PurchaseTicketModel>().ConfigureAwait(false))
                                .Where(c => ids.Contains(c.ProviderId))
                                .AsList()
                                .ConfigureAwait(false);

                var update = new List<PurchaseTicketModel>(legacy);
                var result = new List<IPurchaseTicketModel>();
                var insert = products.FindAll(m => update.Find(mu => mu.ProviderId == m.ProviderId) == null);

                await this.Repository.InTransaction(delegate (int trans)
                {
                    update.ForEach(delegate (PurchaseTicketModel m)
                    {
                        // A stored ticket whose passphrase no longer matches is skipped: it is
                        // neither rewritten nor returned.
                        if (m.Passphrase != m.ComputePassphrase()) return;
                        m.Passphrase = m.ComputePassphrase();
                        m.Update(trans);
                        result.Add(m);
                    });

                    insert.ForEach(delegate (IPurchaseTicketModel m)
                    {
                        if (level != null)
                        {
                            m.CredentialLevelFk = level.Id;
                        }
                        m.Passphrase = m.ComputePassphrase();
                        m.Insert(trans);
                        result.Add(m);
                    });
                });
                // Clears the cache so that the next Tickets call reloads from the repository.
                await this.PurgeCache().ConfigureAwait(false);

                Context.Post(delegate (object s)
                {
                    this.TicketRegistered?.Invoke(insert);
                    this.TicketUpdated?.Invoke(new List<IPurchaseTicketModel>(update));
                }, null);

                return result;

            } catch (Exception)
            {
                // Any failure yields an empty list, which the public Purchase treats as not
                // purchased.
                return new List<IPurchaseTicketModel>();
            }
        }

        async private Task<IPurchaseTicketModel> Purchase(String product, ItemType type)
        {
            await this.Semaphore.WaitAsync();
            var billing = CrossInAppBilling.Current;
            var recoverTicket = false;
            IPurchaseTicketModel result = null;

            try
            {
                var connected = await billing.ConnectAsync(type);

                if (!connected)
                {
                    return result;
                }

                var verify = new PurchaseVerify();
                // PurchaseVerify collects the verified models, and each attempt passes a new GUID
                // string.
                var purchase = await billing.PurchaseAsync(product, type, Guid.NewGuid().ToString(), verify);

                if (purchase.State == PurchaseState.Purchased)
                {
                    // Takes the first model PurchaseVerify recorded and stamps it with the store's
                    // purchase id.
                    result = verify.Models.Values.FirstOrDefault();
                    result.ProviderId = purchase.Id;
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                // Only AlreadyOwned leads to the recovery below; any other error returns null.
                recoverTicket = ex.PurchaseError == PurchaseError.AlreadyOwned;
            }
            catch (Exception) { }
            finally
            {
                await billing.DisconnectAsync();
                this.Semaphore.Release();
            }

            // Runs after Semaphore is released: the owned ticket is restored and registered, then
            // matched by product id.
            if (recoverTicket && result == null)
            {
                var tickets = await Restore(type);
                tickets = await Register(tickets);
                result = tickets.Find(t => t.ProductId == product);
            }

            return result;
        }

        async private Task<List<IPurchaseTicketModel>> Restore(ItemType type)
        {
            var billing = CrossInAppBilling.Current;
            List<IPurchaseTicketModel> result = null;

            try
            {
                var connected = await billing.ConnectAsync(type);

                if (!connected)
                {
                    return result;
                }

                var verify = new PurchaseVerify();
                var purchases = await billing.GetPurchasesAsync(type, verify);
                // Only purchases in the Purchased state are kept.
                result = purchases.ToList().FindAll(p => p.State == PurchaseState.Purchased).Select(m => Convert(m)).ToList();

                // Matched by ProviderId, the verified Data and Signature replace the purchase
                // token that Convert put in Data.
                foreach (var model in verify.Models.Values)
                {
                    var found = result.Find(m => m.ProviderId == model.ProviderId);

                    if (found != null)
                    {
                        found.Data = model.Data;
                        found.Signature = model.Signature;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                await billing.DisconnectAsync();
            }

            return result;
        }

        private IPurchaseTicketModel Convert(InAppBillingPurchase inapp)
        {
            // The ticket instance comes from the IoC container, and its Data starts as the
            // purchase token.
            var ticket = Mvx.IoCProvider.Resolve<IPurchaseTicketModel>();
            ticket.ProductId = inapp.ProductId;
            ticket.ProviderId = inapp.Id;
            ticket.Data = inapp.PurchaseToken;
            ticket.Purchase = inapp.TransactionDateUtc;
            return ticket;
        }

        private IPurchaseProductModel Convert(IPurchaseTicketModel ticket)
        {
            return new PurchaseProductModel()
            {
                ProductId = ticket.ProductId
            };
        }

        async private Task UpdateProductInfo(List<IPurchaseProductModel> products)
        {
            await this.Semaphore.WaitAsync();
            var billing = CrossInAppBilling.Current;

            try
            {
                // Connects without an item type, and every lookup below asks for
                // ItemType.InAppPurchase.
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    return;
                }

                foreach (var product in products)
                {
                    var info = await billing.GetProductInfoAsync(ItemType.InAppPurchase, product.ProductId);
                    var update = info?.FirstOrDefault();

                    // Models are changed in place; a product the store returns nothing for keeps
                    // its current fields.
                    if (update != null)
                    {
                        product.Title = update.Name;
                        product.Price = update.LocalizedPrice;
                        product.Currency = update.CurrencyCode;
                        product.Description = update.Description;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                await billing.DisconnectAsync();
                this.Semaphore.Release();
            }
        }

        private DateTime LastCache { get; set; }
        private List<IPurchaseTicketModel> LastData { get; set; }

        async private Task<List<IPurchaseTicketModel>> AllData()
        {
            await SemaphoreCache.WaitAsync();
            var data = this.LastData;

            try
            {
                // Reloads when nothing is cached or the copy is older than ten minutes. After
                // PurgeCache, LastCache is DateTime.MinValue, so the elapsed time exceeds ten
                // minutes.
                if (data == null || (DateTime.Now - LastCache).TotalMinutes > 10)
                {
                    var results = await Repository.GetAll<PurchaseTicketModel>().ConfigureAwait(false);
                    this.LastData = new List<IPurchaseTicketModel>(results);
                    this.LastCache = DateTime.Now;
                    data = this.LastData;
                    // Starts a five-minute timer that clears this copy if it is still the cached
                    // list.
                    this.SchedulePurgeCache();
                }
            }
            finally
            {
                SemaphoreCache.Release();
            }

            return data;
        }

        async private void SchedulePurgeCache()
        {
            // Hash of the current list instance, compared after the delay to see whether a reload
            // or purge has replaced it.
            var dataHash = this.LastData.GetHashCode();
            await Task.Delay(TimeSpan.FromMinutes(5)).ConfigureAwait(false);

            if (dataHash != this.LastData.GetHashCode())
            {
                return;
            }

            await this.PurgeCache().ConfigureAwait(false);
        }
        async private Task PurgeCache()
        {
            await SemaphoreCache.WaitAsync().ConfigureAwait(false);
            // MinValue, paired with a non-null empty list, forces the age check in AllData to
            // reload.
            this.LastCache = DateTime.MinValue;
            this.LastData = new List<IPurchaseTicketModel>();
            SemaphoreCache.Release();
        }
    }
}
