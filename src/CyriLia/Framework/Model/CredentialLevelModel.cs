/*
 * Stores one access level that a credential holds within a credential system: limits, flags,
 * tokens and raw server data. Nearly every text value, tokens included, lives in a Crypto* column.
 * Each is reached through an ignored, JSON-hidden property that calls GetCryptValue or
 * SetCryptValue with that column's name. The owning system is linked by SystemId and loaded lazily
 * by System(), which caches it in InternalSystem. TokenType is the only accessor with extra logic:
 * it supplies a default prefix when nothing is stored.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Config;
using CyriLia.Framework.Extensions.Sqlite.Attributes;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public class CredentialLevelModel : Repository.Model, ICredentialLevelModel
    {
        [PrimaryKey, AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Links to the owning CredentialSystemModel row and is the key the InternalSystem relation
        /// resolves through.
        /// </summary>
        [ForeignKey(typeof(CredentialSystemModel))]
        [MergeIgnore]
        public int SystemId { get; set; }

        public int Limitation { get; set; }

        [MergeIgnore]
        public bool Active { get; set; }

        /// <summary>
        /// Backing column for TypeId; each Crypto* column in this class backs the property named
        /// without the prefix.
        /// </summary>
        public string CryptoTypeId { get; set; }

        /// <summary>
        /// Stored as a plain string, not routed through GetCryptValue like the neighbouring fields.
        /// </summary>
        public string UserId { get; set; }

        [Ignore]
        [JsonIgnore]
        public string TypeId
        {
            get
            {
                return GetCryptValue(nameof(CryptoTypeId));
            }
            set
            {
                SetCryptValue(nameof(CryptoTypeId), value);
            }
        }

        public string CryptoTypeName { get; set; }

        [Ignore]
        [JsonIgnore]
        public string TypeName
        {
            get
            {
                return GetCryptValue(nameof(CryptoTypeName));
            }
            set
            {
                SetCryptValue(nameof(CryptoTypeName), value);
            }
        }

        public string CryptoData { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Data
        {
            get
            {
                return GetCryptValue(nameof(CryptoData));
            }
            set
            {
                SetCryptValue(nameof(CryptoData), value);
            }
        }

        public string CryptoCredentials { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Credentials
        {
            get
            {
                return GetCryptValue(nameof(CryptoCredentials));
            }
            set
            {
                SetCryptValue(nameof(CryptoCredentials), value);
            }
        }

        public string CryptoMetadata { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Metadata
        {
            get
            {
                return GetCryptValue(nameof(CryptoMetadata));
            }
            set
            {
                SetCryptValue(nameof(CryptoMetadata), value);
            }
        }

        public bool B2c { get; set; }

        public string Subdomain { get; set; }

        /// <summary>
        /// Three separate token columns. Token reads CryptoToken, and the two documented accessors
        /// below read the other two.
        /// </summary>
        public string CryptoToken { get; set; }
        public string CryptoTokenLibrary { get; set; }
        public string CryptoTokenManager { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Token
        {
            get
            {
                return GetCryptValue(nameof(CryptoToken));
            }
            set
            {
                SetCryptValue(nameof(CryptoToken), value);
            }
        }
        /// <summary>
        /// TokenLibrary and TokenManager, like Token, are kept only in their Crypto* columns.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string TokenLibrary
        {
            get
            {
                return GetCryptValue(nameof(CryptoTokenLibrary));
            }
            set
            {
                SetCryptValue(nameof(CryptoTokenLibrary), value);
            }
        }
        [Ignore]
        [JsonIgnore]
        public string TokenManager
        {
            get
            {
                return GetCryptValue(nameof(CryptoTokenManager));
            }
            set
            {
                SetCryptValue(nameof(CryptoTokenManager), value);
            }
        }
        public string CryptoTokenType { get; set; }
        /// <summary>
        /// The getter substitutes "Token token=" when the stored value is null or empty, but the
        /// setter stores whatever it is given. Assigning "" or null therefore still reads back as
        /// "Token token=".
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string TokenType
        {
            get
            {
                var resp = GetCryptValue(nameof(CryptoTokenType));
                if (String.IsNullOrEmpty(resp))
                    resp = "Token token=";

                return resp;
            }
            set
            {
                SetCryptValue(nameof(CryptoTokenType), value);
            }
        }


        public string CryptoGroup { get; set; }
        [Ignore]
        [JsonIgnore]
        public string Group
        {
            get
            {
                return GetCryptValue(nameof(CryptoGroup));
            }
            set
            {
                SetCryptValue(nameof(CryptoGroup), value);
            }
        }

        public int CreditsToDownload { get; set; }

        /// <summary>
        /// Object side of SystemId. Unlike the Crypto* fields it has no JsonIgnore, so serializing
        /// a level includes a loaded system.
        /// </summary>
        [ManyToOne]
        [MergeIgnore]
        public CredentialSystemModel InternalSystem { get; set; }
        /// <summary>
        /// Fetches through GetChildrenReference only while InternalSystem is null and returns the
        /// cached object afterwards; a null result is fetched again on the next call.
        /// </summary>
        public async Task<ICredentialSystemModel> System()
        {
          if (InternalSystem == null)
          {
                var subModel = await GetChildrenReference<CredentialSystemModel>(nameof(InternalSystem)).ConfigureAwait(false);
                InternalSystem = subModel;
            }
          return InternalSystem;
        }

        /// <summary>
        /// Unlike the other Crypto* columns, this one is also hidden from JSON and excluded from
        /// merges.
        /// </summary>
        [JsonIgnore]
        [MergeIgnore]
        public string CryptoServerResponse { get; set; }

        [Ignore]
        [JsonIgnore]
        public string ServerResponse
        {
            get 
            {
                return GetCryptValue(nameof(CryptoServerResponse));
            }
            set 
            {
                SetCryptValue(nameof(CryptoServerResponse), value);
            }
        }

        public bool Subscriber { get; set; }
        public string RoleTitle { get; set; }

        /// <summary>
        /// Flag stored in the clear, alongside its own token column; the multisession token is kept
        /// apart from LoginToken.
        /// </summary>
        public bool Multisession { get; set; }

        public string CryptoMultisessionLoginToken { get; set; }

        [Ignore]
        [JsonIgnore]
        public string MultisessionLoginToken
        {
            get
            {
                return GetCryptValue(nameof(CryptoMultisessionLoginToken));
            }
            set
            {
                SetCryptValue(nameof(CryptoMultisessionLoginToken), value);
            }
        }


        public string CryptoLoginToken { get; set; }

        [Ignore]
        [JsonIgnore]
        public string LoginToken
        {
            get
            {
                return GetCryptValue(nameof(CryptoLoginToken));
            }
            set
            {
                SetCryptValue(nameof(CryptoLoginToken), value);
            }
        }
    }
}
