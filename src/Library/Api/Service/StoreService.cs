/*
 * Store endpoints. One registers a single product ID with the purchase service and returns the
 * first registration response wrapped and serialized as JSON. The other fetches subscription types
 * through ReplaceRemoteReferencesToLocal, passing a fifteen-minute span, and rewrites each entry's
 * product_id with the platform-specific ID for the current device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Library.Api.Interfaces;
using Library.Api.Wrapper;
using Newtonsoft.Json;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;

namespace Library.Api.Service
{
    public class StoreService : BaseService, IServiceBase
    {
        private IPurchaseService purchaseService;
        
        public StoreService()
        {
            purchaseService = LibraryApiService.InstanceService.Resolve<IPurchaseService>();
        }

        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }
        
        [ServiceApi(PathName = "/store/product/{productId}", Method = DownloadMethod.POST)]
        public async Task<object> PublicationsDownloaded(ServiceApiAttribute service, string productId)
        {
            var productModel = LibraryApiService.InstanceService.Resolve<IPurchaseProductModel>();
            productModel.ProductId = productId;

            var responses = await purchaseService.Register(new List<IPurchaseProductModel> {productModel});
            // A null or empty response list yields an empty string instead of JSON.
            var response = responses?.FirstOrDefault();
            if (response == null)
            {
                return "";
            }

            return JsonConvert.SerializeObject(new PurchaseWrapper(response));
        }

        [ServiceApi(PathName = "/{routeType}/subscription_types.json", Method = DownloadMethod.POST)]
        public async Task<object> AppSubscriptions(ServiceApiAttribute service)
        {
            var device = LibraryApiService.InstanceService.Resolve<IDeviceInfo>();
            var result = await ReplaceRemoteReferencesToLocal(service, TimeSpan.FromMinutes(15));

            try
            {
                // If the result is not a string or is not a JSON array, the catch below leaves it
                // unchanged.
                var list = JsonConvert.DeserializeObject<List<dynamic>>(result as string);

                foreach (dynamic product in list)
                {
                    // iOS devices take ios_product_id, and every other device type takes
                    // android_product_id, overwriting the existing product_id.
                    if (device.DeviceType == DeviceType.iOS)
                    {
                        product.product_id = product.ios_product_id;
                    }
                    else
                    {
                        product.product_id = product.android_product_id;
                    }
                }

                // The format writes dates as ISO 8601 with up to seven fractional-second digits,
                // trailing zeros dropped, and the time zone from K.
                result = JsonConvert.SerializeObject(list, Formatting.None,
                    new JsonSerializerSettings {DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"});
            }
            catch (Exception)
            {
            }

            // This is the rewritten JSON on success, or the fetched result untouched when parsing
            // or rewriting threw.
            return result;
        }
    }
}
