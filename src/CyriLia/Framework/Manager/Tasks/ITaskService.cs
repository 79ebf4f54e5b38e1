/*
 * Keeps a registry of ITask jobs and checks them at VerifyInterval. Jobs can be registered,
 * unregistered, counted and forced to run while idle.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Tasks
{
    public interface ITaskService
    {
        TimeSpan VerifyInterval { get; set; }

        Task<bool> Register(ITask task);
        Task<bool> Unregister(ITask task);

        Task<int> TotalTasks();

        Task<bool> ForceIdleTaskExecution(ITask task);

        /// <summary>
        /// These constraints match those of IGenericTaskSync, so any resolved pair fits that
        /// interface.
        /// </summary>
        Task<IGenericTaskSync<T, TWrapper>> ResolveSyncInstance<T, TWrapper>() where T : ISyncModel
            where TWrapper : IWrapperModel<T>;
    }
}
