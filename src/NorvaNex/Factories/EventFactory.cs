/*
 * Every public Create method follows one path: Payload turns a fresh event model into a JObject,
 * the method adds its own fields, and CreateEvent wraps that data in the envelope and passes it to
 * SaveEvent, which inserts it through Repository. EventHubConf is read again on each CreateEvent,
 * so any value set later applies to the next events. Absent inputs such as a null page, pin,
 * exception or device become JSON nulls in the envelope rather than stopping the event.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using NorvaNex.Models;
using NorvaNex.Utils;

namespace NorvaNex.Factories
{
    /// <summary>
    /// Builds each analytics event as an envelope: the event's id and name, the session, the
    /// signed-in user and the app host (EventCacheInfos), the device, the event's own data (with
    /// the page and the learning activity and its context where there is one) and the metadata
    /// with the tracker version and creation time; and stores it as an unsent EventModel that
    /// EventHubService posts.
    /// </summary>
    public class EventFactory : IEventFactory
    {
        IRepository Repository { get; }

        /// <summary>
        /// When this is null, tracker_version is written as null and GetSession receives null.
        /// </summary>
        public EventHubConf EventHubConf { get; set; }

        public EventFactory(IRepository repository)
        {
            Repository = repository;
        }

        public async Task CreateSignInEvent(long duration, bool? success)
        {
            // Sign-in data carries no page or activity, so only the base event model is
            // serialised.
            var data = await Payload(new ObjectEventModel()).ConfigureAwait(false);
            data["duration"] = duration;
            // A null success is kept as a JSON null, so an unknown outcome stays distinct from
            // false.
            data["success"] = success;
            await CreateEvent("sign_in", data).ConfigureAwait(false);
        }

        public async Task CreatePageViewEvent(long duration, long performedAt, IPageModel page, IActivityModel activity)
        {
            // PerformedAt is set here and in CreatePrintScreenEvent, but not for pin events.
            var data = await Payload(new ObjectActivityContextModel { Activity = activity, PerformedAt = performedAt }).ConfigureAwait(false);
            data["duration"] = duration;
            data["page"] = await PageData(page).ConfigureAwait(false);
            await CreateEvent("page_view", data).ConfigureAwait(false);
        }

        public async Task CreatePrintScreenEvent(long performedAt, IPageModel page, IActivityModel activity)
        {
            var data = await Payload(new ObjectActivityContextModel { Activity = activity, PerformedAt = performedAt }).ConfigureAwait(false);
            data["page"] = await PageData(page).ConfigureAwait(false);
            await CreateEvent("print_screen", data).ConfigureAwait(false);
        }

        public async Task CreatePinEvent(bool createPin, IAnnotationModel model, IActivityModel activity)
        {
            var data = await Payload(new ObjectActivityContextModel { Activity = activity }).ConfigureAwait(false);
            data["action"] = createPin ? "create" : "delete";
            // With no model, both pin and page are written as null, while action is still
            // recorded.
            data["pin"] = model == null ? null : new JObject
            {
                ["id"] = model.ServerId,
                ["page_set_id"] = model.PageSetId,
                ["x"] = model.CenterXInPercent,
                ["y"] = model.CenterYInPercent
            };
            // The page is fetched from the annotation itself, so the pin event needs no separate
            // page argument.
            var page = model == null ? null : await model.Page().ConfigureAwait(false);
            data["page"] = await PageData(page).ConfigureAwait(false);
            await CreateEvent("pin", data).ConfigureAwait(false);
        }

        public async Task CreateExceptionEvent(Exception ex)
        {
            var data = await Payload(new ObjectEventModel()).ConfigureAwait(false);
            // A null exception still produces an event whose exception field is null.
            data["exception"] = ex == null ? null : new JObject
            {
                ["type"] = ex.GetType().FullName,
                ["message"] = ex.Message,
                ["stack_trace"] = ex.StackTrace
            };
            await CreateEvent("exception", data).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores the event; an IAnalyticEvent that is not an EventModel is stored as a copy.
        /// </summary>
        public async Task SaveEvent(IAnalyticEvent userEvent)
        {
            // A null event is ignored, so nothing is inserted.
            if (userEvent == null)
                return;

            // A foreign IAnalyticEvent is copied by Sended and Envelope only; none of its other
            // members are carried over.
            var model = userEvent as EventModel ?? new EventModel { Sended = userEvent.Sended, Envelope = userEvent.Envelope };
            await Repository.Insert(model).ConfigureAwait(false);
        }

        async Task CreateEvent(string name, JObject data)
        {
            // Each event counts in the session, or starts a new one after the idle time.
            var session = await UserSessionInteraction.GetSession(Repository, EventHubConf).ConfigureAwait(false);
            // The cache and its active level may be null; the user id, credential type, subscriber
            // and host then become null.
            var cache = EventCacheInfos.Instance;
            var level = cache?.ActiveLevel;

            // If GetSession returns null, each session field is written as null.
            var envelope = new JObject
            {
                ["event_id"] = Guid.NewGuid().ToString(),
                ["event"] = name,
                ["session"] = new JObject
                {
                    ["id"] = session?.Id,
                    ["sequence"] = session?.Sequence,
                    ["udid"] = session?.Udid,
                    ["started_at"] = session?.CreateSession,
                    ["last_interaction"] = session?.LastInteraction
                },
                ["user"] = new JObject
                {
                    ["id"] = level?.UserId,
                    ["credential_type"] = level?.TypeId,
                    ["subscriber"] = level?.Subscriber
                },
                ["app"] = new JObject
                {
                    ["host"] = cache?.ApplicationHost
                },
                ["device"] = await DeviceData().ConfigureAwait(false),
                ["data"] = data,
                ["metadata"] = new JObject
                {
                    ["tracker_version"] = EventHubConf?.TrackerVersion,
                    ["device_created_tstamp"] = EpochTimeUtil.GetNowEpochUtc()
                }
            };

            // Formatting.None stores compact single-line JSON, and Sended false leaves the event
            // waiting to be posted.
            await SaveEvent(new EventModel { Sended = false, Envelope = envelope.ToString(Formatting.None) }).ConfigureAwait(false);
        }

        /// <summary>
        /// JObject.FromObject serialises the model only after Prepare has run, so values set there
        /// are included.
        /// </summary>
        static async Task<JObject> Payload(ObjectEventModel model)
        {
            await model.Prepare().ConfigureAwait(false);
            return JObject.FromObject(model);
        }

        static async Task<JObject> PageData(IPageModel page)
        {
            if (page == null)
                return null;

            // A page without an edition gets a null edition object rather than an empty one.
            var edition = await page.Edition().ConfigureAwait(false);
            return new JObject
            {
                ["page_set_id"] = page.PageSetId,
                ["label"] = page.PageLabel,
                ["section"] = page.SectionName,
                ["title"] = page.Title,
                ["edition"] = edition == null ? null : new JObject
                {
                    ["uid"] = edition.Uid,
                    ["isbn"] = edition.Isbn,
                    ["title"] = edition.Title
                }
            };
        }

        /// <summary>
        /// The device facts, with a fingerprint: the MD5 of those facts.
        /// </summary>
        static async Task<JObject> DeviceData()
        {
            // A null InstanceService or an unresolved IDeviceInfo makes the whole device field
            // null, with no fingerprint.
            var deviceInfo = EventHubInteractions.InstanceService?.Resolve<IDeviceInfo>();
            if (deviceInfo == null)
                return null;

            var model = await deviceInfo.DeviceModel().ConfigureAwait(false);
            var version = await deviceInfo.DeviceVersion().ConfigureAwait(false);
            // When coreSize is null, both screen dimensions are written as null.
            var size = EventHubInteractions.coreSize;
            var device = new JObject
            {
                ["udid"] = deviceInfo.Udid,
                ["type"] = deviceInfo.DeviceType.ToString(),
                ["model"] = model,
                ["version"] = version,
                ["screen_width"] = size?.Width,
                ["screen_height"] = size?.Height,
                ["dpi"] = EventHubInteractions.DPI
            };
            // Null values join as empty text, so udid "u1", type Phone, model "M", version "9", a
            // 1080 by 1920 size and DPI 420 give "u1|Phone|M|9|1080|1920|420", and with no size
            // the result is "u1|Phone|M|9|||420". A change to any of these values changes the
            // fingerprint.
            device["fingerprint"] = Md5.Hash(string.Join("|", deviceInfo.Udid, deviceInfo.DeviceType, model, version, size?.Width, size?.Height, EventHubInteractions.DPI));
            return device;
        }
    }
}
