/*
 * Carries a purchasable credit package as read from JSON, mapping snake_case keys such as
 * android_product_id and ios_product_id onto properties. Unlike the other models it does not
 * derive from Repository.Model and carries no SQLite attributes. Price is kept as a string, next
 * to a separate Currency.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public class CreditModel : ICreditModel
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "android_product_id")]
        public string AndroidProductId { get; set; }

        [JsonProperty(PropertyName = "expiration_days")]
        public int ExpirationDays { get; set; }

        [JsonProperty(PropertyName = "ios_product_id")]
        public string IosProductId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "price")]
        public string Price { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "system_id")]
        public int SystemId { get; set; }

        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }

        [JsonProperty(PropertyName = "product_id")]
        public string ProductId { get; set; }
    }
}
