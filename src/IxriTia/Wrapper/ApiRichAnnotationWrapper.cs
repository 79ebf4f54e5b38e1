/*
 * Maps a rich-annotation model to and from JSON under the API's field names, with every property
 * delegating to the wrapped model. The constructor resolves a new model from
 * DataSync.InstanceService so deserialization has a target. Populate replaces it with a supplied
 * model, and Result returns the current model unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace IxriTia.Wrapper
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IRichAnnotationModel>))]
    public class ApiRichAnnotationWrapper : IWrapperModel<IRichAnnotationModel>
    {
        #region propertys

        [JsonIgnore]
        IRichAnnotationModel Model { get; set; }

        [JsonProperty("id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty("page_id")]
        public int PageId
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value; }
        }

        /// <summary>
        /// Orientation goes out as the lowercased enum name. It comes back as Landscape only for
        /// "landscape" in any letter case, and as Portrait otherwise.
        /// </summary>
        [JsonProperty("page_orientation")]
        public string PageOrientation
        {
            get { return Model.Orientation.ToString().ToLower(); }
            set
            {
                Model.Orientation = PublicationOrientation.Portrait;
                if (value.ToLower() == "landscape") Model.Orientation = PublicationOrientation.Landscape;
            }
        }

        [JsonProperty("content_uid")]
        public string ContentUid
        {
            get { return Model.ContentUid; }
            set { Model.ContentUid = value; }
        }

        /// <summary>
        /// The API's data field holds the annotation content. Null content is emitted as "", so the
        /// field is always a string.
        /// </summary>
        [JsonProperty("data")]
        public string Content
        {
            get { return Model.Content ?? ""; }
            set { Model.Content = value; }
        }

        /// <summary>
        /// Stage width and height are copied as plain ints, with no scaling or range checks.
        /// </summary>
        [JsonProperty("stage_width")]
        public int StageWidth
        {
            get { return Model.StageWidth; }
            set { Model.StageWidth = value; }
        }

        [JsonProperty("stage_height")]
        public int StageHeight
        {
            get { return Model.StageHeight; }
            set { Model.StageHeight = value; }
        }

        #endregion

        public ApiRichAnnotationWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IRichAnnotationModel>();

            Model.IgnoreAutoChildrenLoad = true;
        }

        public Task Populate(IRichAnnotationModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        public Task<IRichAnnotationModel> Result()
        {
            return Task.FromResult(Model);
        }
    }
}
