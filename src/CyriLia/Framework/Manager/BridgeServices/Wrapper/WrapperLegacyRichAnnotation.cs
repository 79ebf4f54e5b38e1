/*
 * Presents an IRichAnnotationModel in an older JSON shape. Most JSON properties read from and
 * write to Model directly. Populate attaches a model and fills in derived fields: a base64 copy of
 * the SVG markup, a thumbnail URL and the parsed publication JSON. Until Populate runs, the
 * RichAnnotationModel created in the constructor backs the direct properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLegacyRichAnnotation
    {      

        public IRichAnnotationModel Model { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; } = "";

        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; } = "RichAnnotationModel";

        public WrapperLegacyRichAnnotation()
        {
            Model = new RichAnnotationModel();
        }
        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Model.Id; }
            set { Model.Id = value; }
        }

        [JsonProperty(PropertyName = "server_id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value;}
        }

        /// <summary>
        /// The JSON "page" value carries the model's PageSetId.
        /// </summary>
        [JsonProperty(PropertyName = "page")]
        public int PAge
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value;}
        }

        [JsonProperty(PropertyName = "visible")]
        public bool Visible
        {
            get { return Model.Visible; }
            set { Model.Visible = value;}
        }

        [JsonProperty(PropertyName = "svg_content")]
        public string SvgContent
        {
            get { return Model.SvgContent; }
            set { Model.SvgContent = value;}
        }

        [JsonProperty(PropertyName = "svgContentBase64")]
        public string SvgContentBase64 { get; set; }

        [JsonProperty(PropertyName = "thumb_url")]
        public string Thumb { get; set; }

        /// <summary>
        /// Reads "id" from the parsed publication JSON and gives 0 when PublicationJson is null.
        /// </summary>
        [JsonProperty("publication_id")]
        public int PublicationId => (int?)PublicationJson?.id ?? 0;

        [JsonProperty(PropertyName = "publication")]
        public dynamic PublicationJson { get;  set; }

        public async System.Threading.Tasks.Task Populate(IRichAnnotationModel model)
        {
            Model = model;
            ConvertSvg();
            // The page is awaited before the edition check. An early return therefore still leaves
            // Model and SvgContentBase64 already set.
            var page = await Model.Page();

            var edition = await model.Edition().ConfigureAwait(false);
            if (edition == null)
            {
                // With no edition, Thumb and PublicationJson keep their earlier values.
                return;
            }

            if (page != null)
            {
                Thumb = page.ThumbUri;
            }
            else if (edition != null)
            {
                Thumb = string.Format("http://{0}/api/pageSet/{1}.jpg",edition.ThumbUri.Split("/")[2],Model.PageSetId);
            }
           
            // The edition's raw server JSON is parsed into a dynamic object, which PublicationId
            // then reads.
            PublicationJson = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(edition.RawServerData);
    }

        private void ConvertSvg()
        {
            try
            {
                // SvgContent must be a JSON object with an "svg" key. Null, non-JSON or "null"
                // content throws inside the try, and the catch leaves SvgContentBase64 unchanged.
                var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(Model.SvgContent);
                if (dict.ContainsKey("svg") && !string.IsNullOrEmpty(dict["svg"]?.ToString()))
                {
                    // The SVG markup is encoded as UTF-8 bytes and then converted to base64.
                    var bytes = System.Text.Encoding.UTF8.GetBytes(dict["svg"].ToString());
                    var base64 = Convert.ToBase64String(bytes);
                    SvgContentBase64 = base64;
                }
                
            }catch(Exception)
            {
              
            }
            
        }
    }
}
