namespace CyriLia.Framework.Components.Primitive
{
    using System;
    using System.Collections.Concurrent;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Views;
    using MvvmCross;
    using CyriLia.Framework.Components.Gestures;
    using CyriLia.Framework.Views.Custom;

    /// <summary>
    /// Class IxvelioAndroidScroll.
    /// Implements the <see cref="IxvelioAndroidView" />
    /// Implements the <see cref="ICoreScroll" />
    /// </summary>
    /// <seealso cref="IxvelioAndroidView" />
    /// <seealso cref="ICoreScroll" />
    [InstanceIoC(SpecificType = typeof(ICoreScroll))]
    public class IxvelioAndroidScroll : IxvelioAndroidView, ICoreScroll
    {
        #region Fields

        /// <summary>
        /// The gesture manager
        /// </summary>
        private IAndroidGestureManager gestureManager;

        /// <summary>
        /// The double tap gesture
        /// </summary>
        private ICoreTapGestureRecognizer doubleTapGesture;

        /// <summary>
        /// The pan gesture
        /// </summary>
        private ICorePanGestureRecognizer panGesture;

        /// <summary>
        /// The pinch gesture
        /// </summary>
        private ICorePinchGestureRecognizer pinchGesture;

        /// <summary>
        /// The disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The views initialized
        /// </summary>
        private bool viewsInitialized;

        /// <summary>
        /// The content size
        /// </summary>
        private ICoreSize contentSize;

        /// <summary>
        /// The points
        /// </summary>
        public ConcurrentStack<CorePoint> points;

        /// <summary>
        /// The scroll enabled
        /// </summary>
        private bool scrollEnabled = false;

        /// <summary>
        /// The is double tap zoom enabled
        /// </summary>
        private bool isDoubleTapZoomEnabled = false;

        /// <summary>
        /// The draging
        /// </summary>
        private bool draging = false;

        /// <summary>
        /// The zoom started with pinch
        /// </summary>
        private bool zoomStartedWithPinch = false;

        #endregion

        #region Events
        /// <summary>
        /// Occurs when [scroll did scroll].
        /// </summary>
        public event ScrollOffsetHandler ScrollDidScroll;

        /// <summary>
        /// Occurs when [zoom updated].
        /// </summary>
        public event ScrollHandler ZoomUpdated;

        /// <summary>
        /// Occurs when [scroll did scroll UI thread].
        /// </summary>
        public event ScrollOffsetHandler ScrollDidScrollUiThread;

        /// <summary>
        /// Occurs when [scroll start drag].
        /// </summary>
        public event ScrollHandler ScrollStartDrag;

        /// <summary>
        /// Occurs when [scroll did end decelerating].
        /// </summary>
        public event ScrollHandler ScrollDidEndDecelerating;

        /// <summary>
        /// Occurs when [scroll update visible area].
        /// </summary>
        public event ScrollHandler ScrollUpdateVisibleArea;

        /// <summary>
        /// Occurs when [scroll end zoom].
        /// </summary>
        public event ScrollHandler ScrollEndZoom;

        /// <summary>
        /// Occurs when [scroll end drag].
        /// </summary>
        public event ScrollEndDragHandler ScrollEndDrag;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the native master view group.
        /// </summary>
        /// <value>The native master view group.</value>
        private CustomViewGroup MasterViewGroup => NativeViewComponent as CustomViewGroup;

        /// <summary>
        /// Gets my container.
        /// </summary>
        /// <value>My container.</value>
        private CustomViewGroup MasterContainer => this.NativeContainerViewComponent as CustomViewGroup;

        /// <summary>
        /// Gets or sets the content offset.
        /// </summary>
        /// <value>The content offset.</value>
        public ICorePoint ContentOffSet { get; set; }

