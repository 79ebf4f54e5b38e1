/*
 * Describes an edition asset: its name, URI, kind, a required flag, and an async lookup of its
 * edition through EditionFK.
 */
using CyriLia.Framework.Repository;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public interface IAssetModel : IModel
    {
        string Name { get; set; }

        string Uri { get; set; }

        int EditionFK { get; set; }

        bool Required { get; set; }

        AssetType Type { get; set; }

        Task<IEditionModel> Edition();

    }
}
