/*
 * A course offer row, stored in table OfferModelv2 and keyed by a local auto-increment Id, with
 * the server's id held separately and indexed. It owns one offer tree, linked through OfferTreeFk,
 * which is inserted and deleted with the offer. OfferTree loads that tree lazily. Populate chains
 * into the tree's own Populate.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    [SQLite.Table("OfferModelv2")]
    [InstanceIoC(SpecificType = typeof(IOfferModel))]
    public class OfferModel : Repository.Model, IOfferModel, IThumbModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [Indexed]
        public int ServerId { get; set; }

        public string About { get; set; }

        public bool AllowFullDownload { get; set; }

        public string ContentLanguageType { get; set; }

        public string CourseObject { get; set; }

        public string Description { get; set; }

        public int Duration { get; set; }

        public string LevelName { get; set; }

        public string OfferName { get; set; }

        public string OpeningText { get; set; }

        public int Position { get; set; }

        public string ProgramContent { get; set; }

        public double Progress { get; set; }

        public bool PublicAccess { get; set; }

        public double Rating { get; set; }

        public string RestrictedContentRole { get; set; }

        public string RestrictedContentRoleTitle { get; set; }

        public bool ShowRestrictedContent { get; set; }

        public string VideoUrl { get; set; }

        public int Workload { get; set; }

        [MergeIgnore, Indexed]
        public int CredentialLevelFk { get; set; }

        /// <summary>
        /// The raw server payload and its signature are kept next to the parsed fields, and merges
        /// leave them alone.
        /// </summary>
        [MergeIgnore]
        public string ServerResponse { get; set; }

        [MergeIgnore]
        public string ServerSignature { get; set; }

        [MergeIgnore]
        public DateTime LastSync { get; set; }

        [ForeignKey(typeof(OfferTreeModel)), MergeIgnore, Indexed]
        public int OfferTreeFk { get; set; }

        /// <summary>
        /// The cascade flags mean that inserting or deleting the offer with children also inserts
        /// or deletes its tree.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        [MergeIgnore]
        public OfferTreeModel InternalOfferTree { get; set; }
        
        public async Task<IOfferTreeModel> OfferTree()
        {
            // When IgnoreAutoChildrenLoad is set, no load is attempted, and a null tree is
            // returned as null.
            if (!IgnoreAutoChildrenLoad && InternalOfferTree == null)
            {
                InternalOfferTree = await GetChildrenReference<OfferTreeModel>(nameof(InternalOfferTree));
            }
            return InternalOfferTree;
        }

        /// <summary>
        /// This keeps the relation object and the foreign key in step. The model argument must not
        /// be null, since its Id is read. If the argument is not an OfferTreeModel, the relation
        /// becomes null while OfferTreeFk still takes its Id.
        /// </summary>
        public Task SetOfferTree(IOfferTreeModel model)
        {
            InternalOfferTree = model as OfferTreeModel;
            OfferTreeFk = model.Id;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Loading goes through OfferTree, so it also respects IgnoreAutoChildrenLoad. With no
        /// tree, nothing is populated.
        /// </summary>
        public async Task Populate()
        {
            var tree = await OfferTree().ConfigureAwait(false);
            if (tree != null)
            {
                await tree.Populate().ConfigureAwait(false);
            }
        }

        public string ThumbUri { get; set; }

        /// <summary>
        /// Marked Ignore, so these thumbnail values live only in memory and are not written to
        /// SQLite.
        /// </summary>
        [Ignore]
        public string ThumbUriForHtml { get; set; }

        [Ignore]
        public string ThumbLocal { get; set; }
    }
}
