/*
 * Drives the app's secondary screens end to end through the shared AppHost: each test calls a
 * Cordova plugin action with app.Exec, then uses AppHost.WaitFor to wait until ActivityStack shows
 * the expected activity or a web view has requested the expected URL. It then checks state through
 * services resolved from the MvvmCross container or from the test server. Because the classes in
 * the xUnit "app" collection share AppHost.Instance and run one at a time, tests that open
 * screens, sign in or cut connectivity undo it in finally blocks. A static handler records plugin
 * results by callback id, so a test can see callbacks that arrive after Exec has returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.ActivitiesType;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Views;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The learning player and the other screens: learning offers, the web player, the
    /// modal, the external link and the info screens, as the app runs them.
    /// </summary>
    [Collection("app")]
    public class ScreensTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// The results a page's kept callbacks receive later on (AppHost.Exec waits only for the
        /// first).
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> later = new ConcurrentDictionary<string, string>();

        static ScreensTests()
        {
            // Registered once for the class on a static event, so the handler sees results sent by
            // any web view for the rest of the run. A result with a null callback id is skipped
            // because it cannot be keyed, and a newer result for the same id overwrites the older
            // one.
            CordovaWebViewImpl.PluginResultSent += (webView, callbackId, result) => { if (callbackId != null) later[callbackId] = result.Message; };
        }

        /// <summary>
        /// Waits until the remote service list is in place (the app reaches its shelf before it is).
        /// </summary>
        private static void ServicesLoaded()
        {
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            // Blocks on the ServiceInfo task inside the poll. The 20-second limit covers the
            // remote list arriving after boot, and the assertion fails the calling test if the
            // offers entry never appears.
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.GetOffers).Result != null, TimeSpan.FromSeconds(20)));
        }

        /// <summary>
        /// Flattens the request logs of every web view under the activity's decor view and looks
        /// for the exact entry "url:" plus the URL. It returns false after 10 seconds instead of
        /// throwing, so callers assert on the result.
        /// </summary>
        private static bool Loads(Activity activity, string url) =>
            AppHost.WaitFor(() => AppHost.WebViews(activity.Window.DecorView).SelectMany(w => w.Requests).Contains("url:" + url), TimeSpan.FromSeconds(10));

        /// <summary>
        /// Login and password travel as a two-element JSON array, and the test fails unless the
        /// result status is Ok.
        /// </summary>
        private void SignIn(string login, string password) =>
            Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Authenticate", new JArray(login, password).ToString()).ResultStatus);

        private void SignOut() => Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Logout", "[]").ResultStatus);

        /// <summary>
        /// The answer is serialized to JSON text, and that text becomes the single string element
        /// of the argument array. For example, new { activityId = 601, answer = "B" } is sent as a
        /// one-element array whose element is the string {"activityId":601,"answer":"B"}.
        /// </summary>
        private PluginResult SendAnswer(object answer) =>
            app.Exec("LearningPlugin", "SendAnswer", new JArray(JObject.FromObject(answer).ToString()).ToString());

        /// <summary>
        /// The answers the server keeps for the signed-in user, as it lists them.
        /// </summary>
        private async Task<List<Dictionary<string, string>>> AnswersOnServer()
        {
            // The active level's token authorizes the request, so the list holds this user's
            // answers.
            var level = await Mvx.IoCProvider.Resolve<IAuthService>().ActiveLevel();
            using var client = new HttpClient();
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Token token=" + level.Token);
            // Each answer is read into a flat string map, so numeric fields come back as text and
            // are compared that way, e.g. a["activityId"] == "601".
            return JArray.Parse(await client.GetStringAsync(app.ServerUrl + "/learning/answers")).ToObject<List<Dictionary<string, string>>>();
        }

        /// <summary>
        /// Closes the screens opened above the shelf.
        /// </summary>
        private static void BackToShelf()
        {
            AppHost.OnMain(() =>
            {
                // Skips everything up to and including the first ShelfView and finishes the rest
                // in reverse of their listed order. With [AppConfigView, ShelfView, WebPlayerView,
                // ModalView], ModalView is finished and then WebPlayerView. If no ShelfView is
                // listed, nothing is finished and the wait below fails.
                foreach (var activity in ActivityStack.Activities.SkipWhile(a => !(a is ShelfView)).Skip(1).Reverse())
                    activity.Finish();
            });
            // Waits up to 10 seconds for the shelf to be on top again; otherwise the cleanup
            // itself fails the test.
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// Starts an activity the way the system does for an intent the app declares, and finishes
        /// it again.
        /// </summary>
        private static void Open<T>(Action<T> check) where T : Activity
        {
            T activity = null;
            // The launch runs on the main thread, while the check runs on the test thread with the
            // activity that the launch returned.
            AppHost.OnMain(() => activity = (T)ActivityStack.Launch(typeof(T)));
            try
            {
                check(activity);
            }
            finally
            {
                // Runs even when the check throws, so a failed assertion does not leave the screen
                // on top for later tests.
                AppHost.OnMain(() => activity.Finish());
            }
        }

        [Fact]
        public void InfoScreensShowTheDeviceIdAndVersions()
        {
            // The configuration screen shows service URLs, so the remote service list must be in
            // place first.
            ServicesLoaded();
            var device = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            Open<DeviceInfoView>(view => Assert.Equal(device.Udid, view.FindViewById<TextView>(CalnoTor.Resource.Id.udid).Text));
            Open<ConfigurationsView>(view =>
            {
                // The template field fills in after the screen opens, so it is polled until
                // non-empty before the fields are compared.
                Assert.True(AppHost.WaitFor(() => view.FindViewById<TextView>(CalnoTor.Resource.Id.template1).Text != "", TimeSpan.FromSeconds(10)));
                Assert.Equal(app.ServerUrl + "/services", view.FindViewById<TextView>(CalnoTor.Resource.Id.configuration).Text);
                Assert.Equal(app.ServerUrl + "/templates/shelf.zip", view.FindViewById<TextView>(CalnoTor.Resource.Id.template1).Text);
                Assert.Equal("1.0.0", view.FindViewById<TextView>(CalnoTor.Resource.Id.framework).Text);
            });
            // The preference screen has no field to read; being on top shows that it launched.
            Open<PreferenceView>(view => Assert.Same(view, ActivityStack.Top));
        }

        [Fact]
        public void AModalShowsItsViewUntilClosed()
        {
            ICoreModal modal = null;
            // Resolving and presenting happen in one main-thread call, so modal is set before the
            // test thread reads it.
            AppHost.OnMain(() =>
            {
                modal = Mvx.IoCProvider.Resolve<ICoreModal>();
                Mvx.IoCProvider.Resolve<IViewService>().PresentModal(modal);
            });
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ModalView, TimeSpan.FromSeconds(10)));
            var view = (ModalView)ActivityStack.Top;
            // The screen's view model holds the very modal instance that was presented, and the
            // modal's native view sits somewhere in the screen's view tree.
            Assert.Same(modal, view.ViewModel.Modal);
            Assert.True(Contains(view.Window.DecorView, modal.View.NativeView<Android.Views.View>()));

            // Clicking the screen's button is expected both to take the modal screen off the top
            // and to clear the view model's reference to the modal.
            AppHost.OnMain(() => view.button.PerformClick());
            Assert.True(AppHost.WaitFor(() => !(ActivityStack.Top is ModalView), TimeSpan.FromSeconds(10)));
            Assert.Null(view.ViewModel.Modal);
        }

        /// <summary>
        /// Depth-first search by reference: it returns true when root is the view or when any child
        /// of a ViewGroup contains it, and false for a non-matching leaf.
        /// </summary>
        private static bool Contains(Android.Views.View root, Android.Views.View view) =>
            root == view || root is Android.Views.ViewGroup group && Enumerable.Range(0, group.ChildCount).Any(i => Contains(group.GetChildAt(i), view));

        [Fact]
        public void TheWebPlayerShowsTheContentItsPageAsksFor()
        {
            ServicesLoaded();
            var player = app.ServerUrl + "/learning/player.html";
            var reading = app.ServerUrl + "/learning/reading.html";
            // The player page URL is the single string argument. Ok only shows the action was
            // accepted, so the screen and its page load are then awaited.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlugin", "OpenWebPlayer", $"[\"{player}\"]").ResultStatus);
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is WebPlayerView, TimeSpan.FromSeconds(10)));
            try
            {
                Assert.True(Loads(ActivityStack.Top, player));

                // What the content manager page does: it answers the player's request for index 0.
                app.Exec("LearningPlayer", "ContentInfoRequestHandler", "[]", 0);
                // Setup's single argument is JSON text with total_index 1, current_index 0 and
                // content_manager true.
                Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlayer", "Setup", "[\"{\\\"margin_top\\\":48,\\\"total_index\\\":1,\\\"current_index\\\":0,\\\"content_manager\\\":true}\"]").ResultStatus);
                // The player's request for index 0 comes back through the kept callback after Exec
                // returned, so it is looked for among the later results.
                Assert.True(AppHost.WaitFor(() => later.Values.Contains("{\"content_index\":0}"), TimeSpan.FromSeconds(10)));
                // Doubled braces are literal braces in the interpolated string. The escaped quotes
                // keep the object as JSON text inside the argument array: content index 0 with a
                // web activity whose url is the reading page.
                var content = $"{{\\\"content_index\\\":0,\\\"web_activity\\\":{{\\\"url\\\":\\\"{reading}\\\"}}}}";
                Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlayer", "ContentInfo", $"[\"0\",\"{content}\"]").ResultStatus);

                // The reading page loading on the screen now on top shows that the content info
                // was applied.
                Assert.True(Loads(ActivityStack.Top, reading));
            }
            finally
            {
                BackToShelf();
            }
        }

        [Fact]
        public void AnExternalPageOpensInTheLinkScreenAndClosesFromIt()
        {
            ServicesLoaded();
            var reading = app.ServerUrl + "/learning/reading.html";
            // Opening the reading page through the shelf plugin is expected to put
            // ExternalLinkView on top.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "OpenUrl", $"[\"{reading}\",false]").ResultStatus);
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ExternalLinkView, TimeSpan.FromSeconds(10)));
            try
            {
                Assert.True(Loads(ActivityStack.Top, reading));
                // Closing goes through the modal plugin's Close action; the shelf returning to the
                // top shows that the link screen handled it.
                app.Exec("ModalPlugin", "Close", "[]", 0);
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Also runs on success; with the shelf already on top it finishes nothing and only
                // waits.
                BackToShelf();
            }
        }

        /// <summary>
        /// The preference a user types, applied by the start's step that reads it.
        /// </summary>
        private static async Task ApplyManualCommand(string command)
        {
            var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // The previous value, or an empty string when none is stored, is put back afterwards
            // so the command does not linger in the preferences.
            var before = preferences.GetString(DeviceInfoCommon.ManualCommandKey, "");
            preferences.Edit().PutString(DeviceInfoCommon.ManualCommandKey, command).Commit();
            try
            {
                // The step is non-public on AppConfigViewModel, so it is invoked by reflection on
                // the view model of the first listed AppConfigView; First throws if none is
                // listed.
                var start = ActivityStack.Activities.OfType<AppConfigView>().First().ViewModel;
                // Invoke returns the method's Task, which is awaited so the command has been
                // applied before the preference is reset.
                await (Task)typeof(AppConfigViewModel).GetMethod("VerifyUserConfig", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(start, null);
            }
            finally
            {
                // Commit writes synchronously, so the old value is back in place when the method
                // returns.
                preferences.Edit().PutString(DeviceInfoCommon.ManualCommandKey, before).Commit();
            }
        }

        [Fact]
        public async Task TheManualCommandMovesAServiceUrl()
        {
            ServicesLoaded();
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            var host = app.ServerUrl + "/learning";
            var moved = app.ServerUrl + "/learning/reading.html";
            // The command has the form name|url, here pointing the ApplicationHost service at the
            // reading page.
            await ApplyManualCommand("ApplicationHost|" + moved);
            try
            {
                // The plugin now reports the moved URL, and a request through that service returns
                // the reading page's text.
                Assert.Equal(moved, app.Exec("LearningPlugin", "ApplicationHost", "[]").Message);
                var page = app.Exec("LearningPlugin", "Request", "[\"ApplicationHost\"]");
                Assert.Equal(PluginResult.Status.Ok, page.ResultStatus);
                Assert.Contains("Leitura complementar", page.Message);
            }
            finally
            {
                // Points ApplicationHost back at the learning path with GET, so later tests see
                // the service where it was before.
                await urls.Update(ServiceType.ApplicationHost, host, DownloadMethod.GET);
            }
        }

        [Fact]
        public async Task AnOfferIsListedRegisteredDownloadedPlayedAndAnswered()
        {
            ServicesLoaded();
            SignIn("ana@example.org", "ana-secret");
            try
            {
                var offers = JObject.Parse(app.Exec("LearningPlugin", "RemoteOffers", "[]").Message);
                // The server lists offers 301 and 302 in that order. Registering 301 is then
                // expected to show a prompt about downloading all its activities.
                Assert.Equal(new[] { 301, 302 }, offers["content"].Select(o => (int)o["id"]));

                Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlugin", "RegisterOffer", "[\"301\"]").ResultStatus);
                AlertDialog prompt = null;
                // The dialog is picked by title among the showing dialogs (the last match wins),
                // captured by the assignment inside the poll and then pressed on the main thread.
                Assert.True(AppHost.WaitFor(() => (prompt = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => d.Title == UiMessages.TitleDownloadAllActivities)) != null, TimeSpan.FromSeconds(10)));
                AppHost.OnMain(() => prompt.Press(DialogButtonType.Positive));
                var activity = await Mvx.IoCProvider.Resolve<ILearningContentService>().Activity(601, false);
                // Activity 601 belongs to offer 301. Its local path plus index.html is where the
                // downloaded content should land, so that file is polled for.
                var page = Path.Combine(await Mvx.IoCProvider.Resolve<ILearningService>().ActivityLocalPath(activity), "index.html");
                Assert.True(AppHost.WaitFor(() => File.Exists(page), TimeSpan.FromSeconds(10)));

                Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlugin", "OpenPlayer", "[\"301\"]").ResultStatus);
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is LearningPlayerView, TimeSpan.FromSeconds(10)));
                // The player screen loads the downloaded page by file URL, and the learning
                // service reports 601 as the active activity.
                Assert.True(Loads(ActivityStack.Top, "file://" + page));
                Assert.Equal(601, Mvx.IoCProvider.Resolve<ILearningService>().ActiveActivity().ServerId);

                Assert.Equal(PluginResult.Status.Ok, SendAnswer(new { activityId = 601, question = 1, answer = "B" }).ResultStatus);
                // Polls the server by blocking on the async listing inside WaitFor, comparing
                // fields as text.
                Assert.True(AppHost.WaitFor(() => AnswersOnServer().Result.Any(a => a["activityId"] == "601" && a["answer"] == "B"), TimeSpan.FromSeconds(10)));

                // An activity whose content the server does not have ends its download without it.
                var missing = new CyriLia.Framework.ActivityModel { Type = ActivityType.HtmlContent, OfferServerId = 301, JsonProperties = "{\"url\":\"" + app.ServerUrl + "/learning/activities/699/content.zip\"}" };
                var download = Mvx.IoCProvider.Resolve<ILearningService>().Download(new List<IActivityModel> { missing });
                // WhenAny returns the download task itself only if it completes before the
                // 30-second delay, whether it succeeds or fails.
                Assert.Same(download, await Task.WhenAny(download, Task.Delay(30000)));
            }
            finally
            {
                // Closes the player before signing out, the reverse of the order in which they
                // were set up.
                BackToShelf();
                SignOut();
            }
        }

        [Fact]
        public async Task OffersAreParsedFromTheServersAnswer()
        {
            ServicesLoaded();
            SignIn("ana@example.org", "ana-secret");
            try
            {
                // A search filter is passed as one JSON string argument; with "leitura" a single
                // offer matches.
                var answer = JObject.Parse(app.Exec("LearningPlugin", "RemoteOffers", new JArray("{\"search\":\"leitura\"}").ToString()).Message);
                Assert.Equal(1, (int)answer["totalElements"]);
                Assert.Equal("Leitura e interpretação", (string)answer["content"].Single()["offerName"]);

                var content = Mvx.IoCProvider.Resolve<ILearningContentService>();
                var offer = await content.Offer(301, false);
                // Fetching offer 301 has left it in the local store as well.
                Assert.Contains(await content.LocalOffers(), o => o.ServerId == 301);
                var activities = new List<IActivityModel>();
                // ExtractModels appends the offer's activities to the list passed in instead of
                // returning them.
                await content.ExtractModels(new List<IOfferModel> { offer }, null, null, activities);
                Assert.Equal(new[] { 601, 602 }, activities.Select(a => a.ServerId));
                Assert.All(activities, a => Assert.Equal(301, a.OfferServerId));
                Assert.Equal(new[] { ActivityType.HtmlContent, ActivityType.Link }, activities.Select(a => a.Type));
                // Each activity's JsonProperties is parsed by its type's class: the HTML content
                // one yields the zip URL, and the link one yields the page URL.
                var zip = await ActivityIxvelioWebContent.Create(activities[0].JsonProperties);
                Assert.Equal(app.ServerUrl + "/learning/activities/601/content.zip", zip.ZipContent);
                Assert.Equal(app.ServerUrl + "/learning/reading.html", (await ActivityIxvelioLink.Create(activities[1].JsonProperties)).Url);

                // One offer brought up to date replaces its stored tree with the server's.
                Assert.Equal(PluginResult.Status.Ok, app.Exec("LearningPlugin", "ResolveOffer", "[\"301\"]").ResultStatus);
                // Cleared because ExtractModels adds to the list; without it, the check below
                // would see four activities instead of 601 and 602.
                activities.Clear();
                await content.ExtractModels(new List<IOfferModel> { await content.Offer(301, false) }, null, null, activities);
                Assert.Equal(new[] { 601, 602 }, activities.Select(a => a.ServerId));
            }
            finally
            {
                SignOut();
            }
        }

        [Fact]
        public async Task AnAnswerGivenOfflineIsQueuedAndSentOnceOnline()
        {
            ServicesLoaded();
            SignIn("ana@example.org", "ana-secret");
            try
            {
                // With connectivity off, the send still answers Ok, so the answer has to be held
                // locally.
                Android.Net.ConnectivityManager.Connected = false;
                Assert.Equal(PluginResult.Status.Ok, SendAnswer(new { activityId = 603, answer = "offline" }).ResultStatus);
                // A fixed one-second pause gives a send that should not happen the time to happen
                // before the server is checked.
                await Task.Delay(1000);
                Assert.DoesNotContain(await AnswersOnServer(), a => a["answer"] == "offline");

                Android.Net.ConnectivityManager.Connected = true;
                // The next send while online is expected to flush the queued answer too, so both
                // reach the server in the order offline, then online.
                Assert.Equal(PluginResult.Status.Ok, SendAnswer(new { activityId = 603, answer = "online" }).ResultStatus);
                Assert.True(AppHost.WaitFor(() => AnswersOnServer().Result.Count(a => a["activityId"] == "603") == 2, TimeSpan.FromSeconds(10)));
                Assert.Equal(new[] { "offline", "online" }, (await AnswersOnServer()).Where(a => a["activityId"] == "603").Select(a => a["answer"]));
            }
            finally
            {
                // Connectivity is restored even when an assertion failed, because it is shared by
                // every later test.
                Android.Net.ConnectivityManager.Connected = true;
                SignOut();
            }
        }
    }
}
