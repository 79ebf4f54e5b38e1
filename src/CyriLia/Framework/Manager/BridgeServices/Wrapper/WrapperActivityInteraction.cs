/*
 * Exposes an activity interaction model to JSON under fixed key names by forwarding every property
 * to the wrapped Model, so serializing reads the model and deserializing writes straight into it.
 * The wrapped instance comes from the container in the parameterless constructor, from the
 * constructor argument, or from Populate, which replaces it. Result hands back whichever instance
 * is wrapped at that moment, with all values set through the wrapper.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using MvvmCross;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    [InstanceIoC(SpecificType = typeof(IWrapperModel<IActivityInteractionModel>))]
    public class WrapperActivityInteraction : IWrapperModel<IActivityInteractionModel>
    {
        IActivityInteractionModel Model
        {
            get; set;
        }

        /// <summary>
        /// Json.NET uses this public parameterless constructor, so a model is resolved here for the
        /// property setters to write into during deserialization.
        /// </summary>
        public WrapperActivityInteraction()
        {
            Model = Mvx.IoCProvider.Resolve<IActivityInteractionModel>();
        }

        public WrapperActivityInteraction(IActivityInteractionModel model)
        {
            Model = model;
        }

        [JsonProperty("id")]
        public int ServerId
        {
            get
            {
                return Model.ServerId;
            }

            // The incoming "id" is stored as both ServerId and Id, so an id of 42 sets both to 42;
            // the getter reports only ServerId.
            set
            {
                Model.ServerId = value;
                Model.Id = value;
            }
        }

        [JsonProperty("activityId")]
        public int ActivityId {
            get
            {
                return Model.ActivityId;

            }
            set
            {
                Model.ActivityId = value;
            }
        }

        [JsonProperty("performance")]
        public float Performance
        {
            get
            {
                return Model.Performance;

            }
            set
            {
                Model.Performance = value;
            }
        }

        [JsonProperty("progress")]
        public float Progress {
            get
            {
                return Model.Progress;

            }
            set
            {
                Model.Progress = value;
            }
        }

        [JsonProperty("properties")]
        public string Properties {
            get
            {
                return Model.Properties;

            }
            set
            {
                Model.Properties = value;
            }
        }

        [JsonProperty("status")]
        public string Status {
            get
            {
                return Model.Status;

            }
            set
            {
                Model.Status = value;
            }
        }

        /// <summary>
        /// The JSON key "timeSpent" maps to the model's TimeSpent even though the wrapper property
        /// is named TimeSpend.
        /// </summary>
        [JsonProperty("timeSpent")]
        public int TimeSpend {
            get
            {
                return Model.TimeSpent;

            }
            set
            {
                Model.TimeSpent = value;
            }
        }

        [JsonProperty("userId")]
        public int UserId {
            get
            {
                return Model.UserId;

            }
            set
            {
                Model.UserId = value;
            }
        }

        /// <summary>
        /// Swaps the wrapped instance; later reads and writes through the wrapper go to the new
        /// model and no longer touch the previous one.
        /// </summary>
        public Task Populate(IActivityInteractionModel model)
        {
            this.Model = model;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns the wrapped instance itself, so changes made through the wrapper are visible to
        /// anyone else holding that model.
        /// </summary>
        public Task<IActivityInteractionModel> Result()
        {
            return Task.FromResult(this.Model);
        }
    }
}
