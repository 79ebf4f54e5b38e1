/*
 * Starts one shared, running copy of the app for every test in the "app" collection. It starts a
 * web server on a loopback port that logs each request, and starts a thread that runs an Android
 * looper. On that thread it creates the app's [Application] class, writes the manual command
 * pointing the app at the server, runs OnCreate and launches the main launcher activity. It then
 * blocks until the shelf is on top. After that, tests use OnMain to run work on the looper,
 * WaitFor to poll, and Exec to call a Cordova plugin on the top page, with the answer matched by
 * callback id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Microsoft.AspNetCore.Builder;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The app as the example host starts it, once for the whole test run: the stand-in server on a
    /// free port, the app's [Application] class, its launcher, and a main thread that pumps the
    /// looper. The app's files go to a fresh folder; the manual command points the app at the server.
    /// </summary>
    public sealed class AppHost
    {
        /// <summary>
        /// Lazy runs the costly start once, on first use, and only one thread can run it. If the
        /// start throws, Lazy keeps the exception, so every later use of Instance throws the same
        /// failure.
        /// </summary>
        private static readonly Lazy<AppHost> instance = new Lazy<AppHost>(() => new AppHost());
        /// <summary>
        /// Keyed by callback id. It is filled by the PluginResultSent handler on whichever thread
        /// sends the result and read by Exec on the test thread.
        /// </summary>
        private readonly ConcurrentDictionary<string, PluginResult> results = new ConcurrentDictionary<string, PluginResult>();
        /// <summary>
        /// Makes each Exec callback id unique; it is only ever changed through Interlocked.
        /// </summary>
        private int calls;

        public static AppHost Instance => instance.Value;

        /// <summary>
        /// The GUID gives each test process its own empty folder, so files from a previous run
        /// never show up.
        /// </summary>
        public string DataRoot { get; } = Path.Combine(Path.GetTempPath(), "calnotor-tests-" + Guid.NewGuid().ToString("N"));

        public string ServerUrl { get; }

        public WebApplication Server { get; }

        /// <summary>
        /// Every request the server got, as "METHOD /path?query".
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        private AppHost()
        {
            Directory.CreateDirectory(DataRoot);
            // Set before the app starts so its data lands under DataRoot; the data-layer test
            // looks for the database under DataRoot/CalnoTor/files.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataRoot);

            // Port 0 lets the OS pick a free port. The real address is read from Server.Urls only
            // after the server has started.
            Server = StandInServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            // Records method, path and query (e.g. "GET /editions/101/files/p1.zip?token=...")
            // before passing the request on. Tests count these to tell which files were fetched.
            Server.Use(async (context, next) =>
            {
                Requests.Enqueue($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
                await next();
            });
            // The constructor cannot await, so it blocks until the server listens.
            Server.StartAsync().Wait();
            ServerUrl = Server.Urls.First();

            // The constructor waits on this until the looper is prepared, so nothing is posted to
            // it before it exists.
            var ready = new ManualResetEventSlim();
            // A background thread, so the endless Loop does not keep the process alive when the
            // tests end.
            new Thread(() =>
            {
                Looper.Prepare();
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = "main" }.Start();
            ready.Wait();

            // Subscribed before the app starts so that no result is missed. Results with no
            // callback id are dropped, and a second result for the same id overwrites the first.
            CordovaWebViewImpl.PluginResultSent += (webView, callbackId, result) => { if (callbackId != null) results[callbackId] = result; };
            OnMain(() =>
            {
                // Takes the first type in the app assembly that carries [Application]; First
                // throws if there is none.
                var type = typeof(CalnoTor.MainApplication).Assembly.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                // Written before OnCreate so the app already sees the server address when it
                // starts.
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(application).Edit()
                    .PutString(CyriLia.Framework.Utilities.DeviceInfoCommon.ManualCommandKey, "IXVELIOLibraryDomain|" + ServerUrl).Commit();
                application.OnCreate();
                ActivityStack.Launch(ActivityStack.FindMainLauncher());
            });
            // Polls for up to 60 seconds; if the shelf never appears, the whole host fails to
            // start.
            Assert.True(WaitFor(() => ActivityStack.Top is CyriLia.Framework.Views.ShelfView, TimeSpan.FromSeconds(60)), "the app did not reach the shelf");
        }

        /// <summary>
        /// Runs the action on the app's main thread and waits for it.
        /// </summary>
        public static void OnMain(Action action)
        {
            // Any exception from the action is caught on the main thread and thrown again here on
            // the caller. Calling OnMain from the main thread itself would block forever, because
            // the posted work waits behind the blocked caller.
            Exception failure = null;
            var done = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
                done.Set();
            });
            done.Wait();
            if (failure != null)
                throw failure;
        }

        /// <summary>
        /// Checks every 50 ms and once more after the deadline, so a condition that turns true at
        /// the last moment still passes. A zero timeout means exactly one check.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.Now + timeout;
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>
        /// Walks the view tree depth-first, parent before children, and yields every WebView,
        /// including any found inside another WebView.
        /// </summary>
        public static IEnumerable<Android.Webkit.WebView> WebViews(View view)
        {
            if (view is Android.Webkit.WebView webView)
                yield return webView;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in WebViews(group.GetChildAt(i)))
                        yield return child;
        }

        /// <summary>
        /// What cordova.exec does on the page on top; waits for the plugin's first result (not at all
        /// for a call that never answers: seconds 0).
        /// </summary>
        public PluginResult Exec(string service, string action, string arguments, int seconds = 20)
        {
            // The id is the service name plus a running count, e.g. "ShelfPlugin7".
            var callbackId = service + Interlocked.Increment(ref calls);
            OnMain(() =>
            {
                // If several web views expose the "_cordovaNative" bridge, the last one in tree
                // order is used. Last throws if none does.
                var bridge = WebViews(ActivityStack.Top.Window.DecorView)
                    .Select(w => w.JavascriptInterfaces.TryGetValue("_cordovaNative", out var api) ? api as SystemExposedJsApi : null)
                    .Last(api => api != null);
                bridge.Exec(service, action, callbackId, arguments);
            });
            // With seconds 0 the call returns null at once; any answer that comes later stays in
            // results.
            if (seconds == 0)
                return null;
            Assert.True(WaitFor(() => results.ContainsKey(callbackId), TimeSpan.FromSeconds(seconds)), $"no answer to {service}.{action}");
            // The answer is taken out so the dictionary holds only answers that have not been read
            // yet.
            results.TryRemove(callbackId, out var result);
            return result;
        }
    }

    /// <summary>
    /// Every test class marked [Collection("app")] belongs to this one xUnit collection, so those
    /// tests never run in parallel with each other on the shared app.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection
    {
    }
}
