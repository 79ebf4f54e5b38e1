// Stand-in for the Android host's Android.Content: the context (private folders under $XDG_DATA_HOME or ~/.local/share/CalnoTor),
// intents, broadcasts delivered to registered receivers, and shared preferences kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string SearchService = "search";
        public const string TelephonyService = "phone";

        private static string DataDir => Android.OS.Environment.DataRoot;

        public Context() { }

        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Java.IO.File FilesDir => Android.OS.Environment.Folder(System.IO.Path.Combine(DataDir, "files"));

        public virtual Java.IO.File CacheDir => Android.OS.Environment.Folder(System.IO.Path.Combine(DataDir, "cache"));

        public virtual Java.IO.File ExternalCacheDir => Android.OS.Environment.Folder(System.IO.Path.Combine(DataDir, "sdcard", "Android", "data", PackageName, "cache"));

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            Android.OS.Environment.Folder(System.IO.Path.Combine(DataDir, "sdcard", "Android", "data", PackageName, "files", type ?? ""));

        public virtual Java.IO.File[] GetExternalFilesDirs(string type) => new[] { GetExternalFilesDir(type) };

        public virtual Context ApplicationContext => (Context)Android.App.Application.Current ?? this;

        public virtual string PackageName => Android.App.Application.PackageNameValue;

        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.Resources.System.Assets;

        /// <summary>
        /// The mode is ignored and values live only in memory for the process, so nothing survives
        /// a restart; Android keeps each named set in a file in the app's data folder.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public string GetString(int resId) => Resources.GetString(resId);

        /// <summary>Every permission is granted here.</summary>
        public virtual Android.Content.PM.Permission CheckCallingOrSelfPermission(string permission) => Android.Content.PM.Permission.Granted;

        /// <summary>
        /// Does nothing here; Android applies the theme to the context.
        /// </summary>
        public virtual void SetTheme(int resid) { }

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name, this);

        public virtual void StartActivity(Intent intent) => Android.App.ActivityStack.Start(this, intent, -1);

        /// <summary>
        /// Receivers run at once on the calling thread, before this returns; Android delivers
        /// broadcasts asynchronously, by default on the receiver's main thread.
        /// </summary>
        public virtual void SendBroadcast(Intent intent) => BroadcastReceiver.Deliver(this, intent);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            BroadcastReceiver.Register(receiver, filter);
            // Always null, since no sticky broadcast is kept; Android returns the last sticky
            // intent that matches the filter.
            return null;
        }

        public virtual ComponentName StartService(Intent service) => Android.App.Service.Start(this, service);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, NoHistory = 0x40000000, SingleTop = 0x20000000,
        NewTask = 0x10000000, ClearTop = 0x4000000, ReorderToFront = 0x20000, ClearTask = 0x8000,
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) : this(context?.PackageName, type.FullName) { Type = type; }
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        private Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component;
            if (o.extras != null) extras = new Bundle(o.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }

        /// <summary>A copy of the extras, or null when there are none.</summary>
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        private Bundle Values => extras ??= new Bundle();

        /// <summary>
        /// Only the type is set. Android's setType also clears any data set before it, so setting
        /// Data and then calling SetType keeps both here, while on Android the data is lost.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { Values.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Values.PutInt(name, value); return this; }
        public Intent PutExtras(Bundle extras) { if (extras != null) Values.PutAll(extras); return this; }
        public Intent PutExtras(Intent src) { if (src.extras != null) Values.PutAll(src.extras); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);

        /// <summary>The chooser the system shows; the intent chosen for is in its extras' stand-in field <see cref="Target"/>.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { Target = target }.PutExtra("android.intent.extra.TITLE", title);

        /// <summary>For a chooser: the intent the user is to choose a handler for.</summary>
        public Intent Target { get; private set; }

        /// <summary>The app's activity when the intent names one; otherwise, for an action to view or send, the system's handler
        /// (nothing handles other implicit intents).</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm)
        {
            if (Component != null) return Component;
            return Action == ActionView || Action == ActionSend ? new ComponentName("android", "com.android.internal.app.ResolverActivity") : null;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) => actions.Add(action);
        internal bool HasAction(string action) => actions.Contains(action);
    }

    /// <summary>Receives the broadcasts whose action matches the filter it was registered with.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> registered = new();

        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void OnReceive(Context context, Intent intent);

        public Android.App.Result ResultCode { get; set; }

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter) { lock (registered) registered.Add((receiver, filter)); }

        internal static void Deliver(Context context, Intent intent)
        {
            List<BroadcastReceiver> targets;
            // Only the action is matched; Android also matches the filter's categories, data and
            // types.
            lock (registered) targets = registered.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).Distinct().ToList();
            foreach (var receiver in targets)
                receiver.OnReceive(context, intent);
        }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>Preferences kept in memory, one set per name, for the life of the process.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> byName = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static SharedPreferences Get(string name)
        {
            lock (byName)
            {
                if (!byName.TryGetValue(name ?? "", out var prefs))
                    byName[name ?? ""] = prefs = new SharedPreferences();
                return prefs;
            }
        }

        /// <summary>
        /// A value of another type gives defValue here, for example GetInt on a key written with
        /// PutString; Android throws ClassCastException in that case.
        /// </summary>
        private T Read<T>(string key, T defValue) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defValue; }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);

        // Changes are kept apart until Commit/Apply, which write them all at once (Clear first, as Android does).
        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences owner) { this.owner = owner; }

            private ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }

            public void Apply() => Commit();
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public bool Commit()
            {
                lock (owner.values)
                {
                    if (clear) owner.values.Clear();
                    foreach (var kv in changes)
                        if (kv.Value == null) owner.values.Remove(kv.Key); else owner.values[kv.Key] = kv.Value;
                }
                changes.Clear();
                clear = false;
                return true;
            }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        private readonly List<(Android.Net.Uri Uri, bool Descendants, Android.Database.ContentObserver Observer)> observers = new();

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendents, Android.Database.ContentObserver observer) { lock (observers) observers.Add((uri, notifyForDescendents, observer)); }

        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            List<Android.Database.ContentObserver> targets;
            lock (observers)
                targets = observers.Where(o => o.Observer != observer && (o.Uri.ToString() == uri.ToString() || (o.Descendants && uri.ToString().StartsWith(o.Uri.ToString(), StringComparison.Ordinal)))).Select(o => o.Observer).ToList();
            foreach (var o in targets) o.DispatchChange(false, uri);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public bool Exported { get; set; }
        public bool GrantUriPermissions { get; set; }
        public string Name { get; set; }
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
        public Context Context => Android.App.Application.Context;
        public abstract bool OnCreate();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    /// <summary>What GetSystemService hands out, by name.</summary>
    internal static class SystemServices
    {
        internal static Java.Lang.Object Get(string name, Context context) => name switch
        {
            Context.LayoutInflaterService => Android.Views.LayoutInflater.From(context),
            Context.ConnectivityService => Android.Net.ConnectivityManager.Instance,
            Context.TelephonyService => Android.Telephony.TelephonyManager.Instance,
            Context.NotificationService => Android.App.NotificationManager.Instance,
            Context.ActivityService => Android.App.ActivityManager.Instance,
            Context.ClipboardService => ClipboardManager.Instance,
            Context.SearchService => Android.App.SearchManager.Instance,
            _ => null,
        };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        public ClipData PrimaryClip { get; set; }
        public string Text { get => PrimaryClip?.Text; set => PrimaryClip = ClipData.NewPlainText("", value); }
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text) { Label = label; Text = text; }
        public string Label { get; }
        public string Text { get; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }
}
