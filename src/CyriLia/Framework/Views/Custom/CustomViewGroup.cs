using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.OS;

namespace CyriLia.Framework.Views.Custom
{
	public delegate void CustomViewHandler(CustomViewGroup viewGroup);

	/// <summary>
	/// Receives the zoom scale of the group as it changes.
	/// </summary>
	public delegate void CustomViewZoomHandler(CustomViewGroup viewGroup, float scale);

	public delegate void CustomViewTapHandler(CustomViewGroup viewGroup, MotionEvent e);

	/// <summary>
	/// willDecelerate tells whether motion goes on after the drag ends.
	/// </summary>
	public delegate void CustomViewHandlerEndDrag(CustomViewGroup viewGroup, bool willDecelerate);
}

namespace CyriLia.Framework.Views.Custom
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Android.Widget;
	using CyriLia.Framework.Components.Gestures;
	using CyriLia.Framework.Components.Primitive;
	using MvvmCross;

	/// <summary>
	/// Base container of the view toolkit. Children are placed absolutely by the margins and size of
	/// their layout parameters. It is the touch source of the gesture recognizers, and, when it holds
	/// a ZoomContainer, the scroll and zoom engine: the container is scaled, this view is scrolled.
	/// </summary>
	public class CustomViewGroup : ViewGroup, IIxvelioUiComponent, IIxvelioTouch, ViewTreeObserver.IOnPreDrawListener
	{
		private const int AnimationFrame = 16;
		private const int AnimationDuration = 250;

		private bool laidOut;
		private bool inLayout;
		private float scale = 1f;
		private float cornerRadius;
		private int animationToken;
		private IAndroidGestureManager gestureManager;

		public CustomViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Setup();
		}

		public CustomViewGroup(Context context) : base(context)
		{
			Setup();
		}

		public CustomViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Setup();
		}

		public CustomViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Setup();
		}

		private void Setup()
		{
			Gestures = new List<ICoreGestureRecognizer>();
			UserInteraction = true;
			MinimumScale = 1;
			MaximumScale = 1;
			ContentOffset = CorePoint.MakePoint(0, 0);
			VisibleArea = CoreRect.Make();
			Scroller = new OverScroller(Context);
			ViewTreeObserver.AddOnPreDrawListener(this);
		}

		#region IIxvelioUiComponent

		public List<ICoreGestureRecognizer> Gestures { get; private set; }

		public bool UserInteraction { get; set; }

		public event Action<View> SuperViewUpdated;

		public event Action<View> InitializeListener;

		public event Action<View> DimensionUpdated;

		public bool Initialized { get; private set; }

		public string Name { get; set; }

		public float CornerRadius
		{
			get { return cornerRadius; }
			set { cornerRadius = value; Invalidate(); }
		}

		/// <summary>
		/// Scales from the top-left corner, so scrolled offsets and positions stay in scaled pixels.
		/// </summary>
		public float Scale
		{
			get { return scale; }
			set
			{
				scale = value;
				PivotX = 0;
				PivotY = 0;
				ScaleX = value;
				ScaleY = value;
			}
		}

		#endregion

		#region IIxvelioTouch

		public Func<MotionEvent, bool> HandlerInterceptTouchEvent { get; set; }

		public Func<MotionEvent, bool> OnDispatchTouchEvent { get; set; }

		public Func<MotionEvent, bool> OnTouch { get; set; }

		protected IAndroidGestureManager GestureManager
		{
			get
			{
				if (gestureManager == null && Mvx.IoCProvider.CanResolve<IAndroidGestureManager>())
					gestureManager = Mvx.IoCProvider.Resolve<IAndroidGestureManager>();
				return gestureManager;
			}
		}

		/// <summary>
		/// Every handler of a multicast hook runs; the event counts as consumed when any of them
		/// consumed it.
		/// </summary>
		private static bool InvokeAll(Func<MotionEvent, bool> handlers, MotionEvent e)
		{
			if (handlers == null)
				return false;

			bool consumed = false;
			foreach (Func<MotionEvent, bool> handler in handlers.GetInvocationList())
				consumed |= handler(e);
			return consumed;
		}

		/// <summary>
		/// The outermost group of the toolkit opens and closes the touch sequence of the gesture
		/// manager, so the nested groups have all seen the event when the sequence ends.
		/// </summary>
		private bool IsTouchRoot
		{
			get
			{
				for (IViewParent parent = Parent; parent != null; parent = parent.Parent)
					if (parent is CustomViewGroup)
						return false;
				return true;
			}
		}

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (!UserInteraction || !Enabled || Visibility != ViewStates.Visible)
				return false;

			bool root = IsTouchRoot;
			MotionEventActions action = e.ActionMasked;

			if (root && action == MotionEventActions.Down)
				GestureManager?.StartGlobalTouch();

			bool consumed = InvokeAll(OnDispatchTouchEvent, e) || base.DispatchTouchEvent(e);

			if (root && (action == MotionEventActions.Up || action == MotionEventActions.Cancel))
				GestureManager?.EndGlobalTouch();

			return consumed;
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return InvokeAll(HandlerInterceptTouchEvent, ev) || base.OnInterceptTouchEvent(ev);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			if (Gestures.Count > 0)
				GestureManager?.RegisterOnTouch(this);

			return InvokeAll(OnTouch, e) || base.OnTouchEvent(e);
		}

		#endregion

		#region Layout

		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			base.AddView(child, index, @params);
			if (laidOut)
				LayoutChild(child);
		}

		/// <summary>
		/// Android lays views out again after a change of their parameters; here the group places
		/// itself again in its parent (or its own children) at once.
		/// </summary>
		public override void RequestLayout()
		{
			base.RequestLayout();
			if (inLayout)
				return;

			if (Parent is CustomViewGroup parent && parent.laidOut)
				parent.LayoutChild(this);
			else if (laidOut)
				Layout(Left, Top, Right, Bottom, true);
		}

		private void Layout(int l, int t, int r, int b, bool force)
		{
			if (force && l == Left && t == Top && r == Right && b == Bottom)
				OnLayout(false, l, t, r, b);
			else
				Layout(l, t, r, b);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			laidOut = true;
			inLayout = true;
			try
			{
				for (int i = 0; i < ChildCount; i++)
					LayoutChild(GetChildAt(i));
			}
			finally
			{
				inLayout = false;
			}

			UpdateScrollState(false);

			if (changed)
				DimensionUpdated?.Invoke(this);
		}

		/// <summary>
		/// Places a child at its left and top margins; a size of -1 fills this view less the
		/// margins, and -2 keeps the size the child already has.
		/// </summary>
		private void LayoutChild(View child)
		{
			if (child == null || child.Visibility == ViewStates.Gone)
				return;

			Views.Custom.LayoutParams layoutParams = Views.Custom.LayoutParams.ToIxvelioLayout(child.LayoutParameters);
			int x = layoutParams.LeftMargin;
			int y = layoutParams.TopMargin;
			int width = Size(layoutParams.Width, Width - x - layoutParams.RightMargin, child.Width);
			int height = Size(layoutParams.Height, Height - y - layoutParams.BottomMargin, child.Height);

			if (child is CustomViewGroup group)
				group.Layout(x, y, x + width, y + height, true);
			else
				child.Layout(x, y, x + width, y + height);
		}

		private static int Size(int requested, int fill, int current)
		{
			if (requested == ViewGroup.LayoutParams.MatchParent)
				return Math.Max(0, fill);
			if (requested == ViewGroup.LayoutParams.WrapContent)
				return Math.Max(0, current);
			return requested;
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// Under a parent that does not place its children, the group places itself.
			if (!laidOut && !(Parent is CustomViewGroup) && Parent is View parent && parent.Width > 0)
			{
				Views.Custom.LayoutParams layoutParams = Views.Custom.LayoutParams.ToIxvelioLayout(LayoutParameters);
				int x = layoutParams.LeftMargin;
				int y = layoutParams.TopMargin;
				int width = Size(layoutParams.Width, parent.Width - x - layoutParams.RightMargin, Width);
				int height = Size(layoutParams.Height, parent.Height - y - layoutParams.BottomMargin, Height);
				Layout(x, y, x + width, y + height);
			}

			SuperViewUpdated?.Invoke(this);

			// Initialization is reported at the first pre-draw, or at the latest on the turn after
			// attachment.
			Post(CheckInitialized);
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			SuperViewUpdated?.Invoke(this);
		}

		public override ViewStates Visibility
		{
			get { return base.Visibility; }
			set
			{
				base.Visibility = value;
				if (value != ViewStates.Gone && IsShown)
					Post(CheckInitialized);
			}
		}

		public bool OnPreDraw()
		{
			CheckInitialized();
			if (Initialized)
				ViewTreeObserver.RemoveOnPreDrawListener(this);
			return true;
		}

		/// <summary>
		/// Reported once, when the group is shown in a window and is not Gone.
		/// </summary>
		private void CheckInitialized()
		{
			if (Initialized || Visibility == ViewStates.Gone || !IsShown)
				return;

			Initialized = true;
			InitializeListener?.Invoke(this);
		}

		#endregion

		#region Scroll and zoom

		/// <summary>
		/// The content that is scaled by the zoom; this view scrolls over it.
		/// </summary>
		public CustomViewGroup ZoomContainer { get; set; }

		/// <summary>
		/// The scroll position in pixels; the same instance is kept up to date.
		/// </summary>
		public ICorePoint ContentOffset { get; private set; }

		/// <summary>
		/// The part of the content shown, in unscaled content units; the same instance is kept up
		/// to date.
		/// </summary>
		public ICoreRect VisibleArea { get; private set; }

		public bool ScrollEnabled { get; set; }

		public bool ZoomEnabled { get; set; }

		/// <summary>
		/// Locks a drag to its main direction, horizontal or vertical.
		/// </summary>
		public bool ScrollLock { get; set; }

		public bool Paging { get; set; }

		public float MinimumScale { get; set; }

		public float MaximumScale { get; set; }

		/// <summary>
		/// Whether the movement going on goes on by itself after the finger is lifted.
		/// </summary>
		public bool WillDecelerate { get; set; }

		public OverScroller Scroller { get; private set; }

		public int CurrentHorizontalPageIndex => Width <= 0 ? 0 : (int)Math.Round(ScrollX / (float)Width);

		public int CurrentVertitalPageIndex => Height <= 0 ? 0 : (int)Math.Round(ScrollY / (float)Height);

		public event CustomViewHandler DidEndDecelerating;

		public event CustomViewHandler ContentOffsetListen;

		public event CustomViewHandler VisibleAreaListen;

		public event Action<View> EndZoom;

		private float ZoomScale => ZoomContainer?.Scale ?? 1f;

		private int ContentWidth => ZoomContainer == null ? 0 : (int)(Math.Max(ZoomContainer.Width, ZoomContainer.LayoutParameters?.Width ?? 0) * ZoomScale);

		private int ContentHeight => ZoomContainer == null ? 0 : (int)(Math.Max(ZoomContainer.Height, ZoomContainer.LayoutParameters?.Height ?? 0) * ZoomScale);

		private int MaxScrollX => Math.Max(0, ContentWidth - Width);

		private int MaxScrollY => Math.Max(0, ContentHeight - Height);

		/// <summary>
		/// Tells whether a drag by span (in pixels, the finger's movement) can move the content,
		/// and, with apply, moves it. A drag with no movement yet can move it when the content is
		/// larger than this view in either direction.
		/// </summary>
		public bool VerifySpan(ICorePoint span, bool apply)
		{
			if (span == null || !ScrollEnabled)
				return false;

			if (span.X == 0 && span.Y == 0)
				return MaxScrollX > 0 || MaxScrollY > 0;

			int dx = -span.X;
			int dy = -span.Y;

			if (ScrollLock)
			{
				if (Math.Abs(dx) >= Math.Abs(dy))
					dy = 0;
				else
					dx = 0;
			}

			int x = Clamp(ScrollX + dx, MaxScrollX);
			int y = Clamp(ScrollY + dy, MaxScrollY);

			bool canMove = x != ScrollX || y != ScrollY;

			if (apply && canMove)
				ScrollToPosition(x, y);

			return canMove;
		}

		private static int Clamp(int value, int max)
		{
			return Math.Max(0, Math.Min(max, value));
		}

		/// <summary>
		/// Scrolls to (x, y) in pixels, kept within the content. Animated, the movement runs on the
		/// main looper and raises DidEndDecelerating at its end when WillDecelerate is set.
		/// </summary>
		public void SmoothScroll(int x, int y, bool animated)
		{
			x = Clamp(x, MaxScrollX);
			y = Clamp(y, MaxScrollY);

			if (!Scroller.IsFinished)
				Scroller.AbortAnimation();

			if (!animated)
			{
				ScrollToPosition(x, y);
				return;
			}

			Scroller.StartScroll(ScrollX, ScrollY, x - ScrollX, y - ScrollY, AnimationDuration);
			Invalidate();
		}

		/// <summary>
		/// Zooms the content to scale (within the minimum and maximum) keeping the content point
		/// (x, y), in unscaled units, where it is on screen; EndZoom is raised when it is done.
		/// </summary>
		public void FocusInPoint(float scale, int x, int y, bool animated = false)
		{
			CustomViewGroup container = ZoomContainer;
			if (container == null || !ZoomEnabled)
				return;

			float oldScale = container.Scale;
			float newScale = Math.Max(MinimumScale, Math.Min(MaximumScale, scale));

			// The point stays where it is on screen.
			float screenX = x * oldScale - ScrollX;
			float screenY = y * oldScale - ScrollY;

			int token = ++animationToken;

			if (!animated)
			{
				ApplyZoom(newScale, x * newScale - screenX, y * newScale - screenY);
				container.EndZoom?.Invoke(container);
				return;
			}

			int frames = Math.Max(1, AnimationDuration / AnimationFrame);
			int frame = 0;

			void Step()
			{
				if (token != animationToken || ZoomContainer != container)
					return;

				frame++;
				float t = frame / (float)frames;
				float current = oldScale + (newScale - oldScale) * t;
				ApplyZoom(current, x * current - screenX, y * current - screenY);

				if (frame < frames)
					PostDelayed(Step, AnimationFrame);
				else
					container.EndZoom?.Invoke(container);
			}

			Post(Step);
		}

		private void ApplyZoom(float scale, float scrollX, float scrollY)
		{
			ZoomContainer.Scale = scale;
			ScrollToPosition(Clamp((int)Math.Round(scrollX), MaxScrollX), Clamp((int)Math.Round(scrollY), MaxScrollY));
		}

		private void ScrollToPosition(int x, int y)
		{
			ScrollX = x;
			ScrollY = y;
			UpdateScrollState(true);
		}

		/// <summary>
		/// Brings the offset and the visible area up to date and tells the listeners.
		/// </summary>
		private void UpdateScrollState(bool scrolled)
		{
			float zoom = ZoomScale;

			ContentOffset.X = ScrollX;
			ContentOffset.Y = ScrollY;

			VisibleArea.X = (int)(ScrollX / zoom);
			VisibleArea.Y = (int)(ScrollY / zoom);
			VisibleArea.Width = (int)(Width / zoom);
			VisibleArea.Height = (int)(Height / zoom);

			if (scrolled)
				ContentOffsetListen?.Invoke(this);

			VisibleAreaListen?.Invoke(this);
		}

		/// <summary>
		/// A scroll or fling started on the Scroller runs from here, one frame at a time on the main
		/// looper, as Android runs it from computeScroll.
		/// </summary>
		public override void Invalidate()
		{
			base.Invalidate();

			if (Scroller == null || Scroller.IsFinished)
				return;

			int token = ++animationToken;
			Post(() => ScrollFrame(token));
		}

		private void ScrollFrame(int token)
		{
			if (token != animationToken)
				return;

			if (Scroller.ComputeScrollOffset())
			{
				ScrollToPosition(Clamp(Scroller.CurrX, MaxScrollX), Clamp(Scroller.CurrY, MaxScrollY));
				if (!Scroller.IsFinished)
				{
					PostDelayed(() => ScrollFrame(token), AnimationFrame);
					return;
				}
			}

			if (WillDecelerate)
			{
				WillDecelerate = false;
				DidEndDecelerating?.Invoke(this);
			}
		}

		#endregion
	}
}
