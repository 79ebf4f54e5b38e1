/*
 * Shows one named state at a time from a set of states, each a group of child elements placed in
 * the parent view above this container's one-point view. ShowState builds or reuses a state's
 * elements through ElementsFromState, fades them in while the old state's elements fade out, then
 * passes the old key to HiddenElements to hide or dispose them. Gesture handlers and tap messages
 * addressed to this element's Id switch states through NextState, PreviousState and ShowState,
 * which all share activeFrame. An auto-slide recurses through PlaySlide until the session number
 * changes.
 */
using MvvmCross;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.RichPacks.Events;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC(SpecificType = typeof(IElementStateContainer))]
    public class ElementStateContainer : ElementBase, IElementStateContainer
    {
        /// <summary>
        /// The container's own view; its rect is kept at one by one, and state elements are added
        /// to its parent next to it rather than inside it.
        /// </summary>
        ICoreView ViewReference { get; set; }
        private readonly IPageUtilities pageUtilities;
        /// <summary>
        /// Nearly transparent overlay that carries the tap gestures for the current state;
        /// ShowState disposes it and builds a new one on every switch.
        /// </summary>
        IElementView InteractionView { get; set; }

        IxvelioMessageInteraction message;
        /// <summary>
        /// Elements built for each state key, tap regions included, so returning to a state can
        /// reuse them instead of building them again.
        /// </summary>
        Dictionary<string, List<IElementBase>> cacheViews;
        /// <summary>
        /// Key of the state on screen; null until the first ShowState, and compared by NextState
        /// and PreviousState to find their position in StateOrder.
        /// </summary>
        string activeFrame;

        ICoreTapGestureRecognizer OneTapGesture { get; set; }
        ICoreTapGestureRecognizer DoubleTapGesture { get; set; }
        ICoreSwipeGestureRecognizer UpSwipe { get; set; }
        ICoreSwipeGestureRecognizer DownSwipe { get; set; }
        ICoreSwipeGestureRecognizer LeftSwipe { get; set; }
        ICoreSwipeGestureRecognizer RightSwipe { get; set; }

        public override ICoreRect ElementRect
        {
            get => ViewReference.Rect;
            set
            {
                // Only the position of the new rect is kept. Children read X and Y from
                // ElementRect as their offset, so a size of one does not shrink them.
                var side = 1;
                ViewReference.Rect = CoreRect.Make(value.X, value.Y, side, side, false);
            }
        }

        public override ICoreView View => ViewReference;

        /// <summary>
        /// Fallback for PlaySlide when it is given a delay of -1 or less; LoadComplete overwrites
        /// it with the auto-play action's delay.
        /// </summary>
        private float secondsDelay = 1;
        /// <summary>
        /// -1 means no auto-slide is running; any other value tags the running PlaySlide chain,
        /// which returns once it sees a different value.
        /// </summary>
        private int session = -1;

        /// <summary>
        /// The gesture recognizers are resolved once and reused for every state; ShowState detaches
        /// them from the old overlay and attaches the taps to the new one as needed.
        /// </summary>
        public ElementStateContainer() : base()
        {
            message = new IxvelioMessageInteraction();
            message.NewMessage += Message_NewMessage;
            message.Subscribe();

            OneTapGesture = MvvmCross.Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
            OneTapGesture.NumberOfTapsRequired = 1;
            OneTapGesture.Handler += OneTapGesture_Handler;

            DoubleTapGesture = MvvmCross.Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
            DoubleTapGesture.NumberOfTapsRequired = 2;
            DoubleTapGesture.Handler += DoubleTapGesture_Handler;

            UpSwipe = MvvmCross.Mvx.IoCProvider.Resolve<ICoreSwipeGestureRecognizer>();
            UpSwipe.Direction = SwipeDirection.Up;
            UpSwipe.NumberOfTouchesRequired = 1;
            UpSwipe.Handler += VerticalSwipe_Handler;

            DownSwipe = MvvmCross.Mvx.IoCProvider.Resolve<ICoreSwipeGestureRecognizer>();
            DownSwipe.Direction = SwipeDirection.Down;
            DownSwipe.NumberOfTouchesRequired = 1;
            DownSwipe.Handler += VerticalDownSwipe_Handler;

            LeftSwipe = MvvmCross.Mvx.IoCProvider.Resolve<ICoreSwipeGestureRecognizer>();
            LeftSwipe.Direction = SwipeDirection.Left;
            LeftSwipe.NumberOfTouchesRequired = 1;
            LeftSwipe.Handler += LeftSwipe_Handler;

            RightSwipe = MvvmCross.Mvx.IoCProvider.Resolve<ICoreSwipeGestureRecognizer>();
            RightSwipe.Direction = SwipeDirection.Right;
            RightSwipe.NumberOfTouchesRequired = 1;
            RightSwipe.Handler += RightSwipe_Handler;

            ViewReference = CreateView<ICoreView>(true);

            cacheViews = new Dictionary<string, List<IElementBase>>();

            pageUtilities = Mvx.IoCProvider.Resolve<IPageUtilities>();
        }

        public override void CreateViews()
        {
            base.CreateViews();
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Resetting the session first makes any pending PlaySlide return after its delay
            // instead of switching states on a disposed container.
            session = -1;
            ViewReference?.Dispose();
            ViewReference = null;
            message?.Dispose();
            message = null;

            OneTapGesture?.Dispose();
            OneTapGesture = null;

            DoubleTapGesture?.Dispose();
            DoubleTapGesture = null;

            UpSwipe?.Dispose();
            UpSwipe = null;
            DownSwipe?.Dispose();
            DownSwipe = null;

            LeftSwipe?.Dispose();
            LeftSwipe = null;
            RightSwipe?.Dispose();
            RightSwipe = null;

            InteractionView?.Dispose();
            InteractionView = null;

            // Runs last so the cached state elements are detached from the parent element and
            // disposed after the gestures and overlay are gone.
            CleanCache();
        }

        private void CleanCache()
        {
            // Each cached list is removed from the parent element and disposed; clearing the
            // dictionary afterwards leaves nothing for a later call to release twice.
            foreach (var c in cacheViews.Values)
            {
                RemoveOldElements(c);
            }
            cacheViews.Clear();
        }

        internal async override Task InternalLoadContent()
        {
            if (!(ElementInfo is StateContainer info)) return;

            var initState = info.InitState;
            // With no InitState the first key in StateOrder is shown; if StateOrder is also empty,
            // First() throws.
            if (string.IsNullOrEmpty(initState)) initState = info.StateOrder.First();

            await ShowState(initState);

            // LoadComplete is async void and not awaited, so InternalLoadContent returns before
            // any preloading or auto-play starts.
            LoadComplete(info);
        }

        private async void LoadComplete(StateContainer info)
        {
            var action = info.Description.Actions.Find(obj => obj.Type == ComponentActionType.CoreSetVariable);
            // Auto-play starts only for a CoreSetVariable action whose selector is "PlayOrPause"
            // or "Play".
            if (action == null || !(action.Selector == "PlayOrPause" || action.Selector == "Play")) return;

            session = DateTime.Now.GetHashCode();
            secondsDelay = action.Delay;

            var loop = !action.StopAtEnd;
            // In looping mode every state is built up front, in parallel, so later switches come
            // from the cache. HiddenElements checks the same condition and hides old elements
            // instead of disposing them.
            if (loop)
            {
                var stateTasks = new List<Task>();
                foreach (var state in info.StateOrder)
                {
                    stateTasks.Add(ElementsFromState(state, true));
                }

                await Task.WhenAll(stateTasks);
            }

            // PlaySlide switches once at once, so with StateOrder A, B, C and A shown first, B
            // appears as soon as preloading ends, then C after the delay, then A.
            PlaySlide(loop, action.Delay);
        }

        private async void LeftSwipe_Handler(ICoreGestureRecognizer gesture)
        {
            // Left and up swipes step back and right and down swipes step forward, all wrapping at
            // the ends of StateOrder.
            await PreviousState(true).ConfigureAwait(false);
        }

        private async void RightSwipe_Handler(ICoreGestureRecognizer gesture)
        {
            await NextState(true).ConfigureAwait(false);
        }

        private async void VerticalDownSwipe_Handler(ICoreGestureRecognizer gesture)
        {
            await NextState(true).ConfigureAwait(false);
        }

        private async void VerticalSwipe_Handler(ICoreGestureRecognizer gesture)
        {
            await PreviousState(true).ConfigureAwait(false);
        }

        private async void OneTapGesture_Handler(ICoreGestureRecognizer gesture)
        {
            if (!(ElementInfo is StateContainer info)) return;

            // Every matching action acts in turn, so two NextState actions would advance two
            // states on one tap.
            foreach (var action in info.Description.Actions)
            {
                if (action.Type == ComponentActionType.NextState ||
                   action.Type == ComponentActionType.CoreToogleState)
                {
                    await NextState(true);
                }
                else if (action.Type == ComponentActionType.ToogleAutoSlide)
                {
                    if (action.Selector == "PlayOrPause" || action.Selector == "Play")
                    {
                        // Toggles auto-slide: a stopped slideshow gets a new session and starts,
                        // and a running one is marked -1 so its loop returns after the current
                        // delay.
                        if (session == -1)
                        {
                            session = DateTime.Now.GetHashCode();
                            PlaySlide(!action.StopAtEnd,action.Delay);
                        }
                        else
                        {
                            session = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses after each delay instead of using a timer. The first step happens immediately,
        /// then waits delay seconds, e.g. delay 2 gives a change at 0 s, 2 s, 4 s. Passing any
        /// delay of -1 or less falls back to secondsDelay. A loop ends once the session it started
        /// in is stopped or replaced.
        /// </summary>
        private async void PlaySlide(bool loop, float delay = -1)
        {
            if (!(ElementInfo is StateContainer info)) return;

            if (delay <= -1) delay = secondsDelay;

            // The session is read before the awaits so the check after the delay can tell whether
            // this chain was stopped or replaced while it waited.
            var current = session;
            // With loop false the last state stays on screen, as NextState finds no key after it
            // and shows nothing.
            await NextState(loop);
            await Task.Delay(TimeSpan.FromSeconds(delay));
            if (session == -1 || session != current) return;
            PlaySlide(loop, delay);
        }

        private async void DoubleTapGesture_Handler(ICoreGestureRecognizer gesture)
        {
            if (!(ElementInfo is StateContainer info)) return;

            foreach (var action in info.Description.Actions)
            {
                // Each CoreReset action with selector "Reset" stops auto-slide and returns to the
                // first state; ShowState does nothing if that state is already shown.
                if (action.Type == ComponentActionType.CoreReset &&
                    action.Selector == "Reset")
                {
                    session = -1;
                    await ShowState(info.StateOrder.FirstOrDefault());
                }
            }
        }

        private async void Message_NewMessage(object obj)
        {
            // Only NewInteraction messages carrying an ITap whose Target matches this element's Id
            // are handled; others are ignored.
            if (obj is IxvelioMessageInteraction message &&
                message.Data is ITap tap &&
                message.Type == IXVELIOMessageType.NewInteraction &&
                tap.Target == ElementInfo?.Id)
            {
                switch (tap.Type)
                {
                    case TapEventType.Next:
                        {
                            await NextState(true);
                            break;
                        }
                    case TapEventType.Previous:
                        {
                            await PreviousState(true);
                            break;
                        }
                    case TapEventType.Id:
                        {
                            // Shows the state named by tap.Content; ShowState ignores it if it is
                            // not a key of States or is already shown.
                            await ShowState(tap.Content);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private async Task PreviousState(bool loop = false)
        {
            if (!(ElementInfo is StateContainer state)) return;

            var foundActive = false;
            // With loop set, the fallback is the last key, used when the active key is first.
            // Example: order A, B, C reversed is C, B, A; active A has nothing after it, so C is
            // shown.
            var targetFrame = loop ? state.StateOrder.Last() : null;
            var reversedStates = state.StateOrder.ToList();
            reversedStates.Reverse();
            foreach (var s in reversedStates)
            {
                if (s.Equals(activeFrame))
                {
                    foundActive = true;
                }
                else if (foundActive)
                {
                    targetFrame = s;
                    break;
                }
            }

            // If activeFrame is not in StateOrder, foundActive stays false and nothing is shown,
            // even in looping mode.
            if (!string.IsNullOrEmpty(targetFrame) & foundActive)
            {
                await ShowState(targetFrame);
            }
        }

        private async Task NextState(bool loop = false)
        {
            if (!(ElementInfo is StateContainer state)) return;

            var foundActive = false;
            // Mirrors PreviousState: with order A, B, C and active C, the loop finds no key after
            // C, so the fallback A is shown when looping and nothing otherwise.
            var targetFrame = loop ? state.StateOrder.FirstOrDefault() : null;
            foreach (var s in state.StateOrder)
            {
                if (s.Equals(activeFrame))
                {
                    foundActive = true;
                }
                else if (foundActive)
                {
                    targetFrame = s;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(targetFrame) & foundActive)
            {
                await ShowState(targetFrame);
            }
        }

        private async Task ShowState(string key)
        {
            var animated = false;
            var transition = 0f;
            // Returns for the key already shown, for a non-StateContainer, and for a key not in
            // States.
            if (activeFrame == key || !(ElementInfo is StateContainer info)
                || info?.States?.ContainsKey(key) != true) return;

            var rectContainer = info.Rect;
            // Animation is used only when a third of TransitionDuration reaches 1: a duration of 3
            // fades over 1, while 2 gives less than 1 and switches at once.
            transition = info.TransitionDuration / 3;
            animated = transition >= 1f;
            var oldKey = activeFrame;
            // activeFrame is set before any await, so a second call for the same key returns early
            // and next or previous steps count from the new key while it loads.
            activeFrame = key;
            OneTapGesture?.View?.RemoveGesture(OneTapGesture);
            DoubleTapGesture?.View?.RemoveGesture(DoubleTapGesture);
            UpSwipe?.View?.RemoveGesture(UpSwipe);
            DownSwipe?.View?.RemoveGesture(DownSwipe);
            LeftSwipe?.View?.RemoveGesture(LeftSwipe);
            RightSwipe?.View?.RemoveGesture(RightSwipe);

            // The container view must be ready before children are added to its parent.
            await View.PrepareView;

            var preElements = await ElementsFromState(key, true);

            // canCreate is false here, so a null or uncached old key gives an empty list; on the
            // first show nothing fades out.
            var oldElements = await ElementsFromState(oldKey);

            InteractionView?.Dispose();
            InteractionView = null;

            // An overlay is built only when some action is not CoreSetVariable. It covers
            // info.Rect, the full state area, rather than the one-point container view.
            if (info.Description.Actions.Find(p => p.Type != ComponentActionType.CoreSetVariable) != null)
            {
                InteractionView = Mvx.IoCProvider.Resolve<IElementView>();
                InteractionView.View.Name = "state-tap";
                InteractionView.View.Alpha = 0.01f;
                InteractionView.ElementRect = rectContainer;
                View?.Parent?.AddSubViewAbove(InteractionView.View, View);

                // ToogleAutoSlide, CoreToogleState and NextState are all served by the single-tap
                // handler, which goes through every action itself.
                if (info.Description.Actions.Find(a => a.Type == ComponentActionType.ToogleAutoSlide) != null)
                {
                    InteractionView.View.AddGesture(OneTapGesture);
                }

                // The double tap is attached when a CoreReset action exists, the action its handler
                // acts on.
                if (info.Description.Actions.Find(a => a.Type == ComponentActionType.CoreReset) != null)
                {
                    InteractionView.View.AddGesture(DoubleTapGesture);
                }

                if (info.Description.Actions.Find(a => a.Type == ComponentActionType.CoreToogleState) != null)
                {
                    InteractionView.View.AddGesture(OneTapGesture);
                }

                if (info.Description.Actions.Find(a => a.Type == ComponentActionType.NextState) != null)
                {
                    InteractionView.View.AddGesture(OneTapGesture);
                }

                // An overlay with no gestures is dropped. One that is kept joins a copy of the new
                // state's elements so it fades in with them, and stays out of the cached list.
                if (InteractionView.View.Gestures.Count > 0)
                {
                    preElements = new List<IElementBase>(preElements) { InteractionView };
                }
                else
                {
                    InteractionView.Dispose();
                    InteractionView = null;
                }
            }

            // Each new element starts at 0.01 alpha and is unhidden, since HiddenElements may have
            // hidden cached elements; it then fades to 1 or is set to 1 at once.
            preElements.ForEach(v =>
            {
                v.View.Alpha = 0.01f;
                v.View.Hidden(false);
                v.Focus(true);
                if (animated)
                {
                    v.View.ApplyAnimation(
                            new CoreViewAnimation { FloatValue = 1f, Type = CoreViewAnimationType.Alpha },
                            transition,
                            0,
                            null,
                            null);
                }
                else
                {
                    v.View.Alpha = 1f;
                }
            });

            var waitTasks = new List<Task>();
            // One completion source per old element makes the method wait for every fade-out
            // callback before the old elements are hidden or disposed.
            oldElements.ForEach(v =>
            {
                var end = new TaskCompletionSource<bool>();
                waitTasks.Add(end.Task);
                if (animated)
                {
                    v.View.ApplyAnimation(
                            new CoreViewAnimation { FloatValue = 0f, Type = CoreViewAnimationType.Alpha },
                            transition,
                            0,
                            null,
                            () =>
                            {
                                end.SetResult(true);
                            });
                }
                else
                {
                    v.View.Alpha = 0.1f;
                    end.SetResult(true);
                }
            });

            await Task.WhenAll(waitTasks);

            // Keeps or releases the old state's elements, depending on whether looping auto-play
            // is configured.
            await HiddenElements(oldKey);
        }

        private async Task<List<IElementBase>> ElementsFromState(string state, bool canCreate = false)
        {
            // Cached lists are returned as they are, so a change by the caller changes the cache.
            if (!string.IsNullOrEmpty(state) && cacheViews.ContainsKey(state))
            {
                return cacheViews[state];
            }

            // Without canCreate an uncached state yields a new empty list that is not cached.
            if (!canCreate || string.IsNullOrEmpty(state)) return new List<IElementBase>();

            if (!(ElementInfo is StateContainer info) || !info.States.ContainsKey(state)) return new List<IElementBase>();

            var list = new List<IElementBase>();

            var groupView = info.States[state];

            // create elements bind and change will show selected state
            var lastView = View;
            foreach (var childElement in groupView.Childs)
            {
                // A null container makes CreateElement offset the child by this container's X and
                // Y, turning state-relative rects into parent coordinates.
                var childEle = await CreateElement(null, childElement, ElementRect);
                if (childEle == null) continue;

                var parentElement = View.Parent;
                // With no parent view there is nowhere to place the element, so it is disposed and
                // left out of the list.
                if (parentElement == null)
                {
                    childEle.Dispose();
                    continue;
                }
                list.Add(childEle);
                // Kept almost invisible until ShowState fades it in, so preloaded states stay out
                // of sight.
                childEle.View.Alpha = 0.01f;
                if (!ListViewsRef.Contains(childEle.View)) ListViewsRef.Add(childEle.View);
                parentElement.AddSubViewAbove(childEle.View, lastView);
                // Children are prepared and loaded one at a time, in Childs order.
                await childEle.View.PrepareView;
                await childEle.LoadContent();
                lastView = childEle.View;
            }

            // create tap region
            var tapsContainer = await CreateTapRegions(ParentElement, groupView, ElementRect);
            foreach (var tapElement in tapsContainer)
            {
                var parentElement = View.Parent;
                if (parentElement == null)
                {
                    tapElement.Dispose();
                    continue;
                }
                list.Add(tapElement);
                tapElement.View.Alpha = 1f;
                if (!ListViewsRef.Contains(tapElement.View)) ListViewsRef.Add(tapElement.View);
                parentElement.AddSubViewAbove(tapElement.View, lastView);
                lastView = tapElement.View;
            }

            // save state elements
            cacheViews[state] = list;

            return list;
        }

        private async Task HiddenElements(string state)
        {
            // Nothing happens for a null key or a state that is not cached.
            if (!(ElementInfo is StateContainer info) || string.IsNullOrEmpty(state) || !cacheViews.ContainsKey(state)) return;

            var list = cacheViews[state];
            var autoSlide = info.Description.Actions.Find(obj => obj.Type == ComponentActionType.CoreSetVariable);
            if (autoSlide != null && (autoSlide.Selector == "PlayOrPause" || autoSlide.Selector == "Play") && !autoSlide.StopAtEnd)
            {
                // In looping auto-play the elements are hidden but kept cached, so the next lap
                // reuses them; otherwise they are disposed and the state is rebuilt on its next
                // visit.
                list.ForEach(v => v.View.Hidden(true));
            }
            else
            {
                RemoveOldElements(list);
                cacheViews.Remove(state);
            }

            // The body runs synchronously; this await only gives the async method something to
            // await.
            await Task.CompletedTask;
        }

        private async Task<IElementBase> CreateElement(IElementBase elementContainer, ISub element, ICoreRect rectContainer)
        {
            var subContainer = pageUtilities.ElementFromSub(element);
            if (subContainer == null) return null;

            // The rect is copied so the source element's Rect is left unchanged. Example: Rect
            // (10, 20) inside a container at (100, 50) becomes (110, 70).
            var rect = CoreRect.Copy(element.Rect);
            if (rectContainer != null)
            {
                rect.X += rectContainer.X;
                rect.Y += rectContainer.Y;
            }

            subContainer.ElementInfo = element;
            subContainer.ElementRect = rect;
            subContainer.PageRender = PageRender;

            if (element.Color != null)
            {
                subContainer?.View?.SetBackgroundColor(element.Color);
            }

            // Nested children get a null rectContainer, so they keep their own rects and are
            // attached to this element through AddSubElement.
            foreach (var e in element.Childs)
            {
                await CreateElement(subContainer, e, null);
            }

            // When a parent container refuses the element, it is disposed and null is returned, so
            // its tap regions are never built.
            if (elementContainer != null && !(await elementContainer.AddSubElement(subContainer)))
            {
                subContainer?.Dispose();
                subContainer = null;
            }

            if (subContainer == null) return null;

            var tapsContainer = await CreateTapRegions(subContainer, element, null);
            foreach (var t in tapsContainer)
            {
                // Tap regions the element refuses are disposed on the spot.
                if (!(await subContainer.AddSubElement(t)))
                {
                    t.Dispose();
                }
            }

            return subContainer;
        }

        private Task<List<IElementBase>> CreateTapRegions(IElementBase element, ISub elementInfo, ICoreRect rectContainer)
        {
            var list = new List<IElementBase>();
            // A null info or null Taps gives an empty list; the work is synchronous and returned
            // as a finished task.
            if (elementInfo?.Taps == null) return Task.FromResult(list);

            foreach (var t in elementInfo.Taps)
            {
                var rectTap = CoreRect.Copy(t.RectLink);
                var tap = pageUtilities.ElementFromSub(t);
                // Taps that pageUtilities cannot turn into an element are skipped.
                if (tap == null) continue;
                if (rectContainer != null)
                {
                    rectTap.X += rectContainer.X;
                    rectTap.Y += rectContainer.Y;
                }
                tap.PageRender = PageRender;
                tap.ElementInfo = t;
                tap.View.Rect = rectTap;
                tap.View.Alpha = 0.01f;

                list.Add(tap);
            }

            return Task.FromResult(list);
        }

        private void RemoveOldElements(IEnumerable<IElementBase> elements)
        {
            // Each element's view is removed from the parent element before the element is
            // disposed; a null sequence does nothing.
            if (elements == null) return;
            foreach (var c in elements)
            {
                ParentElement?.RemoveViewReference(c.View);
                c.Dispose();
            }
        }

        public override void Focus(ICoreRect focusRect)
        {
            base.Focus(focusRect);
        }

        public override void Focus(bool status)
        {
            base.Focus(status);
        }
    }
}
