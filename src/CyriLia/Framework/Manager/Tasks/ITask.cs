/*
 * Describes a schedulable job: a name, its last activity time, a run interval, a list of required
 * conditions, and an async Execute that reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Tasks
{
    public interface ITask
    {
        string Name { get; set; }

        DateTime LastActivity { get; set; }

        TimeSpan Interval { get; set; }

        List<TaskRequirements> Requirements { get; set; }

        Task<bool> Execute();
    }

    public enum TaskRequirements
    {
        Undefined, Internet, LoggedIn, NOTIFICATION
    }
}
