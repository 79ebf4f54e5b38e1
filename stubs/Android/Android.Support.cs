// Stand-in for the Android host's support libraries (Android.Support.V4/V7/Design): fragments and their manager (transactions
// applied at once, a back stack), AppCompat activities and their action bar, toolbar, drawer, navigation view, pager, recycler
// view, notifications built into Android.App.Notification, and the file provider.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Views.View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public bool IsVisible => Activity != null && View != null;
        public string Tag { get; internal set; }
        public bool RetainInstance { get; set; }
        /// <summary>
        /// A detached fragment falls back to the application's resources here, where Android's
        /// fragment throws IllegalStateException.
        /// </summary>
        public Android.Content.Res.Resources Resources => (Activity ?? Android.App.Application.Context).Resources;
        public FragmentManager FragmentManager => Activity?.SupportFragmentManager;
        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        internal void Attach(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            OnAttach(activity);
            OnCreate(null);
            // Every step from OnAttach to OnResume runs at once with no saved state, whatever the
            // activity is doing; Android's fragment manager moves a fragment through these steps
            // as its host activity moves through its own.
            View = OnCreateView(LayoutInflater.From(activity), container, null);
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

    /// <summary>Fragments by container; a transaction is applied when committed, and AddToBackStack lets PopBackStack undo it.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly List<(Fragment Fragment, int ContainerId)> added = new List<(Fragment, int)>();
        private readonly Stack<List<Action>> backStack = new Stack<List<Action>>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public int BackStackEntryCount => backStack.Count;
        public IList<Fragment> Fragments => added.Select(a => a.Fragment).ToList();

        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public void PopBackStack() => Android.OS.Looper.MainLooper.Post(() => PopBackStackImmediate());

        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            var undo = backStack.Pop();
            for (var i = undo.Count - 1; i >= 0; i--) undo[i]();
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private ViewGroup Container(int id) => id == 0 ? null : activity?.FindViewById(id) as ViewGroup;

        internal void Add(int containerId, Fragment fragment, string tag, List<Action> undo)
        {
            fragment.Tag = tag ?? fragment.Tag;
            var container = Container(containerId);
            fragment.Attach(activity, container);
            added.Add((fragment, containerId));
            if (container != null && fragment.View != null) container.AddView(fragment.View);
            undo?.Add(() => Remove(fragment, null));
        }

        internal void Remove(Fragment fragment, List<Action> undo)
        {
            var index = added.FindIndex(a => a.Fragment == fragment);
            if (index < 0) return;
            var containerId = added[index].ContainerId;
            added.RemoveAt(index);
            if (fragment.View?.Parent is ViewGroup parent) parent.RemoveView(fragment.View);
            fragment.Detach();
            undo?.Add(() => Add(containerId, fragment, fragment.Tag, null));
        }

        internal void Replace(int containerId, Fragment fragment, string tag, List<Action> undo)
        {
            foreach (var old in added.Where(a => a.ContainerId == containerId).Select(a => a.Fragment).ToList()) Remove(old, undo);
            Add(containerId, fragment, tag, undo);
        }

        internal void Committed(List<Action> undo, bool toBackStack)
        {
            if (!toBackStack) return;
            backStack.Push(undo);
            BackStackChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentOpen = 4097;

        private readonly FragmentManager manager;
        private readonly List<Action<List<Action>>> ops = new List<Action<List<Action>>>();
        private bool toBackStack;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { ops.Add(u => manager.Add(containerViewId, fragment, tag, u)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { ops.Add(u => manager.Replace(containerViewId, fragment, tag, u)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(u => manager.Remove(fragment, u)); return this; }
        /// <summary>
        /// The name is ignored here, while Android keeps it so that PopBackStack can pop back to
        /// the entry of that name.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) { toBackStack = true; return this; }
        public FragmentTransaction SetTransition(int transit) => this;

        public int Commit()
        {
            var undo = new List<Action>();
            // Every queued step is applied at once on the calling thread, where Android's Commit
            // only schedules the transaction to run later on the main thread.
            foreach (var op in ops) op(undo);
            ops.Clear();
            manager.Committed(undo, toBackStack);
            // This is always 0 here; Android returns the new back stack entry's identifier after
            // AddToBackStack, and a negative number otherwise.
            return 0;
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);
        private FragmentManager supportFragmentManager;

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }
    }

    public abstract class JobIntentService : Android.App.Service
    {
        protected JobIntentService() { }
        protected JobIntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected abstract void OnHandleWork(Intent intent);

        /// <summary>
        /// Each start runs its work on its own thread-pool task, so several may run at once;
        /// Android's JobIntentService hands work to OnHandleWork one item at a time on a background
        /// thread.
        /// </summary>
        internal override void HandleStart(Intent intent) => System.Threading.Tasks.Task.Run(() => OnHandleWork(intent));
    }

    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }
            public BigTextStyle BigText(string cs) { Text = cs; return this; }
        }

        /// <summary>Builds an Android.App.Notification holding what was set.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification n = new Android.App.Notification();
            private readonly List<Android.App.Notification.Action> actions = new List<Android.App.Notification.Action>();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) { n.ContentText = text?.ToString(); return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.Flags = autoCancel ? n.Flags | Android.App.NotificationFlags.AutoCancel : n.Flags & ~Android.App.NotificationFlags.AutoCancel; return this; }
            public Builder SetProgress(int max, int progress, bool indeterminate) { n.ProgressMax = max; n.Progress = progress; n.ProgressIndeterminate = indeterminate; return this; }
            public Builder AddAction(int icon, string title, Android.App.PendingIntent intent) { actions.Add(new Android.App.Notification.Action(icon, title, intent)); return this; }
            /// <summary>
            /// The sound is ignored here, unlike Android's builder, which stores it in the
            /// notification; SetLargeIcon below drops its bitmap the same way.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetTicker(string tickerText) { n.TickerText = tickerText; return this; }
            public Builder SetDefaults(int defaults) { n.Defaults = (Android.App.NotificationDefaults)defaults; return this; }
            public Builder SetStyle(Style style) { if (style is BigTextStyle b) n.BigText = b.Text; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;

            public Android.App.Notification Build()
            {
                // Every call returns the same Notification, so a later setter also changes a
                // notification already built; Android's builder makes a new one for each Build.
                n.Actions = actions.ToList();
                return n;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : ContentProvider
    {
        public override bool OnCreate() => true;

        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        private readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        public abstract int Count { get; }
        public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Add(observer);
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);
        internal abstract Android.Views.View ViewFor(ViewPager pager, int position);
        internal virtual void Release(ViewPager pager, int position) { }
    }

    /// <summary>A pager that shows one page (its adapter's view for <see cref="CurrentItem"/>); moving raises the page events.</summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter adapter;
        private int current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual PagerAdapter Adapter
        {
            get => adapter;
            set { adapter = value; current = 0; Show(); }
        }

        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            // An item out of range is ignored here, where Android's pager clamps it to the first
            // or last page; smoothScroll is also ignored, so the page changes and every event
            // fires before this returns.
            if (adapter == null || item < 0 || item >= adapter.Count || item == current && ChildCount > 0) return;
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(1));
            adapter.Release(this, current);
            current = item;
            Show();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(0));
        }

        private void Show()
        {
            RemoveAllViews();
            if (adapter == null || adapter.Count == 0) return;
            var v = adapter.ViewFor(this, current);
            if (v != null && v.Parent == null) AddView(v);
            // Needed by the EPUB reader (019 PageNavigation): the page shown fills a pager already laid out.
            if (v != null && Width > 0) v.Layout(0, 0, Width, Height);
        }

        // Needed by the EPUB reader (019 PageNavigation): the page shown fills the pager.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < ChildCount; i++) GetChildAt(i).Layout(0, 0, Width, Height);
        }

        // Needed by the paged reader (019 PageNavigation): as Android's pager, a horizontal drag past the paging slop becomes the
        // pager's; lifted past half the page, or flung (25 dp at 400 dp/s), it shows the next or the previous page.
        private float downX, downY;
        private long downTime;
        private bool dragging;

        private bool StartsDrag(MotionEvent e)
        {
            var dx = Math.Abs(e.GetX() - downX);
            return dragging = dragging || dx > ViewConfiguration.Get(Context).ScaledPagingTouchSlop && dx * 0.5f > Math.Abs(e.GetY() - downY);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.ActionMasked == MotionEventActions.Down) { downX = ev.GetX(); downY = ev.GetY(); downTime = ev.EventTime; dragging = false; }
            return ev.ActionMasked == MotionEventActions.Move ? StartsDrag(ev) : dragging;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    downX = e.GetX(); downY = e.GetY(); downTime = e.EventTime; dragging = false;
                    return adapter != null && adapter.Count > 0;
                case MotionEventActions.Move:
                    StartsDrag(e);
                    return true;
                case MotionEventActions.Up when dragging:
                    dragging = false;
                    var dx = e.GetX() - downX;
                    var density = Resources.DisplayMetrics.Density;
                    var velocity = dx * 1000 / Math.Max(1, e.EventTime - downTime);
                    if (Math.Abs(dx) > Width / 2 || Math.Abs(dx) > 25 * density && Math.Abs(velocity) > 400 * density)
                        SetCurrentItem(dx < 0 ? current + 1 : current - 1, true);
                    return true;
                default:
                    dragging = false;
                    return true;
            }
        }

        public interface IPageTransformer : IJavaObject
        {
            void TransformPage(Android.Views.View page, float position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }
    }

    public static class ViewConfigurationCompat
    {
        public static int GetScaledPagingTouchSlop(Android.Views.ViewConfiguration config) => config.ScaledPagingTouchSlop;
    }

    public static class GravityCompat
    {
        public const int Start = 8388611;
        public const int End = 8388613;
    }
}

