/*
 * Maps a context type between JSON and its model: each serialized property reads and writes
 * straight through to the wrapped model, which is itself kept out of the JSON. The parameterless
 * constructor starts from a fresh ContextTypeModel, so deserializing into this wrapper fills that
 * model.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperContextType
    {
        [JsonIgnore]
        public IContextTypeModel Model { get; set; }


        public WrapperContextType()
        {
            Model = new ContextTypeModel();
        }

        /// <summary>
        /// Wraps an existing model without copying it, so setters here change that caller's
        /// instance.
        /// </summary>
        public WrapperContextType(IContextTypeModel model)
        {
            Model = model;
        }
        
        [JsonProperty("id")]
        public int ServerId
        {
            get => Model.ServerId;
            set => Model.ServerId = value;
        }

        [JsonProperty("description")]
        public string Description
        {
            get => Model.Description;
            set => Model.Description = value;
        }

        [JsonProperty("visible")]
        public bool Visible
        {
            get => Model.Visible;
            set => Model.Visible = value;
        }
        
    }
}
