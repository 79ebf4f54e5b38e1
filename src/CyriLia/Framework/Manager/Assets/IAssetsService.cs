/*
 * Contract for loading an edition's assets, loading or checking single assets, finding an asset by
 * name, processing an asset request into a typed result, and unloading. LoadComplete is a callback
 * slot for load completion, and the single-asset Load initializes only when asked.
 */
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Assets
{
    public interface IAssetsService
    {
        IEditionModel Edition { get; }

        Task<bool> Load(IEditionModel edition);

        Task<bool> Load(IAssetModel model, bool download, bool initialize = false);

        Task<bool> Initialized(IAssetModel model);

        Task<IAssetModel> AssetByName(string assetName);

        Task<bool> Unload();

        Action LoadComplete { get; set; }

        Task<T> ProcessAsset<T>(IAssetArguments arguments);
    }
}
