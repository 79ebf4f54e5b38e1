/*
 * Contract for a sync service: report which server is active, request remote content, and sync
 * local content.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Utilities.Enum;

namespace IxriTia
{
    public interface IServiceBase
    {
        Task<ServerType> ActiveServer();
        Task<bool> RequestRemoteContent();
        Task SyncLocalContent();
    }
}