namespace Android.Support.V4.App
{
    /// <summary>Pages are fragments: the one shown is attached to the pager's activity, the one left is destroyed.</summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private readonly Dictionary<int, Fragment> live = new Dictionary<int, Fragment>();

        protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract Fragment GetItem(int position);

        internal override Android.Views.View ViewFor(Android.Support.V4.View.ViewPager pager, int position)
        {
            if (!live.TryGetValue(position, out var f))
            {
                live[position] = f = GetItem(position);
                // The fragment is attached straight to the pager's activity, not added through the
                // manager, and a released page keeps no saved state, unlike Android's adapter,
                // which saves each destroyed fragment's state for that page's next fragment.
                f.Attach(pager.Context as FragmentActivity, pager);
            }
            return f.View;
        }

        internal override void Release(Android.Support.V4.View.ViewPager pager, int position)
        {
            if (live.TryGetValue(position, out var f)) DestroyItem(pager, position, f);
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment f && live.TryGetValue(position, out var known) && known == f) { live.Remove(position); f.Detach(); }
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>A drawer layout: the drawer is open or closed, and the toggles and listeners hear of it.</summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        private readonly HashSet<int> open = new HashSet<int>();

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Needed by the EPUB reader (012 MenuFull): the content fills the layout; a drawer waits off screen, at its left.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            LayoutChildren(false, false);
            for (var i = 1; i < ChildCount; i++)
            {
                var drawer = GetChildAt(i);
                // Drawers stay off screen here even while open, whereas Android's drawer layout
                // slides an open drawer into view.
                drawer.Layout(-drawer.Width, drawer.Top, 0, drawer.Bottom);
            }
        }

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        private Android.Views.View Drawer() => Enumerable.Range(0, ChildCount).Select(GetChildAt).Skip(1).FirstOrDefault() ?? this;

        public bool IsDrawerOpen(int drawerGravity) => open.Contains(drawerGravity);

        public void OpenDrawer(int gravity)
        {
            // Opening is immediate here: listeners get OnDrawerOpened only, never OnDrawerSlide or
            // OnDrawerStateChanged, which Android's drawer layout raises as the drawer moves.
            if (!open.Add(gravity)) return;
            foreach (var l in listeners.ToList()) l.OnDrawerOpened(Drawer());
        }

        public void CloseDrawer(int gravity)
        {
            if (!open.Remove(gravity)) return;
            foreach (var l in listeners.ToList()) l.OnDrawerClosed(Drawer());
        }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public int NavigationItemCount => 0;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar();
            // Needed by the EPUB reader's settings item (019 ReaderView hands the menu to 012 CustomReaderContainer): as on
            // Android, the action bar's options menu (the toolbar's) is created once the activity has been set up.
            if (toolbar != null) new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => OnCreateOptionsMenu(toolbar.Menu));
        }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Android.Support.V4.Widget.DrawerLayout drawer;

        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            drawer = drawerLayout;
        }

        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : this(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes) { }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// SyncState does nothing here; Android's toggle updates its indicator to match whether the
        /// drawer is open.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnDrawerClosed(Android.Views.View drawerView) { }
        public virtual void OnDrawerOpened(Android.Views.View drawerView) { }
        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }

        /// <summary>The home button toggles the drawer.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            // DrawerIndicatorEnabled is not checked here; Android's toggle handles the home item
            // only while its indicator is enabled.
            if (item?.ItemId != Android.Resource.Id.Home || drawer == null) return false;
            if (drawer.IsDrawerOpen(Android.Support.V4.View.GravityCompat.Start)) drawer.CloseDrawer(Android.Support.V4.View.GravityCompat.Start);
            else drawer.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
            return true;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected Toolbar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMenu Menu { get; } = new Menu();

        public void SetTitleTextColor(Android.Graphics.Color color) { }
        public void SetSubtitleTextColor(Android.Graphics.Color color) { }
    }

    public class SearchView : Android.Widget.LinearLayout
    {
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        /// <summary>Types a query and, when submit is true, presses search (as Android's setQuery does).</summary>
        public void SetQuery(string query, bool submit)
        {
            Query = query ?? "";
            // An empty query is submitted here too, while Android's SearchView submits only a
            // query that is not empty.
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
        }

        public void SetSearchableInfo(Android.App.SearchableInfo searchable) { }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }

    /// <summary>A list of the adapter's items as child views (all of them; nothing is recycled or scrolled).</summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private LayoutManager layout;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Adapter GetAdapter() => adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null) this.adapter.Owner = null;
            this.adapter = adapter;
            if (adapter != null) adapter.Owner = this;
            Populate();
        }

        public LayoutManager GetLayoutManager() => layout;

        /// <summary>
        /// The layout manager is only stored; Populate adds items in adapter order whatever manager
        /// is set, with no grid or orientation.
        /// </summary>
        public virtual void SetLayoutManager(LayoutManager layout) => this.layout = layout;

        internal void Populate()
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (var i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                holder.Position = i;
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public void NotifyDataSetChanged() => Owner?.Populate();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
            public Android.Views.View ItemView { get; }
            internal int Position { get; set; } = -1;
            public int AdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
    }
}

namespace Android.Support.Design.Widget
{
    public class NavigationView : Android.Widget.FrameLayout
    {
        public NavigationView(Context context) : base(context) { }
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected NavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IMenu Menu { get; } = new Menu();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public Android.Views.View InflateHeaderView(int res)
        {
            // The header goes in as the frame's first child here, not into the header area above
            // the menu items as in Android's navigation view.
            var header = LayoutInflater.From(Context).Inflate(res, this, false);
            AddView(header, 0);
            return header;
        }

        public void SetCheckedItem(int id) { }

        /// <summary>The user picks an item of the menu.</summary>
        public bool Select(IMenuItem item)
        {
            var args = new NavigationItemSelectedEventArgs(false, item);
            NavigationItemSelected?.Invoke(this, args);
            return args.Handled;
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}
