/*
 * Plays a sequence of images as frames, advanced by a timer, a tap or horizontal drags over a wide
 * scroll view that is hidden unless MoveOnTouch is set. Loading takes each frame bitmap from the
 * memory cache or creates a new one, then sets up the scroll view so that its offset maps to frame
 * steps. A timer token lets a newer timer or StopTimer cancel a pending delay, and a pass counter
 * tracks full cycles through the frames for the Repeat setting. Scroll callbacks compare the frame
 * index implied by the offset with the previous one and step back or forward by one frame per
 * change.
 */
using CyriLia.Framework.Manager.Cache;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Page
{
    /// <summary>
    /// Define um controle com sequencia de imagem
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementStopMotion))]
    public class ElementStopMotion : ElementBase, IElementStopMotion
    {
        private ICoreView masterView;
        private ICoreImageView imageView;
        private ICoreScroll scrollView;
        private ICoreTapGestureRecognizer tapGesture;
        private List<ICoreBitmap> bitmaps;
        /// <summary>
        /// Identifies the pending timer; a timer fires only if this value is unchanged after its
        /// delay, and StopTimer sets it to -1 to cancel.
        /// </summary>
        private int timerToken;
        private int currentIndex;
        /// <summary>
        /// Index implied by the last seen scroll offset, used to decide whether a new offset means
        /// stepping forward or back.
        /// </summary>
        private int lastScrollIndex;
        /// <summary>
        /// True while ResetScroll moves the view in code, so that move does not step frames.
        /// </summary>
        private bool ignoreScroll;
        private bool disposed;
        private bool tapExecuted;
        private bool tapExecuting;
        /// <summary>
        /// Full passes through the frames, incremented each time NextIndex wraps back to frame 0.
        /// </summary>
        private int completed;

        public override void CreateViews()
        {
            base.CreateViews();
            masterView = CreateView<ICoreView>(true);
            imageView = CreateView<ICoreImageView>(true);
            scrollView = CreateView<ICoreScroll>(true);
            bitmaps = new List<ICoreBitmap>();
            tapGesture = Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
            tapGesture.NumberOfTapsRequired = 1;
            tapGesture.Handler += Handler;

            masterView.AddGesture(tapGesture);
            masterView.AddSubView(imageView);
            masterView.AddSubView(scrollView);

            imageView.Rect = imageView.FullRect();
            scrollView.Rect = scrollView.FullRect();

            SetupDelegate();
        }

        private void SetupDelegate()
        {
            scrollView.ScrollStartDrag += ScrollViewOnScrollStartDrag;
            scrollView.ScrollDidScroll += ScrollViewOnScrollDidScroll;
            scrollView.ScrollDidEndDecelerating += ScrollViewOnScrollDidEndDecelerating;
            scrollView.ScrollEndDrag += ScrollViewOnScrollEndDrag;
        }

        private void RemoveOldBitmaps()
        {
            bitmaps.ForEach(bitmap => bitmap.Release());
            bitmaps.Clear();
        }

        internal override async Task InternalLoadContent()
        {
            var info = ElementInfo as Image360;
            // Only Image360 info whose images form a List<FileRef> is played; anything else leaves
            // the element empty.
            if (!(info?.Images is List<FileRef> fileRefs))
                return;

            var cache = Mvx.IoCProvider.Resolve<IMemoryCache>();

            RemoveOldBitmaps();

            foreach (var fileRef in fileRefs)
            {
                // Cache lookups use a hash of the URL with zero width and height. A missing bitmap
                // is created and retained, and every bitmap, cached or new, is then loaded from
                // its URL.
                var hash = CoreBitmapCommon.CreateBitmapHash(fileRef.Url, 0, 0);
                var bitMap = cache.Bitmap(hash);
                if (bitMap == null)
                {
                    bitMap = Mvx.IoCProvider.Resolve<ICoreBitmap>();
                    bitMap.Retain();
                }

                await bitMap.Load(fileRef.Url);
                bitmaps.Add(bitMap);
            }

            // Disposal can happen while frames are loading; in that case the loaded bitmaps are
            // released at once instead of being shown.
            if (disposed)
            {
                RemoveOldBitmaps();
                return;
            }
            
            var size = Mvx.IoCProvider.Resolve<ICoreSize>();
            // A content width of 10000 leaves room to drag either way from the middle offset of
            // 5000 that ResetScroll returns to.
            size.Width = 10000;
            size.Height =scrollView.Rect.Height;
            scrollView.ContentSize = size;

            ResetScroll();
            LoadCurrentIndex();
            if (!info.MoveOnTouch)
                scrollView.Hidden(true);
            if (info.AutoPlay)
                StartTimer();

            tapGesture.Enabled = info.StartOnTap;
        }

        private void Handler(ICoreGestureRecognizer gesture)
        {
            TimerCompleted();
        }

        /// <summary>
        /// Cancels any earlier timer, then waits FrameInterval seconds; for example, 0.1 waits 100
        /// ms. If another StartTimer or StopTimer changes the token during the wait, this call does
        /// nothing.
        /// </summary>
        private async void StartTimer()
        {
            var element = ElementInfo as Image360;
            if (element == null || element.FrameInterval <= 0)
                return;

            StopTimer();
            timerToken = DateTime.Now.GetHashCode();
            var currentToken = timerToken;
            await Task.Delay((int)(element.FrameInterval * 1000));
            if (currentToken != timerToken)
                return;
            TimerCompleted();
        }

        /// <summary>
        /// Loop keeps advancing without end. With Repeat above 0, frames advance while the pass
        /// count is at most Repeat. For example, with Repeat 1 and 3 frames, playback halts on the
        /// second wrap back to frame 0, unless ResetRepeatCountOnComplete resets the count and
        /// plays again. Taps also land here, so a tap advances one frame and restarts the timer.
        /// </summary>
        private void TimerCompleted()
        {
            var image360 = ElementInfo as Image360;
            if (image360 == null)
                return;

            if (image360.Loop)
            {
                NextIndex();
                StartTimer();
            }
            else if (image360.Repeat > 0)
            {
                if (completed <= image360.Repeat)
                {
                    NextIndex();
                    StartTimer();
                }
                else if (image360.ResetRepeatCountOnComplete)
                {
                    completed = 0;
                    TimerCompleted();
                }
            }
        }

        private void StopTimer()
        {
            timerToken = -1;
        }

        private void LoadCurrentIndex()
        {
            // An index at or past the frame count, such as when there are no frames, leaves the
            // image unchanged.
            if (currentIndex >= bitmaps.Count)
                return;

            var bitmap = bitmaps[currentIndex];
            imageView.Load(bitmap);
        }

        private void NextIndex()
        {
            currentIndex++;
            if (currentIndex >= bitmaps.Count)
            {
                currentIndex = 0;
                completed++;
            }
            LoadCurrentIndex();
        }

        private void PrevIndex()
        {
            // Stepping back past frame 0 wraps to the last frame without changing the pass count.
            currentIndex--;
            if (currentIndex < 0)
                currentIndex = bitmaps.Count - 1;
            LoadCurrentIndex();
        }

        private void ResetScroll()
        {
            ignoreScroll = true;
            // lastScrollIndex is recomputed for the centre offset, so the next user scroll is
            // compared against the recentred position.
            lastScrollIndex = CalculeIndex(5000);
            scrollView.ScrollTo(CorePoint.MakePoint(5000, 0), false);
            ignoreScroll = false;
        }

        /// <summary>
        /// The index is the offset divided by the width per frame, using integer division. For
        /// example, width 300 with 10 frames gives 30 per frame, so offset 5000 maps to 166 and
        /// 5030 to 167. The result is 0 for offsets of 0 or below, when there are no frames, or
        /// when the scroll view has no width.
        /// </summary>
        private int CalculeIndex(int offset)
        {
            return offset <= 0 || bitmaps.Count == 0 || scrollView?.Rect?.Width <= 0 ? 0 : (offset / (scrollView.Rect.Width / bitmaps.Count));
        }

        private void ScrollViewOnScrollDidScroll(ICoreScroll scroll, ICorePoint offset)
        {
            // Each index change steps exactly one frame, however many indices the offset jumped.
            var newIndex = CalculeIndex(offset.X);
            if (newIndex == lastScrollIndex)
                return;

            if (!ignoreScroll)
            {
                if (newIndex < lastScrollIndex)
                    PrevIndex();
                else
                    NextIndex();
            }

            lastScrollIndex = newIndex;
        }

        private void ScrollViewOnScrollStartDrag(ICoreScroll scroll)
        {
            // A user drag takes over from the timer by cancelling it.
            StopTimer();
        }

        /// <summary>
        /// When a drag stops without momentum, the view is recentred and playback resumes through
        /// TimerCompleted, just as after a deceleration.
        /// </summary>
        private void ScrollViewOnScrollEndDrag(ICoreScroll scroll, bool willDecelerate)
        {
            if (willDecelerate)
                return;
            ResetScroll();
            TimerCompleted();
        }

        private void ScrollViewOnScrollDidEndDecelerating(ICoreScroll scroll)
        {
            ResetScroll();
            TimerCompleted();
        }

        /// <summary>
        /// Runs at most once, and only for managed disposal; StopTimer changes the token so that
        /// any pending delay ends without advancing a frame.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposed || !disposing)
                return;

            disposed = true;
            tapGesture?.Dispose();
            tapGesture = null;
            RemoveOldBitmaps();
            StopTimer();
        }

        public override ICoreView View => masterView;
    }
}
