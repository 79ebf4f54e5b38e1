/*
 * Shows EPUB HTML in a WebView laid out as horizontal pages and snaps drags to whole pages. A
 * touch Down records the scroll position. On Up or Cancel, a 100 ms debounce starts, and every
 * later scroll change restarts it. Once scrolling settles, AdjustPagePosition animates scrollX to
 * a page boundary. The page count and current page come from the horizontal scroll range divided
 * by the view width. They are reported through ReadingProgressUpdated after a snap and one second
 * after each load. ExecJS runs a script and returns its value, through a callback on API 19 and
 * above and through the ProcessJS bridge below that.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader
{
    internal class EpubNativeWebView : WebView, View.IOnTouchListener
    {
        /// <summary>
        /// Forwards to the client's delegate, and a set before the client exists is ignored.
        /// Assigning replaces every handler already attached. Using += keeps them, because it reads
        /// the client's delegate and writes back the combination.
        /// </summary>
        public Action OnLoadFinished
        {
            get => wvclient?.OnLoadFinished; set
            {
                if (wvclient != null) wvclient.OnLoadFinished = value;
            }
        }
        public Action<string> OnHighlightRequest
        {
            get => wvclient?.OnHighlightRequest; set
            {
                wvclient.OnHighlightRequest = value;
            }
        }
        public Action<List<string>> OnPageView { get => wvclient?.OnPageView; set => wvclient.OnPageView = value; }
        /// <summary>
        /// Receives (maxPag, paginaAtual), with the total first. The bool it returns is not used
        /// here.
        /// </summary>
        public Func<int, int, bool> ReadingProgressUpdated { get; set; }
        private CyriLia.Framework.Utilities.IDeviceInfo DeviceInfo { get; set; }
        private Framework.Manager.Instance.IInstanceService InstanceService { get; set; }
        /// <summary>
        /// scrollPositionDown is the X at touch Down, scrollPositionCurrent is the last X seen by
        /// OnScrollChanged, and scrollPositionUp is the X when snapping starts.
        /// </summary>
        int scrollPositionDown = 0;
        int scrollPositionUp = 0;
        int scrollPositionCurrent = 0;
        Context context;

        /// <summary>
        /// Zero-based page index and page count, as last computed by ChangePageStatus.
        /// </summary>
        public int paginaAtual;
        public int maxPag;
        MyWebViewClient wvclient;

        /// <summary>
        /// Pending script results for the ProcessJS path, keyed by the session number that is
        /// passed into the script.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<string>> jsCallback = new Dictionary<int, TaskCompletionSource<string>>();
        /// <summary>
        /// While false, ScrollTo and ScrollBy do nothing. InitView sets it to true.
        /// </summary>
        bool ScrollEnabled;
        private bool disposed;

        public EpubNativeWebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        public EpubNativeWebView(Context context, Utilities.IDeviceInfo deviceInfo, Manager.Instance.IInstanceService instanceService) : base(context)
        {
            this.context = context;
            DeviceInfo = deviceInfo;
            InstanceService = instanceService;
            InitView();
        }
        /// <summary>
        /// adjustScrollPosition is true between a touch release and the snap it triggers.
        /// interactionSession and stopSession are time-hash tokens that let a delayed StopScroll
        /// tell whether a newer touch or scroll has replaced it.
        /// </summary>
        bool adjustScrollPosition = false;
        int interactionSession = 0;
        int stopSession = 0;
        /// <summary>
        /// Y of the last Down, written onto every touch event in OnTouch.
        /// </summary>
        public float lastPositionY = 0;
        /// <summary>
        /// Detaches all callbacks and disposes the client before the base dispose. The disposed
        /// flag stops the post-load progress dispatch that is still waiting.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReadingProgressUpdated = null;
                OnHighlightRequest = null;
                OnLoadFinished = null;
                OnPageView = null;
                ReadingProgressUpdated = null;
                wvclient?.Dispose();
                wvclient = null;
                disposed = true;
            }
            base.Dispose(disposing);
        }
        void InitView()
        {
            // The client must exist before OnLoadFinished is combined, because the proxy
            // properties read and write its fields.
            wvclient = new MyWebViewClient(InstanceService);
            Settings.JavaScriptEnabled = true;
            Settings.UseWideViewPort = false;
            // Exposes ProcessJS to page scripts as Android.ProcessJS, only on API 17 and above.
            if ((int)Build.VERSION.SdkInt >= 17)
            {
                AddJavascriptInterface(this, "Android");
            }
            SetWebViewClient(wvclient);
            SetWebChromeClient(new WebChromeClient());
            ScrollEnabled = true;
            // OnTouch sees each event before OnTouchEvent does.
            SetOnTouchListener(this);
            // Reports progress one second after each load.
            OnLoadFinished += EpubNativeWebView_OnLoadFinished;
        }

        /// <summary>
        /// Page script calls this with the session number and the script's value. It completes the
        /// matching ExecJS wait and ignores unknown sessions.
        /// </summary>
        [JavascriptInterface]
        [Java.Interop.Export("ProcessJS")]
        public void ProcessJS(int sessionId, string content)
        {
            if (!jsCallback.ContainsKey(sessionId))
                return;

            jsCallback[sessionId].SetResult(content);
        }
        /// <summary>
        /// Recomputes the pages and reports (maxPag, paginaAtual). An index equal to the count is
        /// lowered by one: maxPag 3 with paginaAtual 3 reports page 2, and when both are 0, page -1
        /// is reported.
        /// </summary>
        public void DispatchReadingProgressUpdated()
        {
            ChangePageStatus();
            if (paginaAtual == maxPag) paginaAtual--;
            ReadingProgressUpdated?.Invoke(maxPag, paginaAtual);
        }

        public int HorizontalScrollRange()
        {
            return ComputeHorizontalScrollRange();
        }

        /// <summary>
        /// Tracks the latest X. After a release, every scroll change restarts the settle timer, so
        /// snapping waits until a fling stops.
        /// </summary>
        protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
        {
            scrollPositionCurrent = l;
            base.OnScrollChanged(l, t, oldl, oldt);
            if (!adjustScrollPosition) return;
            StopScroll(interactionSession);
        }

        /// <summary>
        /// Each call stamps a new stopSession and waits 100 ms. Only a call that belongs to the
        /// current touch, is not followed by another within that time, and still has snapping
        /// pending clears the flag and snaps.
        /// </summary>
        private async void StopScroll(int session)
        {
            if (session != interactionSession) return;
            stopSession = DateTime.Now.GetHashCode();
            int currentSession = stopSession;
            await Task.Delay(TimeSpan.FromMilliseconds(100));
            if (stopSession != currentSession || !adjustScrollPosition) return;
            adjustScrollPosition = false;
            AdjustPagePosition();
        }

        /// <summary>
        /// Down starts a new touch session and cancels any pending snap. Up or Cancel arms snapping
        /// and starts the settle timer.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                adjustScrollPosition = true;
                StopScroll(interactionSession);
            }
            else if (e.Action == MotionEventActions.Down)
            {

                interactionSession = DateTime.Now.GetHashCode();
                lastPositionY = e.GetY();
                adjustScrollPosition = false;
            }
            // Pins every event's Y to the Down position, so the WebView sees only horizontal
            // movement. Returning false passes the event on to OnTouchEvent.
            e.SetLocation(e.GetX(), lastPositionY);
            return false;
        }
        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Records where the drag started, which AdjustPagePosition measures from.
                    scrollPositionDown = scrollPositionCurrent;
                    ClearAnimation();
                    break;
                // Cancel is consumed without reaching the WebView, and OnTouch has already armed
                // snapping.
                case MotionEventActions.Cancel:
                    return true;
            }
            return base.OnTouchEvent(e);
        }
        int webviewSession;
        /// <summary>
        /// Only the last load within one second dispatches, and not after Dispose, so the layout
        /// has settled before the page counts are read.
        /// </summary>
        private async void EpubNativeWebView_OnLoadFinished()
        {
            webviewSession = DateTime.Now.GetHashCode();
            int session = webviewSession;
            await Task.Delay(TimeSpan.FromSeconds(1));
            if (session != webviewSession || disposed) return;
            DispatchReadingProgressUpdated();
        }
        /// <summary>
        /// Uses integer division. A range of 5400 and a width of 1080 give maxPag 5, and ScrollX
        /// 2160 gives paginaAtual 2. A view that is not shown keeps its previous values.
        /// </summary>
        public void ChangePageStatus()
        {
            if (!IsShown) return;
            try
            {
                int width = ComputeHorizontalScrollRange();
                int widthPage = width / Width;
                maxPag = widthPage;
                widthPage = ScrollX / Width;
                paginaAtual = widthPage;
            }
            catch (OverflowException e)
            {
            }
        }

        /// <summary>
        /// A drag longer than a quarter of the width moves one page in the drag's direction. A
        /// shorter drag springs back to where it started.
        /// </summary>
        public void AdjustPagePosition()
        {
            scrollPositionUp = scrollPositionCurrent;
            float viewWidth = Width;
            float delta = scrollPositionDown - scrollPositionUp;
            float pageChangeDelta = viewWidth / 4;
            float newPos = 0;
            bool pageChanged = false;
            float scroll = ComputeHorizontalScrollRange();
            float totalPages = scroll / Width;

            float deltaAbs = Math.Abs(delta);
            // With width 1000 and Down at 2000: a release at 2300 gives delta -300 and floor page
            // 2, plus one, so the target is 3000. A release at 1700 gives page 1 and a target of
            // 1000. A release at 2100 returns to 2000.
            if (deltaAbs > pageChangeDelta)
            {
                pageChanged = true;
                int currentPage = (int)(scrollPositionUp / viewWidth);
                if (delta < 0)
                {
                    currentPage += 1;
                }
                newPos = currentPage * viewWidth;
            }
            else
            {
                newPos = scrollPositionDown;
            }
            // Progress is dispatched only when the animation ends on a new page.
            ShowElementInPosition((int)newPos, () =>
            {
                if (!pageChanged) return;
                DispatchReadingProgressUpdated();
            });
        }

        /// <summary>
        /// Animates the scrollX property from the current X to the target over 200 ms with
        /// ease-in-out, then runs the callback.
        /// </summary>
        private void ShowElementInPosition(int position, Action callback)
        {
            ObjectAnimator animator = ObjectAnimator.OfInt(this, "scrollX", scrollPositionCurrent, position);
            animator.SetInterpolator(new Android.Views.Animations.AccelerateDecelerateInterpolator());
            animator.SetDuration(200);
            animator.Start();
            animator.AnimationEnd += (object sender, EventArgs e) =>
            {
                callback?.Invoke();
            };
        }
        /// <summary>
        /// Snaps to the nearest page boundary, so width 1000 and position 2600 give 3000.
        /// Math.Round rounds halves to even, so 2500 gives 2000.
        /// </summary>
        public void AnimateScrollToX(int position)
        {
            float pages = (float)position / (float)Width;
            double page = Math.Round(pages);
            ShowElementInPosition((int)(Width * page), null);
        }


        /// <summary>
        /// On API 19 and above, the value comes through EvaluateJavascript and the ExecuteScript
        /// callback's task. Below that, a javascript: URL passes the script's value to ProcessJS
        /// under a session key, and the entry is removed afterwards. updateLayout refreshes the
        /// page values once the result arrives.
        /// </summary>
        public async Task<string> ExecJS(string script, bool updateLayout = false)
        {
            string result = null;
            if ((int)Build.VERSION.SdkInt >= 19)
            {
                var scriptCallback = new global::Cordova.Droid.ExecuteScript();
                EvaluateJavascript(script, scriptCallback);
                result = await scriptCallback.TaskSource.Task;
            }
            else
            {
                int session = DateTime.Now.GetHashCode();
                TaskCompletionSource<string> task = new TaskCompletionSource<string>();
                jsCallback.Add(session, task);
                // The script is inserted as the second argument of the call, so it must be a
                // single expression.
                this.LoadUrl(string.Format("javascript:Android.ProcessJS({0},{1})", session, script));
                result = await task.Task;
                jsCallback.Remove(session);
            }
            if (updateLayout) ChangePageStatus();
            return result;
        }

        /// <summary>
        /// The scrollbar flags also act as the navigation mode. Here a disabled axis is pinned to
        /// 0, and in ScrollBy it gets no movement.
        /// </summary>
        public override void ScrollTo(int x, int y)
        {
            if (!ScrollEnabled) return;

            if (!HorizontalScrollBarEnabled)
            {
                x = 0;
            }
            if (!VerticalScrollBarEnabled)
            {
                y = 0;
            }
            base.ScrollTo(x, y);
        }
        public override void ScrollBy(int x, int y)
        {
            if (!ScrollEnabled) return;
            if (!HorizontalScrollBarEnabled)
            {
                x = 0;
            }
            if (!VerticalScrollBarEnabled)
            {
                y = 0;
            }
            base.ScrollBy(x, y);
        }

        /// <summary>
        /// Logs every result to the console. All the page math in this class reads the range
        /// through this override.
        /// </summary>
        protected override int ComputeHorizontalScrollRange()
        {
            int scroll = base.ComputeHorizontalScrollRange();
            Console.WriteLine("scroll: " + scroll);
            return scroll;
        }
    }
}
