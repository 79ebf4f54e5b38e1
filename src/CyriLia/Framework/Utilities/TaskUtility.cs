/*
 * Runs an async delegate on the thread pool and logs any exception instead of passing it on, so
 * the returned task does not fault.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Log;

namespace CyriLia.Framework.Utilities
{
    public class TaskUtility
    {
        static readonly ILog log = LogManager.GetLogger(typeof(TaskUtility));

        public static Task SafeRun(Func<Task> action)
        {
            return Task.Run(async () =>
                    {
                        try
                        {
                            // A throw from action itself, before its first await, is also caught,
                            // because the call is made inside the try.
                            await action().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    });
        }
    }
}
