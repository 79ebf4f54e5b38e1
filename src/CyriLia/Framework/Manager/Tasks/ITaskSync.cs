/*
 * Syncs one model with a remote side: a general sync call plus separate create, update and delete
 * calls, each returning success.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Tasks
{
    public interface ITaskSync<T> where T : ISyncModel
    {
        Task<bool> ExecuteSync(T model);
        Task<bool> CreateRemote(T model);
        Task<bool> UpdateRemote(T model);
        Task<bool> DeleteRemote(T model);
    }
}
