using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    /// <summary>
    /// An edition the user marked as favourite, per credential level; removal is a Deleted flag so
    /// it can be synchronised.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IFavoriteEditionModel))]
    public class FavoriteEditionModel : SyncModel<IFavoriteEditionModel>, IFavoriteEditionModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [ForeignKey(typeof(EditionModel)), MergeIgnore]
        public int EditionFK { get; set; }

        [ManyToOne, JsonIgnore, MergeIgnore]
        public EditionModel InternalEdition { get; set; }

        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);

            return InternalEdition;
        }
    }
}
