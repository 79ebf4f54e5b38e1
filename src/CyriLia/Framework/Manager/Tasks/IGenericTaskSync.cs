/*
 * Extends the per-model sync of ITaskSync with ITask scheduling. Settable Func hooks build create,
 * update, delete and read requests from download args, and each hook reports success as a bool. A
 * separate hook receives a batch of wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.Manager.Tasks
{
    public interface IGenericTaskSync<T, TWrapper> : ITaskSync<T>, ITask where T : ISyncModel where TWrapper : IWrapperModel<T>
    {
        Func<List<TWrapper>, Task<Boolean>> WrapperPreInsert { get; set; }
        Func<IDownloadArgs, T, Task<Boolean>> CreateRequest { get; set; }
        Func<IDownloadArgs, T, Task<Boolean>> DeleteRequest { get; set; }
        Func<IDownloadArgs, T, Task<Boolean>> UpdateRequest { get; set; }
        Func<IDownloadArgs, Task<Boolean>> ReadRequest { get; set; }
        Func<Task<Boolean>> ReadyRequest { get; set; }

        /// <summary>
        /// These four filters are expression trees rather than plain delegates, so they can be
        /// inspected or translated as well as invoked.
        /// </summary>
        Expression<Func<T, bool>> ExpressionAllData { get; set; }
        Expression<Func<T, bool>> ExpressionUpdateData { get; set; }
        Expression<Func<T, bool>> ExpressionDeleteData { get; set; }
        Expression<Func<T, bool>> ExpressionCreateData { get; set; }
    }
}
