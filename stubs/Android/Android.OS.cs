// Stand-in for the Android host's Android.OS: the main looper (a SynchronizationContext the host pumps), handlers, bundles, the build,
// the storage folders and their free space.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A queue of work run by one thread. <see cref="MainLooper"/> is the app's main thread: the host installs it on its own
    /// thread with <see cref="Prepare"/> and pumps it with <see cref="Loop"/>,
    /// <see cref="RunUntilIdle"/> or <see cref="RunUntil"/>. Work posted while nothing pumps waits in the queue.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private sealed class Item
        {
            public long Due;
            public long Order;
            public Action Action;
        }

        private static readonly Looper main = new Looper();
        [ThreadStatic] private static Looper current;

        private readonly object gate = new object();
        private readonly List<Item> queue = new List<Item>();
        private long order;
        private bool quit;

        private Looper() { SynchronizationContext = new LooperSynchronizationContext(this); }

        public static Looper MainLooper => main;

        /// <summary>The context that posts to this looper; installed as SynchronizationContext.Current on the looper's thread.</summary>
        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>The thread that pumps this looper, once one has.</summary>
        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Whether a thread is pumping this looper right now (in Loop, RunUntil or RunUntilIdle).</summary>
        public bool IsPumping => pumping > 0;
        private int pumping;

        public static Looper MyLooper() => current ?? (main.IsCurrentThread ? main : null);

        /// <summary>On the first thread that calls it, makes that thread the main thread (MainLooper runs there and is its
        /// SynchronizationContext); on another thread, gives it a looper of its own.</summary>
        public static void Prepare()
        {
            if (main.Thread == null || main.IsCurrentThread) main.Attach();
            else if (current == null) new Looper().Attach();
        }

        /// <summary>Pumps the calling thread's looper until <see cref="Quit"/>.</summary>
        public static void Loop()
        {
            var looper = MyLooper() ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
            looper.RunUntil(() => false, Timeout.InfiniteTimeSpan);
        }

        private void Attach()
        {
            Thread = System.Threading.Thread.CurrentThread;
            current = this;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
        }

        public void Quit()
        {
            lock (gate) { quit = true; Monitor.PulseAll(gate); }
        }

        /// <summary>Number of posts waiting, due or not.</summary>
        public int PendingCount { get { lock (gate) return queue.Count; } }

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (gate)
            {
                queue.Add(new Item { Due = System.Environment.TickCount64 + Math.Max(0, delayMillis), Order = order++, Action = action });
                Monitor.PulseAll(gate);
            }
        }

        private Item TakeDue()
        {
            lock (gate)
            {
                var now = System.Environment.TickCount64;
                Item next = null;
                foreach (var item in queue)
                    if (item.Due <= now && (next == null || item.Due < next.Due || (item.Due == next.Due && item.Order < next.Order)))
                        next = item;
                if (next != null) queue.Remove(next);
                return next;
            }
        }

        private void Run(Item item)
        {
            try { item.Action(); }
            catch (Exception e) when (Android.Runtime.AndroidEnvironment.RaiseThrowable(e)) { }
        }

        /// <summary>Runs on the calling thread every post that is due, including those posted meanwhile; returns how many ran.</summary>
        public int RunUntilIdle()
        {
            var ran = 0;
            using (Use())
                for (var item = TakeDue(); item != null; item = TakeDue()) { Run(item); ran++; }
            return ran;
        }

        /// <summary>Pumps on the calling thread (waiting for new or delayed posts) until the condition holds or the time is up; true when it held.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = timeout == Timeout.InfiniteTimeSpan ? long.MaxValue : System.Environment.TickCount64 + (long)timeout.TotalMilliseconds;
            using (Use())
                while (true)
                {
                    for (var item = TakeDue(); item != null; item = TakeDue())
                    {
                        Run(item);
                        if (condition()) return true;
                    }
                    if (condition()) return true;
                    lock (gate)
                    {
                        if (quit) { quit = false; return condition(); }
                        var now = System.Environment.TickCount64;
                        if (now >= end) return false;
                        var wait = end - now;
                        if (queue.Count > 0) wait = Math.Min(wait, Math.Max(0, queue.Min(i => i.Due) - now));
                        if (wait > 0) Monitor.Wait(gate, (int)Math.Min(wait, 50));
                    }
                }
        }

        // While the calling thread pumps, it is this looper's thread and has its context.
        private IDisposable Use()
        {
            var previousContext = SynchronizationContext.Current;
            var previousLooper = current;
            var previousThread = Thread;
            Thread = System.Threading.Thread.CurrentThread;
            current = this;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            Interlocked.Increment(ref pumping);
            return new Restore(() =>
            {
                Interlocked.Decrement(ref pumping);
                SynchronizationContext.SetSynchronizationContext(previousContext);
                current = previousLooper;
                if (previousThread != null) Thread = previousThread;
            });
        }

        private sealed class Restore : IDisposable
        {
            private Action action;
            public Restore(Action action) { this.action = action; }
            public void Dispose() { action?.Invoke(); action = null; }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;
            public LooperSynchronizationContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread || looper.Thread == null) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    looper.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }

        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action) { Looper.Post(action); return true; }

        public bool PostDelayed(Action action, long delayMillis) { Looper.Post(action, delayMillis); return true; }

    }

    /// <summary>A thread with a looper of its own.</summary>
    public class HandlerThread : Java.Lang.Thread
    {
        private readonly string name;
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        private Looper looper;

        public HandlerThread(string name) : base(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer) { this.name = name; }

        public void Start()
        {
            new Thread(() =>
            {
                Looper.Prepare();
                looper = Looper.MyLooper();
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = name }.Start();
        }

        public Looper Looper { get { ready.Wait(); return looper; } }

        public bool Quit() { Looper.Quit(); return true; }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Bundle(Bundle b) { if (b != null) PutAll(b); }

        internal void PutAll(Bundle bundle) { foreach (var kv in bundle.values) values[kv.Key] = kv.Value; }

        private T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => Read<string>(key, null);
        public string GetString(string key, string defaultValue) => Read(key, defaultValue);
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key) => Read(key, false);
    }

    public enum BuildVersionCodes
    {
        Base = 1, Froyo = 8, Gingerbread = 9, Honeycomb = 11, HoneycombMr1 = 12, IceCreamSandwich = 14, JellyBean = 16,
        JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29,
    }

    /// <summary>A plausible phone.</summary>
    public static class Build
    {
        public static string Manufacturer => "Google";
        public static string Model => "Pixel 3";
        public static string Product => "blueline";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    /// <summary>The shared storage: $XDG_DATA_HOME (or ~/.local/share)/CalnoTor/sdcard.</summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";

        internal static string DataRoot => System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify), "CalnoTor");

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File ExternalStorageDirectory => Folder(System.IO.Path.Combine(DataRoot, "sdcard"));

        internal static Java.IO.File Folder(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    /// <summary>Free and total space of the drive that holds the path.</summary>
    public class StatFs : Java.Lang.Object
    {
        private readonly System.IO.DriveInfo drive;

        public StatFs(string path)
        {
            var full = System.IO.Path.GetFullPath(path);
            drive = System.IO.DriveInfo.GetDrives()
                .Where(d => { try { return d.IsReady && full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal); } catch { return false; } })
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault() ?? new System.IO.DriveInfo("/");
        }

        public long BlockSizeLong => 4096;
        public int BlockSize => 4096;
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);
        public long BlockCountLong => TotalBytes / BlockSizeLong;
        public long AvailableBlocksLong => AvailableBytes / BlockSizeLong;
        private long AvailableBytes => drive.AvailableFreeSpace;
        private long TotalBytes => drive.TotalSize;
    }
}
