/*
 * A favorite page record that is stored in SQLite and synchronized through SyncModel. It
 * identifies a page by its page set id and orientation, and it belongs to an edition. The edition
 * is loaded lazily: first through the relation, then by uid. The page is looked up in the
 * repository whenever it is requested, and it is never stored on the record.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using CyriLia.Framework.Model;
using System.Linq.Expressions;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IFavoritePageModel))]
    public class FavoritePageModel : SyncModel<IFavoritePageModel>, IFavoritePageModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [ForeignKey(typeof(EditionModel), Name="Id"), MergeIgnore]
        public int EditionFK { get; set; }

        [MergeIgnore]
        public string EditionUid { get; set; }

        [ManyToOne, JsonIgnore, MergeIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// The result is cached in InternalEdition. The relation loader runs first. If that yields
        /// nothing and EditionUid is set, the first edition with that Uid is used. This can still
        /// return null, and EditionFK is not updated by the fallback.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition))
                    .ConfigureAwait(false);
            if (InternalEdition == null && !string.IsNullOrEmpty(EditionUid))
                InternalEdition =
                    await Repository.QueryFirst<EditionModel>(m => m.Uid == EditionUid)
                        .ConfigureAwait(false);

            return InternalEdition;
        }

        public int PageSetId { get; set; }

        public PublicationOrientation Orientation { get; set; }

        public async Task<IPageModel> Page()
        {
            // This permanently rewrites this record's Orientation before the query, so
            // LandscapeDoublePage favorites match the Landscape page row. Both enums are compared
            // as ints inside the query expression.
            if (Orientation == PublicationOrientation.LandscapeDoublePage)
                Orientation = PublicationOrientation.Landscape;

            return
                await
                    Repository.QueryFirst<PageModel>(
                        p => p.PageSetId == PageSetId && (int)p.Orientation == (int)Orientation)
                        .ConfigureAwait(false);
        }

        [JsonIgnore]
        public bool Syncronized { get; set; }

        [Obsolete, MergeIgnore]
        public DateTime Created { get; set; }

        /// <summary>
        /// Orientation is ignored here, so two favorites for the same page set and edition compare
        /// equal. GetHashCode uses PageSetId alone, which stays consistent because equal records
        /// always share a PageSetId.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == this)
                return true;
            var val = o as FavoritePageModel;
            return val != null && val.PageSetId == PageSetId && val.EditionFK == EditionFK;
        }

        public override int GetHashCode()
        {
            return PageSetId.GetHashCode();
        }
    }
}
