/*
 * Wraps an Android View behind the cross-platform view interface, mapping frame, scale, alpha,
 * visibility, hierarchy, gestures, snapshots and animations onto the native view. Construction
 * runs CreateInstances, then CreateView (skipped when a native view is passed in), SetupViews,
 * SetupMasterView and SetupDelegates. The last step wires native callbacks that complete
 * PrepareView once the native view, and a distinct container if there is one, report they are
 * initialized. Plain views complete it on a layout change instead. Frames are stored as margin
 * layout parameters plus translation, and children are tracked both in SubViews and as native
 * children of the container view group.
 */
using Android.Animation;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
#pragma warning disable CS1591
namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class IxvelioAndroidView : ICoreView, IDisposable
    {
        /// <summary>
        /// Backing value for CornerRadius, kept even when the native view is not a CustomViewGroup
        /// so the getter still returns the last value set.
        /// </summary>
        private float cornerRadius;
        /// <summary>
        /// Completed at most once with true when the view is ready; every completer checks
        /// IsCompleted first because a second SetResult would throw.
        /// </summary>
        internal TaskCompletionSource<bool> PrepareTask;
        public event NewSizeHandler ListenSizeUpdate;
        public event ViewHandler ViewAdded;
        public event ViewHandler ViewRemoved;
        public event ViewHandler ChangeSuperview;
        public event ViewHandler RemovedFromSuperView;
        public string Name { get { return NativeViewComponent?.ContentDescription; } set { if (NativeViewComponent != null) NativeViewComponent.ContentDescription = value; } }
        public virtual ICoreRect Rect { get {
                // Reads the frame back from native state: position is the layout margin plus the
                // current translation, truncated to int, so LeftMargin 10 and TranslationX 5.7
                // give X 15. While the view is unmeasured (size 0), width and height fall back to
                // positive layout sizes; negative ones such as MatchParent are not used. With no
                // native view or no layout parameters, the rect from CoreRect.Make is returned
                // unchanged.
                ICoreRect rect = CoreRect.Make();
                if (NativeViewComponent == null)
                    return rect;
                ViewGroup.LayoutParams layoutParameters = NativeViewComponent.LayoutParameters;
                if (layoutParameters == null) return rect;
                Views.Custom.LayoutParams layoutParams = Views.Custom.LayoutParams.ToIxvelioLayout(layoutParameters);
                rect.X = (int)(layoutParams.LeftMargin + NativeViewComponent.TranslationX);
                rect.Y = (int)(layoutParams.TopMargin + NativeViewComponent.TranslationY);
                rect.Width = NativeViewComponent.Width;
                rect.Height = NativeViewComponent.Height;
                if (rect.Width == 0 && layoutParameters.Width > 0)
                   rect.Width = layoutParameters.Width;
                if (rect.Height == 0 && layoutParameters.Height > 0)
                    rect.Height = layoutParameters.Height;
                return rect;
            } set {
                // Caps the longer side at 4096 and scales the other side to keep the aspect ratio:
                // 8192x2048 gives scale 0.5 and becomes 4096x1024. A side is capped only when it
                // is strictly the longer one.
                ICoreRect rect = CoreRect.Copy(value);
                if (rect.Width > 4096 && rect.Width > rect.Height)
                {
                    float scale = 4096f / rect.Width;
                    rect.Width = 4096;
                    rect.Height = (int)(rect.Height * scale);
                }
                if (rect.Height > 4096 && rect.Height > rect.Width)
                {
                    float scale = 4096f / rect.Height;
                    rect.Height = 4096;
                    rect.Width = (int)(rect.Width * scale);
                }
                View nativeView = NativeViewComponent;
                if (nativeView == null) return;
                // Pending animations are cleared and translation reset to zero because the getter
                // adds translation to the margins; an animated offset left in place would shift
                // the view on top of the new margins.
                nativeView.ClearAnimation();
                ViewGroup.MarginLayoutParams layoutParams = Views.Custom.LayoutParams.FromCoreRect(rect);
                nativeView.TranslationX = 0;
                nativeView.TranslationY = 0;
                nativeView.LayoutParameters = layoutParams;
                if (nativeView.Visibility == ViewStates.Visible)
                    nativeView.RequestLayout();
            }
        }

        public ICorePoint Center
        {
            get { ICoreRect rect = Rect; return CorePoint.MakePoint(rect.X + rect.Width / 2, rect.Y + rect.Height / 2); }
            // The getter uses the unscaled size, while the setter subtracts half the scaled size.
            // With pivots at 0,0 from SetupMasterView, this puts the drawn middle on the given
            // point. For example, center (100,100), width 50 and scale 2 give X = 100 - 50 = 50.
            set { ICorePoint center = CorePoint.Copy(value); ICoreRect rect = Rect; rect.X = center.X - (int)(rect.Width / 2f * Scale); rect.Y = center.Y - (int)(rect.Height / 2f * Scale); Rect = rect; }
        }

        /// <summary>
        /// The parent is held weakly, so a child does not keep its parent alive; Parent returns
        /// null once the parent is collected or if it was never set.
        /// </summary>
        private WeakReference<ICoreView> ParentWeakReference { get; set; }

        public ICoreView Parent { get { ICoreView view = null; ParentWeakReference?.TryGetTarget(out view); return view; } set {
                if (ParentWeakReference == null)
                    ParentWeakReference = new WeakReference<ICoreView>(null);
                ParentWeakReference?.SetTarget(value);
            } }

        public int X { get { return Rect.X; } set { ICoreRect rect = Rect; rect.X = value; Rect = rect; } }

        public int Y { get { return Rect.Y; } set { ICoreRect rect = Rect; rect.Y = value; Rect = rect; } }

        public double AnchorX { get {return  NativeViewComponent.PivotX; } set { NativeViewComponent.PivotX = (float)value * 100f; } }

        public double AnchorY { get { return NativeViewComponent.PivotY; } set { NativeViewComponent.PivotY = (float)value * 100f; } }

        public bool ClipsToBounds { get; set; }

        public float Scale { get {
                if (NativeViewWithComponent != null)
                    return NativeViewWithComponent.Scale;

                return 1;
            } set {
                // NaN and infinite values are ignored, keeping the current scale. Plain views get
                // ScaleX and ScaleY set to the same value, while components receive it through
                // their own Scale property.
                if (float.IsNaN(value) || float.IsInfinity(value)) return;
                IIxvelioUiComponent component = NativeViewWithComponent;
                if (component == null)
                {
                    NativeViewComponent.ScaleY = value;
                    NativeViewComponent.ScaleX = value;
                    return;
                }
                component.Scale = value;
            } }
        
        public float Alpha { get {
                if (NativeViewComponent != null)
                    return NativeViewComponent.Alpha;

                return 1;
            } set {
                if (NativeViewComponent == null) return;

                NativeViewComponent.Alpha = value;
            } }

        public float CornerRadius {
            get { return cornerRadius; } set {
                cornerRadius = value;
                // Only a CustomViewGroup renders the radius; for other native views the value is
                // just stored.
                if (NativeViewComponent is Views.Custom.CustomViewGroup) ((Views.Custom.CustomViewGroup)NativeViewComponent).CornerRadius = cornerRadius;
            } }

        public bool IsHidden { get {
                View nativeView = this.NativeView<View>();
                // A missing native view counts as hidden, and both Invisible and Gone count as
                // hidden.
                if (nativeView == null) return true;
                return nativeView.Visibility != ViewStates.Visible;
            } }
        
        /// <summary>
        /// The getter reads only the main view, but the setter pushes the flag to both the main
        /// view and the container when each is a component.
        /// </summary>
        public bool UserInteraction { get { return NativeViewWithComponent?.UserInteraction ?? false; } set {
                if (NativeViewWithComponent != null)
                    NativeViewWithComponent.UserInteraction = value;

                if (NativeSubViewWithComponent != null)
                    NativeSubViewWithComponent.UserInteraction = value;
            } }
        /// <summary>
        /// Logical children added through AddSubView and AddSubViewAbove, kept alongside the native
        /// child list; RemoveAllSubViews and DisposeSubViews work from it.
        /// </summary>
        public HashSet<ICoreView> SubViews { get; private set; }

        public Task<bool> PrepareView { get; private set; }

        public HashSet<ICoreGestureRecognizer> Gestures { get { return new HashSet<ICoreGestureRecognizer>(NativeViewWithComponent?.Gestures); } }
        

        public void AccessibilityInfo(string description, string content)
        {
        }

        public void AddAccessibilityArea(string description, string content, ICoreRect rect)
        {
        }

        /// <summary>
        /// Last rect reported through ListenSizeUpdate, used to drop dimension callbacks that do
        /// not change the frame.
        /// </summary>
        private ICoreRect lastRect;

        /// <summary>
        /// The native view returned by NativeView&lt;T&gt;; when CreateView builds the default
        /// container, this is the same object as NativeContainerViewComponent.
        /// </summary>
        protected View NativeViewComponent { get; set; }
        
        /// <summary>
        /// The view group that receives native children. It stays null after the View constructor
        /// unless SetupViews or a subclass sets it, in which case AddSubView and AddSubViewAbove do
        /// nothing.
        /// </summary>
        protected ViewGroup NativeContainerViewComponent { get; set; }

        /// <summary>
        /// Typed views of the same two native objects, each null when the object does not implement
        /// that type.
        /// </summary>
        private Views.Custom.CustomViewGroup NativeViewWithCustomViews => NativeViewComponent as Views.Custom.CustomViewGroup;
        private Views.Custom.CustomViewGroup NativeContainerWithCustomViews => NativeContainerViewComponent as Views.Custom.CustomViewGroup;
        
        private IIxvelioUiComponent NativeViewWithComponent => NativeViewComponent as IIxvelioUiComponent;
        private IIxvelioUiComponent NativeSubViewWithComponent => NativeContainerViewComponent as IIxvelioUiComponent;


        /// <summary>
        /// Renders the view into a new ARGB_8888 bitmap of its current size. The background
        /// drawable is painted first, or white when there is none, then the view draws itself on
        /// top. Bitmap.CreateBitmap throws for a zero width or height, so a view that has not been
        /// laid out fails here.
        /// </summary>
        public ICoreBitmap ViewToImage()
        {
            View view = this.NativeView<View>();

            Bitmap bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            Android.Graphics.Drawables.Drawable drawable = view.Background;
            if (drawable != null)
                drawable.Draw(canvas);
            else
                canvas.DrawColor(Color.White);
            
            view.Draw(canvas);

            canvas.Dispose();

            IxvelioAndroidBitmap bmp = new IxvelioAndroidBitmap();
            bmp.NativeLoad<Bitmap>(bitmap); 
            return bmp;
        }

        /// <summary>
        /// Encodes the snapshot as PNG into a memory stream rewound to position 0, so callers read
        /// from the start. Any failure, including a zero-size view, is sent as an error system
        /// message and yields null. The native bitmap is disposed in the finally block whenever one
        /// was obtained.
        /// </summary>
        public Stream ViewToImageData()
        {
            Bitmap bitmap = null;
            try
            {
                bitmap = ViewToImage().NativeBitmap<Bitmap>(false);
                MemoryStream stream = new MemoryStream();
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return stream;
            }
            catch (Exception e)
            {
                Notification.IxvelioSystemMessage.Create(Notification.SystemMessageType.Error, e).Send();
                return null;
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }

        public async Task<Stream> ViewToImageDataAsync()
        {
            // Runs ViewToImageData on the UI thread, so the view is drawn where it is laid out.
            if (Looper.MyLooper() == Looper.MainLooper)
                return ViewToImageData();
            // Off the UI thread, the work is posted to a main-looper handler, and its result or
            // exception is passed back through a TaskCompletionSource, so the awaiting caller sees
            // the same outcome as a direct call.
            TaskCompletionSource<Stream> completion = new TaskCompletionSource<Stream>();
            new Handler(Looper.MainLooper).Post(() => { try { completion.SetResult(ViewToImageData()); } catch (Exception ex) { completion.SetException(ex); } });
            return await completion.Task;
        }

        /// <summary>
        /// Order matters: CreateInstances must run first because SetupDelegates reads PrepareTask,
        /// and CreateView must run before SetupMasterView, which dereferences NativeViewComponent.
        /// </summary>
        public IxvelioAndroidView()
        {
            CreateInstances();
            CreateView();
            SetupViews();
            SetupMasterView();
            SetupDelegates();
        }

        /// <summary>
        /// Wraps an existing native view; CreateView is skipped, so no default container group is
        /// created.
        /// </summary>
        public IxvelioAndroidView(View nativeView)
        {
            NativeViewComponent = nativeView;
            CreateInstances();
            SetupViews();
            SetupMasterView();
            SetupDelegates();
        }

        /// <summary>
        /// Tears down in order: callbacks are unhooked, the view leaves its parent, gestures are
        /// disposed, the subclass hook runs, and children are removed and disposed before the
        /// native objects. When the view and the container are the same object, it is disposed only
        /// once.
        /// </summary>
        public void Dispose()
        {
            RemoveDelegates();
            RemoveFromSuperView();
            RemoveAllGestures();
            Dispose(true);
            DisposeSubViews();
            bool disposeContainerOnly = NativeViewComponent == NativeContainerViewComponent;
            NativeContainerViewComponent?.Dispose();
            NativeContainerViewComponent = null;

            if (disposeContainerOnly) return;
            NativeViewComponent?.Dispose();
            NativeViewComponent = null;
        }

        /// <summary>
        /// Subclass hook, called from Dispose after detaching and before child and native views are
        /// disposed.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
        }

        private void CreateInstances()
        {
            SubViews = new HashSet<ICoreView>();
            PrepareTask = new TaskCompletionSource<bool>();
            PrepareView = PrepareTask.Task;
        }

        private void CreateView()
        {
            // Subclass hook; if it assigns NativeViewComponent, the default CustomViewGroup is not
            // created.
            InitView();

            if (NativeViewComponent != null) return;

            // The default group fills its parent in both directions and serves as both the main
            // view and the child container.
            ViewGroup.LayoutParams lp = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            
            NativeContainerViewComponent = new Views.Custom.CustomViewGroup(Android.App.Application.Context) { LayoutParameters = lp };
            NativeViewComponent = NativeContainerViewComponent;
            NativeViewComponent.DrawingCacheEnabled = true;
        }
        
        protected virtual void InitView()
        { }

        public virtual void SetupViews()
        { }

        private void SetupMasterView()
        {
            // Pivot at the top-left, so scaling grows the view right and down from its X/Y; the
            // Center setter relies on this.
            NativeViewComponent.PivotX = 0;
            NativeViewComponent.PivotY = 0;
            NativeViewComponent.SetMinimumHeight(1);
            NativeViewComponent.SetMinimumWidth(1);
            // With this set, Android discards touches while another window covers the view.
            NativeViewComponent.FilterTouchesWhenObscured = true;
            if (NativeContainerViewComponent != null)
                NativeContainerViewComponent.FilterTouchesWhenObscured = true;
        }

        /// <summary>
        /// Chooses how readiness is detected. Component views complete PrepareView from their
        /// InitializeListener callback, while plain views complete it on a layout change. A
        /// distinct container component also reports initialization, so readiness waits for both.
        /// ReplaceNativeView runs this again for the new view.
        /// </summary>
        private async void SetupDelegates()
        {
            InitDelegates();

            if (NativeViewWithComponent != null)
            {
                NativeViewWithComponent.InitializeListener += NativeViewWithComponentOnInitializeListener;
                NativeViewWithComponent.SuperViewUpdated += NativeViewWithComponentOnSuperViewUpdated;
                NativeViewWithComponent.DimensionUpdated += NativeViewWithComponentOnDimensionUpdated;
            }
            else if (NativeViewComponent != null && !PrepareTask.Task.IsCompleted)
            {
                NativeViewComponent.LayoutChange += (s, e) => {
                    // Layout changes keep firing after the first, so this guard prevents a second
                    // SetResult, which would throw.
                    if (PrepareTask.Task.IsCompleted) return;

                    PrepareTask.SetResult(true);
                };

                NativeViewComponent.Invalidate();
            }

            // Skipped when the container is the main view itself, so the same handler is not
            // attached twice.
            if (NativeSubViewWithComponent != null && NativeSubViewWithComponent != NativeViewComponent)
            {
                NativeSubViewWithComponent.InitializeListener += NativeViewWithComponentOnInitializeListener;
            }
        }

        protected virtual void InitDelegates()
        {
        }

        private void RemoveListeners()
        {
            ListenSizeUpdate = null;
            ViewAdded = null;
            ViewRemoved = null;
            ChangeSuperview = null;
            RemovedFromSuperView = null;
        }

        /// <summary>
        /// Mirrors SetupDelegates, unsubscribing the same named handlers after the subclass hook.
        /// </summary>
        private void RemoveDelegates()
        {
            CloseDelegates();
            if (NativeViewWithComponent != null)
            {
                NativeViewWithComponent.InitializeListener -= NativeViewWithComponentOnInitializeListener;
                NativeViewWithComponent.SuperViewUpdated -= NativeViewWithComponentOnSuperViewUpdated;
                NativeViewWithComponent.DimensionUpdated -= NativeViewWithComponentOnDimensionUpdated;
            }


            if (NativeSubViewWithComponent != null && NativeSubViewWithComponent != NativeViewComponent)
            {
                NativeSubViewWithComponent.InitializeListener -= NativeViewWithComponentOnInitializeListener;
            }
        }

        protected virtual void CloseDelegates()
        {
        }

        /// <summary>
        /// Raises ListenSizeUpdate only when the frame differs from the last one reported; the
        /// first callback always raises it because lastRect starts null.
        /// </summary>
        private void NativeViewWithComponentOnDimensionUpdated(View view)
        {
            ICoreRect rect = Rect;
            if (lastRect != null && rect.Equals(lastRect)) return;
            lastRect = rect;
            ListenSizeUpdate?.Invoke();
        }

        private void NativeViewWithComponentOnSuperViewUpdated(View view)
        {
            ChangeSuperview?.Invoke(this);
        }

        private void NativeViewWithComponentOnInitializeListener(View view)
        {
            // Ready only when the main component reports Initialized and, if the container is a
            // different component, the container has initialized too; whichever callback comes
            // last completes the task.
            if (PrepareTask.Task.IsCompleted || !NativeViewWithComponent.Initialized)
                return;

            if (NativeSubViewWithComponent != null && NativeSubViewWithComponent != NativeViewWithComponent && !NativeSubViewWithComponent.Initialized)
            {
                return;
            }

            PrepareTask.SetResult(true);
        }

        /// <summary>
        /// Accepts "0x", "#" or bare hex: "0xFF0000" and "FF0000" both become "#FF0000" before
        /// parsing. A string that Color.ParseColor rejects falls back to black, while null or empty
        /// input leaves the background unchanged.
        /// </summary>
        public virtual void SetBackgroundColor(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {

                return;
            }
            if (hex.StartsWith("0x", StringComparison.InvariantCulture))
                hex = "#" + hex.Substring(2);
            else if (hex[0] != '#')
                hex = "#" + hex;
            Color color;
            try
            {
                color = Color.ParseColor(hex);
            }
            catch (Exception)
            {
                color = Color.ParseColor("#000000");
            }

            NativeViewComponent?.SetBackgroundColor(color);
        }

        /// <summary>
        /// Same size as Rect with the origin at 0,0, i.e. the frame in the view's own coordinates.
        /// </summary>
        public ICoreRect Bounds()
        {
            ICoreRect rect = Rect;
            rect.X = 0;
            rect.Y = 0;

            return rect;
        }

        public ICoreRect FullRect()
        {
            return new CoreRect(0, 0, -1, -1);
        }

        public ICoreRect FullWidth()
        {
            return new CoreRect(0, 0, -1, 0);
        }

        public ICoreRect FullHeight()
        {
            return new CoreRect(0, 0, 0, -1);
        }

        /// <summary>
        /// Converts a rect from this view's coordinates to toView's, or to window coordinates when
        /// toView is null. Position and size are first multiplied by the accumulated scale of this
        /// view and its ancestors, then offset by window location. With a target, the difference of
        /// window locations is added and the result is divided by the target's accumulated scale.
        /// Example: rect (10,10), source scale 2 at window (100,50), target at (40,20) with scale 1
        /// gives (20+60, 20+30) = (80,50); with no target it gives (120,70).
        /// </summary>
        public ICoreRect ConvertRect(ICoreRect rect, ICoreView toView)
        {
            View nativeView = NativeContainerViewComponent ?? NativeViewComponent;
            if (nativeView == null) return null;
            int[] windowLocationSource = new int[2];
            ICoreRect convertedRect = CoreRect.Copy(rect);
            float currentScale = CalculateScale(1, nativeView);
            nativeView.GetLocationInWindow(windowLocationSource);
            convertedRect.X = (int)(convertedRect.X * currentScale);
            convertedRect.Y = (int)(convertedRect.Y * currentScale);
            convertedRect.Width = (int)(convertedRect.Width * currentScale);
            convertedRect.Height = (int)(convertedRect.Height * currentScale);
            if (toView != null)
            {
                int[] windowLocationDest = new int[2];
                toView.NativeView<View>().GetLocationInWindow(windowLocationDest);
                currentScale = CalculateScale(1, toView.NativeView<View>());
                convertedRect.X += windowLocationSource[0] - windowLocationDest[0];
                convertedRect.Y += windowLocationSource[1] - windowLocationDest[1];
                convertedRect.X = (int)(convertedRect.X / currentScale);
                convertedRect.Y = (int)(convertedRect.Y  / currentScale);
                convertedRect.Width = (int)(convertedRect.Width / currentScale);
                convertedRect.Height = (int)(convertedRect.Height / currentScale);
            }
            else
            {
                convertedRect.X += windowLocationSource[0];
                convertedRect.Y += windowLocationSource[1];
            }
            return convertedRect;
        }

        /// <summary>
        /// Walks up the native parent chain, accumulating scale. On API 11 and above, each view's
        /// transform matrix maps the running value through MapRadius; below that, only component
        /// views contribute their Scale. An exception at any level resets the result to 1,
        /// discarding what was accumulated.
        /// </summary>
        private float CalculateScale(float scale, View view)
        {
            try
            {
                if (view != null)
                {
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                        scale = view.Matrix.MapRadius(scale);
                    else if (view is IIxvelioUiComponent) {
                        IIxvelioUiComponent ixvelioView = (IIxvelioUiComponent)view;
                        scale *= ixvelioView.Scale;
                    }
                    View viewParent = view.Parent as View;
                    if (viewParent != null)
                        scale = CalculateScale(scale, viewParent);
                }
            }
            catch (Exception)
            {
                scale = 1;
            }
            return scale;
        }

        public ICorePoint ConvertPoint(ICorePoint point, ICoreView toView)
        {
            // The point becomes the origin of a rect so the same conversion applies; only the
            // converted X and Y are returned.
            ICoreRect rect = ConvertRect(CoreRect.Make(point.X, point.Y), toView);
            return CorePoint.MakePoint(rect.X, rect.Y);
        }

        public void Hidden(bool hidden)
        {
            View nativeView = NativeViewComponent;
            if (nativeView == null) return;
            // Invisible rather than Gone, so a hidden view keeps its space in the layout.
            nativeView.Visibility = hidden ? ViewStates.Invisible : ViewStates.Visible;
        }

        public void BringToFront()
        {
            View view = NativeViewComponent;
            // Moves the view to the top of its native parent's children; does nothing without a
            // view or parent.
            view?.Parent?.BringChildToFront(view);
        }

        /// <summary>
        /// Silently ignores nulls, a missing container, views already tracked and views already
        /// natively in the container. The child leaves its previous parent first, because an
        /// Android view cannot be added while another parent holds it. SubViews is updated only
        /// after AddView succeeds; on failure, the child's Parent is cleared.
        /// </summary>
        public virtual void AddSubView(ICoreView view)
        {
            if (NativeContainerViewComponent == null || view == null) return;

            if (SubViews.Contains(view))
                return;

            View nativeView = view.NativeView<View>();

            if (nativeView.Parent == NativeContainerViewComponent)
                return;

            view.Parent?.RemoveSubView(view);
            
            try
            {
                NativeContainerViewComponent.AddView(nativeView);
                SubViews.Add(view);
                view.Parent = this;
            }
            catch (Exception)
            {
                view.Parent = null;
            }
        }

        /// <summary>
        /// Inserts the child directly above viewReference in drawing order, at the reference's
        /// index plus one. A reference that is not a child appends at the end, and a null reference
        /// falls back to AddSubView. Here the child is recorded in SubViews before the native
        /// insert.
        /// </summary>
        public virtual void AddSubViewAbove(ICoreView view, ICoreView viewReference)
        {
            View nativeView = view?.NativeView<View>();
            View referenceView = viewReference?.NativeView<View>();

            if (NativeContainerViewComponent == null || nativeView == null) return;

            if (referenceView == null)
            {
                AddSubView(view);
                return;
            }

            if (!SubViews.Contains(view))
                SubViews.Add(view);

            view.Parent?.RemoveSubView(view);

            try
            {
                int refIndex = NativeContainerViewComponent.IndexOfChild(referenceView);

                if (refIndex >= 0)
                    NativeContainerViewComponent.AddView(nativeView, refIndex + 1);
                else
                    NativeContainerViewComponent.AddView(nativeView);

                view.Parent = this;
            }
            catch (Exception)
            {
                view.Parent = null;
            }
        }

        /// <summary>
        /// The logical record is removed even when there is no container, but the native child is
        /// removed only if this container is its actual parent. A native view that is already
        /// disposed is ignored.
        /// </summary>
        public void RemoveSubView(ICoreView view)
        {
            if (SubViews?.Contains(view) ?? false)
                SubViews.Remove(view);

            if (NativeContainerViewComponent == null || view == null) return;
            view.Parent = null;
            View nativeView = view.NativeView<View>();
            
            try
            {
                IViewParent parent = nativeView?.Parent;
                if (parent != null && parent == NativeContainerViewComponent)
                    NativeContainerViewComponent.RemoveView(nativeView);
            }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Iterates a copy because RemoveSubView changes SubViews, which would break enumeration of
        /// the live set.
        /// </summary>
        public void RemoveAllSubViews()
        {
            new HashSet<ICoreView>(SubViews).ForEach(RemoveSubView);
        }

        /// <summary>
        /// Detaches through the logical parent first, then removes the native view from any
        /// ViewGroup that still holds it, which covers views added natively. Errors during native
        /// removal are swallowed.
        /// </summary>
        public virtual void RemoveFromSuperView()
        {
            if (Parent != null)
            {
                Parent.RemoveSubView(this);
            }

            try
            {
                if (NativeViewComponent?.Parent == null) return;
                (NativeViewComponent.Parent as ViewGroup)?.RemoveView(NativeViewComponent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each child is removed before it is disposed, and disposing an IxvelioAndroidView child
        /// tears down its own children the same way.
        /// </summary>
        public void DisposeSubViews()
        {
            foreach (ICoreView view in new HashSet<ICoreView>(SubViews))
            {
                RemoveSubView(view);
                view?.Dispose();
            }
        }

        /// <summary>
        /// Casts through object, so a type the native view is not throws InvalidCastException, and
        /// a null native view gives null for reference types.
        /// </summary>
        public T NativeView<T>()
        {
            return (T)(object)NativeViewComponent;
        }

        /// <summary>
        /// Disposes the current native view before the swap and reruns SetupDelegates for the new
        /// one. A non-View argument leaves NativeViewComponent null; the method returns true in
        /// every case.
        /// </summary>
        public bool ReplaceNativeView<T>(T nativeView)
        {
            NativeViewComponent?.Dispose();
            NativeViewComponent = nativeView as View;
            SetupDelegates();
            return true;
        }

        public ICoreRect SuperRect()
        {
            return Rect;
        }
        
        /// <summary>
        /// Each recognizer is disposed and unlinked from this view before the component's list is
        /// cleared; plain native views hold no gestures, so nothing happens for them.
        /// </summary>
        public void RemoveAllGestures()
        {
            IIxvelioUiComponent viewComponent = NativeViewWithComponent;
            if (viewComponent?.Gestures == null) return;
            foreach (ICoreGestureRecognizer gestureRecognizer in viewComponent.Gestures)
            {
                gestureRecognizer.Dispose();
                gestureRecognizer.View = null;
            }
            viewComponent.Gestures.Clear();
        }

        public void AddGesture(ICoreGestureRecognizer gesture)
        {
            IIxvelioUiComponent viewComponent = NativeViewWithComponent;
            if (viewComponent == null || gesture == null) return;
            // The recognizer is linked to this view even when already registered, but it is not
            // added to the list twice.
            gesture.View = this;
            if (!viewComponent.Gestures.Contains(gesture))
                viewComponent.Gestures.Add(gesture);
        }

        public void RemoveGesture(ICoreGestureRecognizer gesture)
        {
            IIxvelioUiComponent viewComponent = NativeViewWithComponent;
            if (viewComponent == null || gesture == null || !viewComponent.Gestures.Contains(gesture)) return;

            gesture.View = null;
            viewComponent.Gestures.Remove(gesture);
        }

        public void ApplyAnimation(ICoreViewAnimation animation, float duration, float delay, Action start = null, Action end = null)
        {
            ApplyAnimations(new List<ICoreViewAnimation>() { animation }, duration, delay, CoreTransition.Linear, start, end);
        }

        public void ApplyAnimation(ICoreViewAnimation animation, float duration, float delay, CoreTransition transition, Action start = null, Action end = null)
        {
            ApplyAnimations(new List<ICoreViewAnimation>() { animation }, duration, delay, transition, start, end);
        }

        public void ApplyAnimations(List<ICoreViewAnimation> animations, float duration, float delay, Action start = null, Action end = null)
        {
            ApplyAnimations(animations, duration, delay, CoreTransition.Linear, start, end);
        }

        /// <summary>
        /// Builds one ViewPropertyAnimator run from the list. Alpha and X/Y go to the animator
        /// directly, while width and height go to the update listener with the current Rect size as
        /// the start value. Unknown types are ignored. Seconds are converted to milliseconds, so a
        /// duration of 0.25 becomes 250.
        /// </summary>
        public void ApplyAnimations(List<ICoreViewAnimation> animations, float duration, float delay, CoreTransition transition, Action start = null, Action end = null)
        {
            View view = NativeViewComponent;
            if (view == null || animations == null) return;
            ViewPropertyAnimator animate = view.Animate();

            Components.AndroidUpdateListener updateListener = new Components.AndroidUpdateListener();

            IInterpolator timeInterpolator = null;
            ICoreRect rect = Rect;
            foreach (ICoreViewAnimation animation in animations)
            {
                switch (animation.Type)
                {
                    case CoreViewAnimationType.Alpha:
                        animate.Alpha(animation.FloatValue).WithLayer();
                        break;
                    case CoreViewAnimationType.AxisX:
                        // When a view Animation has already started, the value is applied relative
                        // to the current position through XBy; otherwise it is an absolute X.
                        if (view.Animation != null && view.Animation.HasStarted)
                            animate.XBy(animation.FloatValue).WithLayer();
                        else
                            animate.X(animation.FloatValue).WithLayer();
                        break;
                    case CoreViewAnimationType.AxisY:
                        if (view.Animation != null && view.Animation.HasStarted)
                            animate.YBy(animation.FloatValue).WithLayer();
                        else
                            animate.Y(animation.FloatValue).WithLayer();
                        break;
                    case CoreViewAnimationType.Width:
                        updateListener.InitW = rect.Width;
                        updateListener.EndW = (int)animation.FloatValue;
                        break;
                    case CoreViewAnimationType.Height:
                        updateListener.InitH = rect.Height;
                        updateListener.EndH = (int)animation.FloatValue;
                        break;
                    default: break;
                }
            }

            // The overloads without a transition pass Linear, and any unlisted transition also
            // falls back to linear.
            switch (transition)
            {
                case CoreTransition.EaseIn:
                    timeInterpolator = new AccelerateInterpolator();
                    break;
                case CoreTransition.EaseInOut:
                    timeInterpolator = new AccelerateDecelerateInterpolator();
                    break;
                case CoreTransition.EaseOut:
                    timeInterpolator = new DecelerateInterpolator();
                    break;

                default:
                    timeInterpolator = new LinearInterpolator();
                    break;
            }

            animate.SetInterpolator(timeInterpolator);
            // The listener gets the same interpolator, so size changes follow the same curve as
            // the animator's properties.
            updateListener.Interpolator = timeInterpolator;
            updateListener.Target = view;

            // The callbacks are wrapped as Java runnables, which the animator runs when it starts
            // and when it finishes.
            if (start != null)
                animate.WithStartAction(new Java.Lang.Runnable(start));
            if (end != null)
                animate.WithEndAction(new Java.Lang.Runnable(end));

            animate.SetDuration((long)(duration * 1000));
            animate.SetStartDelay((long)(delay * 1000));
            animate.SetUpdateListener(updateListener);

            animate.Start();
        }
    }
}
