/*
 * Maps one credential-system row to an SQLite table and hangs a list of credential levels under
 * it. Name and Thumb are not columns of their own: their values are read and written through
 * GetCryptValue and SetCryptValue, keyed by the CryptoName and CryptoThumb column names. The
 * parent credential and the level list are fetched from the database on first use and then cached
 * in the Internal properties. Adding a level stamps it with this row's Id and appends it to the
 * cached list. Removing a level zeroes its SystemId, saves that change and then drops the level
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    public class CredentialSystemModel : Repository.Model, ICredentialSystemModel
    {
        [PrimaryKey, AutoIncrement, MergeIgnore, Unique]
        public int Id { get; set; }

        [ForeignKey(typeof(CredentialModel)), MergeIgnore]
        public int CredentialId { get; set; }

        [MergeIgnore]
        public bool Active { get; set; }

        public int SystemId { get; set; }

        public int InstitutionId{get;set;}

        public string CryptoName { get; set; }

        /// <summary>
        /// Neither stored nor serialized, so the value only survives through CryptoName.
        /// </summary>
        [Ignore, JsonIgnore]
        public string Name
        {
            get
            {
                return GetCryptValue("CryptoName");
            }
            set
            {
                SetCryptValue("CryptoName", value);
            }
        }

        public string CryptoThumb { get; set; }

        [Ignore, JsonIgnore]
        public string Thumb
        {
            get
            {
                return GetCryptValue("CryptoThumb");
            }
            set
            {
                SetCryptValue("CryptoThumb", value);
            }
        }

        [ManyToOne, MergeIgnore]
        public CredentialModel InternalCredential { get; set; }

        /// <summary>
        /// The parent is loaded once and then cached, so later changes to CredentialId are not
        /// reflected until InternalCredential is set back to null.
        /// </summary>
        public async Task<ICredentialModel> Credential()
        {
            if (InternalCredential == null)
            {
                InternalCredential = await this.GetChildrenReference<CredentialModel>(
                    nameof(this.InternalCredential)).ConfigureAwait(false);
            }

            return InternalCredential;
        }

        /// <summary>
        /// Cascade insert and delete make writing or deleting this system with its children also
        /// write or delete these levels.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete), MergeIgnore]
        public List<CredentialLevelModel> InternalLevels { get; set; }

        /// <summary>
        /// The first call loads from the database and passes a new empty list as the second
        /// argument. Every later call returns the same cached list instance.
        /// </summary>
        private async Task<List<CredentialLevelModel>> GetOrCreateLevel()
        {
            if (InternalLevels == null)
            {
                InternalLevels = await this.GetChildrenReference(nameof(InternalLevels), new List<CredentialLevelModel>()).ConfigureAwait(false);
            }

            return InternalLevels;
        }

        /// <summary>
        /// Returns a copy, so adding to or removing from the result leaves InternalLevels
        /// unchanged.
        /// </summary>
        public async Task<List<ICredentialLevelModel>> Levels()
        {
            return new List<ICredentialLevelModel>(await GetOrCreateLevel().ConfigureAwait(false));
        }

        public async Task AddCredentialLevels(List<ICredentialLevelModel> models)
        {
            if (models == null) return;

            foreach (var credential in models)
            {
                await AddCredentialLevel(credential).ConfigureAwait(false);
            }
        }

        public async Task RemoveCredentialLevels(List<ICredentialLevelModel> models)
        {
            if (models == null) return;

            foreach (var credential in models)
            {
                await RemoveCredentialLevel(credential).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// The lock makes the duplicate check and the add one step. Duplicates are judged by Id
        /// alone, so after one unsaved level with Id 0 is added, a second unsaved one with Id 0 is
        /// skipped. The cast throws for any implementation other than CredentialLevelModel.
        /// </summary>
        public async Task AddCredentialLevel(ICredentialLevelModel model)
        {
            var credentialLevels = await GetOrCreateLevel().ConfigureAwait(false);

            lock (credentialLevels)
            {
                if (credentialLevels.All(level => level.Id != model.Id))
                {
                    model.SystemId = this.Id;
                    credentialLevels.Add((CredentialLevelModel)model);
                }
            }
        }

        public async Task RemoveCredentialLevel(ICredentialLevelModel model)
        {
            // The detached SystemId is saved before the cached list changes, so a failed Update
            // leaves the list intact.
            model.SystemId = 0;
            await model.Update().ConfigureAwait(false); 
            var levels = (await GetOrCreateLevel().ConfigureAwait(false));
            levels.RemoveAll(level => level.Id == model.Id);
        }
    }
}
