/*
 * Manages watermarks for each edition: list them, add one or a list, remove them by edition, and
 * get the active one. Image paths are resolved from either an edition or a watermark, together
 * with an interface orientation. HasWatermark and Prepare return bool results for an edition.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Watermark
{
    public interface IWatermarkService
    {
        Task<List<IWatermarkModel>> Watermarks(IEditionModel editionModel);
        Task AddWatermark(IEditionModel editionModel, IWatermarkModel model);
        Task AddWatermark(IEditionModel editionModel, List<IWatermarkModel> models);
        Task RemoveWatermark(IEditionModel editionModel);
        Task<IWatermarkModel> ActiveWatermark(IEditionModel editionModel);
        Task<string> ImageLocalPath(IEditionModel model, InterfaceOrientation orientation);
        Task<string> ImageLocalPath(IWatermarkModel model, InterfaceOrientation orientation);
        Task<bool> HasWatermark(IEditionModel model);
        Task<bool> Prepare(IEditionModel model);
    }
}
