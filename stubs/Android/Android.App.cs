// Stand-in for the Android host's Android.App: the application, activities run through their lifecycle on a queryable stack,
// services, notifications kept for reading, dialogs and toasts kept for reading, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static readonly Context fallback = new Context();
        private readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Current = this; }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Current = this; }

        /// <summary>The application context: the app's Application once the host has created it.</summary>
        public static Context Context { get => (Context)Current ?? fallback; protected set => Current = value as Application; }

        internal static Application Current { get; private set; }

        internal static string PackageNameValue => Android.Content.Res.Resources.Manifest.Package;

        public virtual void OnCreate() { }

        public virtual void OnLowMemory() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            var app = Current;
            if (app == null) return;
            IActivityLifecycleCallbacks[] list;
            lock (app.callbacks) list = app.callbacks.ToArray();
            foreach (var c in list) call(c);
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : ContextThemeWrapper
    {
        internal enum LifeState { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

        private Window window;
        private ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        public Activity() { }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal LifeState State { get; set; }
        internal Activity Caller { get; set; }
        internal int RequestCode { get; set; } = -1;
        internal Result ResultCode { get; private set; } = Result.Canceled;
        internal Intent ResultData { get; private set; }

        public Intent Intent { get; set; }

        public Application Application => Application.Current;

        public Window Window => window ??= new Window(this);

        public IWindowManager WindowManager => Android.Views.WindowManager.Instance;

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        private FragmentManager fragmentManager;

        public bool IsFinishing { get; internal set; }

        public virtual ScreenOrientation RequestedOrientation
        {
            get => requestedOrientation;
            set => requestedOrientation = value;
        }

        public ComponentName ComponentName => new ComponentName(this, GetType());

        public virtual string Title { get; set; }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public virtual void SetContentView(View view) => Window.SetContentView(view);

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            Window.SetContentView(view);
        }

        public View FindViewById(int id) => Window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.FindViewById(id) as T;

        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnRestart() { }

        protected virtual void OnPostCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnSaveInstanceState(Bundle outState) => Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();

        public virtual View OnCreateView(string name, Context context, Android.Util.IAttributeSet attrs) => null;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnLowMemory() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// Always false here. On Android it is true once the user has denied the permission without
        /// choosing not to be asked again.
        /// </summary>
        public virtual bool ShouldShowRequestPermissionRationale(string permission) => false;

        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.DecorView.DispatchTouchEvent(ev);

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        public virtual void OnActionModeStarted(ActionMode mode) { }

        public virtual void OnActionModeFinished(ActionMode mode) { }

        public void RunOnUiThread(Action action)
        {
            // The action also runs at once when the main looper has no thread and this thread has
            // no looper. On Android, a call made off the UI thread is always posted.
            if (Looper.MainLooper.IsCurrentThread || Looper.MainLooper.Thread == null && Looper.MyLooper() == null) action();
            else Looper.MainLooper.Post(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public void SetResult([GeneratedEnum] Result resultCode) => SetResult(resultCode, null);

        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public virtual void Finish() => ActivityStack.Finish(this);

        /// <summary>Finishes the activity this one started with that request code.</summary>
        public virtual void FinishActivity(int requestCode) => ActivityStack.FinishStartedBy(this, requestCode);

        public override void StartActivity(Intent intent) => ActivityStack.Start(this, intent, -1);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.Start(this, intent, requestCode);

        /// <summary>
        /// Always starts the activity and returns true. Android returns false when the caller is
        /// already the activity that would handle the intent, so no new one is needed.
        /// </summary>
        public bool StartActivityIfNeeded(Intent intent, int requestCode)
        {
            ActivityStack.Start(this, intent, requestCode);
            return true;
        }

        /// <summary>
        /// Every permission is granted at once and no dialog is shown. On Android the user chooses,
        /// and the results reflect that choice.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            RunOnUiThread(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray()));

        // The stack drives the lifecycle through these.
        internal void PerformCreate(Bundle state) { State = LifeState.Created; OnCreate(state); }
        internal void PerformStart(Bundle state) { State = LifeState.Started; OnStart(); if (state != null || !postCreated) { postCreated = true; OnPostCreate(state); } }
        private bool postCreated;
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() { State = LifeState.Resumed; OnResume(); }
        internal void PerformPause() { State = LifeState.Paused; OnPause(); }
        internal void PerformStop() { State = LifeState.Stopped; OnStop(); }
        internal void PerformDestroy() { State = LifeState.Destroyed; Android.Widget.Popups.Finished(this); OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// The task's activities, bottom to top. The host starts the first activity with <see cref="Launch"/>; the app's own
    /// StartActivity/Finish calls come here. Transitions asked for while one runs (say a StartActivity and a Finish in
    /// OnCreate) run right after it, in order; asked for off the main thread, they are posted to the main looper.
    /// </summary>
    public static class ActivityStack
    {
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly List<Intent> external = new List<Intent>();
        private static readonly Queue<Action> pending = new Queue<Action>();
        private static bool busy;

        /// <summary>The running activities, bottom first.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }

        /// <summary>The activity on top (the one the user sees), or null.</summary>
        public static Activity Top { get { lock (stack) return stack.LastOrDefault(); } }

        /// <summary>Intents started that name no activity of the app (a browser, a share sheet…).</summary>
        public static IReadOnlyList<Intent> ExternalIntents { get { lock (external) return external.ToList(); } }

        /// <summary>Raised after each transition.</summary>
        public static event EventHandler Changed;

        /// <summary>The host's start: runs the activity class (for example the [Activity(MainLauncher = true)] one) on top of the stack.</summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            intent ??= new Intent();
            intent.Component = new ComponentName(Application.Context, activityType);
            Start(Application.Context, intent, -1);
            return Top;
        }

        /// <summary>The app's [Activity] class marked MainLauncher = true, searched in the loaded assemblies.</summary>
        public static Type FindMainLauncher() =>
            AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        private static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>Presses the back key: a popup menu showing over the top activity takes it, else the activity.</summary>
        public static void Back()
        {
            // A showing Dialog does not take the back key here. On Android, a cancelable dialog in
            // front would be dismissed first.
            if (Top is Activity top && !Android.Widget.Popups.Back(top)) top.OnBackPressed();
        }

        /// <summary>Hands a new configuration (say a rotation) to every running activity.</summary>
        public static void ChangeConfiguration(Android.Content.Res.Configuration configuration)
        {
            Android.Content.Res.Resources.System.Configuration = configuration;
            Run(() => { foreach (var a in Activities) a.OnConfigurationChanged(configuration); });
        }

        internal static void Start(Context from, Intent intent, int requestCode) => Run(() => DoStart(from, intent, requestCode));

        internal static void Finish(Activity activity) => Run(() => DoFinish(activity));

        internal static void FinishStartedBy(Activity caller, int requestCode) =>
            Run(() => { foreach (var a in Activities.Where(a => a.Caller == caller && a.RequestCode == requestCode).Reverse()) DoFinish(a); });

        // While the main looper is being pumped, transitions asked for on other threads go to it; otherwise they run here.
        private static void Run(Action transition)
        {
            var main = Looper.MainLooper;
            if (main.IsPumping && !main.IsCurrentThread)
            {
                main.Post(() => Run(transition));
                return;
            }
            lock (pending)
            {
                pending.Enqueue(transition);
                if (busy) return;
                busy = true;
            }
            try
            {
                while (true)
                {
                    Action next;
                    lock (pending)
                    {
                        if (pending.Count == 0) { busy = false; break; }
                        next = pending.Dequeue();
                    }
                    next();
                    Changed?.Invoke(null, EventArgs.Empty);
                }
            }
            catch
            {
                lock (pending) { pending.Clear(); busy = false; }
                throw;
            }
        }

        private static ActivityAttribute AttributeOf(Type t) => t.GetCustomAttribute<ActivityAttribute>(true);

        private static void DoStart(Context from, Intent intent, int requestCode)
        {
            var type = intent.Component?.Type;
            if (type == null && intent.Component?.ClassName != null)
                type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).FirstOrDefault(t => t.FullName == intent.Component.ClassName);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // An intent that names no activity of the app is only recorded. No other app is
                // resolved, and nothing throws where Android would raise ActivityNotFoundException
                // for an intent no app handles.
                lock (external) external.Add(intent);
                return;
            }

            var top = Top;
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || AttributeOf(type)?.LaunchMode == LaunchMode.SingleTop;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
            {
                // Every activity except the current top is destroyed here. The top stays below the
                // new activity unless it has no history. Android's ClearTask with NewTask clears
                // the whole task, top included, first.
                foreach (var a in Activities.Where(a => a != top).Reverse()) Destroy(a);
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
            {
                var existing = Activities.LastOrDefault(a => a.GetType() == type);
                if (existing != null)
                {
                    foreach (var a in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                        if (a != top) Destroy(a);
                    if (singleTop && existing != top)
                    {
                        DoFinish(top);
                        existing.Intent = intent;
                        existing.PerformNewIntent(intent);
                        return;
                    }
                    if (existing != top) Destroy(existing);
                }
            }
            if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
            {
                top.PerformNewIntent(intent);
                return;
            }

            var activity = Create(type);
            activity.Intent = intent;
            activity.Caller = from as Activity;
            activity.RequestCode = requestCode;

            if (top != null && top.State == Activity.LifeState.Resumed) top.PerformPause();
            lock (stack) stack.Add(activity);
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                Remove(activity);
                activity.PerformDestroy();
                if (top != null) Resume(top);
                return;
            }
            activity.PerformStart(null);
            activity.PerformResume();
            if (top != null && top.State != Activity.LifeState.Destroyed)
            {
                if (top.State == Activity.LifeState.Paused) top.PerformStop();
                var noHistory = AttributeOf(top.GetType())?.NoHistory == true || top.Intent?.Flags.HasFlag(ActivityFlags.NoHistory) == true;
                if (noHistory && !top.IsFinishing) { top.IsFinishing = true; Destroy(top); }
            }
        }

        private static Activity Create(Type type)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var plain = type.GetConstructor(any, null, Type.EmptyTypes, null);
            if (plain != null) return (Activity)plain.Invoke(null);
            var peer = type.GetConstructor(any, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null)
                ?? throw new MissingMethodException(type.FullName + " has no constructor the stand-in can call.");
            return (Activity)peer.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
        }

        private static void DoFinish(Activity activity)
        {
            activity.IsFinishing = true;
            if (activity.State == Activity.LifeState.Destroyed || activity.State == Activity.LifeState.New) return;
            if (activity.State == Activity.LifeState.Created) return; // finished from OnCreate: DoStart tears it down
            if (activity != Top)
            {
                Destroy(activity);
                return;
            }
            if (activity.State == Activity.LifeState.Resumed) activity.PerformPause();
            Remove(activity);
            var below = Top;
            if (below != null)
            {
                // The result reaches the caller here only when the caller is the activity directly
                // below. Android delivers it to the activity that asked for it when that activity
                // comes back to the front, wherever it is in the task.
                if (activity.RequestCode >= 0 && activity.Caller == below)
                    below.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                Resume(below);
            }
            if (activity.State == Activity.LifeState.Paused) activity.PerformStop();
            activity.PerformDestroy();
        }

        private static void Resume(Activity activity)
        {
            if (activity.State == Activity.LifeState.Stopped) { activity.PerformRestart(); activity.PerformStart(null); }
            if (activity.State != Activity.LifeState.Resumed) activity.PerformResume();
        }

        private static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            Remove(activity);
            if (activity.State == Activity.LifeState.Resumed) activity.PerformPause();
            if (activity.State == Activity.LifeState.Paused || activity.State == Activity.LifeState.Started) activity.PerformStop();
            if (activity.State != Activity.LifeState.Destroyed) activity.PerformDestroy();
        }

        private static void Remove(Activity activity) { lock (stack) stack.Remove(activity); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
        public string DataScheme { get; set; }
        public string DataPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A started service: created on the first StartService, handed each intent, destroyed on StopService.</summary>
    public abstract class Service : ContextWrapper
    {
        private static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();

        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Application.Current;

        public virtual void OnCreate() { }

        public virtual void OnDestroy() { }

        public virtual void OnRebind(Intent intent) { }

        // What a start hands the service; IntentService and JobIntentService pass it to their worker.
        internal virtual void HandleStart(Intent intent) { }

        internal static ComponentName Start(Context from, Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type)) return null;
            Service service;
            bool created = false;
            lock (running)
                if (!running.TryGetValue(type, out service))
                {
                    service = (Service)Activator.CreateInstance(type, true);
                    running[type] = service;
                    created = true;
                }
            if (created) service.OnCreate();
            // A plain Service gets nothing on each start here. Android calls OnStartCommand on
            // every start, and this class does not declare it.
            service.HandleStart(intent);
            return intent.Component;
        }

    }

    /// <summary>Handles each intent on a worker thread, one at a time.</summary>
    public abstract class IntentService : Service
    {
        private readonly object gate = new object();

        protected IntentService() { }
        protected IntentService(string name) { }
        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected abstract void OnHandleIntent(Intent intent);

        /// <summary>
        /// Each intent gets its own pool task that waits on the lock, so the intents' order is not
        /// kept. The service is also never stopped when the work runs out. Android's IntentService
        /// handles intents in order and stops itself when its queue is empty.
        /// </summary>
        internal override void HandleStart(Intent intent) => System.Threading.Tasks.Task.Run(() => { lock (gate) OnHandleIntent(intent); });
    }

    public class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Flags are stored but ignored, and each call makes a new object. Android hands back the
        /// existing one for a matching intent and request code, with UpdateCurrent, CancelCurrent
        /// and NoCreate deciding what happens to it.
        /// </summary>
        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        {
            Context = context; RequestCode = requestCode; Intent = intent; Flags = flags; IsBroadcast = broadcast;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        private bool IsBroadcast { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, flags, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, flags, true);

        /// <summary>What tapping the notification or its action does.</summary>
        public void Send()
        {
            if (IsBroadcast) Context.SendBroadcast(Intent);
            else Context.StartActivity(Intent);
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public string BigText { get; internal set; }
        public string TickerText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IReadOnlyList<Action> Actions { get; internal set; } = new List<Action>();
        public int ProgressMax { get; internal set; }
        public int Progress { get; internal set; }
        public bool ProgressIndeterminate { get; internal set; }
        public NotificationFlags Flags { get; set; }
        public NotificationDefaults Defaults { get; set; }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    [Flags]
    public enum NotificationFlags { OngoingEvent = 2, NoClear = 32, AutoCancel = 16 }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, [GeneratedEnum] NotificationImportance importance) : this(id, name?.ToString(), importance) { }
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public bool VibrationEnabled { get; private set; }
        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;
    }

    /// <summary>Keeps the notifications posted (by id) and the channels created, for the host to read.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        private readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();
        private readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        /// <summary>The notifications showing now, by id.</summary>
        public static IReadOnlyDictionary<int, Notification> Posted { get { lock (Instance.posted) return new Dictionary<int, Notification>(Instance.posted); } }

        public static NotificationManager FromContext(Context context) => Instance;

        public void Notify(int id, Notification notification) { lock (posted) posted[id] = notification; }

        public void Cancel(int id) { lock (posted) posted.Remove(id); }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }

        public NotificationChannel GetNotificationChannel(string channelId) { lock (channels) return channels.TryGetValue(channelId, out var c) ? c : null; }
    }

    public class SearchManager : Java.Lang.Object
    {
        internal static readonly SearchManager Instance = new SearchManager();
        public SearchableInfo GetSearchableInfo(ComponentName componentName) => new SearchableInfo(componentName);
    }

    public class SearchableInfo : Java.Lang.Object
    {
        internal SearchableInfo(ComponentName activity) { SearchActivity = activity; }
        public ComponentName SearchActivity { get; }
    }

    public class ActivityManager : Java.Lang.Object
    {
        internal static readonly ActivityManager Instance = new ActivityManager();
    }

    /// <summary>A dialog: the ones showing are listed in <see cref="Showing"/>.</summary>
    public class Dialog : Java.Lang.Object
    {
        private static readonly List<Dialog> showing = new List<Dialog>();

        public Dialog(Context context) { Context = context; }

        /// <summary>The dialogs showing now, oldest first.</summary>
        public static IReadOnlyList<Dialog> Showing { get { lock (showing) return showing.ToList(); } }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// Only the showing list changes here and no window is added, whereas Android puts the
        /// dialog's window on screen.
        /// </summary>
        public virtual void Show() { IsShowing = true; lock (showing) if (!showing.Contains(this)) showing.Add(this); }

        public virtual void Dismiss()
        {
            IsShowing = false;
            lock (showing) showing.Remove(this);
        }
    }

    /// <summary>An alert with a title, message and up to three buttons; <see cref="Press"/> presses one.</summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new();

        protected AlertDialog(Context context) : base(context) { }

        public string Title { get; private set; }
        public string Message { get; private set; }

        /// <summary>The text on a button, or null when there is none.</summary>
        public string ButtonText(DialogButtonType which) => buttons.TryGetValue(which, out var b) ? b.Text : null;

        /// <summary>Presses a button as the user would: its handler runs, then the dialog goes away.</summary>
        public void Press(DialogButtonType which)
        {
            if (!buttons.TryGetValue(which, out var b)) throw new InvalidOperationException("The dialog has no " + which + " button.");
            b.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons[DialogButtonType.Neutral] = (text, handler); return this; }
            /// <summary>
            /// Hands back the same dialog each time, so a second Create or Show reuses it.
            /// Android's Create builds a new dialog on every call.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public enum FragmentTransit { None = 0, FragmentOpen = 4097, FragmentClose = 8194, FragmentFade = 4099 }

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Activity Activity { get; private set; }
        public Context Context => Activity;
        public View View { get; private set; }

        public virtual void OnAttach(Context context) { if (context is Activity a) OnAttach(a); }
        public virtual void OnAttach(Activity activity) { }
        public virtual void OnAttachFragment(Fragment childFragment) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>
        /// The fragment runs from attach to resume at once, whatever state the activity is in.
        /// Android moves a fragment along with its host's lifecycle.
        /// </summary>
        internal void Attach(Activity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach((Context)activity);
            OnCreate(null);
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null) OnViewCreated(View, null);
            OnStart();
            OnResume();
        }

        internal void Detach()
        {
            OnPause();
            OnStop();
            OnDestroyView();
            OnDestroy();
            View = null;
            Activity = null;
        }
    }

    /// <summary>The activity's fragments by container; a transaction is applied when committed.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity activity;
        private readonly List<(Fragment Fragment, int ContainerId)> added = new List<(Fragment, int)>();

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        // Transactions here never go on a back stack, so there is nothing to pop.
        public void PopBackStack() { }

        internal void Add(int containerId, Fragment fragment)
        {
            var container = activity.FindViewById(containerId) as ViewGroup;
            fragment.Attach(activity, container);
            added.Add((fragment, containerId));
            if (container != null && fragment.View != null) container.AddView(fragment.View);
        }

        internal void Remove(Fragment fragment)
        {
            var index = added.FindIndex(a => a.Fragment == fragment);
            if (index < 0) return;
            added.RemoveAt(index);
            if (fragment.View?.Parent is ViewGroup parent) parent.RemoveView(fragment.View);
            fragment.Detach();
        }

        internal void Replace(int containerId, Fragment fragment)
        {
            foreach (var old in added.Where(a => a.ContainerId == containerId).Select(a => a.Fragment).ToList()) Remove(old);
            Add(containerId, fragment);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) { ops.Add(() => manager.Add(containerViewId, fragment)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add(() => manager.Replace(containerViewId, fragment)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => manager.Remove(fragment)); return this; }
        /// <summary>
        /// The transit is ignored here. Android picks the standard animation from it.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;

        public int Commit()
        {
            // The operations run synchronously inside Commit, which then returns 0. Android
            // schedules them on the main thread for later, and returns a negative number when the
            // transaction is not on the back stack.
            foreach (var op in ops) op();
            ops.Clear();
            return 0;
        }
    }
}
