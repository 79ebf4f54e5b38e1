/*
 * Wraps a favorite-page model for JSON and fills in its thumbnail URL and publication in Populate.
 * Id and page pass straight through to the model. Populate awaits the page and the edition. It
 * builds the thumbnail from the page, or from the edition's host when there is no page, and parses
 * the edition's raw data into the publication object.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using Newtonsoft.Json;
using System;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperLibraryFavoritePage
    {

        /// <summary>
        /// Private, so the JSON serializer skips it; the public proxies carry its data.
        /// </summary>
        private IFavoritePageModel Model { get; set; }

        public WrapperLibraryFavoritePage()
        {
            Model = new FavoritePageModel
            {
                IgnoreAutoChildrenLoad = true
            };
        }

        #region IWrapperFavoritePage

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Model.Id; }
            set { Model.Id = value; }
        }

        [JsonProperty(PropertyName = "page")]
        public int Page
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value; }
        }

        [JsonProperty("thumb_url")]
        public string Thumb { get; set; }

        [JsonProperty(PropertyName = "publication_id")]
        public int PublicationId
        {
            get { return PublicationJson == null ? 0 : PublicationJson.id; }
            // The setter discards incoming values, so publication_id always comes from
            // PublicationJson.
            set { }
        }

        [JsonProperty(PropertyName = "publication")]
        public dynamic PublicationJson { get; set; }

        #endregion

        #region Methods

        public async Task Populate(IFavoritePageModel model)
        {
            if (model == null)
                return;

            Model = model;
            var page = await Model.Page();
            var document = await model.Edition()
                .ConfigureAwait(false);

            // With no edition, Thumb and PublicationJson keep whatever values they held before.
            if (document == null)
                return;

            if (page != null)
                Thumb = page.ThumbUri;
            else
                Thumb = $"http://{document.ThumbUri.Split("/")[2]}/api/pageSet/{Model.PageSetId}.jpg";

            // An edition listed without its raw server data still gives the publication's id.
            PublicationJson = JsonConvert.DeserializeObject<dynamic>(document.RawServerData ?? $"{{\"id\":{document.Id}}}");
        }

        #endregion

    }

}
