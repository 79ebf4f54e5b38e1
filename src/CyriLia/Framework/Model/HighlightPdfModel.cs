/*
 * Represents a user highlight on a PDF edition, located by page set and orientation rather than
 * HTML ids. The edition is resolved in the same two steps as for EPUB highlights. Syncing is held
 * back while the highlight is in edit mode.
 */
using System;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using CyriLia.Framework.Utilities.Enum;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IHighlightPdfModel))]
    public class HighlightPdfModel : SyncModel<IHighlightPdfModel>, IHighlightPdfModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        public string Color { get; set; }
        public string UserContent { get; set; }
        public string ReferenceContent { get; set; }
        public bool EditMode { get; set; }
        public int PageSet { get; set; }
        public PublicationOrientation Orientation { get; set; }
        public string ContentUid { get; set; }

        [ForeignKey(typeof(EditionModel)), MergeIgnore]
        public int EditionFk { get; set; }

        [ManyToOne]
        [MergeIgnore]
        public EditionModel InternalEdition { get; set; }
        /// <summary>
        /// Falls back to a lookup by ContentUid only when the foreign-key load returns nothing. A
        /// found edition's Id is written into EditionFk in memory.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                var value = await this.GetChildrenReference<EditionModel>(nameof(InternalEdition), null);
                InternalEdition = value;
            }
            if (InternalEdition == null && !String.IsNullOrEmpty(ContentUid))
            {
                var value = await Repository.QueryFirst<EditionModel>(m => m.Uid == ContentUid).ConfigureAwait(false);
                InternalEdition = value;
                if (InternalEdition != null)
                {
                    EditionFk = InternalEdition.Id;
                }
            }
            return InternalEdition;
        }
        public string StartPosition { get; set; }
        public string EndPosition { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// While EditMode is true the base sync is skipped and false is returned, so SyncModel's
        /// sync never runs for a highlight still being edited.
        /// </summary>
        public override Task<bool> SyncNow()
        {
            if (EditMode)
            {
                return Task.FromResult(false);
            }
            return base.SyncNow();
        }
    }
}
