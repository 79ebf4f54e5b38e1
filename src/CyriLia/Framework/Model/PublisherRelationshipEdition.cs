/*
 * Join row linking one edition to one publisher through two foreign keys. Its accessors load each
 * side on first call and cache it.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace CyriLia.Framework.Model
{
    public class PublisherRelationshipEdition : CyriLia.Framework.Repository.Model
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(EditionModel))]
        public int EditionFk { get; set; }

        /// <summary>
        /// With CascadeOperation.None, saving or deleting this link with children never writes or
        /// deletes the edition itself.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        [MergeIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// Loads only while InternalEdition is null and keeps the result. Unlike ContextModel, it
        /// has no IgnoreAutoChildrenLoad check.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                var value = await this.GetChildrenReference<EditionModel>(nameof(InternalEdition), null).ConfigureAwait(false);
                InternalEdition = value;
            }
            return InternalEdition;
        }

        [ForeignKey(typeof(PublisherModel))]
        public int PublisherFk { get; set; }

        /// <summary>
        /// This is also CascadeOperation.None, so operations on the link leave the publisher row
        /// untouched.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.None)]
        [MergeIgnore]
        public PublisherModel InternalPublisher { get; set; }

        public async Task<IPublisherModel> Publisher()
        {
            if (InternalPublisher == null)
            {
                var value = await this.GetChildrenReference<PublisherModel>(nameof(InternalPublisher), null).ConfigureAwait(false);
                InternalPublisher = value;
            }
            return InternalPublisher;
        }

    }
}
