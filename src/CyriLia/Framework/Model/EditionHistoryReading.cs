/*
 * Holds one reading-progress record for an edition under a credential level: a page index,
 * progress within the page, and last-update and last-sync times. The record is stored in SQLite
 * with an auto-increment local Id. The edition and credential level are fetched through their
 * foreign keys on first use and then cached.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    public class EditionHistoryReading : Repository.Model, IEditionHistoryReading
    {
		[PrimaryKey, AutoIncrement, MergeIgnore, JsonIgnore]
		public int Id { get; set; }

		public int ServerId { get; set; }

		public float PageContentProgress { get; set; }

		public int PageIndex { get; set; }

		public DateTime LastUpdate { get; set; }

		public DateTime LastSync { get; set; }

	    /// <summary>
	    /// Unlike the navigation properties, this foreign key is not JsonIgnore and is serialized.
	    /// </summary>
	    [ForeignKey(typeof(EditionModel)), MergeIgnore]
	    public int EditionFk { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// Loaded once and then cached, so a later change to EditionFk is not reflected while
        /// InternalEdition is set.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                InternalEdition = await this.GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);
            }

            return InternalEdition;
        }

	    [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore]
	    public int CredentialLevelFk { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public CredentialLevelModel InternalCredentialLevel { get; set; }

        /// <summary>
        /// Same caching as Edition, keyed by CredentialLevelFk.
        /// </summary>
        public async Task<ICredentialLevelModel> CredentialLevel()
        {
            if (InternalCredentialLevel == null)
            {
                InternalCredentialLevel = await this.GetChildrenReference<CredentialLevelModel>(nameof(InternalCredentialLevel)).ConfigureAwait(false);
            }
            return InternalCredentialLevel;
        }
    }
}
