/*
 * Stores one node of a context tree in the ContextModelv3 table. Each context belongs to an offer
 * tree, may point to a parent context, and owns child activities, sub-contexts and one context
 * type. The child collections load through GetChildrenReference the first time their accessor
 * runs, unless IgnoreAutoChildrenLoad is set; in that case they start empty and hold only what is
 * added in memory. Add and Remove methods call the accessor first so the backing list exists, then
 * edit the list and set or clear the child's foreign key. Populate walks the subtree to load it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLiteNetExtensions.Attributes;
using SQLite;
using CyriLia.Framework.Utilities;
using Newtonsoft.Json;
using SQLiteNetExtensions.Extensions;
using CyriLia.Framework;

namespace CyriLia.Framework.Model
{
    [Table("ContextModelv3")]
    public class ContextModel : CyriLia.Framework.Repository.Model, IContextModel
	{
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [ForeignKey(typeof(OfferTreeModel)), MergeIgnore]
        public int OfferTreeFk { get; set; }

        /// <summary>
        /// This is a self-reference: a sub-context carries its parent's Id here, which
        /// AddSubContext sets and RemoveSubContext resets to 0.
        /// </summary>
        [ForeignKey(typeof(ContextModel))]
        public int ParentContextFk { get; set; }

        [ForeignKey(typeof(ContextTypeModel)), MergeIgnore]
        public int ContextTypeFk { get; set; }

        [ManyToOne]
        public CyriLia.Framework.Model.ContextModel ParentContext { get; set; }

        [MergeIgnore]
        public int CredentialLevelFk { get; set; }


        public int ServerId { get; set; }
        public DateTime CreatedAt { get; set; }
        public String Description { get; set; }
        public bool Offered { get; set; }
        public int Position { get; set; }
        public String Title { get; set; }
        public int TrailType { get; set; }
        public float UpdatedAt { get; set; }

        /// <summary>
        /// With cascade insert and delete, saving or deleting this context through
        /// SQLiteNetExtensions' children-aware calls also inserts or deletes these activities.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public List<ActivityModel> InternalActivities { get; set; }

        /// <summary>
        /// Returns a copy, so adding to the returned list does not change InternalActivities; use
        /// AddActivity instead. Loading happens at most once, while the backing list is still null.
        /// </summary>
        public async Task<List<IActivityModel>> Activities()
        {
            if(IgnoreAutoChildrenLoad)
            {
                if(InternalActivities == null)
                {
                    InternalActivities = new List<ActivityModel>();
                }
            }
            else if(InternalActivities == null)
            {
                var value = await this.GetChildrenReference(nameof(InternalActivities), new List<ActivityModel>()).ConfigureAwait(false);
                InternalActivities = value;
            }
            return new List<IActivityModel>(InternalActivities);
        }

        public Task AddActivity(IActivityModel model)
        {
            return AddActivity(new List<IActivityModel>() { model });
        }

        /// <summary>
        /// The first await guarantees InternalActivities is non-null before RemoveAll runs.
        /// </summary>
        public async Task AddActivity(List<IActivityModel> models)
        {
            await Activities();
            foreach (var model in models)
            {
                // Removes any entry with the same Id before adding, so a repeated add replaces
                // rather than duplicates; unsaved models with Id 0 replace only the same instance.
                InternalActivities.RemoveAll(a => a.Id == model.Id && (a.Id != 0 || ReferenceEquals(a, model)));
                // The cast throws InvalidCastException for any IActivityModel that is not an
                // ActivityModel.
                InternalActivities.Add((ActivityModel)model);
                // If this context is not yet saved its Id is 0, so the child gets a foreign key of
                // 0.
                model.ContextFk = Id;
            }
        }

        public Task RemoveActivity(IActivityModel model)
        {
           return RemoveActivity(new List<IActivityModel>() { model });
        }

        public async Task RemoveActivity(List<IActivityModel> models)
        {
            await Activities();
            foreach (var model in models)
            {
                // Matches by Id only, so removing a model with Id 0 drops every unsaved activity
                // in the list, not just that instance.
                InternalActivities.RemoveAll(a => a.Id == model.Id);
                // The foreign key is cleared even when no entry matched.
                model.ContextFk = 0;
            }
        }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public List<CyriLia.Framework.Model.ContextModel> InternalSubContexts { get; set; }

        public async Task<List<IContextModel>> SubContexts()
        {
            if (IgnoreAutoChildrenLoad)
            {
                if (InternalSubContexts == null)
                {
                    InternalSubContexts = new List<CyriLia.Framework.Model.ContextModel>();
                }
            }
            else if (InternalSubContexts == null)
            {
                var value = await this.GetChildrenReference(nameof(InternalSubContexts), new List<ContextModel>()).ConfigureAwait(false);
                InternalSubContexts = value;
            }
            return new List<IContextModel>(InternalSubContexts);
        }


        public Task AddSubContext(IContextModel model)
        {
            return AddSubContext(new List<IContextModel>() { model });
        }
        public async Task AddSubContext(List<IContextModel> models)
        {
            await SubContexts();
            foreach (var model in models)
            {
                // Follows the same replace-not-duplicate rule as AddActivity. For example, adding
                // a reloaded copy of context 7 swaps out the old instance with Id 7.
                InternalSubContexts.RemoveAll(a => a.Id == model.Id && (a.Id != 0 || ReferenceEquals(a, model)));
                InternalSubContexts.Add((ContextModel)model);
                model.ParentContextFk = Id;
            }
        }

        public Task RemoveSubContext(IContextModel model)
        {
            return RemoveSubContext(new List<IContextModel>() { model });
        }

        public async Task RemoveSubContext(List<IContextModel> models)
        {
            await SubContexts();
            foreach (var model in models)
            {
                // As in RemoveActivity, a model with Id 0 removes all unsaved sub-contexts.
                InternalSubContexts.RemoveAll(a => a.Id == model.Id);
                model.ParentContextFk = 0;
            }
        }

        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public CyriLia.Framework.Model.ContextTypeModel InternalContextType { get; set; }


        /// <summary>
        /// Unlike the list accessors this has no empty fallback, so with IgnoreAutoChildrenLoad set
        /// and nothing assigned it returns null.
        /// </summary>
        public async Task<IContextTypeModel> ContextType()
        {
            if (!IgnoreAutoChildrenLoad && InternalContextType == null)
            {
                var value = await this.GetChildrenReference<ContextTypeModel>(nameof(InternalContextType), null).ConfigureAwait(false);
                InternalContextType = value;
            }
            return InternalContextType;
        }

        /// <summary>
        /// Loads this node's children first, then recurses depth-first into each sub-context, so a
        /// call on the root loads the whole tree. A node with IgnoreAutoChildrenLoad set keeps its
        /// lists as they are, and the walk covers only what is already in memory.
        /// </summary>
        public async Task Populate()
        {
            var subContext = await SubContexts().ConfigureAwait(false);
            await Activities().ConfigureAwait(false);
            await ContextType().ConfigureAwait(false);
            foreach (var item in subContext)
            {
                await item.Populate().ConfigureAwait(false);
            }
        }

	}
}
