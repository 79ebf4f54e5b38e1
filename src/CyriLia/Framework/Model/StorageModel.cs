/*
 * A stored key/value pair that belongs to a credential level through CredentialLevelFK, which is
 * left out of JSON.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Model
{
    public class StorageModel : Repository.Model , IStorageModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore]
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore, JsonIgnore]
        public int CredentialLevelFK { get; set; }
    }
}
