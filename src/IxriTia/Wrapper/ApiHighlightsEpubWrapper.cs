/*
 * Maps an EPUB highlight model to and from JSON with the API's field names, passing each property
 * straight through to the wrapped model. A new wrapper resolves its own model from
 * DataSync.InstanceService. Populate swaps in a given model and Result returns the current one, so
 * one wrapper type serves both reading server JSON and writing local highlights.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace IxriTia.Wrapper
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IHighlightEpubModel>))]
    public class ApiHighlightsEpubWrapper : IWrapperModel<IHighlightEpubModel>
    {
        #region propertys

        [JsonIgnore]
        IHighlightEpubModel Model { get; set; }

        [JsonProperty("id")]
        public int ServerId
        {
            get { return Model.ServerId; }
            set { Model.ServerId = value; }
        }

        [JsonProperty("chapter_index")]
        public int ChapterIndex
        {
            get { return Model.ChapterIndex; }
            set { Model.ChapterIndex = value; }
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
            // Null reference or user text is written out as an empty string rather than JSON null.
            // The setter stores whatever it gets, null included.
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
            // Start and end positions are carried as opaque strings and are not parsed here.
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


        public ApiHighlightsEpubWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IHighlightEpubModel>();

            Model.IgnoreAutoChildrenLoad = true;
            // Each freshly resolved model gets a new GUID string as its HtmlId. A model passed to
            // Populate replaces this one, so the generated HtmlId is dropped with it.
            Model.HtmlId = Guid.NewGuid().ToString().Replace("{", "").Replace("}", "");
        }

        public Task Populate(IHighlightEpubModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        public Task<IHighlightEpubModel> Result()
        {
            return Task.FromResult(Model);
        }
    }
}