        /// <summary>
        /// Gets or sets the size of the content.
        /// </summary>
        /// <value>The size of the content.</value>
        public ICoreSize ContentSize
        {
            get
            {
                return this.contentSize ?? (this.contentSize = Mvx.IoCProvider.Resolve<ICoreSize>());
            }

            set
            {
                this.contentSize = value;
                this.UpdateContentSize();
            }
        }

        /// <summary>
        /// Gets or sets the rectangle.
        /// </summary>
        /// <value>The rectangle.</value>
        public override ICoreRect Rect {
            get { return base.Rect; }
            set { base.Rect = value; }
        }

        /// <summary>
        /// Gets or sets the visible area.
        /// </summary>
        /// <value>The visible area.</value>
        public ICoreRect VisibleArea { get; set; }
        #endregion

        #region View Lifecycle

        /// <summary>
        /// Inits the view.
        /// </summary>
        protected override void InitView()
        {
            base.InitView();

            Context context = Application.Context;

            this.gestureManager = Mvx.IoCProvider.Resolve<IAndroidGestureManager>();

            this.NativeViewComponent = new CustomViewGroup(context)
            {
                LayoutParameters = new ViewGroup.MarginLayoutParams(0, 0), Name = "ScrollMaster"
            };

            this.NativeContainerViewComponent = new CustomViewGroup(context)
            {
                LayoutParameters = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent), Name = "ScrollContainer"
            };

            this.MasterContainer.SetClipChildren(false);
            this.MasterContainer.EndZoom += MasterContainerEndZoom;

            this.ContentOffSet = new CorePoint(0, 0);

            this.points = new ConcurrentStack<CorePoint>();

            this.panGesture = Mvx.IoCProvider.Resolve<ICorePanGestureRecognizer>();
            this.panGesture.Name = "Scroll-Pan";
            this.panGesture.MinimumNumberOfTouches = 1;
            this.panGesture.MaximumNumberOfTouches = 1;
            this.panGesture.Handler += this.PanGestureOnAction;
            this.panGesture.ShouldBegin += this.PanGestureOnRecognizerGesture;
            this.panGesture.StartGestureListen += this.PanGestureOnStartGestureListen;
            this.panGesture.EndGestureListen += this.PanGestureOnEndGestureListen;

            this.AddGesture(this.panGesture);

            if ((int) global::Android.OS.Build.VERSION.SdkInt >= 11)
            {
                this.pinchGesture = Mvx.IoCProvider.Resolve<ICorePinchGestureRecognizer>();
                this.pinchGesture.Name = "Scroll-Pinch";
                this.pinchGesture.Handler += this.PinchHandler;
                this.pinchGesture.ShouldBegin += this.PinchGesture_ShouldBegin;
                this.pinchGesture.EndGestureListen += this.PinchGestureOnEndGestureListen;

                this.AddGesture(this.pinchGesture);
            }

            this.MasterViewGroup.ZoomContainer = this.MasterContainer;

            this.ContentOffSet = this.MasterViewGroup.ContentOffset;
            this.VisibleArea = this.MasterViewGroup.VisibleArea;

            this.MasterViewGroup.AddView(this.MasterContainer);
            this.MasterViewGroup.ScrollEnabled = true;
            this.MasterViewGroup.ZoomEnabled = true;
            this.viewsInitialized = true;

            this.MinZoom = 1;
            this.MaxZoom = 1;
        }

        /// <summary>
        /// Pinches the gesture should begin.
        /// </summary>
        /// <param name="touch">The touch.</param>
        /// <param name="gesture">The gesture.</param>
        /// <returns>System.Boolean.</returns>
        private bool PinchGesture_ShouldBegin(ICoreGestureTouch touch, ICoreGestureRecognizer gesture)
        {
            return Math.Abs(this.MinZoom - this.MaxZoom) > 0.1 ;
        }

        /// <summary>
        /// Starts the drag.
        /// </summary>
        public void StartDrag()
        {
            this.ScrollStartDrag?.Invoke(this);
        }

