/*
 * A watermark setting stored in SQLite that ties an edition to a credential level through two
 * foreign keys. Both related objects are loaded lazily and cached. The content URL and the two
 * orientation-specific watermark values are hashed together with the ids into a passphrase.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IWatermarkModel))]
    public class WatermarkModel : Repository.Model, IWatermarkModel
    {
        [PrimaryKey, AutoIncrement]
        [MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Unlike the relation properties, both foreign keys are left open to merges.
        /// </summary>
        [ForeignKey(typeof(EditionModel))]
        [JsonIgnore]
        public int EditionFK { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public EditionModel InternalEdition { get; set; }

        /// <summary>
        /// The edition is loaded once through the relation and cached. It stays null if none
        /// exists.
        /// </summary>
        public async Task<IEditionModel> Edition()
        {
            if (InternalEdition == null)
                InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);
            return InternalEdition;
        }

        [ForeignKey(typeof(CredentialLevelModel))]
        [JsonIgnore]
        public int CredentialLevelFK { get; set; }

        [ManyToOne, MergeIgnore, JsonIgnore]
        public CredentialLevelModel InternalCredentialLevel { get; set; }

        public async Task<ICredentialLevelModel> CredentialLevel()
        {
            // This follows the same lazy, cached pattern as Edition, for the credential level.
            if (InternalCredentialLevel == null)
                InternalCredentialLevel =
                    await GetChildrenReference<CredentialLevelModel>(nameof(InternalCredentialLevel)).ConfigureAwait(false);
            return InternalCredentialLevel;
        }

        public string ContentUrlWithWatermark { get; set; }

        public string WatermarkPortrait { get; set; }

        public string WatermarkLandscape { get; set; }

        [MergeIgnore]
        public string Passphrase { get; set; }

        /// <summary>
        /// The fields are joined with colons and hashed with SHA1. Id 3, EditionFK 7,
        /// CredentialLevelFK 2, URL "u", portrait "p" and landscape "l" give "3:7:2:u:p:l". Null
        /// strings format as empty. The result is returned and is not written to Passphrase.
        /// Because Id is auto-increment, the value changes once the row is inserted.
        /// </summary>
        public string ComputePassphrase()
        {
            return SHA1.Hash(string.Format("{0}:{1}:{2}:{3}:{4}:{5}",
                                           Id,
                                           EditionFK,
                                           CredentialLevelFK,
                                           ContentUrlWithWatermark,
                                           WatermarkPortrait,
                                           WatermarkLandscape));
        }
    }
}
