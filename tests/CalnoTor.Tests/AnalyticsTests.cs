/*
 * End-to-end tests that drive the running app through AppHost and check what it records and sends:
 * analytics events stored as EventModel rows and posted to the event hub, UserInteraction rows for
 * page views, push registrations with their tags, crash and error reports, and download
 * notifications. Most tests first wait with AppHost.WaitFor for something the app sets up on its
 * own, such as the analytics config, library tracking or the edition service's address, and fail
 * with a message if it never comes. Signing in and out goes through the PaywallPlugin via
 * app.Exec, and each test that signs in signs out in a finally block, so the next test in the
 * shared "app" collection starts signed out. New rows are told from old ones by a unique marker or
 * by an Id above the largest Id seen before the action. Hub registrations are read from
 * NotificationHub.Registered and uploaded events from EventHubs.Events, each under a lock on its
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Push;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Views;
using DrabeRa.Android;
using MvvmCross;
using Newtonsoft.Json.Linq;
using NorvaNex;
using NorvaNex.Models;
using NorvaNex.Utils;
using StandInServer;
using Xunit;
using Hub = WindowsAzure.Messaging.NotificationHub;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Analytics and interaction history; push, crash reporting and download
    /// notifications.
    /// </summary>
    [Collection("app")]
    public class AnalyticsTests
    {
        /// <summary>
        /// One host shared by every test in the "app" collection, which xUnit runs one test at a
        /// time, so state left by one test is seen by the next.
        /// </summary>
        private readonly AppHost app = AppHost.Instance;
        /// <summary>
        /// Upper bound for waits on work the app does at startup; shorter timeouts for single steps
        /// are passed where they are used.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(40);

        /// <summary>
        /// Resolved from the MvvmCross container on every access, not cached, so it is always the
        /// repository the app currently has registered.
        /// </summary>
        private static IRepository Repository => Mvx.IoCProvider.Resolve<IRepository>();

        /// <summary>
        /// The analytics settings from the server's module config, once the app has read them.
        /// </summary>
        private static EventHubConf Conf()
        {
            // Polls until the app has read its module config, failing after 40 seconds with a
            // message instead of going on with a null config.
            Assert.True(AppHost.WaitFor(() => EventHubService.EventHubConf != null, Wait), "the analytics config was not read");
            return EventHubService.EventHubConf;
        }

        /// <summary>
        /// Polls for up to 10 seconds for the last event whose envelope contains the marker, then
        /// fetches that row by its Id and returns it.
        /// </summary>
        private static async Task<EventModel> StoredEvent(string marker)
        {
            EventModel found = null;
            // The assignment inside the lambda keeps the match, so it can be used once the wait
            // returns.
            Assert.True(AppHost.WaitFor(() => (found = Repository.GetAll<EventModel>().Result.LastOrDefault(e => e.Envelope.Contains(marker))) != null, TimeSpan.FromSeconds(10)), "no event " + marker);
            return await Repository.Get<EventModel>(found.Id);
        }

        /// <summary>
        /// Credentials go as a JSON array of two strings; any result status other than Ok fails the
        /// test.
        /// </summary>
        private void SignIn(string login, string password) =>
            Assert.Equal("Ok", app.Exec("PaywallPlugin", "Authenticate", new JArray(login, password).ToString()).ResultStatus.ToString());

        private void SignOut() => Assert.Equal("Ok", app.Exec("PaywallPlugin", "Logout", "[]").ResultStatus.ToString());

        /// <summary>
        /// The job: the shelf's token from GCM is registered; a reader signs in and out; the sign-in is
        /// stored as an event that the uploader, within its minute, posts to the hub with a valid
        /// signature and then marks sent; the token is registered again with her tags, and again
        /// without them.
        /// </summary>
        [Fact]
        public async Task SignInIsTrackedAndUploadedAndPushFollowsTheUser()
        {
            // Called only for its wait, so nothing below runs before the analytics config is read.
            Conf();
            // The shelf must be the top activity; it is also the context that starts the
            // registration service.
            var shelf = Assert.IsType<ShelfView>(ActivityStack.Top);
            // The service type is looked up by its full name in the assembly that holds ShelfView,
            // then started from the shelf on the main thread.
            var registration = Type.GetType("CyriLia.Framework.Manager.Push.RegistrationIntentService, " + typeof(ShelfView).Assembly.FullName);
            AppHost.OnMain(() => shelf.StartService(new Android.Content.Intent(shelf, registration)));
            var push = Mvx.IoCProvider.Resolve<ICorePush>();
            // The token is set only once the service has run, so this wait also shows that the
            // service started.
            Assert.True(AppHost.WaitFor(() => push.Token != null, Wait));
            var token = (string)push.Token;
            // Largest event Id before the sign-in, or the Id type's default when there are none;
            // only later rows count as this test's.
            var before = Repository.GetAll<EventModel>().Result.Select(e => e.Id).DefaultIfEmpty().Max();

            SignIn("ana@example.org", "ana-secret");
            try
            {
                // A registration for this token that carries the signed-in user's tag shows that
                // sign-in registered the device again.
                Assert.True(AppHost.WaitFor(() => Registrations(token).Any(r => r.Item3.Contains("userId:1")), Wait));
                var tags = Registrations(token).Last().Item3;
                Assert.Contains("appName:CalnoTor", tags);
                Assert.Contains("deviceUdid:" + Mvx.IoCProvider.Resolve<IDeviceInfo>().Udid, tags);
                // A deviceModel tag must hold no spaces or commas.
                Assert.DoesNotContain(tags, t => t.StartsWith("deviceModel:") && (t.Contains(' ') || t.Contains(',')));
                EventModel signIn = null;
                // The sign_in event must be stored within 10 seconds, with an Id above the one
                // taken before signing in.
                Assert.True(AppHost.WaitFor(() => (signIn = Repository.GetAll<EventModel>().Result.FirstOrDefault(e => e.Id > before && e.Envelope.Contains("\"sign_in\""))) != null, TimeSpan.FromSeconds(10)));
                var envelope = JObject.Parse(signIn.Envelope);
                Assert.True((bool)envelope["data"]["success"]);
                Assert.Equal("1", (string)envelope["user"]["id"]);

                // Within the upload interval the hub has it, and the row is marked sent.
                Assert.True(AppHost.WaitFor(() => Repository.Get<EventModel>(signIn.Id).Result.Sended, TimeSpan.FromSeconds(75)), "not uploaded");
                // The hub must hold this event_id exactly once, so one upload was made and not
                // repeated.
                lock (EventHubs.Events)
                    Assert.Single(EventHubs.Events, e => (string)e.Value["event_id"] == (string)envelope["event_id"]);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests do not start signed in.
                SignOut();
            }
            // After sign-out the newest registration for the token carries userId:undefined
            // instead of the user's id.
            Assert.True(AppHost.WaitFor(() => Registrations(token).Last().Item3.Contains("userId:undefined"), Wait));
        }

        /// <summary>
        /// Waits up to 20 seconds for a ReaderView on top whose web views include one whose last
        /// data: URL contains the text, and returns that web view so the test can load further URLs
        /// into it.
        /// </summary>
        private static Android.Webkit.WebView Chapter(string text)
        {
            Android.Webkit.WebView shown = null;
            Assert.True(AppHost.WaitFor(() => (shown = ActivityStack.Top is ReaderView reader
                ? AppHost.WebViews(reader.Window.DecorView).FirstOrDefault(w => w.Requests.LastOrDefault(r => r.StartsWith("data:"))?.Contains(text) == true)
                : null) != null, TimeSpan.FromSeconds(20)), "the reader does not show " + text);
            return shown;
        }

        /// <summary>
        /// The job on the stand-in server's EPUB edition 106: a signed-in reader opens it, turns two
        /// pages of its first chapter (the chapter page tells which of its pages are on screen) and
        /// closes it. Each page left is a page_view event, uploaded within the interval, and an
        /// interaction row.
        /// </summary>
        [Fact]
        public async Task ReadingAnEditionIsTrackedAndUploaded()
        {
            Conf();
            // Interaction rows are checked below, so library tracking must be on first.
            Assert.True(AppHost.WaitFor(() => EvteLin.EvteLin.LibraryTrackEnabled, Wait));
            var urls = Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IUrlService>();
            // Downloading needs the edition service's address, which is only known once the
            // service list is read.
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(CyriLia.Framework.Net.ServiceType.Edition).Result != null, Wait));
            var before = Repository.GetAll<EventModel>().Result.Select(e => e.Id).DefaultIfEmpty().Max();
            // Largest UserInteraction Id before reading, found the same way as the event baseline.
            var rowsBefore = Repository.GetAll<EvteLin.Models.UserInteraction>().Result.Select(r => r.Id).DefaultIfEmpty().Max();

            SignIn("ana@example.org", "ana-secret");
            try
            {
                // The argument is a JSON array holding one array of edition ids.
                Assert.Equal("Ok", app.Exec("EditionPlugin", "DownloadEditionsById", "[[106]]").ResultStatus.ToString());
                await Task.Delay(3500); // the shelf takes no second opening within three seconds of another
                // Opens edition 106 on the shelf; the first chapter must then show in the reader.
                app.Exec("ShelfPlugin", "OpenEdition", "[\"106\"]", 0);
                var chapter = Chapter("on a tram in Lisbon");
                foreach (var pages in new[] { "0", "1", "2" })
                {
                    AppHost.OnMain(() => chapter.LoadUrl("activepages://" + pages));
                    await Task.Delay(600);
                }
                // Going back closes the reader, which leaves page 2 as well.
                AppHost.OnMain(ActivityStack.Back);
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));

                List<EventModel> views = null;
                // Exactly three page_view events, one for each page left, newer than the baseline.
                Assert.True(AppHost.WaitFor(() => (views = Repository.GetAll<EventModel>().Result.Where(e => e.Id > before && e.Envelope.Contains("\"page_view\"")).ToList()).Count == 3, TimeSpan.FromSeconds(10)));
                var pagesViewed = views.Select(e => JObject.Parse(e.Envelope)["data"]).ToList();
                Assert.Equal(new[] { "0", "1", "2" }, pagesViewed.Select(d => (string)d["page"]["label"]));
                Assert.All(pagesViewed, d => Assert.Equal("Lisbon", (string)d["page"]["section"]));
                // Only the first two durations are bounded: each spans one 600 ms delay, which
                // must land within 500 to 1500 ms.
                Assert.All(pagesViewed.Take(2), d => Assert.InRange((long)d["duration"], 500, 1500));

                // Rows come in the order the pages were left, each tied to edition 106 and user 1.
                var rows = Repository.GetAll<EvteLin.Models.UserInteraction>().Result.Where(r => r.Id > rowsBefore).ToList();
                Assert.Equal(new[] { "0", "1", "2" }, rows.Select(r => r.PageLabel));
                Assert.All(rows, r => { Assert.Equal(106, r.EditionId); Assert.Equal("1", r.UserId); });

                // Up to 75 seconds, so the uploader has at least one full run to post and mark
                // every view.
                Assert.True(AppHost.WaitFor(() => views.All(e => Repository.Get<EventModel>(e.Id).Result.Sended), TimeSpan.FromSeconds(75)), "not uploaded");
                lock (EventHubs.Events)
                    Assert.All(views, v => Assert.Contains(EventHubs.Events, e => (string)e.Value["event_id"] == (string)JObject.Parse(v.Envelope)["event_id"]));
            }
            finally
            {
                SignOut();
                // The downloaded edition is removed even on failure, so later tests find it not on
                // disk.
                await Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.Edition.IEditionService>().RemoveFromDisk(106);
            }
        }

        /// <summary>
        /// A page of the paged reader tells when it starts and ends loading and when it is left; a
        /// signed-in reader's view becomes a page_view event and, with library tracking on, a row.
        /// </summary>
        [Fact]
        public async Task PageViewLastsFromTheEndOfItsLoadUntilItIsLeft()
        {
            Conf();
            Assert.True(AppHost.WaitFor(() => EvteLin.EvteLin.LibraryTrackEnabled, Wait));
            // One marker for the page that is viewed and one for the page that must leave no
            // trace.
            var marker = Guid.NewGuid().ToString("N");
            var unseen = Guid.NewGuid().ToString("N");
            var page = new PageModel { EditionFK = 9170, PageSetId = 1, PageLabel = marker };
            var other = new PageModel { EditionFK = 9170, PageSetId = 2, PageLabel = unseen };
            SignIn("ana@example.org", "ana-secret");
            try
            {
                // PageCompleted at 0 ms, PageLoaded at about 400 ms, MediasReleased at about 1100
                // ms: the view is counted from the end of loading, so it lasts about 700 ms, not
                // 1100.
                IxvelioMessageInteraction.Send(IXVELIOMessageType.PageCompleted, page);
                await Task.Delay(400);
                IxvelioMessageInteraction.Send(IXVELIOMessageType.PageLoaded, page);
                await Task.Delay(700);
                IxvelioMessageInteraction.Send(IXVELIOMessageType.MediasReleased, page);
                // A page left before it finished loading was not viewed.
                IxvelioMessageInteraction.Send(IXVELIOMessageType.PageCompleted, other);
                IxvelioMessageInteraction.Send(IXVELIOMessageType.MediasReleased, other);

                var envelope = JObject.Parse((await StoredEvent(marker)).Envelope);
                var data = envelope["data"];
                Assert.Equal("page_view", (string)envelope["event"]);
                // About 700 ms expected; 650 to 1000 allows for timer slack.
                Assert.InRange((long)data["duration"], 650, 1000);
                // performed_at, in epoch milliseconds, must lie between one and three seconds
                // before now.
                Assert.InRange(EpochTimeUtil.GetNowEpochUtc() - (long)data["performed_at"], 1000, 3000);

                EvteLin.Models.UserInteraction row = null;
                Assert.True(AppHost.WaitFor(() => (row = Repository.GetAll<EvteLin.Models.UserInteraction>().Result.FirstOrDefault(r => r.PageLabel == marker)) != null, TimeSpan.FromSeconds(10)));
                Assert.Equal("1", row.UserId);
                Assert.Equal(9170, row.EditionId);
                Assert.Equal(EvteLin.Models.InteractionType.PageView, row.Type);
                // The row's Started and Finished bound the same about 700 ms span as the event's
                // duration.
                Assert.InRange((row.Finished - row.Started).TotalMilliseconds, 650, 1000);

                // One more second, so a late write for the unseen page would be caught by the two
                // checks below.
                await Task.Delay(1000);
                Assert.DoesNotContain(await Repository.GetAll<EventModel>(), e => e.Envelope.Contains(unseen));
                Assert.DoesNotContain(await Repository.GetAll<EvteLin.Models.UserInteraction>(), r => r.PageLabel == unseen);
            }
            finally
            {
                SignOut();
            }
        }

        /// <summary>
        /// Posts straight to the hub's messages endpoint with a SAS token made from the module's
        /// key, expecting 201 Created, and then from a random key, expecting 401 Unauthorized.
        /// </summary>
        [Fact]
        public async Task SasTokenIsAcceptedWithTheModuleKeyAndRefusedWithAnother()
        {
            var conf = Conf();
            async Task<HttpStatusCode> Post(string key)
            {
                using var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, $"{app.ServerUrl}/{conf.HubPath}/messages")
                {
                    Content = new StringContent("{\"event\":\"sas_check\"}")
                };
                request.Headers.TryAddWithoutValidation("Authorization", SasUtil.SasToken(conf.Namespace, conf.SASName, key));
                return (await client.SendAsync(request)).StatusCode;
            }

            Assert.Equal(HttpStatusCode.Created, await Post(conf.SASKey));
            // A random 16-byte key, Base64-encoded as the real key is.
            Assert.Equal(HttpStatusCode.Unauthorized, await Post(Convert.ToBase64String(Guid.NewGuid().ToByteArray())));
        }

        [Fact]
        public async Task UploaderMarksAnEventSentOnlyWhenTheHubTookIt()
        {
            var conf = Conf();
            var uploader = Mvx.IoCProvider.Resolve<EventHubService>();
            var marker = Guid.NewGuid().ToString("N");
            // The same config as the app's with every field copied except sasKey, so the hub turns
            // the upload away.
            var refused = new EventHubConf(new Dictionary<string, string>
            {
                ["namespace"] = conf.Namespace, ["hubPath"] = conf.HubPath, ["sasName"] = conf.SASName,
                ["sasKey"] = "not-the-key", ["sessionTime"] = conf.SessionTime, ["endpoint"] = conf.Endpoint
            });
            try
            {
                // The config is static, so the swap also affects the app's own uploader until the
                // finally block puts back the real one.
                EventHubService.EventHubConf = refused;
                await Repository.Insert(new EventModel { Envelope = new JObject { ["event"] = "upload_check", ["marker"] = marker }.ToString() });
                // Execute answers true even when the hub refused the event; what counts is that
                // the row stays unsent.
                Assert.True(await uploader.Execute());
                var kept = await StoredEvent(marker);
                Assert.False(kept.Sended);
                // SendedAt stays null while Sended is false.
                Assert.Null(kept.SendedAt);
            }
            finally
            {
                EventHubService.EventHubConf = conf;
            }

            // The same row is uploaded again with the real config.
            Assert.True(await uploader.Execute());
            var sent = await StoredEvent(marker);
            Assert.True(sent.Sended);
            // SendedAt, in epoch milliseconds, must fall within the last minute.
            Assert.InRange(EpochTimeUtil.GetNowEpochUtc() - sent.SendedAt.Value, 0, 60000);
            // Exactly one copy in the hub: the refused attempt left nothing there.
            lock (EventHubs.Events)
                Assert.Single(EventHubs.Events, e => (string)e.Value["marker"] == marker);
        }

        /// <summary>
        /// Hands the real module config over only once it is released.
        /// </summary>
        public class ConfigGate : DispatchProxy
        {
            /// <summary>
            /// The real manager every call is passed to; it must be set before the proxy is first
            /// called.
            /// </summary>
            public IConfigManager Target;
            public bool Released;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Until Released, LoadConfig answers a finished task with a null list, as if the
                // config had not loaded; every other call, and LoadConfig once released, is
                // invoked on Target by reflection.
                if (method.Name == nameof(IConfigManager.LoadConfig) && !Released)
                    return Task.FromResult<List<dynamic>>(null);
                return method.Invoke(Target, args);
            }
        }

        /// <summary>
        /// Copies the matching entries while holding the lock, so the caller can enumerate them
        /// while registrations go on.
        /// </summary>
        private static List<Tuple<Hub, string, string[]>> Registrations(string token)
        {
            lock (Hub.Registered)
                return Hub.Registered.Where(r => r.Item2 == token).ToList();
        }

        [Fact]
        public async Task RegistrationWaitsForTheHubConfigurationThenHappensOnce()
        {
            // DispatchProxy.Create builds a ConfigGate that implements IConfigManager; the cast
            // reaches its fields.
            var gate = DispatchProxy.Create<IConfigManager, ConfigGate>();
            ((ConfigGate)(object)gate).Target = Mvx.IoCProvider.Resolve<IConfigManager>();
            // A push manager of its own, built with the gate as its config manager and the app's
            // other services.
            var push = new NotificationHubAndroid(Mvx.IoCProvider.Resolve<IAuthService>(), Mvx.IoCProvider.Resolve<IRDPSystemMessage>(),
                gate, Mvx.IoCProvider.Resolve<IDeviceInfo>());
            var token = "waiting-" + Guid.NewGuid().ToString("N");
            // A fresh token, so only registrations made by this manager match it.
            push.Token = token;
            await Task.Delay(1500);
            // While the gate holds back the config, setting the token registers nothing.
            Assert.Empty(Registrations(token));

            // As the remote configuration announces a new service list.
            var list = await Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<string>(ConfigType._ServiceList);
            ((ConfigGate)(object)gate).Released = true;
            // The service list read from the real config goes with the announcement after the gate
            // is released.
            IxvelioSystemMessage.Send(SystemMessageType.ConfigurationsUpdated, list);
            Assert.True(AppHost.WaitFor(() => Registrations(token).Count > 0, TimeSpan.FromSeconds(10)));
            // A second configuration replaces the hub and registers nothing again.
            IxvelioSystemMessage.Send(SystemMessageType.ConfigurationsUpdated, list);
            // Waits for a registration the second announcement might make, before checking that
            // there is still only one.
            await Task.Delay(1500);
            var registration = Assert.Single(Registrations(token));
            // The single registration was made on the hub named in the released config.
            Assert.Equal("calnotor-push", registration.Item1.NotificationHubPath);
            // No user is signed in, so the user tag is userId:undefined.
            Assert.Contains("userId:undefined", registration.Item3);
        }

        [Fact]
        public void ErrorMessageIsReportedWithItsProperties()
        {
            // Error reports go through AppCenter, so it must be configured first.
            Assert.True(AppHost.WaitFor(() => Microsoft.AppCenter.AppCenter.Configured, Wait));
            // A payload that is not JSON makes InsertEditions answer Error.
            Assert.Equal("Error", app.Exec("EditionPlugin", "InsertEditions", "[\"not json\"]").ResultStatus.ToString());

            KeyValuePair<Exception, IDictionary<string, string>> report = default;
            // The latest tracked error that is a JsonException; its properties are checked below.
            Assert.True(AppHost.WaitFor(() => (report = Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.ToList().LastOrDefault(e => e.Key is Newtonsoft.Json.JsonException)).Key != null, TimeSpan.FromSeconds(10)));
            Assert.Equal(Mvx.IoCProvider.Resolve<IDeviceInfo>().Udid, report.Value["DeviceUdid"]);
            Assert.Equal("undefined", report.Value["UserId"]);
            Assert.Equal(report.Key.Message, report.Value["Message"]);
            Assert.StartsWith("v1.0.0.3/3", report.Value["User-Agent"]);
            // The same failure is also tracked as an Exception analytics event with the same
            // message.
            Assert.Contains(Microsoft.AppCenter.Analytics.Analytics.TrackedEvents.ToList(), e => e.Key == "Exception" && e.Value["Message"] == report.Key.Message);
        }

        /// <summary>
        /// The stand-in server's public edition 101 (page sets 11, 12, 13): its first section is
        /// fetched, then the rest is asked for while the queue waits, and the notification's cancel
        /// button is pressed.
        /// </summary>
        [Fact]
        public async Task EditionDownloadShowsAProgressNotificationWhoseCancelButtonCancelsIt()
        {
            var editions = Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.Edition.IEditionService>();
            var packs = (CyriLia.Framework.Manager.RichPacks.RichPackService)Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.RichPacks.IRichPackService>();
            var urls = Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(CyriLia.Framework.Net.ServiceType.Edition).Result != null, Wait));
            // Removed first, so the download starts from nothing.
            await editions.RemoveFromDisk(101);
            // Starts a download of the Opening section (the list is passed as a JSON string inside
            // the JSON array) and waits up to 30 seconds for a notification posted under the
            // edition's id, 101.
            Android.App.Notification Shown()
            {
                Assert.Equal("Ok", app.Exec("ShelfPlugin", "DownloadEditionSections", "[\"101\",\"[\\\"Opening\\\"]\"]").ResultStatus.ToString());
                Android.App.Notification posted = null;
                Assert.True(AppHost.WaitFor(() => NotificationManager.Posted.TryGetValue(101, out posted), TimeSpan.FromSeconds(30)), "no notification");
                return posted;
            }

            // An edition deleted from the shelf loses its notification; downloading it again shows a new one.
            Shown();
            // Deleting the edition must withdraw its notification; the next call must post a new
            // one.
            Assert.Equal("Ok", app.Exec("ShelfPlugin", "DeleteEdition", "[\"101\"]").ResultStatus.ToString());
            Assert.True(AppHost.WaitFor(() => !NotificationManager.Posted.ContainsKey(101), TimeSpan.FromSeconds(10)), "the notification stayed");
            var shown = Shown();
            // Progress is 33 out of a maximum of 100 after only the first section has been
            // fetched.
            Assert.Equal(33, shown.Progress);
            Assert.Equal(100, shown.ProgressMax);
            // The notification carries exactly one action, the cancel button, with the title
            // Cancelar.
            var cancel = Assert.Single(shown.Actions);
            Assert.Equal("Cancelar", cancel.Title);

            try
            {
                // Paused, so the rest of the edition is still queued when cancel is pressed; the
                // finally block resumes downloads even if an assertion fails.
                packs.PauseDownloads();
                Assert.Equal("Ok", app.Exec("ShelfPlugin", "DownloadEdition", "[\"101\"]").ResultStatus.ToString());
                // Sends the action's intent on the main thread, as a tap on the button would.
                AppHost.OnMain(() => cancel.ActionIntent.Send());
                Assert.True(AppHost.WaitFor(() => !NotificationManager.Posted.ContainsKey(101), TimeSpan.FromSeconds(10)), "the notification stayed");
                // Every page outside page set 11 must end up Canceled.
                Assert.True(AppHost.WaitFor(() => editions.GetEdition(101).Result.Pages().Result.Where(p => p.PageSetId != 11)
                    .All(p => p.DownloadStatus == CyriLia.Framework.Utilities.Enum.EditionDownloadStatus.Canceled), TimeSpan.FromSeconds(10)), "the download went on");
            }
            finally
            {
                packs.ResumeDownloads();
            }
            await Task.Delay(1000);
            // One second later only one page is downloaded: the cancel stopped the rest.
            Assert.Equal(1, await ((EditionModel)await editions.GetEdition(101)).TotalDownloadedPages());
            // Removed again, so later tests find the edition not on disk.
            await editions.RemoveFromDisk(101);
        }

        [Fact]
        public void NotificationIntentWithExtrasReachesTheRunningApp()
        {
            // A unique title, so the dialog found is the one this intent raised.
            var title = "News " + Guid.NewGuid().ToString("N");
            var intent = new Android.Content.Intent();
            intent.PutExtra("title", title);
            intent.PutExtra("message", "A new edition is out");
            // Launched on the main thread with title and message extras, as a tapped notification
            // would launch it.
            AppHost.OnMain(() => ActivityStack.Launch(typeof(MessagesActivity), intent));

            AlertDialog alert = null;
            // Polls up to 10 seconds for an AlertDialog with this title among the dialogs showing.
            Assert.True(AppHost.WaitFor(() => (alert = Dialog.Showing.OfType<AlertDialog>().FirstOrDefault(d => d.Title == title)) != null, TimeSpan.FromSeconds(10)));
            Assert.Equal("A new edition is out", alert.Message);
            // The shelf stays on top, so the message shows over the running app.
            Assert.IsType<ShelfView>(ActivityStack.Top);
            // Presses the dialog's positive button on the main thread.
            AppHost.OnMain(() => alert.Press(DialogButtonType.Positive));
        }
    }
}
