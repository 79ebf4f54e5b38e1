/*
 * Wraps a rating model for JSON. The rating is stored on the model as a string but exposed as an
 * int. Result returns the wrapped model in a completed task.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using Newtonsoft.Json;
using System;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{

    public class WrapperLibraryRating
    {

        public IRatingModel Model { get; set; }

        #region IWrapperRating

        [JsonProperty("id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty("publication_id")]
        public int PublicationId
        {
            get { return Model.EditionFk; }
            set { Model.EditionFk = value; }
        }

        [JsonProperty("rvalue")]
        public int Value
        {
            // Convert.ToInt32 turns a null string into 0 and throws FormatException on non-numeric
            // text; "4" gives 4.
            get { return Convert.ToInt32(Model.RatingValue); }
            set { Model.RatingValue = value.ToString(); }
        }

        #endregion

        #region Constructs

        public WrapperLibraryRating()
        {
            Model = new RatingModel();
        }

        public WrapperLibraryRating(IRatingModel model)
        {
            Model = model;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does no work; the model is returned as is.
        /// </summary>
        public Task<IRatingModel> Result()
        {
            return Task.FromResult(Model);
        }

        #endregion
    }

}
