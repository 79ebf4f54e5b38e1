/*
 * Holds the personal data of the user attached to a credential, owned one-to-one by
 * CredentialModel through CredentialId. Name, Cpf, Phone and Email are each stored only in a
 * Crypto* column. Each is exposed through an ignored property that calls GetCryptValue or
 * SetCryptValue with that column's name. The plain properties are hidden from JSON, while the
 * Crypto* columns are serialized as they stand.
 */
using CyriLia.Framework.Repository;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace CyriLia.Framework.Model
{
	public class CredendialUserModel : Repository.Model, ICredendialUserModel
	{
        [PrimaryKey, AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Set by CredentialModel.SetUser to the owning credential's Id; merges leave it unchanged.
        /// </summary>
        [ForeignKey(typeof(CredentialModel))]
        [MergeIgnore]
        public int CredentialId { get; set; }

        /// <summary>
        /// Separate from both the row Id and CredentialId; nothing in this class derives it.
        /// </summary>
        public int UserId { get; set; }

        public string CryptoName { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Name { 
            get 
            {
                return GetCryptValue(nameof(CryptoName));
            }
            set 
            {
                SetCryptValue(nameof(CryptoName), value);
            }
        }

        public string CryptoCpf { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Cpf { 
            get 
            {
                return GetCryptValue(nameof(CryptoCpf));
            }
            set 
            {
                SetCryptValue(nameof(CryptoCpf), value);
            }
        }

        public string CryptoPhone { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Phone
        {
            get
            {
                return GetCryptValue(nameof(CryptoPhone));
            }
            set
            {
                SetCryptValue(nameof(CryptoPhone), value);
            }
        }

        public string CryptoEmail { get; set; }

        [Ignore]
        [JsonIgnore]
        public string Email { 
            get 
            {
                return GetCryptValue(nameof(CryptoEmail));
            }
            set 
            {
                SetCryptValue(nameof(CryptoEmail), value);
            }
        }

		/// <summary>
		/// Plain DateTime columns, stored directly rather than through GetCryptValue like the
		/// personal fields above.
		/// </summary>
		public DateTime Birth { get; set; }

		public DateTime AcceptedTerms { get; set; }

		public DateTime Created { get; set; }

		public DateTime Updated { get; set; }
	}
}
