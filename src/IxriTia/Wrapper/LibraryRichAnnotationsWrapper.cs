/*
 * Maps the library API's rich-annotation JSON onto a rich-annotation model. The id, page,
 * publication_id and svg_content fields write through to the model, while Publication stays on the
 * wrapper. A new wrapper resolves its own model, Populate swaps in another, and Result returns the
 * current one.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace IxriTia.Wrapper
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IRichAnnotationModel>))]
    public class LibraryRichAnnotationsWrapper : IWrapperModel<IRichAnnotationModel>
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

        [JsonProperty("page")]
        public int PageId
        {
            get { return Model.PageSetId; }
            set { Model.PageSetId = value; }
        }

        [JsonProperty("publication_id")]
        public int ContentUid
        {
            get { return Model.EditionFK; }
            set { Model.EditionFK = value; }
        }

        /// <summary>
        /// SVG markup is passed through as is. Unlike the Api wrappers, there is no null fallback
        /// here.
        /// </summary>
        [JsonProperty("svg_content")]
        public string SvgContent
        {
            get { return Model.SvgContent; }
            set { Model.SvgContent = value; }
        }

        [JsonProperty("publication")]
        public object Publication { get; set; }
        #endregion

        public LibraryRichAnnotationsWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IRichAnnotationModel>();

            Model.IgnoreAutoChildrenLoad = true;
            // Version 1 is set only on the model this constructor resolves. A model handed to
            // Populate keeps whatever Version it already had.
            Model.Version = 1;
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
