/*
 * Turns a JSON array of credit objects into a list of credit models. Each array element that is an
 * object is read field by field. Only entries with a nonzero id and a non-empty name become
 * models, and the rest are skipped. A null or empty input yields an empty list rather than an
 * error.
 */
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using CyriLia.Framework.Log;
using CyriLia.Framework.Model;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Purchase
{
    [CyriLia.Framework.LazySingletonIoCAttribute]
    public class DownloadCreditParser : IDownloadCreditParser
    {
        private readonly static ILog Log = LogManager.GetLogger(typeof(DownloadCreditParser));

        public List<ICreditModel> ParseDownloadCredits(string doc)
        {
            var result = new List<ICreditModel>();

            if (string.IsNullOrEmpty(doc)) return result;

            // JArray.Parse throws if the text is not a JSON array, and Children<JObject> passes
            // over elements that are not objects.
            foreach (var item in Newtonsoft.Json.Linq.JArray.Parse(doc).Children<Newtonsoft.Json.Linq.JObject>())
            {
                var id = item["id"].Value<int>();
                var name = item["name"].Value<string>();
                var expiration_days = item["expiration_days"].Value<int>();
                var price = item["price"].Value<string>();
                var systemId = item["system_id"].Value<int>();
                var value = item["value"].Value<int>();
                var android_productId = item["android_product_id"].Value<string>();
                var ios_productId = item["ios_product_id"].Value<string>();
                var productId = ios_productId;
                // ProductId ends up holding the Android product id.
                productId = android_productId;

                // For example, an entry with id 0, or one with an empty name, adds nothing to the
                // result.
                if (id != 0 && !string.IsNullOrEmpty(name))
                {
                    var credit = new CreditModel
                    {
                        Id = id,
                        Name = name,
                        ExpirationDays = expiration_days,
                        Price = price,
                        SystemId = systemId,
                        Value = value,
                        AndroidProductId = android_productId,
                        IosProductId = ios_productId,
                        ProductId = productId
                    };

                    result.Add(credit);
                }
            }

            return result;

        }
    }
}
