/*
 * Maps a rich annotation model to JSON, forwarding id, server id, visibility, content uid and
 * content to the model. Every serialized object carries the fixed modelName "RichAnnotationModel".
 * Populate swaps in a given model and completes synchronously.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperRichAnnotation
    {
        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; } = "RichAnnotationModel";

        public IRichAnnotationModel Model { get; set; }

        public WrapperRichAnnotation()
        {
            this.Model = new RichAnnotationModel();
        }

        /// <summary>
        /// The local id and server_id are separate fields, and both travel in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get => this.Model.Id;
            set => this.Model.Id = value;
        }


        [JsonProperty(PropertyName = "server_id")]
        public int ServerId
        {
            get => this.Model.ServerId;
            set => this.Model.ServerId = value;
        }

        [JsonProperty(PropertyName = "visible")]
        public bool Visible
        {
            get => this.Model.Visible;
            set => this.Model.Visible = value;
        }

        [JsonProperty(PropertyName = "content_uid")]
        public string ContentUid
        {
            get => this.Model.ContentUid;
            set => this.Model.ContentUid = value;
        }

        [JsonProperty(PropertyName = "content")]
        public string Content
        {
            get => this.Model.Content;
            set => this.Model.Content = value;
        }

        /// <summary>
        /// Unlike WrapperPage, a null model is stored as is, and the property getters then throw
        /// when read.
        /// </summary>
        public Task Populate(IRichAnnotationModel model)
        {
            Model = model;
            return Task.CompletedTask;
        }
    }
}
