/*
 * Maps activity JSON to and from an ActivityModel, and every JSON property reads from or writes to
 * the wrapped model. During deserialization, the properties JSON also fills the model's
 * PublisherId and ContentId, and a nested interaction is wrapped separately. Populate loads an
 * existing model and its interaction for output, and Result attaches the deserialized interaction
 * to the model before returning it.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Learning.Wrapper
{
    public class WrapperActivity
    {
        private ActivityModel Model { get; set; }
        public WrapperActivity()
        {
            // Used when deserializing; automatic loading of child records is turned off for the
            // new model.
            Model = new ActivityModel()
                {
                IgnoreAutoChildrenLoad = true
                };
        }

        public WrapperActivity(IActivityModel model)
        {
            // The as-cast leaves Model null for any implementation other than ActivityModel, and
            // then every property access throws.
            Model = model as ActivityModel;
        }

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get => Model.ServerId;
            set => Model.ServerId = value;
        }

        [JsonProperty(PropertyName = "lexTypeId")]
        public int TypeId
        {
            // The JSON carries the activity type as its numeric enum value.
            get => (int) Model.Type;
            set
            {
                var type = ActivityType.Undefined;
                try
                {
                    type = (ActivityType) value;
                }
                catch (Exception e)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
                }

                Model.Type = type;
            }
        }

        public ActivityType Type
        {
            get => Model.Type;
            set => Model.Type = value;
        }

        [JsonProperty(PropertyName = "lexTypeDescription")]
        public string LexTypeDescription
        {
            get => Model.LexTypeDescription;
            set => Model.LexTypeDescription = value;
        }

        [JsonProperty(PropertyName = "properties")]
        public string PropertiesJson
        {
            get => Model.JsonProperties;
            set
            {
                try
                {
                    // Reads the publisher and structure ids out of the embedded JSON. If this
                    // fails, the ids keep their previous values but the raw text is still stored
                    // below.
                    var ixvelioActivityContent =
                        JsonConvert.DeserializeObject<ActivitiesType.ActivityIxvelioContent>(value);
                    Model.PublisherId = ixvelioActivityContent.PublisherId;
                    // ContentId is the key LearningContentService uses to find an activity from an
                    // edition model.
                    Model.ContentId = ixvelioActivityContent.StructureId;
                }
                catch (Exception)
                {
                    // ignored
                }

                Model.JsonProperties = value;
            }
        }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get => Model.Title;
            set => Model.Title = value;
        }

        [JsonProperty(PropertyName = "description")]
        public string Description
        {
            get => Model.Description;
            set => Model.Description = value;
        }

        [JsonProperty(PropertyName = "weight")]
        public float Weight
        {
            get => Model.Weight;
            set => Model.Weight = value;
        }

        [JsonProperty(PropertyName = "estimatedDuration")]
        public int Duration
        {
            get => Model.Duration;
            set => Model.Duration = value;
        }

        [JsonProperty(PropertyName = "createdAt", NullValueHandling = NullValueHandling.Ignore)]
        public string CreatedAt
        {
            // The value is converted to UTC and written on a 24-hour clock with a literal Z appended.
            get => Model.CreatedAt.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            set
            {
                // Parsing goes through DateTimeUtils.SafeParse instead of a direct DateTime parse.
                var date = DateTimeUtils.SafeParse(value);
                Model.CreatedAt = date;
            }
        }

        [JsonProperty(PropertyName = "available")]
        public bool Available
        {
            get => Model.Available;
            set => Model.Available = value;
        }

        [JsonProperty(PropertyName = "assessment")]
        public bool Assessment
        {
            get => Model.Assessment;
            set => Model.Assessment = value;
        }

        [JsonProperty("interaction")]
        public WrapperActivityInteraction Interaction { get; set; }

        /// <summary>
        /// Replaces the wrapped model with the given one, but only when a model is already set. It
        /// then wraps the model's interaction, and leaves Interaction unchanged when the model has
        /// none.
        /// </summary>
        public async Task Populate(ActivityModel model)
        {
            if (Model == null) return;

            Model = model;

            var interactionModel = await Model.Interaction();
            if (interactionModel == null) return;

            Interaction = new WrapperActivityInteraction();
            await Interaction.Populate(interactionModel);
        }

        /// <summary>
        /// Without a deserialized interaction the model is returned as it is. Otherwise the
        /// interaction's result becomes InternalInteraction, and it is null when the result is not
        /// an ActivityInteractionModel.
        /// </summary>
        public async Task<IActivityModel> Result(
            System.Collections.Generic.List<IActivityInteractionModel> interactions = null)
        {
            if (Interaction == null) return Model;

            var result = await Interaction.Result();
            Model.InternalInteraction = result as ActivityInteractionModel;
            return Model;
        }
    }
}
