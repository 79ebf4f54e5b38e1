/*
 * Holds rating data for an edition in two shapes. It is a sqlite-net row with a local
 * auto-increment Id, and a Json.NET target whose server fields are mapped by JsonProperty.
 * Relationship fields are JSON-ignored and load lazily from the edition and credential-level
 * foreign keys.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Repository;
using SQLite;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IRatingModel))]
    public class RatingModel : CyriLia.Framework.Repository.Model, IRatingModel
    {
        /// <summary>
        /// The local key is never read from or written to JSON; the server's "id" goes to ServerId
        /// instead.
        /// </summary>
        [JsonIgnore, PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        [JsonProperty("id")]
        public int ServerId { get; set; }

        /// <summary>
        /// Star counts come from JSON keys "1" to "5". For example, {"5": 12} sets FiveStarQty to
        /// 12.
        /// </summary>
        [JsonProperty("1")]
        public int OneStarQty { get; set; }

        [JsonProperty("2")]
        public int TwoStarQty{ get; set; }

        [JsonProperty("3")]
        public int ThreeStarQty{ get; set; }

        [JsonProperty("4")]
        public int FourStarQty{ get; set; }

        [JsonProperty("5")]
        public int FiveStarQty{ get; set; }

        [JsonProperty("rvalue")]
        public string RatingValue { get; set; }

        /// <summary>
        /// IsPublic, LastUpdate and LastSync carry no JsonProperty, so Json.NET matches them by
        /// property name.
        /// </summary>
        public bool IsPublic { get; set; }

        [JsonProperty("created_at")]
        public DateTime Created { get; set; }

        public DateTime LastUpdate { get; set; }

        public DateTime LastSync { get; set; }

        /// <summary>
        /// This is not JSON-ignored, so an EditionIsbn field in the payload is read. The Edition
        /// accessor does not use it.
        /// </summary>
        [MergeIgnore]
        public string EditionIsbn { get; set; }

        [JsonIgnore, ForeignKey(typeof(EditionModel)), MergeIgnore]
        public int EditionFk { get; set; }

        [JsonIgnore, OneToOne]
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

        [JsonIgnore, ForeignKey(typeof(CredentialLevelModel)), MergeIgnore]
        public int CredentialLevelFk { get; set; }

        [JsonIgnore, ManyToOne]
        [MergeIgnore]
        public CredentialLevelModel InternalCredentialLevel { get; set; }
        /// <summary>
        /// Loads once while InternalCredentialLevel is null and caches the result on the instance.
        /// </summary>
        public async Task<ICredentialLevelModel> CredentialLevel()
        {
            if (InternalCredentialLevel == null)
            {
                var value = await this.GetChildrenReference<CredentialLevelModel>(nameof(InternalCredentialLevel), null).ConfigureAwait(false);
                InternalCredentialLevel = value;
            }
            return InternalCredentialLevel;
        }

    }
}
