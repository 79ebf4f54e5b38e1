/*
 * Maps a PDF highlight model to and from JSON with the API's field names. The JSON properties keep
 * no state and read or write the wrapped model directly. The constructor resolves a fresh model so
 * deserialized values land somewhere, Populate replaces it with an existing model, and Result
 * returns the current one.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace IxriTia.Wrapper
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IHighlightPdfModel>))]
    public class ApiHighlightsPdfWrapper : IWrapperModel<IHighlightPdfModel>
    {
        #region propertys

        [JsonIgnore]
        IHighlightPdfModel Model { get; set; }

        [JsonProperty("id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        /// <summary>
        /// The API's page_id is stored in the model's PageSet property.
        /// </summary>
        [JsonProperty("page_id")]
        public int PageId
        {
            get { return Model.PageSet; }
            set { Model.PageSet = value; }
        }

        [JsonProperty("page_orientation")]
        public string PageOrientation
        {
            get { return Model.Orientation.ToString().ToLower(); }
            // Parsing is lenient: only "landscape" in any letter case maps to Landscape, and every
            // other string maps to Portrait. The getter writes the enum name lowercased, so
            // Landscape round-trips as "landscape".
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

        [JsonProperty("content_reference")]
        public string ContentReference
        {
            // Missing reference or user text serializes as "" instead of null. On read, null is
            // stored unchanged.
            get { return Model.ReferenceContent ?? ""; }
            set { Model.ReferenceContent = value; }
        }

        [JsonProperty("content_user")]
        public string ContentUser
        {
            get { return Model.UserContent ?? ""; }
            set { Model.UserContent = value; }
        }

        [JsonProperty("mark_color")]
        public string MarkColor
        {
            get { return Model.Color; }
            set { Model.Color = value; }
        }

        [JsonProperty("start_position")]
        public string StartPosition
        {
            // Positions stay as raw strings, and nothing here checks that the start comes before
            // the end.
            get { return Model.StartPosition; }
            set { Model.StartPosition = value; }
        }

        [JsonProperty("end_position")]
        public string EndPosition
        {
            get { return Model.EndPosition; }
            set { Model.EndPosition = value; }
        }

        #endregion

        public ApiHighlightsPdfWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IHighlightPdfModel>();

            Model.IgnoreAutoChildrenLoad = true;
        }

        public Task Populate(IHighlightPdfModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        public Task<IHighlightPdfModel> Result()
        {
            return Task.FromResult(Model);
        }
    }
}
