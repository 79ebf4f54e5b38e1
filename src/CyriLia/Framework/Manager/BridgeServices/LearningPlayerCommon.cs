/*
 * Connects a web page to the native learning player through bridge commands and through the Action
 * properties the native side subscribes to. Setup copies the page's layout into read-only
 * properties and raises ConfigUpdated. ShowContent, ShowOrHide and Animate turn page requests into
 * calls on RequestContent, ShowOrHideContent and RequestAnimation. Traffic in the other direction
 * uses the persistent callback ids that the page registers through ContentInfoRequestHandler and
 * ActiveContentHandler. RequestContentInfo parks a TaskCompletionSource in ContentInfoMap and
 * sends a request on the kept callback, and ContentInfo completes that task when the page answers.
 * The request handler therefore has to be registered before requests are made, otherwise they
 * complete at once with the default value.
 */
using Android.App;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(ILearningPlayerPluginCommon))]
    public class LearningPlayerCommon : BaseCordovaPlugin, ILearningPlayerPluginCommon
    {
        public void Initialize()
        {
            
        }

        /// <summary>
        /// The margin, width, index and ContentManager values are set only by Setup, which copies
        /// them from the page's JSON.
        /// </summary>
        public int MarginTop { get; private set; }

        public int MarginLeft { get; private set; }

        public int MarginRight { get; private set; }

        public int MarginBottom { get; private set; }

        public int TotalIndex { get; private set; }

        public int CurrentIndex { get; private set; }

        public int Width { get; private set; }

        public bool ContentManager { get; private set; }

        /// <summary>
        /// Raised by Setup only after every layout property has been copied, so a listener reads a
        /// complete set.
        /// </summary>
        public Action ConfigUpdated { get; set; }

        public Action<ICoreRect> ShowOrHideContent { get; set; }

        public Action<WrapperLearningPlayerContent> ReceiveContent { get; set; }

        public Action<int> RequestContent { get; set; }

        public Action<List<ICoreViewAnimation>> RequestAnimation { get; set; }

        public LearningPlayerCommon(ILearningContentService contentService, ILearningService learningService) {
            // Both maps use the same string id as key: one holds the waiting task and the other
            // holds the type the reply must be deserialized into.
            ContentInfoMap = new Dictionary<string, TaskCompletionSource<object>>();
            ContentTypeMap = new Dictionary<string, Type>();

            ContentService = contentService;
            LearninService = learningService;
        }

        protected override void Dispose(bool disposing)
        {
            // The native subscriptions and any pending request entries are dropped before the base
            // class is disposed.
            plugin = null;
            ConfigUpdated = null;
            ShowOrHideContent = null;
            ReceiveContent = null;
            RequestContent = null;
            RequestAnimation = null;
            ContentInfoMap.Clear();
            ContentTypeMap.Clear();
            base.Dispose(disposing);
        }

        public void Setup(ICDVCommand command)
        {
            try
            {
                // A missing argument, invalid JSON or a JSON null (a NullReferenceException on the
                // next line) is caught below: it is reported as an app error and the page gets
                // ERROR.
                WrapperLearningPlayer data = JsonConvert.DeserializeObject<WrapperLearningPlayer>(command.Arguments[0]);
                MarginTop = data.MarginTop;
                MarginLeft = data.MarginLeft;
                MarginBottom = data.MarginBottom;
                MarginRight = data.MarginRight;
                Width = data.Width;
                TotalIndex = data.TotalIndex;
                CurrentIndex = data.CurrentIndex;
                ContentManager = data.ContentManager;
            }
            catch (Exception err)
            {
                IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            this.ConfigUpdated?.Invoke();
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        /// <summary>
        /// Missing keys stay -1, which marks them as unspecified. With no argument or invalid JSON,
        /// null is passed on, and the page always receives OK.
        /// </summary>
        public void ShowOrHide(ICDVCommand command)
        {
            ICoreRect rect = null;
            try {
                if (command.Arguments.Count > 0) {
                    // With {"x":10,"y":20} the result is X=10, Y=20, Width=-1, Height=-1.
                    CoreRect r = new CoreRect(-1, -1, -1, -1, false);
                    // Values that are not whole numbers fail to deserialize; the exception is
                    // swallowed before rect is assigned, so the subscriber receives null.
                    Dictionary<string, int> data = JsonConvert.DeserializeObject<Dictionary<string, int>>(command.Arguments[0]);
                    if (data.ContainsKey("width")) {
                        r.Width = data["width"];
                    }
                    if (data.ContainsKey("height")) {
                        r.Height = data["height"];
                    }
                    if (data.ContainsKey("x")) {
                        r.X = data["x"];
                    }
                    if (data.ContainsKey("y")) {
                        r.Y = data["y"];
                    }
                    rect = r;
                }
            } catch (Exception) {
            }
            ShowOrHideContent?.Invoke(rect);
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        #region Content

        /// <summary>
        /// Callback ids that the page registers once; replies on them keep the callback open, so
        /// each can carry many pushes.
        /// </summary>
        private string contentInfoRequestCallback;
        private string activeContentCallback;

        private Dictionary<string, TaskCompletionSource<object>> ContentInfoMap { get; set; }
        private Dictionary<string, Type> ContentTypeMap { get; set; }

        public void ContentInfoRequestHandler(ICDVCommand command)
        {
            // A later registration replaces the earlier id, and requests after that go to the new
            // callback.
            this.contentInfoRequestCallback = command.CallbackIdentifier;
        }

        public void ActiveContentHandler(ICDVCommand command)
        {
            this.activeContentCallback = command.CallbackIdentifier;
        }

        private ILearningContentService ContentService { get; }
        private ILearningService LearninService { get; }

        public async void RegisterActiveOffer(ICDVCommand command)
        {
            try
            {
                String offerId = command.Arguments[0];
                // The offer is refreshed from the content service with the given id before it is
                // registered as the active offer; the page gets OK only after both steps.
                var learningOffer = await this.ContentService.UpdateOffer(offerId, null);
                this.LearninService.RegisterOffer(learningOffer);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception err)
            {
                // The failing command is attached to the exception data so that the error message
                // includes it.
                err.Data["command"] = command;
                IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        public void ShowContent(ICDVCommand command)
        {
            try
            {
                // The index arrives as text; a non-numeric value throws a FormatException and the
                // page gets ERROR.
                int contentIndex = Convert.ToInt32(command.Arguments[0].ToString());
                RequestContent?.Invoke(contentIndex);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception err)
            {
                IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Reply from the page to a RequestContentInfo call. Argument 0 must match a pending id, or
        /// the lookup throws and ERROR is returned. The entry is removed before the task is
        /// completed, so a later request for the same id starts a new round trip.
        /// </summary>
        public void ContentInfo(ICDVCommand command)
        {
            try
            {
                string contentId = command.Arguments[0].ToString();
                var source = ContentInfoMap[contentId];
                Type valueType = ContentTypeMap[contentId];
                this.ContentInfoMap.Remove(contentId);
                this.ContentTypeMap.Remove(contentId);
                object content;
                try
                {
                    // Argument 1 is deserialized into the type recorded by RequestContentInfo for
                    // this id.
                    content = JsonConvert.DeserializeObject(command.Arguments[1], valueType);
                }
                catch (Exception)
                {
                    // The waiting caller is released with null, and rethrowing sends the failure
                    // to the outer handler, which answers ERROR.
                    source.TrySetResult(null);
                    throw;
                }
                source.TrySetResult(content);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception err)
            {
               IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
               ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        public async Task<T> RequestContentInfo<T>(int contentIndex)
        {
            // The map key is the index written as decimal text, e.g. 3 becomes "3", and the page's
            // ContentInfo reply must use that text as argument 0.
            string contentId = contentIndex.ToString();
            // A second request for an id that is still pending awaits the same task and sends
            // nothing new to the page.
            if (ContentInfoMap.ContainsKey(contentId))
            {
                return (T) await ContentInfoMap[contentId].Task;
            }

            TaskCompletionSource<object> source = new TaskCompletionSource<object>();
            if (string.IsNullOrEmpty(this.contentInfoRequestCallback)) {
                // With no request handler registered, the task completes at once with default(T)
                // and nothing is stored or sent.
                source.SetResult(default(T));
            } else {
                this.ContentInfoMap[contentId] = source;
                this.ContentTypeMap[contentId] = typeof(T);
                // For index 3 the page receives {"content_index":3} on the kept request callback.
                var jsonPacket = JsonConvert.SerializeObject(new Dictionary<string,int>(){{"content_index",contentIndex}});
                ResponseWithStatusAsString(CDVResponseStatus.OK, this.contentInfoRequestCallback, jsonPacket, true);
            }            
            return (T) await source.Task;
        }

        public async Task<T> RequestContentInfo<T>(string contentJson)
        {
            // The JSON text is both the map key and the payload pushed to the page, so the page's
            // reply must repeat it exactly as argument 0.
            if (ContentInfoMap.ContainsKey(contentJson))
            {
                return (T) await ContentInfoMap[contentJson].Task;
            }

            TaskCompletionSource<object> source = new TaskCompletionSource<object>();
            if (string.IsNullOrEmpty(this.contentInfoRequestCallback)) {
                source.SetResult(default(T));
            } else {
                this.ContentInfoMap[contentJson] = source;
                this.ContentTypeMap[contentJson] = typeof(T);
                ResponseWithStatusAsString(CDVResponseStatus.OK, this.contentInfoRequestCallback, contentJson, true);
            }            
            return (T) await source.Task;
        }

        public async void ActiveContentIndex(int index)
        {
            // Until the page registers its active-content handler, the method waits two seconds
            // and calls itself again, so it keeps polling until a callback exists.
            if(string.IsNullOrEmpty(this.activeContentCallback))
            {
                await Task.Delay(2000);
                ActiveContentIndex(index);
            }
            else
            {
                // For index 2 the page receives {"content_index":2} on the kept active-content
                // callback.
                var jsonPacket = JsonConvert.SerializeObject(new Dictionary<string,int>(){{"content_index",index}});
                ResponseWithStatusAsString(CDVResponseStatus.OK, this.activeContentCallback, jsonPacket, true);
            }
        }

        #endregion


        #region Interaction

        public async void RegisterInteraction(ICDVCommand command)
        {
            try
            {
                WrapperActivityInteraction wrapper = JsonConvert.DeserializeObject<WrapperActivityInteraction>(command.Arguments[0]);

                if(wrapper == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }

                // Argument 1 is optional; "true" or "false" in any letter case parse, and any
                // other text throws a FormatException that leads to ERROR.
                if (command.Arguments.Count > 1)
                {
                    bool isCurrent = Convert.ToBoolean(command.Arguments[1]);
                    if (isCurrent)
                    {
                        var active = this.LearninService.ActiveActivity();
                        if (active != null)
                        {
                            // The activity id from the page is replaced only when the caller asks
                            // for the current activity and one is active.
                            wrapper.ActivityId = active.ServerId;
                        }
                    }
                }

                var data = await wrapper.Result();
                // Because of ConfigureAwait(false), the response below may be sent from a
                // thread-pool thread. The boolean result from the service decides OK or ERROR.
                var result = await this.LearninService.RegisterInteraction(data).ConfigureAwait(false);
                ResponseWithStatus(result ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
            catch(Exception err) {
                IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }
        #endregion


        #region Visibility

        public void Animate(ICDVCommand command)
        {
            try 
            {
                // Argument 0 is a JSON array of objects that each have "type" and "value" keys; a
                // missing key throws and the page gets ERROR.
                List<Dictionary<string, object>> data = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(command.Arguments[0]);
                List<ICoreViewAnimation> animations = new List<ICoreViewAnimation>();
                foreach (var touch in data) {
                    CoreViewAnimation animation = new CoreViewAnimation();
                    CoreViewAnimationType type;
                    // If the type name does not parse, type keeps the enum's default value and the
                    // entry is still added.
                    Enum.TryParse(touch["type"].ToString(), out type);
                    double value = Convert.ToDouble(touch["value"].ToString());
                    animation.Type = type;
                    // The value is parsed as a double and then narrowed to float.
                    animation.FloatValue = (float)value;
                    animations.Add(animation);
                }

                // An empty array produces no animation request.
                if(animations.Count == 0)
                {
                    return;
                }
                RequestAnimation?.Invoke(animations);
            }
            catch(Exception err)
            {
                IxvelioSystemMessage.Create(SystemMessageType.ErrorApp, err).Send();
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }
        #endregion
    }

}
