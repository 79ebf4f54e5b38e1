/*
 * Exposes CustomCanSyncContent, a settable function returning Task<bool>.
 */
using System.Threading.Tasks;
using System;

namespace CyriLia.Framework.Modules
{
    public interface IDataSync
    {
        Func<Task<bool>> CustomCanSyncContent { get; set; }
    }
}