        /// <summary>
        /// Ends the drag.
        /// </summary>
        /// <param name="willDecelerate">if set to <c>true</c> [will decelerate].</param>
        public void EndDrag(bool willDecelerate)
        {
            this.ScrollEndDrag?.Invoke(this, willDecelerate);
        }

        /// <summary>
        /// Deceleratings this instance.
        /// </summary>
        public void DidEndDecelerating()
        {
            this.ScrollDidEndDecelerating?.Invoke(this);
        }

        /// <summary>
        /// Visibles the area updated.
        /// </summary>
        public void VisibleAreaUpdated()
        {
            this.ScrollUpdateVisibleArea?.Invoke(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        /// resources.
        /// </param>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.disposed = true;

            this.doubleTapGesture?.Dispose();
            this.doubleTapGesture = null;

            this.panGesture?.Dispose();
            this.panGesture = null;

            this.pinchGesture?.Dispose();
            this.pinchGesture = null;

            this.ScrollDidScroll = null;
            this.ZoomUpdated = null;
            this.ScrollDidScrollUiThread = null;
            this.ScrollStartDrag = null;
            this.ScrollDidEndDecelerating = null;
            this.ScrollUpdateVisibleArea = null;
            this.ScrollEndZoom = null;
            this.ScrollEndDrag = null;
        }
        #endregion

        #region View Methods

        /// <summary>
        /// Inits the delegates.
        /// </summary>
        protected override void InitDelegates()
        {
            base.InitDelegates();

            if (this.MasterViewGroup == null) return;

            this.MasterViewGroup.DidEndDecelerating += this.MasterViewGroupOnDidEndDecelerating;
            this.MasterViewGroup.ContentOffsetListen += this.MasterViewGroupOnContentOffsetListen;
            this.MasterViewGroup.VisibleAreaListen += this.MasterViewGroupOnVisibleAreaListen;
        }

        /// <summary>
        /// Closes the delegates.
        /// </summary>
        protected override void CloseDelegates()
        {
            base.CloseDelegates();

            if (this.MasterViewGroup == null) return;

            this.MasterViewGroup.DidEndDecelerating -= this.MasterViewGroupOnDidEndDecelerating;
            this.MasterViewGroup.ContentOffsetListen -= this.MasterViewGroupOnContentOffsetListen;
            this.MasterViewGroup.VisibleAreaListen -= this.MasterViewGroupOnVisibleAreaListen;
        }

        /// <summary>
        /// Called when [view did load event].
        /// </summary>
        private void OnViewDidLoadEvent()
        {
            this.UpdateContentSize();
        }


        #endregion

        #region Listeners

        /// <summary>
        /// Masters the view group on visible area listen.
        /// </summary>
        /// <param name="viewGroup">The view group.</param>
        private void MasterViewGroupOnVisibleAreaListen(CustomViewGroup viewGroup)
        {
            this.VisibleAreaUpdated();
        }

        /// <summary>
        /// Masters the view group on content offset listen.
        /// </summary>
        /// <param name="viewGroup">The view group.</param>
        private void MasterViewGroupOnContentOffsetListen(CustomViewGroup viewGroup)
        {
            this.ScrollDidScroll?.Invoke(this, this.ContentOffSet);
        }

        /// <summary>
        /// Updates the layout of the container to the content size.
        /// </summary>
        private void UpdateContentSize()
        {
            if (this.MasterContainer == null || this.ContentSize == null) return;

            this.MasterContainer.LayoutParameters = new ViewGroup.MarginLayoutParams(this.ContentSize.Width,
                this.ContentSize.Height);
        }


        /// <summary>
        /// Masters the view group on did end decelerating.
        /// </summary>
        /// <param name="viewGroup">The view group.</param>
        private void MasterViewGroupOnDidEndDecelerating(CustomViewGroup viewGroup)
        {
            this.DidEndDecelerating();
        }

        #endregion

        #region Interface Implementations

        #region ICoreScroll Implementations

        /// <summary>
        /// Gets or sets a value indicating whether [scroll lock].
        /// </summary>
        /// <value><c>true</c> if [scroll lock]; otherwise, <c>false</c>.</value>
        public bool ScrollLock
        {
            get => this.MasterViewGroup.ScrollLock;
            set => this.MasterViewGroup.ScrollLock = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [paging enabled].
        /// </summary>
        /// <value><c>true</c> if [paging enabled]; otherwise, <c>false</c>.</value>
        public bool PagingEnabled
        {
            get => this.MasterViewGroup.Paging;
            set => this.MasterViewGroup.Paging = value;
        }

        /// <inheritdoc />
        public bool ScrollEnabled
        {
            get => this.scrollEnabled;
            set
            {
                this.scrollEnabled = value;
                this.panGesture.Enabled = this.ScrollEnabled;
            }
        }

        /// <summary>
        /// Gets the index of the current horizontal page.
        /// </summary>
        /// <value>The index of the current horizontal page.</value>
        public int CurrentHorizontalPageIndex => this.MasterViewGroup.CurrentHorizontalPageIndex;

        /// <summary>
        /// Gets the index of the current vertical page.
        /// </summary>
        /// <value>The index of the current vertical page.</value>
        public int CurrentVertitalPageIndex => this.MasterViewGroup.CurrentVertitalPageIndex;

        public float ZoomScale
        {
            get => this.MasterContainer.Scale;
            set
            {
                if (this.MasterContainer == null) return;

                this.MasterContainer.Scale = value;
                this.UpdateContentSize();
            }
        }

        /// <summary>
        /// Masters the container end zoom.
        /// </summary>
        /// <param name="view">The view.</param>
        private void MasterContainerEndZoom(View view)
        {
            if (this.ScrollEndZoom == null && !this.disposed) return;

            if (!this.zoomStartedWithPinch)
                this.ScrollEndZoom?.Invoke(this);
        }


        /// <summary>
        /// Gets or sets a value indicating whether [double tap zoom enabled].
        /// </summary>
        /// <autogeneratedoc />
        /// <value><c>true</c> if [double tap zoom enabled]; otherwise, <c>false</c>.</value>
        public bool IsDoubleTapZoomEnabled
        {
            get => this.isDoubleTapZoomEnabled;
            set
            {
                this.isDoubleTapZoomEnabled = value;

                if (value)
                {
                    if (this.doubleTapGesture == null)
                    {
                        this.doubleTapGesture = Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();

                        this.doubleTapGesture.Name = "Scroll-DoubleTap";
                        this.doubleTapGesture.NumberOfTapsRequired = 2;
                        this.doubleTapGesture.Handler += this.DoubleTapGestureOnAction;


                    }

                    this.AddGesture(this.doubleTapGesture);
                }
                else if (this.doubleTapGesture != null)
                {
                    this.RemoveGesture(this.doubleTapGesture);
                }
            }
        }

        /// <summary>
        /// Doubles the tap gesture on action.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        private void DoubleTapGestureOnAction(ICoreGestureRecognizer gesture)
        {
            if (this.doubleTapGesture != gesture) return;

            var x = (int)((gesture.Touch.X + this.MasterViewGroup.ScrollX) / this.MasterContainer.Scale);
            var y = (int)((gesture.Touch.Y + this.MasterViewGroup.ScrollY) / this.MasterContainer.Scale);

            var newScale = this.MasterContainer.Scale;

            if (newScale > this.MasterViewGroup.MinimumScale || this.zoomStartedWithPinch)
            {
                newScale = this.MasterViewGroup.MinimumScale;
                this.zoomStartedWithPinch = false;
            }
            else
                newScale = Math.Min(this.MasterViewGroup.MaximumScale, newScale + 1);

            this.MasterViewGroup.FocusInPoint(newScale, x, y, true);
        }

        /// <inheritdoc />

        public float MinZoom
        {
            get => this.MasterViewGroup.MinimumScale;
            set => this.MasterViewGroup.MinimumScale = value;
        }

        /// <inheritdoc />

        public float MaxZoom
        {
            get => this.MasterViewGroup.MaximumScale;
            set => this.MasterViewGroup.MaximumScale = value;
        }

        /// <summary>
        /// Scrolls to.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="animated">if set to <c>true</c> [animated].</param>
        public void ScrollTo(ICorePoint point, bool animated)
        {
            if (this.MasterViewGroup == null) return;

            this.MasterViewGroup.WillDecelerate = animated;
            this.MasterViewGroup.SmoothScroll(point.X, point.Y, animated);
        }

        #endregion


        #region Pan

        /// <summary>
        /// Panes the gesture on recognizer gesture.
        /// <remarks>Verifica se deve captar o gesto de pan do scroll (scroll vertical e horizontal)
        /// somente valida quando o conteudo the uma ou outra dimensão for maior que o rect disponivel
        /// e for zerado o index da pagina horizontal e vertical.</remarks>
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        /// <returns>System.Boolean.</returns>
        private bool PanGestureOnRecognizerGesture(ICoreGestureTouch touch, ICoreGestureRecognizer gesture)
        {
            if (this.panGesture != gesture) return false;

            var rect = this.Rect;
            var size = this.ContentSize;

            if (rect.Width >= size.Width * this.ZoomScale && rect.Height >= size.Height*this.ZoomScale)
                return false;

            // Iniicando com o minim zoom não deixando adicionar reconhece o pan
            if (this.ZoomScale - 0.15f > this.MinZoom)
            {
                return true;
            }

            var span = CorePoint.Copy(this.panGesture.Span);
            span.ApplyScale(this.ZoomScale);
            return this.MasterViewGroup.VerifySpan(span, false);
        }

        /// <summary>
        /// Panes the gesture on start gesture listen.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        private void PanGestureOnStartGestureListen(ICoreGestureRecognizer gesture)
        {
            this.MasterViewGroup.WillDecelerate = false;

            if (!this.MasterViewGroup.Scroller.IsFinished)
                this.MasterViewGroup.Scroller.AbortAnimation();
        }

        /// <summary>
        /// Panes the gesture on action.
        /// <remarks>Ignorou o identificador do gesto.</remarks>
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        private void PanGestureOnAction(ICoreGestureRecognizer gesture)
        {
            if (this.panGesture != gesture) return;

            if (!this.draging)
            {
                this.draging = true;
                this.StartDrag();
            }

            var span = CorePoint.Copy(this.panGesture.Span);
            span.ApplyScale(this.ZoomScale);
            this.MasterViewGroup.VerifySpan(span, true);
        }

        #endregion

        #region Finish Gesture

        /// <summary>
        /// Screens the views on end gesture listen.
        /// <remarks>
        /// Esse gesture é atualmente responsável por finalizar os
        /// os outros gestos:
        /// Pan de scroll,
        /// Pan de pagining
        /// </remarks>
        /// </summary>
        /// <param name="gesture">Gesto sender.</param>
        private void PanGestureOnEndGestureListen(ICoreGestureRecognizer gesture)
        {
            if (this.MasterViewGroup == null) return;

            this.draging = false;

            var panGesture = gesture as ICorePanGestureRecognizer;

            this.EndDrag(this.MasterViewGroup.WillDecelerate);

            this.MasterViewGroup.WillDecelerate = false;

            if (this.gestureManager.HasActiveGestures) return;

            this.ProcessInteraction(panGesture.VelocityX, panGesture.VelocityY);
        }

        /// <summary>
        /// Processes the interaction.
        /// </summary>
        /// <param name="velocityX">The velocity x.</param>
        /// <param name="velocityY">The velocity y.</param>
        private void ProcessInteraction(float velocityX, float velocityY)
        {
            if (this.PagingEnabled)
            {
                this.MasterViewGroup.WillDecelerate = true;

                if (Math.Abs(velocityX) < 0.5 && Math.Abs(velocityY) < 0.5)
                {
                    this.CenterPage(true);
                    return;
                }

                var horizontalIndex = (decimal)this.MasterViewGroup.ScrollX / this.MasterViewGroup.Width;
                var verticalIndex = (decimal)this.MasterViewGroup.ScrollY / this.MasterViewGroup.Height;

                var nextHorizontalIndex = this.CurrentHorizontalPageIndex;
                var nextVertitalIndex = this.CurrentVertitalPageIndex;

                // The pan velocity is positive toward the next page (the finger moving left or up).
                if (nextHorizontalIndex <= horizontalIndex && velocityX > 0f)
                    nextHorizontalIndex = nextHorizontalIndex + 1;
                else if (nextHorizontalIndex >= horizontalIndex && velocityX < 0f)
                    nextHorizontalIndex = nextHorizontalIndex - 1;

                if (nextVertitalIndex <= verticalIndex && velocityY > 0f)
                    nextVertitalIndex = nextVertitalIndex + 1;
                else if (nextVertitalIndex >= verticalIndex && velocityY < 0f)
                    nextVertitalIndex = nextVertitalIndex - 1;

                this.ScrollTo(CorePoint.MakePoint(
                    nextHorizontalIndex * this.MasterViewGroup.Width,
                    nextVertitalIndex * this.MasterViewGroup.Height), true);
            }
            else
            {
                if (Math.Abs(velocityX) >= 0.5 || Math.Abs(velocityY) >= 0.5)
                {
                    this.MasterViewGroup.WillDecelerate = true;

                    if (!this.MasterViewGroup.Scroller.IsFinished)
                        this.MasterViewGroup.Scroller.AbortAnimation();

                    this.MasterViewGroup.Scroller.Fling(this.MasterViewGroup.ScrollX, this.MasterViewGroup.ScrollY,
                        (int) velocityX, (int) velocityY, 0, (int)(this.ContentSize.Width*this.ZoomScale), 0,
                        (int)(this.ContentSize.Height * this.ZoomScale));

                    this.MasterViewGroup.Invalidate();
                }
            }
        }


        /// <summary>
        /// Pinches the gesture on end gesture listen.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        private void PinchGestureOnEndGestureListen(ICoreGestureRecognizer gesture)
        {
            if (zoomStartedWithPinch)
            {
                this.zoomStartedWithPinch = false;
                this.MasterContainerEndZoom(null);
            }

            this.zoomStartedWithPinch = false;
        }

        /// <summary>
        /// Pinches the handler.
        /// </summary>
        /// <param name="gesture">The gesture.</param>
        private void PinchHandler(ICoreGestureRecognizer gesture)
        {
            if (!(gesture is ICorePinchGestureRecognizer pinchGesture)) return;

            this.zoomStartedWithPinch = true;

            var x = (int)((gesture.Touch.X + this.MasterViewGroup.ScrollX) / this.MasterContainer.Scale);
            var y = (int)((gesture.Touch.Y + this.MasterViewGroup.ScrollY) / this.MasterContainer.Scale);

            var newScale = this.ZoomScale * pinchGesture.Scale;
            newScale = Math.Max(this.MasterViewGroup.MinimumScale, Math.Min(newScale, this.MasterViewGroup.MaximumScale));

            this.MasterViewGroup.FocusInPoint(newScale, x, y);
        }

        #endregion


        /// <summary>
        /// Scroll para a página atual.
        /// </summary>
        /// <param name="animated">if set to <c>true</c> [animated].</param>
        private void CenterPage(bool animated)
        {
            var pageRect = this.Rect;

            int x = pageRect.Width * this.CurrentHorizontalPageIndex;
            int y = pageRect.Height * this.CurrentVertitalPageIndex;

            this.ScrollTo(CorePoint.MakePoint(x, y), animated);
        }
        #endregion

    }
}
