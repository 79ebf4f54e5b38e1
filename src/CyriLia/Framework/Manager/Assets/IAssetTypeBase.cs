using CyriLia.Framework.Model;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Assets
{
    /// <summary>
    /// Per-type asset handler: check, initialize, process and unload.
    /// </summary>
    public interface IAssetTypeBase
    {
        Task<bool> Initialized(IAssetModel model);

        Task<bool> Initialize(IAssetModel model);

        Task<T> Process<T>(IAssetModel model, IAssetArguments arguments);

        Task Unload();
    }

    /// <summary>
    /// Zip assets must be prepared before their content path is used.
    /// </summary>
    public interface IAssetTypeZip: IAssetTypeBase
    {
        Task<bool> Prepare(IAssetModel model);
        Task<string> ContentPath(IAssetModel model);
    }

    /// <summary>
    /// Pdf assets are opened as pdf services, given to callers through Process.
    /// </summary>
    public interface IAssetTypePdf : IAssetTypeBase
    {
    }
}
