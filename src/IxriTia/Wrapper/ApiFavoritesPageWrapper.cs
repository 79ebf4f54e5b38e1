/*
 * Lets a favorite-page model be read from or written to JSON under the API's field names. The
 * wrapper holds no data of its own: every JSON property reads or writes straight through to the
 * wrapped model. The parameterless constructor, which Json.NET calls when deserializing, resolves
 * a fresh model so the setters have a target. Populate replaces that model with an existing one,
 * and Result returns whichever model is current.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Model;

namespace IxriTia.Wrapper
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IFavoritePageModel>))]
    public class ApiFavoritesPageWrapper : IWrapperModel<IFavoritePageModel>
    {
        #region propertys

        [JsonIgnore]
        IFavoritePageModel Model { get; set; }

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

        [JsonProperty("page_orientation")]
        public string PageOrientation
        {
            get { return Model.Orientation.ToString().ToLower(); }
            // Anything other than "landscape", compared after ToLower, becomes Portrait. So
            // "Landscape" gives Landscape, while "square" or "" gives Portrait.
            set
            {
                Model.Orientation = PublicationOrientation.Portrait;
                if (value.ToLower() == "landscape") Model.Orientation = PublicationOrientation.Landscape;
            }
        }

        [JsonProperty("content_uid")]
        public string ContentUid
        {
            get { return Model.EditionUid; }
            set { Model.EditionUid = value; }
        }

        #endregion

        public ApiFavoritesPageWrapper()
        {
            Model = DataSync.InstanceService.Resolve<IFavoritePageModel>();

            Model.IgnoreAutoChildrenLoad = true;
        }

        public Task Populate(IFavoritePageModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        public Task<IFavoritePageModel> Result()
        {
            return Task.FromResult(Model);
        }
    }
}
