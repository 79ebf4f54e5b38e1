// Stand-in for the App Center SDK (Microsoft.AppCenter, .Analytics, .Crashes; not served here): a
// plain crash and analytics service that accepts the calls and keeps what was sent, so a test can
// read it. Nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Error
    }

    public static class AppCenter
    {
        /// <summary>
        /// True once Start has been called.
        /// </summary>
        public static bool Configured { get; private set; }

        public static LogLevel LogLevel { get; set; }

        /// <summary>
        /// The app secret and the services of the Start call.
        /// </summary>
        public static string AppSecret { get; private set; }

        public static List<Type> Services { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services.AddRange(services);
            Configured = true;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Every event tracked, in order: its name and properties.
        /// </summary>
        public static List<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents { get; } = new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (TrackedEvents)
                TrackedEvents.Add(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public Exception Exception { get; set; }
    }

    public static class Crashes
    {
        /// <summary>
        /// Every error reported, in order: the exception and its properties.
        /// </summary>
        public static List<KeyValuePair<Exception, IDictionary<string, string>>> TrackedErrors { get; } = new List<KeyValuePair<Exception, IDictionary<string, string>>>();

        /// <summary>
        /// The crash of the previous run; none here unless a test sets one.
        /// </summary>
        public static ErrorReport LastSessionCrashReport { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (TrackedErrors)
                TrackedErrors.Add(new KeyValuePair<Exception, IDictionary<string, string>>(exception, properties));
        }

        public static Task<ErrorReport> GetLastSessionCrashReportAsync()
        {
            return Task.FromResult(LastSessionCrashReport);
        }
    }
}
