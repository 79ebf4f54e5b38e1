using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Tasks
{
    /// <summary>
    /// The scheduler every background task registers with: every VerifyInterval it runs each task
    /// whose Interval has passed since its last run, while the task's requirements hold (Internet:
    /// the network reachability service has internet; LoggedIn: a user is signed in). A task never
    /// runs twice at once; one that throws is reported as a system message.
    /// </summary>
    [LazySingletonIoC]
    public class TaskService : ITaskService
    {
        private readonly List<ITask> tasks = new List<ITask>();
        private readonly HashSet<ITask> running = new HashSet<ITask>();
        private readonly Dictionary<Type, object> syncInstances = new Dictionary<Type, object>();
        private bool loopRunning;

        public TimeSpan VerifyInterval { get; set; } = TimeSpan.FromSeconds(15);

        public Task<bool> Register(ITask task)
        {
            lock (tasks)
            {
                if (task == null || tasks.Contains(task))
                    return Task.FromResult(false);

                tasks.Add(task);
                if (!loopRunning)
                {
                    loopRunning = true;
                    Task.Run(Loop);
                }
            }

            return Task.FromResult(true);
        }

        public Task<bool> Unregister(ITask task)
        {
            lock (tasks)
            {
                return Task.FromResult(tasks.Remove(task));
            }
        }

        public Task<int> TotalTasks()
        {
            lock (tasks)
            {
                return Task.FromResult(tasks.Count);
            }
        }

        /// <summary>
        /// Runs the task now, without waiting for its interval; its requirements still apply.
        /// </summary>
        public Task<bool> ForceIdleTaskExecution(ITask task)
        {
            return Run(task);
        }

        /// <summary>
        /// One sync engine per model and wrapper pair: made and registered here on first call (as a
        /// task, and in the IoC container as ITaskSync of the model, which SyncNow resolves); the
        /// caller's set-up then gives it its requests and filters.
        /// </summary>
        public async Task<IGenericTaskSync<T, TWrapper>> ResolveSyncInstance<T, TWrapper>() where T : ISyncModel
            where TWrapper : IWrapperModel<T>
        {
            GenericTaskSync<T, TWrapper> instance;
            lock (syncInstances)
            {
                if (syncInstances.TryGetValue(typeof(GenericTaskSync<T, TWrapper>), out var found))
                    return (IGenericTaskSync<T, TWrapper>)found;

                instance = new GenericTaskSync<T, TWrapper>();
                syncInstances[typeof(GenericTaskSync<T, TWrapper>)] = instance;
            }

            Mvx.IoCProvider.RegisterSingleton<ITaskSync<T>>(instance);
            await Register(instance).ConfigureAwait(false);
            return instance;
        }

        /// <summary>
        /// Waits a VerifyInterval before each check, so a task registered just now is set up by
        /// its caller before it first runs. Ends when no task is left.
        /// </summary>
        private async Task Loop()
        {
            while (true)
            {
                await Task.Delay(VerifyInterval).ConfigureAwait(false);

                List<ITask> due;
                lock (tasks)
                {
                    if (tasks.Count == 0)
                    {
                        loopRunning = false;
                        return;
                    }

                    due = tasks.Where(t => DateTime.Now - t.LastActivity >= t.Interval).ToList();
                }

                // Not awaited: a slow task holds back only itself.
                foreach (var task in due)
                    _ = Run(task);
            }
        }

        private async Task<bool> Run(ITask task)
        {
            lock (running)
            {
                if (task == null || !running.Add(task))
                    return false;
            }

            try
            {
                if (!await RequirementsMet(task).ConfigureAwait(false))
                    return false;

                try
                {
                    return await task.Execute().ConfigureAwait(false);
                }
                finally
                {
                    task.LastActivity = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
                return false;
            }
            finally
            {
                lock (running)
                {
                    running.Remove(task);
                }
            }
        }

        private static async Task<bool> RequirementsMet(ITask task)
        {
            foreach (var requirement in task.Requirements ?? new List<TaskRequirements>())
            {
                switch (requirement)
                {
                    case TaskRequirements.Internet:
                        if (!Mvx.IoCProvider.CanResolve<INetworkReachabilty>() || !Mvx.IoCProvider.Resolve<INetworkReachabilty>().HasInternet())
                            return false;
                        break;
                    case TaskRequirements.LoggedIn:
                        if (!Mvx.IoCProvider.CanResolve<IAuthService>() || !await Mvx.IoCProvider.Resolve<IAuthService>().IsLogged().ConfigureAwait(false))
                            return false;
                        break;
                }
            }

            return true;
        }
    }
}
