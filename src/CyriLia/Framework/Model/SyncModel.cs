using System;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Manager.Tasks;
using SQLite;

namespace CyriLia.Framework.Model
{
    /// <summary>
    /// Base of the models kept in step with the server: who owns the record, when it changed here and
    /// when it was last sent. SyncNow hands the record to the sync task registered for its interface.
    /// Not a table itself; the models built on it are.
    /// </summary>
    [IxvelioIgnoreModel]
    public abstract class SyncModel<TInterface> : Repository.Model, ISyncModel where TInterface : class, ISyncModel
    {
        [MergeIgnore]
        public int ServerId { get; set; }

        public int CredentialLevelFk { get; set; }

        public async Task<ICredentialLevelModel> CredentialLevel()
        {
            return await Repository.QueryFirst<CredentialLevelModel>(m => m.Id == CredentialLevelFk).ConfigureAwait(false);
        }

        public DateTime CreatedAt { get; set; }

        public DateTime LastUpdate { get; set; }

        public DateTime LastSync { get; set; }

        public bool Deleted { get; set; }

        public void RegisterSync()
        {
            LastSync = DateTime.Now;
        }

        public void RegisterUpdate()
        {
            LastUpdate = DateTime.Now;
            if (CreatedAt == default(DateTime))
                CreatedAt = LastUpdate;
        }

        /// <summary>
        /// False when no sync task is registered for the model's interface.
        /// </summary>
        public virtual async Task<bool> SyncNow()
        {
            if (!Mvx.IoCProvider.CanResolve<ITaskSync<TInterface>>())
                return false;

            return await Mvx.IoCProvider.Resolve<ITaskSync<TInterface>>().ExecuteSync(this as TInterface).ConfigureAwait(false);
        }
    }
}
