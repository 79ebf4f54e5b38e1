/*
 * Builds a list of offers in the shape of a paged server response. The overload taking a model
 * list wraps each offer and marks the result as one complete page. The overload taking a remote
 * response reuses that, then overwrites the paging fields with those found in the raw server JSON.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.Wrapper;
using CyriLia.Framework.Model;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperOfferList
    {
        [JsonProperty("content")]
        public List<WrapperOffer> Content { get; set; }

        [JsonProperty("first")]
        public bool First { get; set; }

        [JsonProperty("last")]
        public bool Last { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("numberOfElements")]
        public int NumberOfElements { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("totalElements")]
        public int TotalElements { get; set; }

        [JsonProperty("totalPages")]
        public int TotalPages { get; set; }
        
        [JsonProperty("sort")]
        public dynamic SortOptions { get; set; }

        /// <summary>
        /// Offers are wrapped one at a time in list order. For example, three offers give
        /// NumberOfElements 3, TotalElements 3 and TotalPages 1, with First and Last set to true.
        /// An empty list gives zero counts but still one page. Number and Size are not touched
        /// here. A null list throws at the foreach after Content has already been reset.
        /// </summary>
        public async Task Populate(List<IOfferModel> offers, bool loadChilds = true)
        {
            Content = new List<WrapperOffer>();

            foreach (var model in offers)
            {
                var wrapper = new WrapperOffer();
                await wrapper.Populate(model, loadChilds);
                Content.Add(wrapper);
            }
            
            First = true;
            Last = true;
            NumberOfElements = offers.Count;
            TotalPages        = 1;
            TotalElements     = offers.Count;
        }

        public async Task Populate(ILearningContentRemoteResponse serverResponse, bool loadChilds)
        {
            var offers = serverResponse.Offers;
            await Populate(offers, loadChilds);

            // Any failure, such as unparsable JSON, a null response or a missing key, is
            // swallowed. Fields assigned before the failure keep their server values. For example,
            // if "size" is missing, Size keeps its earlier value, and TotalElements and TotalPages
            // keep the offer count and 1.
            try
            {
                // Values come back as dynamic JSON tokens, which is why each one goes through a
                // Convert call.
                var response = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(serverResponse.ServerResponse);

                First = System.Convert.ToBoolean(response["first"]);
                Last = System.Convert.ToBoolean(response["last"]);
                Number = System.Convert.ToInt32(response["number"]);
                NumberOfElements = System.Convert.ToInt32(response["numberOfElements"]);
                Size = System.Convert.ToInt32(response["size"]);
                TotalElements = System.Convert.ToInt32(response["totalElements"]);
                TotalPages = System.Convert.ToInt32(response["totalPages"]);
                SortOptions = response["sort"];

            }
            catch (System.Exception)
            {
            }
        }
    }
}
