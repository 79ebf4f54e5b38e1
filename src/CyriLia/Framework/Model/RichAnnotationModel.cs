/*
 * A drawing annotation on one page of an edition, stored in SQLite and synchronized through
 * SyncModel. It finds its edition lazily, by relation and then by ContentUid, and records the
 * found id in EditionFK. Creation time is stamped just before insert. While EditMode is on,
 * synchronization is skipped.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Extensions.Sqlite;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IRichAnnotationModel))]
    public class RichAnnotationModel : SyncModel<IRichAnnotationModel>, IRichAnnotationModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [MergeIgnore]
        public int Version { get; set; }

        public DateTime Created { get; set; }

        [MergeIgnore]
        public bool Visible { get; set; }

        [MergeIgnore]
        public bool EditMode { get; set; }

        public int PageSetId { get; set; }

        [Obsolete]
        public string SvgContent { get; set; }

        public int StageWidth { get; set; }

        public int StageHeight { get; set; }

        public string Content { get; set; }

        [ForeignKey(typeof(EditionModel)), MergeIgnore]
        public int EditionFK { get; set; }

        public string ContentUid { get; set; }

        public PublicationOrientation Orientation { get; set; }

        [ManyToOne, MergeIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// The fallback queries by ContentUid even when ContentUid is empty. When an edition is
        /// found, EditionFK is updated in memory only; nothing here saves it.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition))
                    .ConfigureAwait(false);
            if (InternalEdition == null)
            {
                InternalEdition =
                    await Repository.QueryFirst<EditionModel>(m => m.Uid == ContentUid)
                        .ConfigureAwait(false);
                if (InternalEdition != null)
                    EditionFK = InternalEdition.Id;
            }

            return InternalEdition;
        }

        public override void PreInsert()
        {
            // The local clock is used, and it is set before the base hook runs, so the base
            // already sees the timestamp.
            Created = DateTime.Now;
            base.PreInsert();
        }

        /// <summary>
        /// Orientation is used as stored, with no folding of LandscapeDoublePage as
        /// FavoritePageModel does.
        /// </summary>
        public async Task<IPageModel> Page()
        {
            return await Repository.QueryFirst<PageModel>(p => p.PageSetId == PageSetId && (int)p.Orientation == (int)Orientation).ConfigureAwait(false);
        }

        public override Task<bool> SyncNow()
        {
            // An annotation still being edited reports false and never reaches the base sync.
            if (EditMode)
            {
                return Task.FromResult(false);
            }
            return base.SyncNow();
        }
    }
}
