/*
 * Implements IWrapperLibraryPublisher by passing each JSON field straight through to a wrapped
 * publisher model. No value is kept on the wrapper itself. The parameterless constructor makes a
 * new model so that JSON can be deserialized into it. The other constructor wraps an existing
 * model by reference, so setting a property changes that model.
 */
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using System;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperLibraryPublisher : IWrapperLibraryPublisher
    {

        #region IWrapperModel implementation

        /// <summary>
        /// Excluded from the JSON, so its fields appear only under the snake_case names below.
        /// </summary>
        [JsonIgnore]
        public IPublisherModel PublisherModel { get; set; }

        #endregion

        #region Constructs

        public WrapperLibraryPublisher()
        {
            PublisherModel = new PublisherModel();
        }

        public WrapperLibraryPublisher(IPublisherModel model)
        {
            // The model is used as given, so a null here makes every property access below throw.
            PublisherModel = model;
        }

        #endregion

        #region IWrapperModel implementation

        [JsonProperty("id")]
        public int Id
        {
            get { return PublisherModel.Id; }
            set { PublisherModel.Id = value; }
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get { return PublisherModel.Name; }
            set { PublisherModel.Name = value; }
        }

        [JsonProperty("system_id")]
        public int SystemId
        {
            get { return PublisherModel.SystemId; }
            set { PublisherModel.SystemId = value; }
        }

        /// <summary>
        /// The timestamps pass through unchanged, so their JSON form follows the serializer's date
        /// settings.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime Created
        {
            get { return PublisherModel.Created; }
            set { PublisherModel.Created = value; }
        }

        [JsonProperty("updated_at")]
        public DateTime LastUpdated
        {
            get { return PublisherModel.LastUpdated; }
            set { PublisherModel.LastUpdated = value; }
        }

        #endregion

        #region IPublisher

        /// <summary>
        /// Travels as an opaque string; the wrapper neither validates nor formats it.
        /// </summary>
        [JsonProperty(PropertyName = "cnpj")]
        public string Cnpj
        {
            get { return PublisherModel.Cnpj; }
            set { PublisherModel.Cnpj = value; }
        }

        [JsonProperty(PropertyName = "website")]
        public string Website
        {
            get { return PublisherModel.Website; }
            set { PublisherModel.Website = value; }
        }

        [JsonProperty(PropertyName = "slug")]
        public string Slug
        {
            get { return PublisherModel.Slug; }
            set { PublisherModel.Slug = value; }
        }

        #endregion
    }

}
