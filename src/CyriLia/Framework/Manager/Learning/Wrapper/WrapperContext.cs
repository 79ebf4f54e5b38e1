/*
 * Wraps a ContextModel as a JSON tree: the scalar properties read and write straight through to
 * whichever model Model holds, while Activities and SubContexts hold child wrappers. Populate
 * walks down from a model and builds WrapperContext and WrapperActivity objects recursively.
 * Result walks back up, refills the held model's internal lists from those wrappers and returns
 * that same model, so edits made through the wrappers end up in it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Learning.Wrapper
{
    public class WrapperContext
    {
        private ContextModel Model { get; set; }

        /// <summary>
        /// Gives a deserialized or freshly created wrapper a model of its own to write JSON values
        /// into; Populate replaces this model when it is called.
        /// </summary>
        public WrapperContext()
        {
            Model = new ContextModel
            {
                IgnoreAutoChildrenLoad = true
            };
            Activities = new List<WrapperActivity>();
            SubContexts = new List<WrapperContext>();
        }

        /// <summary>
        /// This constructor starts Activities and SubContexts as empty lists, so Populate and Result
        /// can be called on an instance built this way.
        /// </summary>
        public WrapperContext(ContextModel model)
        {
            Model = model;
            Activities = new List<WrapperActivity>();
            SubContexts = new List<WrapperContext>();
        }

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty(PropertyName = "offered")]
        public bool Offered
        {
            get { return Model.Offered; }
            set { Model.Offered = value; }
        }

        [JsonProperty(PropertyName = "position")]
        public int Position
        {
            get { return Model.Position; }
            set { Model.Position = value; }
        }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return Model.Title; }
            set { Model.Title = value; }
        }

        [JsonProperty(PropertyName = "trailType")]
        public int TrailType
        {
            get { return Model.TrailType; }
            set { Model.TrailType = value; }
        }

        /// <summary>
        /// Because float cannot hold null, a JSON null for updatedAt is skipped on reading, which
        /// leaves the model's current value instead of raising a conversion error.
        /// </summary>
        [JsonProperty(PropertyName = "updatedAt", NullValueHandling = NullValueHandling.Ignore)]
        public float UpdatedAt
        {
            get { return Model.UpdatedAt; }
            set { Model.UpdatedAt = value; }
        }

        [JsonProperty(PropertyName = "createdAt", NullValueHandling = NullValueHandling.Ignore)]
        public string CreatedAt
        {
            // The value is converted to UTC before the literal Z is appended.
            get { return Model.CreatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"); }
            set {
                var date = DateTimeUtils.SafeParse(value);
                Model.CreatedAt = date;
            }
        }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get { return Model.Description; }
            set { Model.Description = value; }
        }

        /// <summary>
        /// With no setter, JSON reading adds items into the list the constructor made, so both
        /// constructors have to create it; SubContexts works the same way.
        /// </summary>
        [JsonProperty(PropertyName = "activities")]
        public List<WrapperActivity> Activities { get; }

        [JsonProperty(PropertyName = "nodes")]
        public List<WrapperContext> SubContexts { get; }

        [JsonProperty("contextType")]
        public WrapperContextType ContextType { get; set; }

        public async Task Populate(ContextModel ctx)
        {
            Model = ctx;
            // ConfigureAwait(false) lets the rest of Populate, including the child builds, resume
            // on any thread.
            var ctxs = await ctx.SubContexts().ConfigureAwait(false);
            var acts = await ctx.Activities().ConfigureAwait(false);
            var contextType = await ctx.ContextType().ConfigureAwait(false);

            // Clearing keeps a repeated Populate from appending to earlier children; a null
            // context type leaves ContextType null instead of wrapping it.
            SubContexts.Clear();
            Activities.Clear();
            ContextType = contextType != null ? new WrapperContextType(contextType) : null;
            // Children are built one at a time, depth first, and each element must be a
            // ContextModel or ActivityModel or the cast throws InvalidCastException.
            foreach (var subContext in ctxs)
            {
                var w = new WrapperContext();
                await w.Populate((ContextModel) subContext).ConfigureAwait(false);
                SubContexts.Add(w);
            }

            foreach (var activity in acts)
            {
                var w = new WrapperActivity();
                await w.Populate((ActivityModel) activity).ConfigureAwait(false);
                Activities.Add(w);
            }
        }

        public async Task<ContextModel> Result(List<IActivityInteractionModel> interactions)
        {
            // Fresh lists replace whatever the model held, so the result reflects only the
            // wrappers' current children; interactions is passed unchanged to every level.
            Model.InternalActivities = new List<ActivityModel>();
            Model.InternalSubContexts = new List<ContextModel>();
            // A null ContextType, or one whose Model is not a ContextTypeModel, leaves
            // InternalContextType null.
            Model.InternalContextType = ContextType?.Model as ContextTypeModel;
            foreach (var i in Activities)
            {
                // A child result that is not an ActivityModel is added as null, not skipped.
                Model.InternalActivities.Add(await i.Result(interactions) as ActivityModel);
            }

            foreach (var k in SubContexts)
            {
                Model.InternalSubContexts.Add(await k.Result(interactions));
            }

            return Model;
        }
    }
}
