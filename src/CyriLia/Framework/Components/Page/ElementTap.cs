/*
 * Builds a button element whose taps run the tap description held in ElementInfo, which must be an
 * ITap. A tap can also fire automatically after focus is gained. InternalExecuteTap reports the
 * tap with page and publication ids, then dispatches on the tap's type: event messages, closing
 * pages, dynamic pages, external links, audio or content messages. It then runs each nested tap
 * through ExecuteTap, so each child has its own error reporting. eventToken is renewed on every
 * focus change, so a delayed automatic tap scheduled under an earlier focus is dropped. Audio
 * playback time is measured between the player's play and stop callbacks and sent as an
 * interaction.
 */
namespace CyriLia.Framework.Components.Page
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using MvvmCross;
    using MvvmCross.Plugin.Messenger;
    using Newtonsoft.Json;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Components.ServicesBridge.Views;
    using CyriLia.Framework.Manager;
    using CyriLia.Framework.Manager.RichPacks;
    using CyriLia.Framework.Manager.RichPacks.Content;
    using CyriLia.Framework.Manager.RichPacks.Events;
    using CyriLia.Framework.Manager.RichPacks.SubElements;
    using CyriLia.Framework.Model;
    using CyriLia.Framework.Notification;
    using CyriLia.Framework.Repository;
    using CyriLia.Framework.Utilities;
    using CyriLia.Framework.Utilities.Enum;

    [InstanceIoC(SpecificType = typeof(IElementTap))]
    public class ElementTap : ElementBase, IElementTap
    {
        public override ICoreView View
        {
            get { return this.buttonView; }
        }

        private ICoreButton buttonView;
        private IRepository repository;
        private IMvxMessenger messenger;
        private ICoreAudio audio;
        /// <summary>
        /// Token of the current focus. It is set from the current time's hash on every Focus call
        /// and to -1 on dispose; a scheduled tap fires only while it still matches.
        /// </summary>
        private int eventToken;
        private bool disposed;
        /// <summary>
        /// Keeps ButtonSelected from being subscribed twice if AddDelegates runs again.
        /// </summary>
        private bool withDelegate;
        public override void CreateViews()
        {
            base.CreateViews();
            this.repository = Mvx.IoCProvider.Resolve<IRepository>();
            this.messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            this.buttonView = this.CreateView<ICoreButton>();
            this.buttonView.Name = "Teste";
            // Must follow creation of buttonView, since it subscribes to that view's event.
            AddDelegates();
        }
        private void AddDelegates()
        {
            if (this.withDelegate) return;

            this.buttonView.ButtonSelected += ButtonViewOnOneTapListen;

            this.withDelegate = true;

        }

        /// <summary>
        /// Runs at most once, and only when disposing is true. Setting eventToken to -1 means a
        /// pending ScheduleTap holding an earlier token no longer matches and drops its tap.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (this.disposed || !disposing) return;
            this.disposed = true;

            this.repository = null;
            this.messenger = null;
            this.eventToken = -1;
            this.audio?.Dispose(); this.audio = null;
        }

        public override void Focus(bool withFocus)
        {
            base.Focus(withFocus);
            // The token is renewed on both gaining and losing focus, so losing focus also cancels
            // a pending delayed tap.
            this.eventToken = DateTime.Now.GetHashCode();

            if (!(this.ElementInfo is ITap tap)) return;
            // Automatic taps run only when focus is gained and the tap has StartAuto set.
            if (!withFocus || !tap.StartAuto) return;
            
            var delay = tap.Delay;

            // Delay is in seconds, e.g. 1.5 becomes 1500 ms. Zero or a negative delay runs the tap
            // immediately and synchronously.
            if (delay > 0) ScheduleTap((int)(delay * 1000), this.buttonView, this.eventToken);
            else ButtonViewOnOneTapListen(this.buttonView);

        }
        /// <summary>
        /// Awaits the delay, then compares tokens. For example, a tap scheduled with token A is
        /// dropped if Focus ran again meanwhile and set token B. Exceptions from the tap itself are
        /// caught in ExecuteTap.
        /// </summary>
        private async void ScheduleTap(int delay, ICoreButton button, int eventToken)
        {
            await Task.Delay(delay);
            if (this.eventToken != eventToken) return;
            ButtonViewOnOneTapListen(button);
        }

        /// <summary>
        /// Handles both ButtonSelected and automatic taps. The view argument is ignored;
        /// ElementInfo supplies the tap.
        /// </summary>
        private void ButtonViewOnOneTapListen(ICoreView view)
        {
            if (!(this.ElementInfo is ITap tap)) return;
            this.ExecuteTap(tap);
        }

        /// <summary>
        /// Turns any exception into an error system message instead of letting it reach the button
        /// event or the parent tap's loop over nested taps.
        /// </summary>
        private void ExecuteTap(ITap tap)
        {
            try
            {
                this.InternalExecuteTap(tap);
            }
            catch (Exception ex)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
            }
        }
        private void InternalExecuteTap(ITap tap)
        {
            if (tap == null) return;

            // The interaction report is sent only when the element belongs to a rendered root
            // page; the tap's action still runs without one.
            var renderer = this.PageRender?.RootPage;

            if (renderer != null)
            {
                var tapDic = new Dictionary<string, object>{
                    {"page", renderer.Model.PageSetId},
                    {"publication_id", renderer.Model.EditionFK},
                    {"object_id",tap.Id}
                };
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.Tap, tapDic).Send();
            }
            // Plain and S-prefixed types map to the same action. The quiz and hotspot types only
            // send an event. A type with no case does nothing, but its nested taps still run.
            switch (tap.Type)
            {
                // The page's config names a tap's type Event, Close, CloseAll, Dynamic, Link, Video
                // or Audio.
                case TapEventType.Event:
                case TapEventType.SEvent: SendEvent(tap); break;
                case TapEventType.Close:
                case TapEventType.SCloseCurrent: CloseCurrentPage(tap); break;
                case TapEventType.CloseAll:
                case TapEventType.SCloseAll: CloseAllDynamics(tap); break;
                case TapEventType.Dynamic:
                case TapEventType.SPageDynamic: ShowDynamic(tap); break;
                case TapEventType.Link:
                case TapEventType.SLink: ShowLink(tap); break;
                case TapEventType.SNumberQuiz: SendEvent(tap); break;
                case TapEventType.STextQuiz: SendEvent(tap); break;
                case TapEventType.SHotSpot: SendEvent(tap); break;
                case TapEventType.SFileHotspot: SendEvent(tap); break;
                case TapEventType.Video:
                case TapEventType.SVideo: ShowVideo(tap); break;
                case TapEventType.Audio:
                case TapEventType.SAudio: PlayAudio(tap); break;
                case TapEventType.SContentMessage: 
                case TapEventType.SContext:
                case TapEventType.SPageChange:
                    DispathMessage(tap);break;
            }
            // Nested taps run after the parent's action, in list order, each wrapped by
            // ExecuteTap.
            tap.Taps.ForEach(this.ExecuteTap);
        }

        /// <summary>
        /// The handler is chosen by tap.Id compared in lower case. The payload is Content split on
        /// ':', e.g. "3:7" becomes ["3","7"]. Ids with no case do nothing.
        /// </summary>
        private void SendEvent(ITap tap)
        {
            if (tap == null || tap.Id == null) return;

            var payload = tap.Content?.Split(':');

            var handerMessage = tap.Id.ToLower();

            switch (handerMessage)
            {        
                case "dpreaderselectpageid":
                    IxvelioMessageInteraction.Create(IXVELIOMessageType.UserSelectedPage, payload).Send();
                break;

                case "dpreaderselectpagelabel":
                    IxvelioMessageInteraction.Create(IXVELIOMessageType.UserSelectedPageLabel, payload).Send();
                break;

                case "opencontent":
                {
                    // Expects Content to be a JSON object of string values, e.g.
                    // {"contentUid":"x","sectionOrder":"2","pageOrder":"5"}.
                    var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(tap.Content);

                    if(data.ContainsKey("contentTitle")){
                        IxvelioMessageInteraction.Create(IXVELIOMessageType.UserInteraction, data["contentTitle"]).Send();
                    }

                    if (data.ContainsKey("contentUid"))
                    {
                        if (data.ContainsKey("sectionOrder") && data.ContainsKey("pageOrder"))
                        {
                            // An unparsable order becomes 0, since TryParse sets its out value to
                            // 0 on failure.
                            Int32.TryParse(data["sectionOrder"], out int sectionIndex);
                            Int32.TryParse(data["pageOrder"], out int order);

                            IPageModel pageModel = Mvx.IoCProvider.Resolve<IPageModel>();
                            pageModel.EditionFK = this.PageRender.Model.EditionFK;
                            pageModel.SectionIndex = sectionIndex;
                            pageModel.Order = order;

                            // The requested page position is stored on the session service before
                            // the contentUid message is sent.
                            Mvx.IoCProvider.Resolve<Manager.Session.SessionService>().PageIndexRequested = pageModel;
                        }

                        IxvelioMessageInteraction.Create(IXVELIOMessageType.UserInteraction, data["contentUid"]).Send();
                    }
                }   
                break;

                case "openlastcontent":
                    IxvelioMessageInteraction.Create(IXVELIOMessageType.OpenLastCommonItem, payload).Send();
                break;
            }
        }   

        private void CloseCurrentPage(ITap tap)
        {
            if (this.PageRender == null) return;
            // Fades alpha to 0 while removing this page from its context.
            var animation = new CoreViewAnimation { FloatValue = 0, Type = CoreViewAnimationType.Alpha };
            this.PageRender.RemoveFromContext(animation);
        }

        private void CloseAllDynamics(ITap tap)
        {
            if (this.PageRender == null) return;
            this.PageRender.RootPage.RemoveAllDynamics(new CoreViewAnimation { FloatValue = 0, Type = CoreViewAnimationType.Alpha });
        }

        /// <summary>
        /// Looks for the dynamic page whose Id matches tap.Id and whose orientation matches the
        /// root page's current one; nothing happens if none does. Being async void, it returns to
        /// InternalExecuteTap at the first pending await, so nested taps can run while rendering
        /// continues.
        /// </summary>
        private async void ShowDynamic(ITap tap)
        {
            if (this.PageRender == null || string.IsNullOrEmpty(tap.Id)) return;
            var orientation = this.PageRender.RootPage.Orientation;
            var pageToAdd = this.PageRender.RootPage.RichPack.DynamicList.Find(page1 => page1.Id == tap.Id && page1.Orientation == orientation);
            if (pageToAdd == null) return;

            var dynamic = Mvx.IoCProvider.Resolve<IPageView>();
            dynamic.LayerManagerDisabled = true;
            dynamic.CustomPageId = tap.Id;
            dynamic.PageRect = tap.Rect;
            dynamic.RootPage = this.PageRender.RootPage;
            // The view is added to the root page before rendering starts. A failed render is
            // reported as ExecuteTap reports a failed tap.
            this.PageRender.RootPage.AddDynamic(dynamic);
            try
            {
                await dynamic.StartRender(pageToAdd.Subs);
            }
            catch (Exception ex)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
            }
        }

        private void ShowLink(ITap tap)
        {
            var deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            // Opens tap.Uri through the device service.
            deviceInfo.OpenExternalUrl(tap.Uri, true);
        }

        private void ShowVideo(ITap tap)
        {
            var pageRender = this.PageRender;
        }
        
        /// <summary>
        /// The player is created on the first audio tap and then reused, so its listeners are
        /// attached once. Later taps load a new Uri into the same player and play it.
        /// </summary>
        private void PlayAudio(ITap tap)
        {
            if (audio == null){
                this.audio = Mvx.IoCProvider.Resolve<ICoreAudio>();
                this.audio.PlayListen += RegisterPlayEvent;
                this.audio.StopListen += RegisterStopEvent;
            }

            this.audio.LoadUri(tap.Uri);
            this.audio.Play();
        }

        /// <summary>
        /// Start of the current playback measurement. It is set on play and reset after each stop
        /// report.
        /// </summary>
        private DateTime initializedInteraction;

        /// <summary>
        /// Sends the whole tap object as the payload of a render-content message.
        /// </summary>
        private void DispathMessage(ITap tap)
        {
            IxvelioMessageInteraction.Create(IXVELIOMessageType.RenderContent, tap).Send();
        }

        private void RegisterPlayEvent()
        {
            this.initializedInteraction = DateTime.UtcNow;
        }
        /// <summary>
        /// Elapsed time is now minus the last start, e.g. a stop 4.25 s after play gives 4250 ms.
        /// The start is reset to now, so a second stop without a new play measures from this stop.
        /// The report is sent only when both page ids are non-null.
        /// </summary>
        private void RegisterStopEvent()
        {
            var nowDate = DateTime.UtcNow;
            var diff = nowDate - this.initializedInteraction;
            this.RegisterPlayEvent();

            var renderer = this.PageRender?.RootPage;

            if (renderer?.Model?.PageSetId != null && renderer?.Model?.EditionFK != null)
            {
                var tapDic = new Dictionary<string, object>{
                    {"page", renderer.Model.PageSetId},
                    {"publication_id", renderer.Model.EditionFK},
                    {"elapsed_time",(long)diff.TotalMilliseconds}
                };
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.Audio, tapDic).Send();
            }
        }
    }
}
