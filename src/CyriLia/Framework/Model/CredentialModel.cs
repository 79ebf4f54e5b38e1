/*
 * Stores a login, with its password in CryptoPassword. It owns one user record and a list of
 * credential systems, both inserted and deleted in cascade by sqlite-net extensions. The user and
 * the systems are loaded lazily through GetChildrenReference and cached. Attaching a user or a
 * system sets its CredentialId to this Id and changes only the in-memory graph. RemoveSystem
 * additionally writes the cleared CredentialId at once with Update before dropping the system from
 * the list.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
	public class CredentialModel : Repository.Model, ICredentialModel
	{
        /// <summary>
        /// Auto-incremented, so Id stays at the int default of 0 until the row is inserted;
        /// children attached before that receive CredentialId 0.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        [Unique]
        [MergeIgnore]
        public int Id { get; set; }
		 
		public string Login { get; set; }

        public string CryptoPassword { get; set; }
        
		[Ignore]
        [JsonIgnore]
		public string Password { 
            get 
            {
                return GetCryptValue(nameof(CryptoPassword));
            }
            set 
            {
                SetCryptValue(nameof(CryptoPassword), value);
            }
        }

        [MergeIgnore]
		public DateTime LastLogin { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public CredendialUserModel InternalUser { get; set; }
        /// <summary>
        /// Fetches the user only while InternalUser is null and keeps the result for later calls.
        /// </summary>
        public async Task<ICredendialUserModel> User()
        {
          if (InternalUser == null)
          {
                var subModel = await GetChildrenReference<CredendialUserModel>(nameof(InternalUser)).ConfigureAwait(false);
                InternalUser = subModel;
                
            }
          return InternalUser;
        }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<CredentialSystemModel> InternalSystems { get; set; }

        /// <summary>
        /// Loads the systems once and caches the list; GetChildrenReference receives a new empty
        /// list as its second argument.
        /// </summary>
        private async Task<List<CredentialSystemModel>> GetOrCreateSystems()
        {
            if (InternalSystems == null)
            {
                var list = await GetChildrenReference<List<CredentialSystemModel>>(nameof(InternalSystems), new List<CredentialSystemModel>()).ConfigureAwait(false);
                InternalSystems = list;

            }
            return InternalSystems;
        }

        /// <summary>
        /// Returns a copy typed as the interface, so changing the result leaves InternalSystems
        /// untouched.
        /// </summary>
        public async Task<List<ICredentialSystemModel>> Systems()
        {
            return new List<ICredentialSystemModel>(await GetOrCreateSystems().ConfigureAwait(false));
        }

        /// <summary>
        /// A null list is ignored; otherwise the systems are added one after another, each awaited
        /// in turn.
        /// </summary>
        public async Task AddSystems(List<ICredentialSystemModel> models)
        {
            if (models == null)
                return;

            foreach (var model in models)
            {
                await AddSystem(model);
            }
        }

        /// <summary>
        /// A null list is ignored; otherwise each system is detached and saved in turn.
        /// </summary>
        public async Task RemoveSystems(List<ICredentialSystemModel> models)
        {
            if (models == null)
                return;

            foreach (var model in models)
            {
                await RemoveSystem(model);
            }
        }

        /// <summary>
        /// Adds the system only if no entry in the list has the same Id, checking under a lock on
        /// the list itself. Two systems with equal Ids, such as 0 on both, count as one, so the
        /// second is skipped.
        /// </summary>
        public async Task AddSystem(ICredentialSystemModel model)
        {
            var list = await GetOrCreateSystems().ConfigureAwait(false);

            lock (list)
            {
                if (list.All(systemModel => systemModel.Id != model.Id))
                {
                    model.CredentialId = Id;
                    list.Add(model as CredentialSystemModel);
                }
            }
        }

        /// <summary>
        /// The cleared CredentialId is persisted through Update before the list is loaded. Every
        /// entry with a matching Id is then removed from memory.
        /// </summary>
        public async Task RemoveSystem(ICredentialSystemModel model)
        {
            model.CredentialId = 0;
            await model.Update().ConfigureAwait(false);

            var list = await GetOrCreateSystems().ConfigureAwait(false); ;

            lock (list)
            {
                list.RemoveAll(systemModel => systemModel.Id == model.Id);
            }

        }

        /// <summary>
        /// Links the user by setting its CredentialId and replacing InternalUser, without saving
        /// either; the cascade on InternalUser covers only insert and delete.
        /// </summary>
        public void SetUser(ICredendialUserModel model)
        {
            model.CredentialId = Id;
            InternalUser = model as CredendialUserModel;            
        }
    }
}
