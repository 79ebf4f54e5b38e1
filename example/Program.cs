// The start: what the Android host does for the app and no more. It creates the app's [Application]
// class, calls OnCreate, starts the MainLauncher activity and pumps the main looper. It prints which
// activity is on top, the pages its web view loads and every dialog the app shows. Once the app runs
// it reads web-view calls from standard input, one a line: <plugin> <action> <JSON array of arguments>,
// hands each to the Cordova web view on top exactly as cordova.exec would, and prints every plugin
// result. At the end of the input it waits until the app has been quiet for a few seconds, then stops.
// With --server <address> it first does what a user does in the preferences: it sets the manual
// command that points the app at another server.
// --command <Name|Value> sets any other manual command the same way. A line "am start <name>" starts
// one of the app's activities the way the system does for an intent (Android's "am start"): <name>
// is an action an activity declares in its [IntentFilter], or the activity's class name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;

namespace CalnoTor.Example
{
    public static class Program
    {
        private static readonly HashSet<object> seen = new HashSet<object>();
        private static DateTime lastActivity = DateTime.Now;
        private static bool inputEnded;
        private static int calls;

        public static void Main(string[] args)
        {
            Looper.Prepare();

            var applicationType = typeof(CalnoTor.MainApplication).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            var server = Array.IndexOf(args, "--server");
            if (server >= 0 && server + 1 < args.Length)
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(application).Edit()
                    .PutString(CyriLia.Framework.Utilities.DeviceInfoCommon.ManualCommandKey, "IXVELIOLibraryDomain|" + args[server + 1]).Commit();
            var command = Array.IndexOf(args, "--command");
            if (command >= 0 && command + 1 < args.Length)
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(application).Edit()
                    .PutString(CyriLia.Framework.Utilities.DeviceInfoCommon.ManualCommandKey, args[command + 1]).Commit();
            application.OnCreate();

            ActivityStack.Changed += (sender, e) => Print($"[host] on top: {ActivityStack.Top?.GetType().Name ?? "nothing"}");
            CordovaWebViewImpl.PluginResultSent += (webView, callbackId, result) =>
                Print($"[plugin] {callbackId} {result.ResultStatus} keep={result.KeepCallback} {result.Message}");
            Watch();
            ActivityStack.Launch(ActivityStack.FindMainLauncher());
            new Thread(ReadCalls) { IsBackground = true }.Start();

            Looper.Loop();
        }

        private static void Print(string line)
        {
            lastActivity = DateTime.Now;
            Console.WriteLine(line);
        }

        /// <summary>
        /// Every 200 ms: new dialogs, new pages loaded by the web views on top, and the end once the
        /// input has ended and the app has been quiet for five seconds.
        /// </summary>
        private static void Watch()
        {
            foreach (var dialog in Dialog.Showing.OfType<AlertDialog>().Where(d => seen.Add(d)))
                Print($"[host] dialog: {dialog.Title} | {dialog.Message}");
            foreach (var intent in ActivityStack.ExternalIntents.Where(i => seen.Add(i)))
                Print($"[host] intent for another app: {intent.Action} {intent.Data}");
            foreach (var webView in WebViews(ActivityStack.Top?.Window?.DecorView))
                foreach (var request in webView.Requests.Where(r => r.StartsWith("url:") && seen.Add((webView, r))))
                    Print($"[host] web view loads {request.Substring(4)}");
            if (inputEnded && (DateTime.Now - lastActivity).TotalSeconds > 5)
            {
                Looper.MainLooper.Quit();
                return;
            }
            new Handler(Looper.MainLooper).PostDelayed(Watch, 200);
        }

        private static IEnumerable<Android.Webkit.WebView> WebViews(View view)
        {
            if (view is Android.Webkit.WebView webView)
                yield return webView;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in WebViews(group.GetChildAt(i)))
                        yield return child;
        }

        private static void ReadCalls()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                var arguments = parts.Length > 2 ? parts[2] : "[]";
                var done = new ManualResetEventSlim();
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (parts[0] == "am" && parts[1] == "start")
                        Start(arguments);
                    else
                        Exec(parts[0], parts[1], arguments);
                    done.Set();
                });
                done.Wait();
            }
            inputEnded = true;
            lastActivity = DateTime.Now;
        }

        /// <summary>
        /// What the system does for an intent naming one of the app's activities, by an action of its
        /// [IntentFilter] or by its class name.
        /// </summary>
        private static void Start(string name)
        {
            var type = typeof(CalnoTor.MainApplication).Assembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t))
                .FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(name)) || t.Name == name || t.FullName == name);
            if (type == null)
            {
                Print($"[host] no activity for {name}");
                return;
            }
            Print($"[host] am start {name}");
            var byAction = type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(name));
            var activity = ActivityStack.Launch(type, byAction ? new Android.Content.Intent(name) : null);
            new Handler(Looper.MainLooper).PostDelayed(() =>
                Print($"[host] {type.Name} shows: " + string.Join(" | ", Texts(activity.Window?.DecorView).Where(t => t != ""))), 1000);
        }

        private static IEnumerable<string> Texts(View view)
        {
            if (view is Android.Widget.TextView text)
                yield return text.Text;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Texts(group.GetChildAt(i)))
                        yield return child;
        }

        /// <summary>
        /// What cordova.exec does on the page: the call goes through the page's bridge to the plugin
        /// manager of the web view it runs in.
        /// </summary>
        private static void Exec(string service, string action, string arguments)
        {
            var bridge = WebViews(ActivityStack.Top?.Window?.DecorView)
                .Select(w => w.JavascriptInterfaces.TryGetValue("_cordovaNative", out var api) ? api as SystemExposedJsApi : null)
                .LastOrDefault(api => api != null);
            if (bridge == null)
            {
                Print("[host] no page with Cordova on top");
                return;
            }
            var callbackId = service + (++calls);
            Print($"[page] cordova.exec {service} {action} {arguments} -> {callbackId}");
            bridge.Exec(service, action, callbackId, arguments);
        }
    }
}
