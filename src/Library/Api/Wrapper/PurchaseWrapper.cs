/*
 * Exposes an IPurchaseProductModel under JSON names. Each property reads and writes straight
 * through to the model, so the wrapper holds no values of its own.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Model;

namespace Library.Api.Wrapper {
    public class PurchaseWrapper {
        /// <summary>
        /// Declared without a modifier, so it is private and, lacking JsonProperty, not serialized
        /// itself.
        /// </summary>
        IPurchaseProductModel Model { get; set; }

        [JsonProperty("title")]
        public string Title { get => Model.Title; set => Model.Title = value; }

        [JsonProperty("description")]
        public string Description { get => Model.Description; set => Model.Description = value; }

        [JsonProperty("price")]
        public string Price { get => Model.Price; set => Model.Price = value; }

        [JsonProperty("currency")]
        public string Currency { get => Model.Currency; set => Model.Currency = value; }

        [JsonProperty("product_id")]
        public string ProductId { get => Model.ProductId; set => Model.ProductId = value; }

        public PurchaseWrapper(IPurchaseProductModel model) {
            Model = model;
        }
    }
}
