/*
 * Projects an EditionModel onto the bridge's JSON keys, forwarding most properties to Edition so
 * deserializing writes directly into a model. DownloadSize, ModelName, the two product ids and
 * Images live only on the wrapper. Populate(IEditionModel) prepares an existing model for output:
 * it resolves cache file names, refreshes download progress, rewrites image URIs through the cache
 * builder and measures the size on disk. Populate(string) goes the other way, from JSON to model.
 * Result merges images and product ids back into the model, so call it after every property has
 * been set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using MvvmCross;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    [InstanceIoC(SpecificType = typeof(IWrapperEdition))]
    public class WrapperEdition : IWrapperEdition
    {
        /// <summary>
        /// Read by the ProviderUrlWatermark getter; that property's setter does not touch this
        /// field and adds a watermark to the edition instead.
        /// </summary>
        private string tempWatermark;

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Edition.Id; }
            set { Edition.Id = value; }
        }

        [JsonProperty(PropertyName = "position")]
        public int Position
        {
            get { return Edition.Position; }
            set { Edition.Position = value; }
        }

        [JsonProperty(PropertyName = "number_of_pages")]
        public int TotalPages
        {
            get { return Edition.TotalPages; }
            set { Edition.TotalPages = value; }
        }

        [JsonProperty(PropertyName = "localPosition")]
        public int LocalPosition
        {
            get { return Edition.LocalPosition; }
            set { Edition.LocalPosition = value; }
        }

        [JsonProperty(PropertyName = "sunflower_id")]
        public int EstructureId
        {
            get { return Edition.EstructureId; }
            set { Edition.EstructureId = value; }
        }

        [JsonProperty(PropertyName = "provider")]
        public string Provider
        {
            get { return Edition.Provider; }
            set { Edition.Provider = value; }
        }

        [JsonProperty(PropertyName = "provider_id")]
        public int ProviderId
        {
            get { return Edition.ProviderId; }
            set { Edition.ProviderId = value; }
        }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return Edition.Title; }
            set { Edition.Title = value; }
        }

        /// <summary>
        /// provider_url and contentUrl both map to Edition.ContentUrl: on deserialization whichever
        /// key comes later in the JSON wins, and on serialization both keys emit the same value.
        /// </summary>
        [JsonProperty(PropertyName = "provider_url")]
        public string ProviderUrl
        {
            get { return Edition.ContentUrl; }
            set { Edition.ContentUrl = value; }
        }

        /// <summary>
        /// Setting this key wraps the URL in a new WatermarkModel and adds it to the edition;
        /// reading it returns tempWatermark, not anything stored on the edition.
        /// </summary>
        [JsonProperty(@"provider_url_with_watermark")]
        public string ProviderUrlWatermark
        {
            get { return tempWatermark; }
            set { Edition.AddWatermark(new WatermarkModel() { ContentUrlWithWatermark = value }); }
        }

        [JsonProperty(PropertyName = "contentUrl")]
        public string ContentUrl
        {
            get { return Edition.ContentUrl; }
            set { Edition.ContentUrl = value; }
        }

        [JsonProperty(PropertyName = "external_link")]
        public string ExternalLink
        {
            get { return Edition.ExternalLink; }
            set { Edition.ExternalLink = value; }
        }

        [JsonProperty(PropertyName = "sku")]
        public string Sku
        {
            get { return Edition.Sku; }
            set { Edition.Sku = value; }
        }

        [JsonProperty(PropertyName = "isbn")]
        public string Isbn
        {
            get { return Edition.Isbn; }
            set { Edition.Isbn = value; }
        }

        [JsonProperty(PropertyName = "author")]
        public string Author
        {
            get { return Edition.Author; }
            set { Edition.Author = value; }
        }

        /// <summary>
        /// thumb, thumb_url and preview all write ThumbUri but read ThumbUriForHtml, so the value
        /// serialized back can differ from the one that was deserialized, and when several of these
        /// keys are present the last one in the JSON wins.
        /// </summary>
        [JsonProperty(PropertyName = "thumb")]
        public string Thumb
        {
            get { return Edition.ThumbUriForHtml; }
            set { Edition.ThumbUri = value; }
        }

        [JsonProperty(PropertyName = "thumb_url")]
        public string ThumbForShelf
        {
            get { return Edition.ThumbUriForHtml; }
            set { Edition.ThumbUri = value; }
        }

        [JsonProperty(PropertyName = "preview")]
        public string Preview
        {
            get { return Edition.ThumbUriForHtml; }
            set { Edition.ThumbUri = value; }
        }

        [JsonProperty(PropertyName = "created")]
        public DateTime Created
        {
            get { return Edition.Created; }
            set { Edition.Created = value; }
        }

        [JsonProperty(PropertyName = "updated_at")]
        public DateTime LastUpdated
        {
            get { return Edition.LastUpdate; }
            set { Edition.LastUpdate = value; }
        }

        [JsonProperty(PropertyName = "published_at")]
        public string PublishedString
        {
            get { return Edition.PublishedString; }
            set { Edition.PublishedString = value; }
        }

        [JsonProperty(PropertyName = "publication_year")]
        public int PublicationYear
        {
            get { return Edition.PublicationYear; }
            set { Edition.PublicationYear = value; }
        }

        /// <summary>
        /// Held only on the wrapper; Populate(IEditionModel) fills it from the edition service's
        /// on-disk size.
        /// </summary>
        [JsonProperty(PropertyName = "download_size")]
        public long DownloadSize { get; set; }

        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active
        {
            get { return Edition.Active; }
            set { Edition.Active = value; }
        }

        /// <summary>
        /// Both product ids are held only on the wrapper, and Result chooses between them: with
        /// ProductV1 "a" and ProductV2 empty, ProductId becomes "a"; with ProductV2 "b", ProductId
        /// becomes "b".
        /// </summary>
        [JsonProperty(PropertyName = "android_product_id")]
        public string ProductV1 { get; set; }

        [JsonProperty(PropertyName = "migrate_android_product_id")]
        public string ProductV2 { get; set; }

        [JsonProperty(PropertyName = "raw_data")]
        public string RawServerData
        {
            get { return Edition.RawServerData; }
            set { Edition.RawServerData = value; }
        }

        /// <summary>
        /// These two properties have no setter, so they are serialized but any incoming JSON values
        /// for them are not applied.
        /// </summary>
        [JsonProperty(PropertyName = "DownloadProgressString")]
        public string DownloadProgressString
        {
            get { return Edition.DownloadProgressString; }
        }

        [JsonProperty(PropertyName = "progress")]
        public int DownloadProgress
        {
            get { return Edition.DownloadProgress; }
        }

        [JsonProperty(PropertyName = "public_access")]
        public bool PublicAccess
        {
            get { return Edition.PublicAccess; }
            set { Edition.PublicAccess = value; }
        }

        /// <summary>
        /// Raw image entries kept on the wrapper; Result serializes them back into
        /// Edition.ImagesString.
        /// </summary>
        [JsonProperty(@"images")]
        public List<object> Images { get; set; }

        [JsonProperty(PropertyName = "available_since")]
        public string AvailableSinceString
        {
            get { return Edition.AvailableSinceString; }
            set { Edition.AvailableSinceString = value; }
        }

        /// <summary>
        /// Excluded from JSON. Every forwarding property dereferences it, so it must be non-null
        /// whenever any of them is read or written.
        /// </summary>
        [JsonIgnore]
        public EditionModel Edition { get; set; }

        /// <summary>
        /// Json.NET uses this constructor, so a fresh EditionModel, with IgnoreAutoChildrenLoad
        /// set, is ready for the setters to write into.
        /// </summary>
        public WrapperEdition()
        {
            this.Edition = new EditionModel();
            this.Edition.IgnoreAutoChildrenLoad = true;
        }

        /// <summary>
        /// Deserializes the JSON into a second wrapper and calls its Result, so images and product
        /// ids are merged into that wrapper's model. That model then becomes this wrapper's
        /// Edition, keeping the original JSON as RawServerData. The merged ProductId is copied into
        /// ProductV1 so that a later Result on this wrapper keeps it.
        /// </summary>
        public async Task Populate(string json)
        {
            var deserializeResult = await JsonConvert.DeserializeObject<WrapperEdition>(json).Result();
            this.Edition = deserializeResult as EditionModel;
            this.Edition.RawServerData = json;
            this.ProductV1 = this.Edition.ProductId;
        }

        /// <summary>
        /// Only an EditionModel instance is accepted; any other IEditionModel leaves Edition null
        /// and the method returns without doing the remaining steps. The steps run in sequence:
        /// cache names, then download progress, then images, then disk size.
        /// </summary>
        public async Task Populate(IEditionModel model)
        {
            var watch = new Stopwatch();
            watch.Start();

            this.Edition = model as EditionModel;

            if (this.Edition == null)
            {
                return;
            }

            var cacheBuilder = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>();
            await cacheBuilder.Resolve(this.Edition,true);
            await this.Edition.UpdateDownloadProgress();

            // When ImagesString is empty, Images keeps its previous value, which is null on a
            // fresh wrapper. Otherwise the string goes through ExtractAndCacheUri and the result
            // is parsed as a JSON array.
            if (string.IsNullOrEmpty(this.Edition.ImagesString) == false)
            {
                this.Images = JsonConvert.DeserializeObject<List<object>>(await cacheBuilder.ExtractAndCacheUri(this.Edition.ImagesString));
            }
            this.DownloadSize = await Mvx.IoCProvider.Resolve<IEditionService>().EditionSizeInDisk(this.Edition);

            watch.Stop();
        }

        /// <summary>
        /// Mutates the wrapped Edition in place and returns that same instance rather than a copy.
        /// ImagesString is overwritten only when Images is non-null, but ProductId is always
        /// overwritten, even with a null ProductV1 when neither product id was set.
        /// </summary>
        public Task<IEditionModel> Result()
        {
            EditionModel returnModel = this.Edition;

            if (this.Images != null)
            {
                returnModel.ImagesString = JsonConvert.SerializeObject(this.Images);
            }

            returnModel.ProductId = this.ProductV1;

            if (!string.IsNullOrEmpty(this.ProductV2))
            {
                returnModel.ProductId = this.ProductV2;
            }

            return Task.FromResult<IEditionModel>(returnModel);
        }
    }
}
