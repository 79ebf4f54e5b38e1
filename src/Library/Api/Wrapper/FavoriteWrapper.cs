/*
 * Builds the JSON shape of a favorite page from an IFavoritePageModel and its edition.
 */
using System.Threading.Tasks;
using Library.Api.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace Library.Api.Wrapper
{
    public class FavoriteWrapper
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("page")]
        public string Page { get; set; }

        [JsonProperty("thumb_url")]
        public string ThumbUrl { get; set; }

        /// <summary>
        /// Reads and writes id on the dynamic Publication, so Publication must be set before this
        /// is used.
        /// </summary>
        [JsonProperty("publication_id")]
        public int PublicationId { get => Publication.id; set => Publication.id = value; }

        [JsonProperty("publication")]
        public dynamic Publication { get; set; }

        public async Task Populate(IFavoritePageModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            Id = model.Id.ToString();
            Page = model.PageSetId.ToString();
            Publication = JsonConvert.DeserializeObject(edition.RawServerData);

            string[] path = edition.ContentUrl.Split("/", 8);
            ThumbUrl = $@"https://{path[2]}/api/pageSet/{Page}.jpg";
        }
    }
}
