// Stand-in for the Android host's Android.Widget: layouts, text, images, buttons, progress and seek bars, lists, popups and toasts.
// They keep what is set on them and raise their events when the host acts on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message; every one shown is kept in <see cref="Shown"/> (oldest first) for the host to read.</summary>
    public class Toast : Java.Lang.Object
    {
        private static readonly List<Toast> shown = new List<Toast>();

        public Toast(Context context) { Context = context; }

        public static IReadOnlyList<Toast> Shown { get { lock (shown) return shown.ToList(); } }

        public Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }

        public static Toast MakeText(Context context, string text, [GeneratedEnum] ToastLength duration) => new Toast(context) { Text = text, Duration = duration };

        public static Toast MakeText(Context context, int resId, [GeneratedEnum] ToastLength duration) => MakeText(context, context.GetString(resId), duration);

        public virtual void Show() { lock (shown) shown.Add(this); }

        /// <summary>
        /// Cancel does nothing in this stub, unlike Android, where it hides a toast that is showing
        /// or keeps a pending one from showing; a cancelled toast stays in Shown.
        /// </summary>
        public virtual void Cancel() { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Needed by the EPUB reader (012 CustomReaderContainer's masterContainer holds the reader).
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom) => LayoutChildren(false, false);

        internal override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams f) Gravity = f.Gravity; }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { Gravity = Xml.Gravity(attrs?.GetAttributeValue(Xml.Android, "layout_gravity")); }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        // Needed by the EPUB reader (012 MenuFull: the toolbar over the reader's masterContainer).
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom) =>
            LayoutChildren(Orientation == Orientation.Vertical, Orientation == Orientation.Horizontal);

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs?.GetAttributeValue(Xml.Android, "orientation") == "vertical") Orientation = Orientation.Vertical;
            var gravity = attrs?.GetAttributeValue(Xml.Android, "gravity");
            if (gravity != null) Gravity = Xml.Gravity(gravity);
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams l) { Weight = l.Weight; Gravity = l.Gravity; } }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Weight = attrs?.GetAttributeFloatValue(Xml.Android, "layout_weight", 0) ?? 0;
                Gravity = Xml.Gravity(attrs?.GetAttributeValue(Xml.Android, "layout_gravity"));
            }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
        AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14,
        CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21,
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Needed by the EPUB reader (019 PageNavigationFragment holds a chapter page in one); the rules are not applied.
        protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildren(false, false);

        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        // Needed by 021 LayerComponentAndroid, whose container is placed in the page by its parameters: a change of
        // them asks the parent to lay it out again, as Android's requestLayout does.
        public override void RequestLayout()
        {
            base.RequestLayout();
            (Parent as View)?.RequestLayout();
        }

        internal override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);

        public new class LayoutParams : MarginLayoutParams
        {
            private const int True = -1;
            private readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { if (source is LayoutParams r) Array.Copy(r.rules, rules, rules.Length); }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                foreach (LayoutRules rule in Enum.GetValues(typeof(LayoutRules)))
                {
                    var name = "layout_" + char.ToLowerInvariant(rule.ToString()[0]) + rule.ToString().Substring(1);
                    var v = attrs?.GetAttributeValue(Xml.Android, name);
                    if (v == "true") rules[(int)rule] = True;
                    else if (v != null && v.StartsWith("@", StringComparison.Ordinal)) rules[(int)rule] = Xml.IdOf(v);
                }
            }

            public void AddRule(LayoutRules verb) => rules[(int)verb] = True;
            public void AddRule(LayoutRules verb, int subject) => rules[(int)verb] = subject;
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextView : View, ViewTreeObserver.IOnPreDrawListener
    {
        private string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                if (before != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Hint { get; set; }
        public float TextSize { get; set; } = 28f;
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public Typeface Typeface { get; private set; }
        public Android.Text.InputTypes InputType { get; set; }
        public void SetRawInputType(Android.Text.InputTypes type) => InputType = type;
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public Paint Paint { get; } = new Paint();

        /// <summary>
        /// The colour is ignored in this stub, unlike Android, where setTextColor sets the text
        /// colour of every state.
        /// </summary>
        public virtual void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        /// <summary>
        /// The style argument is ignored in this stub, unlike Android, where setTypeface with a
        /// style picks the bold or italic face of the family, or fakes it on the paint.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTypeface(Typeface tf) => Typeface = tf;
        /// <summary>
        /// The resource ids are ignored in this stub, unlike Android, where they set the drawables
        /// shown to the left, top, right and bottom of the text.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }

        public virtual bool OnPreDraw() => true;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>The keyboard's action key, pressed.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs == null) return;
            var t = attrs.GetAttributeValue(Xml.Android, "text");
            if (t != null) text = Android.Content.Res.Resources.Text(t);
            var hint = attrs.GetAttributeValue(Xml.Android, "hint");
            if (hint != null) Hint = Android.Content.Res.Resources.Text(hint);
            var size = attrs.GetAttributeValue(Xml.Android, "textSize");
            if (size != null) TextSize = Android.Content.Res.Resources.ParseDimension(size);
            var gravity = attrs.GetAttributeValue(Xml.Android, "gravity");
            if (gravity != null) Gravity = Xml.Gravity(gravity);
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Clickable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked { get; set; }
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A tap toggles the button (CheckedChange runs), then Click runs.</summary>
        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs?.GetAttributeValue(Xml.Android, "checked") == "true") isChecked = true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        private ScaleType scaleType = ScaleType.FitCenter;
        /// <summary>
        /// The flag is ignored in this stub, unlike Android, where it lets the view resize its
        /// bounds to keep the aspect ratio of its drawable.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds) { }

        public virtual void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(bm);
        public virtual void SetImageResource(int resId) => Drawable = Resources.GetDrawable(resId);
        public virtual void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;
        /// <summary>
        /// The scale type is only stored in this stub; in Android it decides how the drawable is
        /// scaled and moved inside the view's bounds.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) => this.scaleType = scaleType;

        public sealed class ScaleType : Java.Lang.Object
        {
            private readonly string name;
            private ScaleType(string name) { this.name = name; }
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
            public static ScaleType Matrix { get; } = new ScaleType("MATRIX");
            public override string ToString() => name;
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Clickable = true; }
    }

    public class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual int Max { get; set; } = 100;
        public virtual int Progress { get => progress; set => progress = Math.Max(0, Math.Min(Max, value)); }
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }

        public void SetProgress(int progress, bool animate) => Progress = progress;

        internal override void ApplyAttributes(IAttributeSet attrs)
        {
            base.ApplyAttributes(attrs);
            if (attrs == null) return;
            Max = attrs.GetAttributeIntValue(Xml.Android, "max", Max);
            progress = attrs.GetAttributeIntValue(Xml.Android, "progress", progress);
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override int Progress
        {
            get => base.Progress;
            set => SetProgressFrom(value, false);
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        private void SetProgressFrom(int value, bool fromUser)
        {
            var before = base.Progress;
            base.Progress = value;
            if (before == base.Progress) return;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, base.Progress, fromUser));
        }

        /// <summary>The user drags the thumb to a value: start tracking, progress changes, stop tracking.</summary>
        public void Drag(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgressFrom(progress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }

    public interface IListAdapter : IJavaObject
    {
        int Count { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    /// <summary>A list: setting the adapter builds a child view per item (no recycling, no scrolling).</summary>
    public abstract class AdapterView : ViewGroup
    {
        private IListAdapter adapter;
        private readonly Observer observer;

        protected AdapterView(Context context) : base(context) { observer = new Observer(this); }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { observer = new Observer(this); }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.UnregisterDataSetObserver(observer);
                adapter = value;
                adapter?.RegisterDataSetObserver(observer);
                Populate();
            }
        }

        private void Populate()
        {
            RemoveAllViews();
            if (adapter == null) return;
            for (var i = 0; i < adapter.Count; i++)
            {
                var v = adapter.GetView(i, null, this);
                if (v != null) AddView(v);
            }
        }

        private sealed class Observer : Android.Database.DataSetObserver
        {
            private readonly AdapterView owner;
            public Observer(AdapterView owner) { this.owner = owner; }
            public override void OnChanged() => owner.Populate();
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A popup: its content view is kept and <see cref="IsShowing"/> tells whether it shows.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View contentView, int width, int height) { ContentView = contentView; Width = width; Height = height; }

        public View ContentView { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool OutsideTouchable { get; set; }
        public float Elevation { get; set; }
        public bool IsShowing { get; internal set; }
        public View Anchor { get; private set; }

        public event EventHandler DismissEvent;

        /// <summary>
        /// The drawable is ignored in this stub, unlike Android, where it becomes the popup's
        /// background and takes part in its outside-touch handling.
        /// </summary>
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) { }
        public void ShowAsDropDown(View anchor) => ShowAsDropDown(anchor, 0, 0);
        public void ShowAsDropDown(View anchor, int xoff, int yoff) { Anchor = anchor; IsShowing = true; LastShown = this; Popups.Show(this); }
        public static PopupWindow LastShown { get; private set; } // what a user sees, as AlertDialog keeps it (012 the EPUB settings popup)
        /// <summary>
        /// The gravity is dropped in this stub, unlike Android, where it aligns the popup to the
        /// anchor, for example to its end edge.
        /// </summary>
        public void ShowAsDropDown(View anchor, int xoff, int yoff, [GeneratedEnum] GravityFlags gravity) => ShowAsDropDown(anchor, xoff, yoff);
        /// <summary>
        /// The x and y arguments are ignored in this stub, unlike Android, where they move the
        /// popup; only the size is kept.
        /// </summary>
        public void Update(int x, int y, int width, int height) { Width = width; Height = height; }
        public void Update(View anchor, int width, int height) { Anchor = anchor; Width = width; Height = height; }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Popups.Gone(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A popup menu: its menu is filled by Inflate (items from the menu file are not read) or Menu.Add; Click(item) picks one.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, View anchor) { Anchor = anchor; }
        public View Anchor { get; }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public bool IsShowing { get; private set; }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) { foreach (var item in MenuFile.Items(menuRes)) Menu.Add(0, item.Id, 0, item.Title); } // the items of the menu file (019 PDF selection options)
        public void Show() { IsShowing = true; Popups.Show(this); lock (shown) shown.Add(this); } // kept for the host, as toasts are (019 PDF selection options)
        private static readonly List<PopupMenu> shown = new List<PopupMenu>(); // every popup menu shown, oldest first (019 PDF selection options)
        public static IReadOnlyList<PopupMenu> Shown { get { lock (shown) return shown.ToList(); } } // (019 PDF selection options)
        public void Dismiss() { IsShowing = false; Popups.Gone(this); }

        /// <summary>The user picks an item: MenuItemClick runs and the menu closes.</summary>
        public bool Click(IMenuItem item)
        {
            var args = new MenuItemClickEventArgs(false, item);
            MenuItemClick?.Invoke(this, args);
            Dismiss();
            return args.Handled;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }

    /// <summary>
    /// The popups showing over each activity's window (the activity on top when shown). A popup menu takes a back press and
    /// closes; a finger on the window (a popup is not laid out on the screen here, so it is outside every popup) closes the
    /// popup menus and goes no further, or else closes the popup windows set OutsideTouchable and goes on to the window.
    /// A finished activity's popups go with its window, with no dismiss event.
    /// </summary>
    internal static class Popups
    {
        private static readonly List<(Android.App.Activity Owner, Java.Lang.Object Popup)> showing = new List<(Android.App.Activity, Java.Lang.Object)>();

        internal static void Show(Java.Lang.Object popup) { Gone(popup); lock (showing) showing.Add((Android.App.ActivityStack.Top, popup)); }
        internal static void Gone(Java.Lang.Object popup) { lock (showing) showing.RemoveAll(p => p.Popup == popup); }
        private static List<Java.Lang.Object> Over(Android.App.Activity owner) { lock (showing) return showing.Where(p => p.Owner == owner).Select(p => p.Popup).ToList(); }

        internal static bool Back(Android.App.Activity owner)
        {
            var menu = Over(owner).OfType<PopupMenu>().LastOrDefault();
            menu?.Dismiss();
            return menu != null;
        }

        internal static bool TouchOutside(Android.App.Activity owner)
        {
            var over = Over(owner);
            foreach (var menu in over.OfType<PopupMenu>()) menu.Dismiss();
            if (over.Any(p => p is PopupMenu)) return true;
            foreach (var window in over.OfType<PopupWindow>().Where(w => w.OutsideTouchable)) window.Dismiss();
            return false;
        }

        internal static void Finished(Android.App.Activity owner)
        {
            foreach (var popup in Over(owner))
            {
                Gone(popup);
                if (popup is PopupWindow window) window.IsShowing = false; else ((PopupMenu)popup).Dismiss();
            }
        }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }
        public MediaController(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The controller stays showing in this stub until Hide is called, unlike Android, where
        /// show() hides it again on its own after about three seconds of inactivity.
        /// </summary>
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
        public bool IsShowing { get; private set; }

        public interface IMediaPlayerControl : IJavaObject
        {
            int AudioSessionId { get; }
            int BufferPercentage { get; }
            int CurrentPosition { get; }
            int Duration { get; }
            bool IsPlaying { get; }
            bool CanPause();
            bool CanSeekBackward();
            bool CanSeekForward();
            void Pause();
            void SeekTo(int pos);
            void Start();
        }
    }

    // Gravity strings of layout XML ("center_vertical|right") as flags.
    internal static class Xml
    {
        internal const string Android = global::Android.Views.Xml.Android;
        internal static int IdOf(string value) => global::Android.Views.Xml.IdOf(value);

        /// <summary>
        /// Android also accepts fill_vertical, fill_horizontal, clip_vertical and clip_horizontal;
        /// this stub turns those, and any other word, into no flag at all.
        /// </summary>
        internal static GravityFlags Gravity(string value)
        {
            if (string.IsNullOrEmpty(value)) return GravityFlags.NoGravity;
            var flags = GravityFlags.NoGravity;
            foreach (var part in value.Split('|'))
                flags |= part.Trim() switch
                {
                    "left" => GravityFlags.Left, "right" => GravityFlags.Right, "top" => GravityFlags.Top, "bottom" => GravityFlags.Bottom,
                    "center" => GravityFlags.Center, "center_vertical" => GravityFlags.CenterVertical, "center_horizontal" => GravityFlags.CenterHorizontal,
                    "start" => GravityFlags.Start, "end" => GravityFlags.End, "fill" => GravityFlags.Fill, _ => GravityFlags.NoGravity,
                };
            return flags;
        }
    }
}
