/*
 * Exposes an author model under JSON keys by forwarding each property to AuthorModel, so
 * deserializing writes into a new AuthorModel and serializing reads the wrapped one. Make wraps a
 * whole list of models at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibraryAuthor : IWrapperLibraryAuthor
    {
        /// <summary>
        /// Not serialized itself; every forwarding property dereferences it, so it must stay
        /// non-null.
        /// </summary>
        [JsonIgnore]
        public IAuthorModel AuthorModel { get; set; }

        /// <summary>
        /// Json.NET uses this public parameterless constructor, so deserialized values land in this
        /// fresh AuthorModel.
        /// </summary>
        public WrapperLibraryAuthor()
        {
            AuthorModel = new AuthorModel();
        }

        /// <summary>
        /// Wraps the given instance directly, so setters on the wrapper change that model.
        /// </summary>
        public WrapperLibraryAuthor(IAuthorModel model)
        {
            AuthorModel = model;
        }

        [JsonProperty("id")]
        public int Id
        {
            get { return this.AuthorModel.Id; }
            set { this.AuthorModel.Id = value; }
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get { return this.AuthorModel.Name; }
            set { this.AuthorModel.Name = value; }
        }

        [JsonProperty("system_id")]
        public int SystemId
        {
            get { return this.AuthorModel.SystemId; }
            set { this.AuthorModel.SystemId = value; }
        }

        [JsonProperty("created_at")]
        public DateTime Created
        {
            get { return this.AuthorModel.Created; }
            set { this.AuthorModel.Created = value; }
        }

        [JsonProperty("updated_at")]
        public DateTime LastUpdated
        {
            get { return this.AuthorModel.LastUpdated; }
            set { this.AuthorModel.LastUpdated = value; }
        }

        /// <summary>
        /// The JSON key name_abreviation maps to InitialsOfName.
        /// </summary>
        [JsonProperty("name_abreviation")]
        public string InitialsOfName
        {
            get { return this.AuthorModel.InitialsOfName; }
            set { this.AuthorModel.InitialsOfName = value; }
        }

        /// <summary>
        /// Makes one wrapper per model, in input order, each sharing its model instance. An empty
        /// list gives an empty result, and a null list throws when iterated. No asynchronous work
        /// is done; the task is already completed when returned.
        /// </summary>
        public static Task<List<WrapperLibraryAuthor>> Make(IList<IAuthorModel> models)
        {
            List<WrapperLibraryAuthor> wrappers = new List<WrapperLibraryAuthor>();
            foreach (IAuthorModel model in models)
            {
                wrappers.Add(new WrapperLibraryAuthor(model));
            }
            return Task.FromResult(wrappers);
        }
    }
}
