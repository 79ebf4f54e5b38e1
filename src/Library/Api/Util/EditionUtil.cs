/*
 * Turns edition JSON into an edition model and copies its access and download details onto a
 * dynamic object. The JSON overload parses through a resolved wrapper, synchronizes the single
 * edition with the edition service, and then hands the first synchronized model to the model
 * overload. The edition and content-access services are resolved once, in static initializers.
 */
using System.Linq;
using System.Threading.Tasks;
using Library.Api.Service;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;

namespace Library.Api.Util
{
    public static class EditionUtil
    {
        /// <summary>
        /// Resolved when EditionUtil is first used and shared by all later calls.
        /// </summary>
        private static IEditionService editionService = LibraryApiService.InstanceService.Resolve<IEditionService>();
        private static IContentAccessService contentAccess = LibraryApiService.InstanceService.Resolve<IContentAccessService>();

        /// <summary>
        /// Extracts the edition.
        /// </summary>
        public static async Task<IEditionModel> ExtractEdition(string json)
        {
            IEditionModel result = null;

            // The wrapper is resolved on each call and filled from the JSON before Result is read.
            var wrapper = LibraryApiService.InstanceService.Resolve<IWrapperEdition>();
            await wrapper.Populate(json).ConfigureAwait(false);
            result = await wrapper.Result().ConfigureAwait(false);
            // Keeps the unparsed server JSON on the model alongside the parsed fields.
            result.RawServerData = json;

            return result;
        }

        /// <summary>
        /// Inserts the edition information.
        /// </summary>
        public static async Task InsertEditionInfo(dynamic data, string json)
        {
            var edition = await ExtractEdition(json).ConfigureAwait(false);
            var synchronized = await editionService.SynchronizeEditions(new System.Collections.Generic.List<IEditionModel>() { edition }, false).ConfigureAwait(false);
            // FirstOrDefault yields null when synchronization returns nothing, and the model
            // overload then leaves data unchanged.
            await InsertEditionInfo(data, synchronized.FirstOrDefault()).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts the edition information.
        /// </summary>
        public static async Task InsertEditionInfo(dynamic data, IEditionModel model)
        {
            if (model != null)
            {
                var downloadedSize = await editionService.EditionSizeInDisk(model).ConfigureAwait(false);
                var authorized = await contentAccess.CanUse(model).ConfigureAwait(false);
                var hasPermission = await editionService.HasReadingPermission(model).ConfigureAwait(false);

                // Progress is refreshed from the model only when the content can be used and
                // reading is permitted; otherwise it is reported as 0. The size, authorization and
                // product id are written in both cases.
                if (authorized && hasPermission)
                {
                    await model.UpdateDownloadProgress().ConfigureAwait(false);
                    data.progress = model.DownloadProgress;
                }
                else {
                    data.progress = 0;
                }
                data.download_size = downloadedSize;
                data.access_authorized = authorized;
                data.product_id = model.ProductId;
            }
        }
    }
}
