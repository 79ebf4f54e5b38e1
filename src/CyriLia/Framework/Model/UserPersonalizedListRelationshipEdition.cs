/*
 * Join row of the many-to-many relation between personalized lists and editions. Each row holds
 * one EditionFk and one UserPersonalizedListFk, plus its own timestamps and Deleted flag.
 * Accessors load each side the first time they are called and cache it.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace CyriLia.Framework.Model
{
    public class UserPersonalizedListRelationshipEdition : CyriLia.Framework.Repository.Model
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Together with UserPersonalizedListFk, this forms the foreign-key pair that
        /// UserPersonalizedListModel's ManyToMany uses to reach editions.
        /// </summary>
        [ForeignKey(typeof(EditionModel))]
        public int EditionFk { get; set; }

        public DateTime Created { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime LastSync { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// CascadeOperation.None on both references keeps operations on a link row from touching
        /// the edition or the list.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        [MergeIgnore]
        public EditionModel InternalEdition { get; set; }

        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                var value = await this.GetChildrenReference<EditionModel>(nameof(InternalEdition), null).ConfigureAwait(false);
                InternalEdition = value;
            }
            return InternalEdition;
        }

        [ForeignKey(typeof(UserPersonalizedListModel))]
        public int UserPersonalizedListFk { get; set; }

        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        [MergeIgnore]
        public UserPersonalizedListModel InternalUserPersonalizedList { get; set; }

        /// <summary>
        /// Returns the cached list once loaded, and nothing here clears that cache. After changing
        /// UserPersonalizedListFk, reset InternalUserPersonalizedList to null to force a fresh
        /// load.
        /// </summary>
        public async Task<IUserPersonalizedListModel> UserPersonalizedList()
        {
            if (InternalUserPersonalizedList == null)
            {
                var value = await this.GetChildrenReference<UserPersonalizedListModel>(nameof(InternalUserPersonalizedList), null).ConfigureAwait(false);
                InternalUserPersonalizedList = value;
            }
            return InternalUserPersonalizedList;
        }
    }
}
