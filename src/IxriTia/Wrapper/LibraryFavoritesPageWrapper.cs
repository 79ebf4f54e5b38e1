/*
 * Maps the library API's favorite-page JSON onto a favorite-page model, passing id, page and
 * publication_id straight through to it. Publication is held on the wrapper only and never reaches
 * the model. The constructor resolves a fresh model for deserialization, Populate replaces it, and
 * Result returns it unchanged.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace IxriTia.Wrapper
{
    /// <summary>
    /// Registered under the same interface as ApiFavoritesPageWrapper, which reads different JSON
    /// field names for the same model.
    /// </summary>
    [IxvelioModuleAttributeIoC(SpecificType = typeof(IWrapperModel<IFavoritePageModel>))]
    public class LibraryFavoritesPageWrapper : IWrapperModel<IFavoritePageModel>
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

        [JsonProperty("publication")]
        public object Publication { get; set; }
        #endregion

        public LibraryFavoritesPageWrapper()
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
