/*
 * Exposes an annotation model as a JSON object. Most properties read and write straight through to
 * the wrapped model. The publication fields come from a dynamic object that Populate builds by
 * parsing the raw server data of the model's edition; publication_id and document both read from
 * that object. Until Populate runs, the model made in the constructor backs every property, and
 * publication_id serializes as 0.
 */
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperLibraryAnnotation
    {

        /// <summary>
        /// Kept out of the JSON; its data reaches the output only through the proxy properties
        /// below.
        /// </summary>
        [JsonIgnore]
        public IAnnotationModel Model { get; set; }

        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; } = "RichAnnotationModel";

        public WrapperLibraryAnnotation()
        {
            Model = new AnnotationModel();
        }

        #region IWrapperAnnotation

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Model.Id; }
            set { Model.Id = value; }
        }

        [JsonProperty(PropertyName = "visible")]
        public bool Visible
        {
            // Fixed at true, and there is no setter, so a "visible" value in incoming JSON is
            // never stored.
            get { return true; }
        }

        [JsonProperty(PropertyName = "body")]
        public string Body
        {
            get { return Model.Content; }
            set { Model.Content = value; }
        }

        [JsonProperty(PropertyName = "svgContentBase64")]
        public string SvgContentBase64 { get; set; }

        [JsonProperty(PropertyName = "page")]
        public string PageId
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value; }
        }

        [JsonProperty(PropertyName = "thumb_url")]
        public string Thumb
        {
            get { return Model?.ThumbUri; }
        }

        [JsonProperty(PropertyName = "publication_id")]
        public int PublicationId
        {
            // With no publication parsed yet, the null-conditional gives null and the fallback
            // turns it into 0.
            get { return PublicationJson?.id ?? 0; }
        }

        /// <summary>
        /// Publiação completa serializad em dynamic
        /// </summary>
        [JsonProperty(PropertyName = "publication")]
        public dynamic PublicationJson { get; set; }

        [Obsolete("Usar Publication")]
        [JsonProperty(PropertyName = "document")]
        public dynamic Document
        {
            get { return PublicationJson; }
        }

        [Obsolete("Usar PublicationId")]
        [JsonProperty(PropertyName = "document_id")]
        public int DocumentId
        {
            // Reads the model's edition key rather than the parsed publication, so it need not
            // equal publication_id.
            get { return Model.EditionFK; }
        }

        #endregion

        #region Methods

        public async Task Populate(IAnnotationModel model)
        {
            // A null model leaves the current model and publication untouched.
            if (model == null)
                return;

            Model = model;
            var edition = await Model.Edition();

            // The model has already been replaced at this point, so an earlier PublicationJson can
            // remain beside the new model.
            if (edition == null)
                return;

            PublicationJson = JsonConvert.DeserializeObject<dynamic>(edition.RawServerData);
        }

        #endregion

    }

}
