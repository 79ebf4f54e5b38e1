/*
 * Stores an offer tree in the OfferTreeModelv2 table, with offer timing and naming fields, a link
 * to an offer, and a list of top-level contexts. Contexts load on first access unless
 * IgnoreAutoChildrenLoad is set, and every read sorts them by Position. Add and Remove go through
 * Contexts first so the list exists. Populate loads the contexts and then each context's whole
 * subtree.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLiteNetExtensions.Attributes;
using SQLite;
using SQLiteNetExtensions.Extensions;
using CyriLia.Framework.Utilities;
using CyriLia.Framework;

namespace CyriLia.Framework.Model
{
    [Table("OfferTreeModelv2")]
    public class OfferTreeModel : CyriLia.Framework.Repository.Model, IOfferTreeModel
	{
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }
        public int ServerId { get; set; }
        public long CreatedAt { get; set; }
        public long OfferStartAt { get; set; }
        public long OfferEndAt { get; set; }
        public String OfferName { get; set; }
        public String LevelSchemaName { get; set; }
        public int OfferedContextId { get; set; }
        public bool AllowFullDownload { get; set; }
        [ForeignKey(typeof(OfferModel)), MergeIgnore]
        public int OfferFk { get; set; }

        [MergeIgnore]
        public int CredentialLevelFk { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public List<ContextModel> InternalContexts { get; set; }

        public async Task<List<IContextModel>> Contexts()
        {
            if (IgnoreAutoChildrenLoad)
            {
                if(InternalContexts == null)
                {
                    InternalContexts = new List<ContextModel>();
                }
            }
            else if(InternalContexts == null)
            {
                var value = await this.GetChildrenReference(nameof(InternalContexts), new List<ContextModel>()).ConfigureAwait(false);
                InternalContexts = value;
            }
            // Sorts the backing list in place, highest Position first: positions 1, 3, 2 become 3,
            // 2, 1. List.Sort is unstable, so contexts with equal Position may swap order between
            // calls.
            InternalContexts.Sort((x, y) => y.Position.CompareTo(x.Position));

            return new List<IContextModel>(InternalContexts);

        }

        /// <summary>
        /// Unlike ContextModel.AddSubContext, this has no duplicate check, so adding the same
        /// context twice stores it twice. The new item is appended after sorting, so it stays at
        /// the end until the next Contexts call.
        /// </summary>
        public async Task AddContext(IContextModel model)
        {
            await Contexts().ConfigureAwait(false);
            model.OfferTreeFk = this.Id;
            InternalContexts.Add((ContextModel)model);
        }

        public async Task AddContext(List<IContextModel> models)
        {
            foreach (var item in models)
            {
                await AddContext(item).ConfigureAwait(false);
            }
        }

        public async Task RemoveContext(IContextModel model)
        {
            await Contexts();
            model.OfferTreeFk = 0;
            // Matches by Id only, so a model with Id 0 removes every unsaved context.
            InternalContexts.RemoveAll(contextModel => contextModel.Id == model.Id);
        }

        public async Task RemoveContext(List<IContextModel> models)
        {
            foreach (var item in models)
            {
                await RemoveContext(item).ConfigureAwait(false);
            }
        }

        public async Task Populate()
        {
            var contexts = await Contexts().ConfigureAwait(false);
            foreach (var context in contexts)
            {
                await context.Populate().ConfigureAwait(false);
            }
        }
	}
}
