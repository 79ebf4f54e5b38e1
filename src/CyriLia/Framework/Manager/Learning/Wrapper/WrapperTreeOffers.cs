/*
 * Maps an offer's content tree to and from JSON: scalar properties forward to the wrapped
 * OfferTreeModel, and Contexts holds one WrapperContext per root section. Populate fills the
 * wrappers from a stored tree, and Result writes the wrapper contexts back into the model and
 * returns it. Setters write to whichever model is current, so values set before a Populate with a
 * non-null tree go to the default model and are lost once Populate replaces it.
 */
using CyriLia.Framework.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Learning.Wrapper
{
    /// <summary>
    /// Wrapper for the offer's content tree; its contexts are the root sections.
    /// </summary>
    public class WrapperTreeOffers
    {
        /// <summary>
        /// Starts as the constructor's fresh model and is replaced only by Populate with a non-null
        /// argument; Result returns this instance.
        /// </summary>
        private OfferTreeModel Model { get; set; }

        public WrapperTreeOffers()
        {
            // Keeps the fresh model from loading children itself, since Result supplies them.
            Model = new OfferTreeModel(){
                    IgnoreAutoChildrenLoad = true
            };
            Contexts = new List<WrapperContext>();
        }

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        /// <summary>
        /// Like the two dates below, this passes a raw long through unchanged; no date parsing or
        /// formatting happens here.
        /// </summary>
        [JsonProperty(PropertyName = "createdAt")]
        public long CreatedAt
        {
            get { return Model.CreatedAt; }
            set { Model.CreatedAt = value; }
        }

        [JsonProperty(PropertyName = "offerStartAt")]
        public long OfferStartAt
        {
            get { return Model.OfferStartAt; }
            set { Model.OfferStartAt = value; }
        }

        [JsonProperty(PropertyName = "offerEndAt")]
        public long OfferEndAt
        {
            get { return Model.OfferEndAt; }
            set { Model.OfferEndAt = value; }
        }

        [JsonProperty(PropertyName = "offerName")]
        public string OfferName
        {
            get { return Model.OfferName; }
            set { Model.OfferName = value; }
        }

        [JsonProperty(PropertyName = "levelSchemaName")]
        public string LevelSchemaName
        {
            get { return Model.LevelSchemaName; }
            set { Model.LevelSchemaName = value; }
        }

        [JsonProperty(PropertyName = "offeredContextId")]
        public int OfferedContextId
        {
            get { return Model.OfferedContextId; }
            set { Model.OfferedContextId = value; }
        }

        [JsonProperty(PropertyName = "allowFullDownload")]
        public bool AllowFullDownload
        {
            get { return Model.AllowFullDownload; }
            set { Model.AllowFullDownload = value; }
        }

        /// <summary>
        /// Has a setter, so incoming JSON may replace the list; WrapperOffer.Result then appends
        /// its top-level contexts to whichever list is here.
        /// </summary>
        [JsonProperty(PropertyName = "contexts")]
        public List<WrapperContext> Contexts { get; set; }

        public async Task Populate(OfferTreeModel model, bool loadChilds = true)
        {
            // A null tree leaves the default empty model in place instead of failing.
            if (model == null)
            {
                return;
            }
            // The model is populated before it becomes current and before its contexts are read.
            await model.Populate().ConfigureAwait(false);
            Model = model;
            // Fetched even on a shallow populate, where the result goes unused.
            var contexts = await model.Contexts();
            // Cleared before the loadChilds check, so a shallow populate always ends with no
            // contexts.
            Contexts.Clear();
            if (!loadChilds)
                return;
            foreach (var context in contexts)
            {
                var w = new WrapperContext();
                // Each root context is populated recursively, so its sections and activities are
                // wrapped too.
                await w.Populate((ContextModel)context);
                Contexts.Add(w);
            }

        }

        /// <summary>
        /// Replaces the model's contexts with ones rebuilt from the wrappers, keeping their order;
        /// an empty list gives an empty tree.
        /// </summary>
        public async Task<OfferTreeModel> Result(List<IActivityInteractionModel> interactions)
        {
            // A new list replaces the model's old contexts, so calling Result twice does not add
            // the same contexts twice.
            Model.InternalContexts = new List<CyriLia.Framework.Model.ContextModel>();
            foreach (var k in Contexts)
            {
                // The same interactions list goes to every context, so all of them add to it.
                var res = await k.Result(interactions);
                Model.InternalContexts.Add(res);
            }
            return Model;
        }

    }
}
