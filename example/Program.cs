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
// What a user does on the native screen on top: "tap <text>" taps the dialog button, the drawer or
// toolbar entry, or the view showing that text (the view itself or the nearest one around it that
// takes taps; "#name" names the view by its id; quotes keep spaces at the ends); "type <text>" types into the search field and submits; "press home" and "press back"
// press the action bar's home button and the back button; "tap <title>" also picks an entry of a popup menu shown.
// A second later it prints what the screen shows.
// "touch <x> <y>" and "swipe <x1> <y1> <x2> <y2>" put a finger on the window on top at those pixels (a 1080x1920 screen)
// and lift it there, or drag it to the second point and lift it; "hold <x> <y>" keeps it down a second (a long press);
// the page a pager shows is printed with its named views.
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
            var serverIndex = Array.IndexOf(args, "--server");
            if (serverIndex >= 0 && serverIndex + 1 < args.Length)
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(application).Edit()
                    .PutString(CyriLia.Framework.Utilities.DeviceInfoCommon.ManualCommandKey, "IXVELIOLibraryDomain|" + args[serverIndex + 1]).Commit();
            var commandIndex = Array.IndexOf(args, "--command");
            if (commandIndex >= 0 && commandIndex + 1 < args.Length)
                Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(application).Edit()
                    .PutString(CyriLia.Framework.Utilities.DeviceInfoCommon.ManualCommandKey, args[commandIndex + 1]).Commit();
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
                    else if (parts[0] == "touch" || parts[0] == "swipe" || parts[0] == "hold")
                        Finger(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(float.Parse).ToArray(), parts[0] == "hold");
                    else if (parts[0] == "tap" || parts[0] == "type" || parts[0] == "press")
                        Touch(parts[0], line.Trim().Substring(parts[0].Length).Trim().Trim('"'));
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
        /// A user's tap, typing or key press on the screen on top (see the top of this file).
        /// </summary>
        private static void Touch(string verb, string text)
        {
            var activity = ActivityStack.Top;
            var root = activity?.Window?.DecorView;
            var done = false;
            if (verb == "press" && activity != null)
            {
                if (text == "back")
                    ActivityStack.Back();
                else
                    activity.OnOptionsItemSelected(new Menu().Add(0, Android.Resource.Id.Home, 0, ""));
                done = true;
            }
            else if (verb == "type")
            {
                var search = Menus(root).Select(m => m.ActionView).OfType<Android.Support.V7.Widget.SearchView>().FirstOrDefault();
                var item = Menus(root).FirstOrDefault(m => m.ActionView == search);
                item?.ExpandActionView();
                search?.SetQuery(text, true);
                done = search != null;
            }
            else
            {
                var menu = Android.Widget.PopupMenu.Shown.LastOrDefault(m => m.IsShowing && Items(m.Menu).Any(i => i.TitleFormatted == text));
                var dialog = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => Buttons.Any(b => d.ButtonText(b) == text));
                var item = Menus(root).FirstOrDefault(m => m.TitleFormatted == text) ?? Menus(root).FirstOrDefault(m => m.TitleFormatted?.Trim() == text);
                if (menu != null)
                    menu.Click(Items(menu.Menu).First(i => i.TitleFormatted == text));
                else if (dialog != null)
                    dialog.Press(Buttons.First(b => dialog.ButtonText(b) == text));
                else if (item != null && Views(root).OfType<Android.Support.Design.Widget.NavigationView>().FirstOrDefault(n => Items(n.Menu).Contains(item)) is var navigation && navigation != null)
                    navigation.Select(item);
                else if (item != null)
                    _ = item.ActionView != null ? item.ExpandActionView() : item.Click();
                else
                {
                    var popup = Android.Widget.PopupWindow.LastShown?.IsShowing == true ? Android.Widget.PopupWindow.LastShown.ContentView : null;
                    var id = text.StartsWith("#") ? IdOf(text.Substring(1)) : 0;
                    foreach (var view in Views(popup).Concat(Views(root)).Where(v => text.StartsWith("#") ? v.Id == id : (v as Android.Widget.TextView)?.Text == text))
                    {
                        for (var v = view; v != null && !done; v = v.Parent as View)
                            done = v.PerformClick();
                        if (done)
                            break;
                    }
                }
                done |= menu != null || dialog != null || item != null;
            }
            Print(done ? $"[host] {verb} {text}" : $"[host] nothing to {verb}: {text}");
            new Handler(Looper.MainLooper).PostDelayed(Shows, 1000);
        }

        /// <summary>
        /// A finger down on the window on top at (x, y), moved in five steps to (x2, y2) when given, and lifted.
        /// </summary>
        private static void Finger(float[] p, bool hold = false)
        {
            var window = ActivityStack.Top?.Window?.DecorView;
            if (window == null || p.Length != 2 && p.Length != 4)
                return;
            var (x2, y2) = p.Length == 4 ? (p[2], p[3]) : (p[0], p[1]);
            var down = System.Environment.TickCount64;
            Print($"[host] {(hold ? "hold" : p.Length == 4 ? "swipe" : "touch")} {string.Join(" ", p)}");
            window.DispatchTouchEvent(MotionEvent.Obtain(down, down, MotionEventActions.Down, p[0], p[1], MetaKeyStates.None));
            if (hold)
            {
                new Handler(Looper.MainLooper).PostDelayed(() => window.DispatchTouchEvent(MotionEvent.Obtain(down, down + 1000, MotionEventActions.Up, x2, y2, MetaKeyStates.None)), 1000);
                new Handler(Looper.MainLooper).PostDelayed(Shows, 2000);
                return;
            }
            for (var i = 1; p.Length == 4 && i <= 5; i++)
                window.DispatchTouchEvent(MotionEvent.Obtain(down, down + i * 20, MotionEventActions.Move, p[0] + (x2 - p[0]) * i / 5, p[1] + (y2 - p[1]) * i / 5, MetaKeyStates.None));
            window.DispatchTouchEvent(MotionEvent.Obtain(down, down + 120, MotionEventActions.Up, x2, y2, MetaKeyStates.None));
            new Handler(Looper.MainLooper).PostDelayed(Shows, 1000);
        }

        /// <summary>
        /// The names (content descriptions) of the views shown under a view, with their place and size in the window.
        /// </summary>
        private static IEnumerable<string> Named(View view, float x, float y, float scaleX, float scaleY)
        {
            if (view.Visibility != ViewStates.Visible || view.Alpha <= 0)
                yield break;
            var left = x + (view.Left + view.TranslationX + view.PivotX * (1 - view.ScaleX)) * scaleX;
            var top = y + (view.Top + view.TranslationY + view.PivotY * (1 - view.ScaleY)) * scaleY;
            scaleX *= view.ScaleX;
            scaleY *= view.ScaleY;
            int w = (int)(view.Width * scaleX), h = (int)(view.Height * scaleY);
            if (w == 0 || h == 0)
                yield break;
            if (!string.IsNullOrEmpty(view.ContentDescription))
                yield return $"{view.ContentDescription} ({(int)left},{(int)top} {w}x{h})";
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var named in Named(group.GetChildAt(i), left - group.ScrollX * scaleX, top - group.ScrollY * scaleY, scaleX, scaleY))
                        yield return named;
        }

        private static int IdOf(string name) =>
            (int?)typeof(CalnoTor.Resource.Id).GetField(name)?.GetValue(null) ?? int.MinValue;

        private static readonly DialogButtonType[] Buttons = { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral };

        /// <summary>
        /// What the screen on top shows: its texts, the drawer's entries when it is open, the
        /// toolbar's entries, the page a pager is at and a popup shown over it.
        /// </summary>
        private static void Shows()
        {
            var activity = ActivityStack.Top;
            var root = activity?.Window?.DecorView;
            Print($"[host] {activity?.GetType().Name} shows: " + string.Join(" | ", Texts(root).Where(t => !string.IsNullOrEmpty(t))));
            foreach (var drawer in Views(root).OfType<Android.Support.V4.Widget.DrawerLayout>().Where(d => d.IsDrawerOpen(Android.Support.V4.View.GravityCompat.Start)))
                Print("[host] drawer: " + string.Join(" | ", Views(drawer).OfType<Android.Support.Design.Widget.NavigationView>().SelectMany(n => Items(n.Menu)).Select(i => i.TitleFormatted).Where(t => t != "")));
            var toolbar = Views(root).OfType<Android.Support.V7.Widget.Toolbar>().SelectMany(t => Items(t.Menu)).Select(i => i.TitleFormatted).ToList();
            if (toolbar.Count > 0)
                Print("[host] toolbar: " + string.Join(" | ", toolbar));
            foreach (var pager in Views(root).OfType<Android.Support.V4.View.ViewPager>())
            {
                Print($"[host] pager at page {pager.CurrentItem + 1}");
                var location = new int[2];
                pager.GetLocationInWindow(location);
                Print("[host] its page shows: " + string.Join(" | ", Enumerable.Range(0, pager.ChildCount).SelectMany(i => Named(pager.GetChildAt(i), location[0], location[1], 1, 1))));
                foreach (var webView in WebViews(pager))
                {
                    var page = webView.Requests.LastOrDefault(r => r.StartsWith("data:"));
                    if (page != null)
                        Print("[host] its web page reads: " + System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(page, "(?s)^.*?<body[^>]*>|<script.*?</script>|<[^>]+>", " "), @"\s+", " ").Trim());
                    foreach (var script in webView.Requests.Where(r => r.StartsWith("js:") && seen.Add((webView, r))))
                        Print("[host] its web page runs " + script.Substring(3));
                }
            }
            foreach (var menu in Android.Widget.PopupMenu.Shown.Where(m => m.IsShowing))
                Print("[host] menu shows: " + string.Join(" | ", Items(menu.Menu).Select(i => i.TitleFormatted)));
            if (Android.Widget.PopupWindow.LastShown?.IsShowing == true)
                Print("[host] popup shows: " + string.Join(" | ", Texts(Android.Widget.PopupWindow.LastShown.ContentView).Where(t => !string.IsNullOrEmpty(t))));
        }

        private static IEnumerable<IMenuItem> Items(IMenu menu) => Enumerable.Range(0, menu.Size()).Select(menu.GetItem);

        private static IEnumerable<MenuItem> Menus(View root) =>
            Views(root).SelectMany(v => v is Android.Support.Design.Widget.NavigationView n ? Items(n.Menu) : v is Android.Support.V7.Widget.Toolbar t ? Items(t.Menu) : Enumerable.Empty<IMenuItem>()).OfType<MenuItem>();

        private static IEnumerable<View> Views(View view)
        {
            if (view == null)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Views(group.GetChildAt(i)))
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
