/*
 * Exposes a label model for JSON by reading and writing each field through to the wrapped model.
 * The count field is the only one held on the wrapper itself.
 */
using CyriLia.Framework.Model;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperLibraryLabel
    {

        #region Fields

        /// <summary>
        /// Kept out of the JSON. The parameterless constructor gives it a fresh model, so the proxy
        /// properties can be set during deserialization.
        /// </summary>
        [JsonIgnore]
        public ILabelModel LabelModel { get; set; }

        #endregion

        #region Constructs

        public WrapperLibraryLabel()
        {
            LabelModel = new LabelModel();
        }

        public WrapperLibraryLabel(ILabelModel label)
        {
            // Stores the given reference, so every setter below changes the caller's label model
            // too.
            LabelModel = label;
        }

        #endregion

        #region ILabel

        [JsonProperty("id")]
        public int Id
        {
            get { return LabelModel.Id; }
            set { LabelModel.Id = value; }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return LabelModel.Name; }
            set { LabelModel.Name = value; }
        }

        [JsonProperty("provider_id")]
        public int ProviderId
        {
            get { return LabelModel.ProviderId; }
            set { LabelModel.ProviderId = value; }
        }

        [JsonProperty("publisher_id")]
        public int PublisherId
        {
            get { return LabelModel.PublisherId; }
            set { LabelModel.PublisherId = value; }
        }

        [JsonProperty("slug")]
        public string Slug
        {
            get { return LabelModel.Slug; }
            set { LabelModel.Slug = value; }
        }

        [JsonProperty("printable")]
        public bool Printable
        {
            get { return LabelModel.Printable; }
            set { LabelModel.Printable = value; }
        }

        [JsonProperty("page_quota")]
        public int PageQuota
        {
            get { return LabelModel.PageQuota; }
            set { LabelModel.PageQuota = value; }
        }

        /// <summary>
        /// Lives only on the wrapper, so it is never written to the label model.
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }
        #endregion
    }

}
