/*
 * Describes an edition fragment that is read from server JSON using snake_case property names and
 * also stored as an SQLite row. The local Id is kept separate from the server's id. The page list
 * travels as a JSON array under "pages", but is stored as JSON text in the Pages column; PageSets
 * and Pages convert between the two forms on demand. PreInsert and PreUpdate stamp the Created and
 * LastUpdated times. ComputeSignature hashes the pages, the update date and the expiration into a
 * SHA1 string. The parent edition and credential level are fetched on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IEditionFragment))]
    public class EditionFragmentModel : Repository.Model, IEditionFragment
    {
        /// <summary>
        /// Cache behind PageSets; while it is null, the next read parses Pages.
        /// </summary>
        private IList<string> _pageSets;
        private long expiration;

        [PrimaryKey, AutoIncrement, MergeIgnore, JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        /// The payload's "id" lands here, and Id is JsonIgnore, so deserialization never touches
        /// the local key.
        /// </summary>
        [JsonProperty("id")]
        public int ServerId { get; set; }

        [ForeignKey(typeof(EditionModel)), MergeIgnore, JsonIgnore]
        public int EditionFK { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
            {
                InternalEdition = await this.GetChildrenReference<EditionModel>(nameof(this.InternalEdition)).ConfigureAwait(false);
            }

            return InternalEdition;
        }

        [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore, JsonIgnore]
        public int CredentialLevelFK { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public ICredentialLevelModel InternalCredentialLevel { get; set; }

        public async Task<ICredentialLevelModel> CredentialLevel()
        {
            if (InternalCredentialLevel == null)
            {
                InternalCredentialLevel = await this.GetChildrenReference<CredentialLevelModel>(nameof(this.InternalCredentialLevel)).ConfigureAwait(false);
            }

            return InternalCredentialLevel;
        }

        [JsonIgnore]
        public DateTime Created { get; set; }

        [JsonIgnore]
        public DateTime LastUpdated { get; set; }

        [JsonProperty(PropertyName = "expires_at")]
        public DateTime? ExpirationAsDateTime { get; set; }

        /// <summary>
        /// Bound to JSON "pages" but marked Ignore for SQLite, so the setter copies the list into
        /// the Pages column.
        /// </summary>
        [JsonProperty(PropertyName = "pages"), Ignore]
        public IList<string> PageSets
        {
            get
            {
                // If Pages is also empty the cache stays null, so every get tries the parse again
                // and returns null.
                if (_pageSets == null)
                {
                    SetPageSetsValueUsingJSONObject();
                }

                return _pageSets;
            }
            set
            {
                _pageSets = value;
                SetPagesValueUsingCLRObject();
            }
        }

        /// <summary>
        /// Stored column holding the pages as JSON text, for example ["p1","p2"] for a two-entry
        /// list.
        /// </summary>
        [JsonIgnore]
        public string Pages { get; set; }

        /// <summary>
        /// For pages p1 and p2 the hashed text is "p1,p2", then the long date form of LastUpdated,
        /// then the expiration text, which is empty when null. The date form drops the time of day,
        /// so two updates on the same day give the same signature.
        /// </summary>
        Task<string> IEditionFragment.ComputeSignature()
        {
            return Task.FromResult(SHA1.Hash(string.Concat(string.Join(",", this.PageSets ?? Enumerable.Empty<string>()), this.LastUpdated.ToLongDateString(), this.ExpirationAsDateTime.ToString())));
        }

        [JsonProperty(PropertyName = "name")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "thumb_url")]
        public string Thumb { get; set; }

        [JsonProperty(PropertyName = "rented")]
        public bool Rented { get; set; }

        [JsonProperty(PropertyName = "expired")]
        public bool Expired { get; set; }

        [JsonProperty(PropertyName = "size")]
        public string Size { get; set; }

        [JsonProperty(PropertyName = "number_of_pages")]
        public int NumberOfPages { get; set; }

        [JsonProperty(PropertyName = "sample")]
        public bool Sample { get; set; }

        [JsonProperty(PropertyName = "value")]
        public int RentValue { get; set; }

        [JsonProperty(PropertyName = "publication_id")]
        public int PublicationId { get; set; }

        public override void PreInsert()
        {
            // Runs only when Created is unset, so a preset Created is kept and its LastUpdated is
            // left as given.
            if (this.Created == default(DateTime))
            {
                this.Created = DateTime.Now;
                this.LastUpdated = DateTime.Now;
            }

            base.PreInsert();
        }

        public override void PreUpdate()
        {
            // Every update moves LastUpdated, which changes the signature once the day differs.
            this.LastUpdated = DateTime.Now;

            base.PreUpdate();
        }

        private void SetPagesValueUsingCLRObject()
        {
            // A null or empty list leaves Pages as it was, so assigning an empty list does not
            // clear the stored pages.
            if (_pageSets != null && _pageSets.Any())
                this.Pages = JsonConvert.SerializeObject(_pageSets);
        }

        private void SetPageSetsValueUsingJSONObject()
        {
            // A malformed Pages string makes JsonConvert throw, and the exception surfaces from
            // the PageSets getter.
            if (!string.IsNullOrEmpty(this.Pages))
                _pageSets = JsonConvert.DeserializeObject<IList<string>>(this.Pages);
        }

    }
}
