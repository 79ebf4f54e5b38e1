/*
 * Integration tests that drive the app through its plugin entry points (app.Exec) and services
 * resolved from the MvvmCross container, then read the server's side through Sync.Records. A
 * second device is imitated by an HttpClient signed in as the same user, which changes records
 * directly on the server API. Sync tasks are forced through Run, which retries
 * ForceIdleTaskExecution until the scheduler accepts the task. AppHost.Instance is shared, and the
 * xUnit "app" collection keeps these tests from running in parallel. Most tests sign in first and
 * sign out at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.iOS.Linked.Model;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Manager.Rating;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Manager.Tasks.SyncTasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using IxriTia.Wrapper;
using MvvmCross;
using Org.Apache.Cordova;
using StandInServer;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Annotations and sync: the user's marks and lists kept and synced with the server.
    /// </summary>
    [Collection("app")]
    public class SyncTests
    {
        /// <summary>
        /// One bound for every wait and poll in this class: AppHost.WaitFor, the Run retry loop and
        /// the outbox listener.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly AppHost app = AppHost.Instance;
        /// <summary>
        /// Container services are resolved when each test instance is built, so the app host must
        /// already have registered them.
        /// </summary>
        private readonly ITaskService tasks = Mvx.IoCProvider.Resolve<ITaskService>();
        private readonly IRepository repository = Mvx.IoCProvider.Resolve<IRepository>();
        private readonly IHighlightService pdfHighlights = Mvx.IoCProvider.Resolve<IHighlightService>();

        [Fact]
        public async Task SignedInUsersMarksListsHistoryAndRatingTravelWithTheServer()
        {
            // The returned Account is the server-side user whose records Server and Sync.Records
            // read.
            var ana = SignIn();
            var edition = Downloaded(101);
            var page = FirstPage(edition);
            // Edition 106 receives the EPUB highlight and the tablet's rating; 101 gets the
            // favourite, the PDF highlight, history and the phone's rating.
            var ebook = Downloaded(106);

            // A favourite page from the shelf page, a PDF and an EPUB highlight as the readers make them.
            Assert.Contains($"\"page\":{page.PageSetId}", app.Exec("ShelfPlugin", "AddFavorite", $"[\"{page.PageSetId}\",\"101\"]").Message);
            // The highlight gets its reference text and is linked to the page before the sync, and
            // that text is how it is found on the server below.
            var pdf = await pdfHighlights.Create(HighlightPosition.Make(CorePoint.Zero(), 4), HighlightPosition.Make(CorePoint.Zero(), 20));
            pdf.ReferenceContent = "a marked sentence";
            await pdfHighlights.LinkTo(pdf, page);
            // ChapterIndex and EditionFk are set after creation, and Update stores them before the
            // sync that sends them.
            var epub = await Mvx.IoCProvider.Resolve<IHighlightEpubService>().Create("{\"id\":\"hl-106\",\"text\":\"epub words\",\"start\":\"p1\",\"end\":\"p2\"}", 10f);
            epub.ChapterIndex = 1;
            epub.EditionFk = ebook.Id;
            await epub.Update();
            await SyncAll();
            // The server ids of the favourite and the PDF highlight are kept so the second device
            // can address those exact records.
            var serverFavourite = Assert.Single(Server(ana, "favorites", edition), r => (int)r["page_id"] == page.PageSetId);
            var serverPdf = Assert.Single(Server(ana, "highlights/pdf", edition), r => (string)r["content_reference"] == "a marked sentence");
            Assert.Equal(1, (int)Assert.Single(Server(ana, "highlights/epub", ebook), r => (string)r["content_reference"] == "epub words")["chapter_index"]);

            // A second device changes the PDF highlight, adds an EPUB one and deletes the favourite page.
            using (var device = await SecondDevice())
            {
                // The tablet changes only content_user, so the sync after it must bring that field
                // down onto the existing local highlight.
                await device.PutAsync("/user/v1.1/highlights/pdf/" + serverPdf["id"], Json("{\"content_user\":\"note from the tablet\"}"));
                await device.PostAsync("/user/v1.1/highlights/epub/content/" + ebook.Uid, new FormUrlEncodedContent(new Dictionary<string, string> { ["chapter_index"] = "2", ["content_reference"] = "tablet words" }));
                await device.DeleteAsync("/user/v1.1/favorites/" + serverFavourite["id"]);
            }
            // This second SyncAll pulls the tablet's three changes: the edited PDF note, a new
            // EPUB highlight in chapter 2 and the deleted favourite.
            await SyncAll();
            Assert.Equal("note from the tablet", (await pdfHighlights.Model(pdf.Id)).UserContent);
            Assert.Contains(await Mvx.IoCProvider.Resolve<IHighlightEpubService>().Models(ebook, 2), h => h.ReferenceContent == "tablet words");
            // The plugin argument is a JSON array holding a string that itself encodes
            // {"editionIds":[101]}, hence the escaped quotes.
            Assert.DoesNotContain($"\"page\":{page.PageSetId}", app.Exec("ShelfPlugin", "GetFavorites", "[\"{\\\"editionIds\\\":[101]}\"]").Message);

            // A highlight removed here is removed there.
            app.Exec("ShelfPlugin", "RemoveHighlight", $"[\"{pdf.Id}\"]");
            await SyncAll();
            // The removed highlight is matched by its server id, because its local record is gone.
            Assert.DoesNotContain(Server(ana, "highlights/pdf", edition), r => (int)r["id"] == (int)serverPdf["id"]);

            // Chosen interests are taken by the server.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("CustomListPlugin", "UpdateInterests", "[\"[1,2]\"]").ResultStatus);

            // A custom list is made, synced, filled and synced again.
            var made = JsonNode.Parse(app.Exec("CustomListPlugin", "CreateUserPersonalizedList", "[\"Para ler\"]").Message);
            // The list is synced while still empty, then filled and synced again, so both creating
            // and updating reach the server.
            await Run(Mvx.IoCProvider.Resolve<UserPersonalizedListSyncTask>());
            app.Exec("CustomListPlugin", "UpdateUserPersonalizedList", $"[\"{made["id"]}\",\"[101,106]\"]");
            await Run(Mvx.IoCProvider.Resolve<UserPersonalizedListSyncTask>());
            var list = Assert.Single(Sync.Records(ana, "custom_lists"), l => (string)l["name"] == "Para ler");
            // The server holds the ids in the order 101, 106.
            Assert.Equal(new[] { 101, 106 }, list["publication_ids"].AsArray().Select(i => (int)i));
            // An edition taken off the list and put back before the next sync stays on it.
            app.Exec("CustomListPlugin", "RemoveEditionsUserPersonalizedList", $"[\"{made["id"]}\",\"[106]\"]");
            app.Exec("CustomListPlugin", "UpdateUserPersonalizedList", $"[\"{made["id"]}\",\"[106]\"]");
            await Run(Mvx.IoCProvider.Resolve<UserPersonalizedListSyncTask>());
            await Run(Mvx.IoCProvider.Resolve<UserPersonalizedListSyncTask>());
            list = Assert.Single(Sync.Records(ana, "custom_lists"), l => (string)l["name"] == "Para ler");
            Assert.Equal(new[] { 101, 106 }, list["publication_ids"].AsArray().Select(i => (int)i));

            // Reading history and a rating reach the server; a rating from the tablet comes down once.
            await Mvx.IoCProvider.Resolve<IEditionService>().RegisterPageRead(page);
            await Run(Mvx.IoCProvider.Resolve<HistoryReadingSyncTask>());
            Assert.Contains(Sync.Records(ana, "history"), h => (int)h["publication_id"] == 101 && (int)h["page_index"] == page.Order);
            // The phone rates edition 101 with 4 through the plugin, while the tablet posts a 5
            // for 106 straight to the server.
            app.Exec("EditionPlugin", "SaveRating", $"[\"{edition.Isbn}\",\"4\"]");
            using (var device = await SecondDevice())
                await device.PostAsync($"/users/publications/{ebook.Isbn}/ratings.json", new FormUrlEncodedContent(new Dictionary<string, string> { ["rating[rvalue]"] = "5" }));
            // The rating service is itself the sync task, so it is cast to ITask and run.
            var ratings = (ITask)Mvx.IoCProvider.Resolve<IRatingService>();
            await Run(ratings);
            // The second run checks that pulling again does not store the tablet's rating twice:
            // Assert.Single at the end requires exactly one local RatingModel with that server id.
            await Run(ratings);
            Assert.Contains(Sync.Records(ana, "ratings"), r => (string)r["isbn"] == edition.Isbn && (int)r["rvalue"] == 4);
            var fromTablet = (int)Sync.Records(ana, "ratings").Single(r => (string)r["isbn"] == ebook.Isbn)["id"];
            Assert.Single(await repository.GetAll<RatingModel>(), r => r.ServerId == fromTablet);

            SignOut();
        }

        [Fact]
        public async Task TwoWaySyncKeepsUnsentLocalChangesTakesTheServersAndFollowsItsDeletions()
        {
            var ana = SignIn();
            var edition = Downloaded(101);
            var page = FirstPage(edition);
            // Five highlights, one per case; their list index is the case used below: 0 changed
            // there, 1 changed both, 2 deleted there, 3 being edited, 4 changed here deleted
            // there.
            var marks = new List<IHighlightPdfModel>();
            foreach (var text in new[] { "changed there", "changed both", "deleted there", "being edited", "changed here deleted there" })
            {
                var mark = await pdfHighlights.Create(HighlightPosition.Make(CorePoint.Zero(), 1), HighlightPosition.Make(CorePoint.Zero(), 2));
                mark.ReferenceContent = text;
                marks.Add(await pdfHighlights.LinkTo(mark, page));
            }
            var engine = await tasks.ResolveSyncInstance<IHighlightPdfModel, ApiHighlightsPdfWrapper>();
            await Run(engine);
            // A ServerId of 0 would mean the first run did not upload the highlight, which the
            // next assertion rules out.
            var ids = marks.Select(m => repository.Get<HighlightPdfModel>(m.Id).Result.ServerId).ToList();
            Assert.DoesNotContain(0, ids);

            using (var device = await SecondDevice())
            {
                // The tablet edits indexes 0, 1 and 3 and deletes 2 and 4, all before the phone's
                // next sync.
                foreach (var i in new[] { 0, 1, 3 })
                    await device.PutAsync("/user/v1.1/highlights/pdf/" + ids[i], Json("{\"content_user\":\"tablet\"}"));
                foreach (var i in new[] { 2, 4 })
                    await device.DeleteAsync("/user/v1.1/highlights/pdf/" + ids[i]);
            }
            // The phone's unsent changes then touch 1, which the tablet also edited, and 4, which
            // the tablet deleted.
            foreach (var i in new[] { 1, 4 })
            {
                var mark = await pdfHighlights.Model(marks[i].Id);
                mark.UserContent = "phone";
                await pdfHighlights.RegisterUpdate(mark);
            }
            var edited = await pdfHighlights.Model(marks[3].Id);
            // With EditMode set, the phone's text stays local: after the sync it keeps "phone,
            // still editing" while the server keeps the tablet's "tablet".
            edited.EditMode = true;
            edited.UserContent = "phone, still editing";
            await pdfHighlights.RegisterUpdate(edited);
            await Run(engine);

            var texts = marks.Select(m => m.ReferenceContent).ToList();
            // ToDictionary is keyed by reference text, so the five texts must stay distinct within
            // this edition.
            var local = (await pdfHighlights.Models(edition)).Where(m => texts.Contains(m.ReferenceContent)).ToDictionary(m => m.ReferenceContent, m => m.UserContent);
            var remote = Server(ana, "highlights/pdf", edition).Where(r => texts.Contains((string)r["content_reference"])).ToDictionary(r => (string)r["content_reference"], r => (string)r["content_user"]);
            Assert.Equal("tablet", local["changed there"]);
            Assert.Equal("phone", local["changed both"]);
            // For "changed both" the phone's unsent edit wins and is sent up; for "changed here
            // deleted there" the server's deletion wins and the local edit is dropped.
            Assert.Equal("phone", remote["changed both"]);
            Assert.Equal("phone, still editing", local["being edited"]);
            Assert.Equal("tablet", remote["being edited"]);
            Assert.False(local.ContainsKey("deleted there"));
            Assert.False(local.ContainsKey("changed here deleted there"));
            // Only indexes 0, 1 and 3 survive on the server, so it keeps three of the five.
            Assert.Equal(3, remote.Count);

            SignOut();
        }

        [Fact]
        public async Task SyncTaskWaitsWhileOfflineOrSignedOut()
        {
            var history = Mvx.IoCProvider.Resolve<HistoryReadingSyncTask>();
            // History requests are counted from the app's request log, so "no request" means the
            // count stays the same.
            int Reads() => app.Requests.Count(r => r.EndsWith("/users/history_readings.json"));
            SignIn();
            // The finally block restores connectivity even when an assertion fails, so later tests
            // are not left offline.
            Android.Net.ConnectivityManager.Connected = false;
            try
            {
                var before = Reads();
                // While offline, ForceIdleTaskExecution returns false and the task makes no
                // request at all.
                Assert.False(await tasks.ForceIdleTaskExecution(history));
                Assert.Equal(before, Reads());
            }
            finally
            {
                Android.Net.ConnectivityManager.Connected = true;
            }

            SignOut();
            var signedOut = Reads();
            // Signed out, the task is refused in the same way even though the device is online.
            Assert.False(await tasks.ForceIdleTaskExecution(history));
            Assert.Equal(signedOut, Reads());

            SignIn();
            await Run(history);
            Assert.True(Reads() > signedOut);
            SignOut();
        }

        [Fact]
        public async Task OutboxSendsAgainWhatFailedOnceTheServerAnswers()
        {
            var outbox = Mvx.IoCProvider.Resolve<IPublishService>();
            // Nothing listens on this port yet, so the first POST fails and is kept in the outbox
            // with a FailCount of 1.
            var port = FreePort();
            var url = $"http://127.0.0.1:{port}/answers";

            outbox.Send(Answer(url, "first"));
            Assert.True(AppHost.WaitFor(() => Queued(url).Any(m => m.FailCount == 1), Timeout), "the first send did not fail");

            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var received = new List<string>();
            // The listener answers 200 to each request and stops after two bodies: the first
            // answer resent and the second sent for the first time.
            var serving = Task.Run(async () =>
            {
                while (received.Count < 2)
                {
                    var context = await listener.GetContextAsync();
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                        lock (received)
                            received.Add(reader.ReadToEnd());
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            });

            // Only "second" is sent again by the test; "first" must reach the server by the outbox
            // retrying it.
            outbox.Send(Answer(url, "second"));
            Assert.True(serving.Wait(Timeout), "the outbox did not send both");
            Assert.Contains(received, body => body.Contains("answer=first"));
            Assert.Contains(received, body => body.Contains("answer=second"));
            // Each queued message for this URL ends with LastSync set once it has been delivered.
            Assert.True(AppHost.WaitFor(() => Queued(url).All(m => m.LastSync != null), Timeout));
        }

        // ---- helpers ----

        /// <summary>
        /// Once the service list and the configuration that switches the syncs on have come, signs ana in
        /// from the shelf page.
        /// </summary>
        private Account SignIn()
        {
            var config = Mvx.IoCProvider.Resolve<IConfigManager>();
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            // SignIn polls until the SyncFavorite configuration value is true and both the Auth
            // and the Edition service entries have arrived.
            Assert.True(AppHost.WaitFor(() => config.GetValue<bool>(ConfigType.SyncFavorite, false).Result
                && urls.ServiceInfo(ServiceType.Auth).Result != null && urls.ServiceInfo(ServiceType.Edition).Result != null, Timeout));
            Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Authenticate", "[\"ana@example.org\",\"ana-secret\"]").ResultStatus);
            // Users are read from the "data" folder beside the test binaries and picked by login.
            return Accounts.Users(new DataFolder(System.IO.Path.Combine(AppContext.BaseDirectory, "data"))).First(u => u.Login == "ana@example.org");
        }

        /// <summary>
        /// Logs out through the plugin and requires an Ok result.
        /// </summary>
        private void SignOut() => Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Logout", "[]").ResultStatus);

        /// <summary>
        /// An edition of the server's catalogue, listed and downloaded from the shelf page, with its
        /// structure (and so its uid) loaded.
        /// </summary>
        private IEditionModel Downloaded(int id)
        {
            var editions = Mvx.IoCProvider.Resolve<IEditionService>();
            // The public catalogue is listed before the edition is downloaded by id.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "GetPublicEditions", "[{\"page\":1}]").ResultStatus);
            Assert.Equal(PluginResult.Status.Ok, app.Exec("EditionPlugin", "DownloadEditionsById", $"[[{id}]]").ResultStatus);
            // A set Uid shows that the structure has loaded; Server filters records by that uid,
            // so it must not be null.
            Assert.True(AppHost.WaitFor(() => editions.GetEdition(id).Result?.Uid != null, Timeout), "no structure");
            return editions.GetEdition(id).Result;
        }

        /// <summary>
        /// The first portrait page of an edition.
        /// </summary>
        private static IPageModel FirstPage(IEditionModel edition)
        {
            Assert.True(AppHost.WaitFor(() => edition.Pages().Result.Count > 0, Timeout), "no pages");
            // Pages are sorted by Order, and First throws if the edition has no portrait page.
            return edition.Pages().Result.OrderBy(p => p.Order).First(p => p.Orientation == PublicationOrientation.Portrait);
        }

        /// <summary>
        /// Returns the user's server records in one list, such as "favorites" or "highlights/pdf",
        /// limited to those whose content_uid matches the edition.
        /// </summary>
        private static List<JsonObject> Server(Account user, string list, IEditionModel edition)
        {
            return Sync.Records(user, list).Where(r => (string)r["content_uid"] == edition.Uid).ToList();
        }

        /// <summary>
        /// Another device of the same user, signed in on its own.
        /// </summary>
        private async Task<HttpClient> SecondDevice()
        {
            var client = new HttpClient { BaseAddress = new Uri(app.ServerUrl) };
            var signIn = await client.PostAsync("/users/sign_in.json", new FormUrlEncodedContent(new Dictionary<string, string> { ["user[login]"] = "ana@example.org", ["user[password]"] = "ana-secret" }));
            // The token from the sign-in answer goes into the Token scheme header that every later
            // request of this client sends; callers dispose the client.
            var token = (string)JsonNode.Parse(await signIn.Content.ReadAsStringAsync())["authentication_token"];
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Token token=" + token);
            return client;
        }

        /// <summary>
        /// Wraps a JSON string as a UTF-8 application/json body.
        /// </summary>
        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// Runs the task now; a run of the scheduler still going is waited for.
        /// </summary>
        private async Task Run(ITask task)
        {
            // Polls every 200 ms until the scheduler accepts the task, and fails with the task's
            // name once Timeout has passed.
            var end = DateTime.Now + Timeout;
            while (!await tasks.ForceIdleTaskExecution(task))
            {
                Assert.True(DateTime.Now < end, task.Name + " did not run");
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Runs the favourites, PDF highlight and EPUB highlight sync engines one after another,
        /// each awaited to the end.
        /// </summary>
        private async Task SyncAll()
        {
            await Run(await tasks.ResolveSyncInstance<IFavoritePageModel, ApiFavoritesPageWrapper>());
            await Run(await tasks.ResolveSyncInstance<IHighlightPdfModel, ApiHighlightsPdfWrapper>());
            await Run(await tasks.ResolveSyncInstance<IHighlightEpubModel, ApiHighlightsEpubWrapper>());
        }

        /// <summary>
        /// Builds a POST to the given URL whose form body carries answer=&lt;value&gt;, which is
        /// the text the listener's assertions look for.
        /// </summary>
        private static IDownloadArgs Answer(string url, string answer)
        {
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Url = url;
            args.Method = DownloadMethod.POST;
            args.AddParameter("answer", answer);
            return args;
        }

        /// <summary>
        /// All outbox messages stored for the URL, read straight from the repository.
        /// </summary>
        private List<PublishModel> Queued(string url) => repository.Execute<PublishModel>(m => m.Url == url).Result;

        private static int FreePort()
        {
            // Binding to port 0 makes the OS pick a free port; stopping the probe releases it so
            // that nothing listens there until the HttpListener starts.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
