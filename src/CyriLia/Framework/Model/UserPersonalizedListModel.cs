/*
 * Stores a user-named list of editions, keyed locally by an auto-increment Id and on the server by
 * ServerId. Editions form a many-to-many relation stored through
 * UserPersonalizedListRelationshipEdition rows. Editions and credential level both load lazily on
 * first access and are cached on the instance.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLiteNetExtensions.Extensions;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IUserPersonalizedListModel))]
    public class UserPersonalizedListModel : CyriLia.Framework.Repository.Model, IUserPersonalizedListModel
    {
        [PrimaryKey, AutoIncrement, JsonIgnore, MergeIgnore]
        public int Id { get; set; }

        public int ServerId { get; set; }

        [MergeIgnore]
        public DateTime Created { get; set; }

        [MergeIgnore]
        public DateTime LastUpdate { get; set; }

        [MergeIgnore]
        public DateTime LastSync { get; set; }

        [MergeIgnore]
        public bool Deleted { get; set; }

        public int UserId { get; set; }

        public string Name { get; set; }

        [JsonIgnore, ForeignKey(typeof(CredentialLevelModel)), MergeIgnore]
        public int CredentialLevelFk { get; set; }

        [JsonIgnore, ManyToOne]
        [MergeIgnore]
        public CredentialLevelModel InternalCredentialLevel { get; set; }

        /// <summary>
        /// SQLiteNetExtensions resolves this relation through the join type's EditionFk and
        /// UserPersonalizedListFk foreign keys.
        /// </summary>
        [ManyToMany(typeof(UserPersonalizedListRelationshipEdition)), MergeIgnore]
        public List<EditionModel> InternalEditions { get; set; }
        /// <summary>
        /// Loads the related editions only while InternalEditions is null, with no
        /// IgnoreAutoChildrenLoad check. It returns the cached list itself.
        /// </summary>
        private async Task<List<EditionModel>> GetOrCreateEditions()
        {
            if (InternalEditions == null)
            {
                var value = await this.GetChildrenReference(nameof(InternalEditions), new List<EditionModel>()).ConfigureAwait(false);
                InternalEditions = value;
            }
            return InternalEditions;
        }
        /// <summary>
        /// Wraps the cache in a new list, so callers cannot add or remove editions through the
        /// result.
        /// </summary>
        public async Task<List<IEditionModel>> Editions()
        {
            return new List<IEditionModel>(await  GetOrCreateEditions().ConfigureAwait(false));
        }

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
