/*
 * Represents a user highlight in an EPUB edition, stored locally and synced through SyncModel. It
 * resolves its edition lazily, first by foreign key and then by ContentUid. It also produces
 * JavaScript call strings that a reader view can run to restyle or delete the highlight identified
 * by HtmlId.
 */
using System;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IHighlightEpubModel))]
    public class HighlightEpubModel : SyncModel<IHighlightEpubModel>, IHighlightEpubModel
    {

        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }
        public int ChapterIndex { get; set; }
        public string HtmlId { get; set; }
        public string Color { get; set; }
        public string UserContent { get; set; }
        public float Position { get; set; }
        public string ReferenceContent { get; set; }
        public string StartPosition { get; set; }
        public string EndPosition { get; set; }
        public bool EditMode { get; set; }
        public string ContentUid { get; set; }

        [ForeignKey(typeof(EditionModel)), MergeIgnore]
        public int EditionFk { get; set; }

        [ManyToOne]
        [MergeIgnore]
        public EditionModel InternalEdition { get; set; }
        /// <summary>
        /// Uses a two-step lookup. The relationship load by EditionFk comes first; if that yields
        /// nothing and ContentUid is set, the first EditionModel whose Uid equals ContentUid is
        /// used and its Id is copied into EditionFk. That assignment changes only this object in
        /// memory.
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

        public DateTime Created { get; set; }
        /// <summary>
        /// Maps the stored hex colour to a style name. Matching is exact and case-sensitive, so
        /// "#ffeb6b", null or any unlisted value all fall to the yellow default.
        /// </summary>
        public String GetScriptForHighlightUpdated() {
            switch (Color)
            {
                case "#FFEB6B": 
                    return "setHighlightStyle('highlight-yellow')";
                case "#C0ED72": 
                    return "setHighlightStyle('highlight-green')";
                case "#ADD8FF": 
                    return "setHighlightStyle('highlight-blue')";
                case "#FFB0CA": 
                    return "setHighlightStyle('highlight-pink')";
                case "#F02814": 
                    return "setHighlightStyle('highlight-underline')";
                default:
                    return "setHighlightStyle('highlight-yellow')";
            }
        }

        public String GetScriptForHighlightDeleted() {
            // HtmlId is concatenated as-is between single quotes, and a null HtmlId gives an empty
            // argument.
            return "deleteHighlightsWithId('" + HtmlId + "')";
        }
    }
}
