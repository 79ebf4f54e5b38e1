/*
 * Wraps a purchasable product model for JSON and adds whether it has been bought. The constructor
 * resolves a product model from the MvvmCross IoC container. Populate swaps in the given model and
 * asks the resolved purchase service whether that product is purchased. Result hands the current
 * model back.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperPurchase : IWrapperModel<IPurchaseProductModel>
    {

        #region Fields

        /// <summary>
        /// Private, so the JSON serializer skips it; the public properties carry its data.
        /// </summary>
        [JsonIgnore]
        private IPurchaseProductModel Model { get; set; }

        #endregion

        #region WrapperPurchase

        [JsonProperty("id")]
        public int Id
        {
            get { return Model.Id; }
            set { Model.Id = value; }
        }

        [JsonProperty("product_id")]
        public string ProductId
        {
            get { return Model.ProductId; }
            set { Model.ProductId = value; }
        }

        [JsonProperty("title")]
        public string Title
        {
            get { return Model.Title; }
            set { Model.Title = value; }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return Model.Description; }
            set { Model.Description = value; }
        }

        [JsonProperty("price")]
        public string Price
        {
            get { return Model.Price; }
            set { Model.Price = value; }
        }

        [JsonProperty("purchased")]
        public bool Purchased { get; set; }

        #endregion

        #region Constructs

        public WrapperPurchase()
        {
            Model = MvvmCross.Mvx.IoCProvider.Resolve<IPurchaseProductModel>();
            // Set on the model that the container returns, which Populate later replaces.
            Model.IgnoreAutoChildrenLoad = true;
        }

        #endregion

        #region IWrapperModel<IPurchaseProductModel> implementation

        public async Task Populate(IPurchaseProductModel model)
        {
            // Resolved on each call rather than stored, so the container must already have a
            // registration.
            var purchase = MvvmCross.Mvx.IoCProvider.Resolve<IPurchaseService>();

            Model = model;
            // With ConfigureAwait(false), Purchased may be set off the caller's synchronization
            // context.
            var purchased = await purchase.IsPurchased(Model).ConfigureAwait(false);
            Purchased = purchased;
        }

        public Task<IPurchaseProductModel> Result()
        {
            return Task.FromResult(Model);
        }

        #endregion

    }

}
