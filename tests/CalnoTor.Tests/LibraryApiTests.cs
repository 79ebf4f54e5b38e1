/*
 * Drives the LibraryApiPlugin end to end through the shared app host. Each test turns an anonymous
 * command object into a one-element JSON array, runs it with Process and parses the reply's
 * Message as JSON. The constructor blocks until the main service address is known, so no command
 * is sent before then. Sign-in and sign-out bracket the reader scenario. The offline test switches
 * the connectivity flag on the main thread and restores it in a finally block, so later tests in
 * the "app" collection run connected again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The web app's LibraryApiPlugin: its JSON commands from the shelf page, routed by name
    /// or by method and path template to the services, which add the local facts to the server's
    /// replies; a command with no route goes through the cached fetch.
    /// </summary>
    [Collection("app")]
    public class LibraryApiTests
    {
        /// <summary>
        /// Tests in the "app" collection share this host and run one at a time, so the signed-in
        /// user and the connectivity state carry over between tests unless a test restores them.
        /// </summary>
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// The commands go to the Library API's address, which comes with the remote service list.
        /// </summary>
        public LibraryApiTests()
        {
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            // ServiceInfo returns a task whose Result is polled for up to 20 seconds; if it stays
            // null, construction fails and the test never runs.
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.MAIN_BASENAME).Result != null, TimeSpan.FromSeconds(20)));
        }

        /// <summary>
        /// The plugin's Process action takes its command as the single element of a JSON array.
        /// Seconds is how long Exec waits for a result, and with 0 the RegisterSessionChanges call
        /// below comes back null.
        /// </summary>
        private PluginResult Process(object command, int seconds = 20) =>
            app.Exec("LibraryApiPlugin", "Process", new JArray(JObject.FromObject(command)).ToString(Formatting.None), seconds);

        /// <summary>
        /// With q null the parameters array is empty; otherwise it holds one entry, so Get("/x",
        /// "clara") sends parameters [{name:"q", value:"clara"}].
        /// </summary>
        private static object Get(string pathname, string q = null) =>
            new { pathname, method = "GET", parameters = q == null ? new object[0] : new object[] { new { name = "q", value = q } } };

        /// <summary>
        /// The credentials go as one parameter named user whose value is itself a serialized JSON
        /// string, not a nested object.
        /// </summary>
        private PluginResult SignIn(string login, string password) =>
            Process(new { pathname = "/users/sign_in.json", method = "POST", parameters = new[] { new { name = "user", value = JsonConvert.SerializeObject(new { login, password }) } } });

        private void SignOut() => Assert.Equal(PluginResult.Status.Ok, Process(new { pathname = "/app/logout", method = "POST" }).ResultStatus);

        /// <summary>
        /// Keeps the listing's order, so the assertions on ids check both which publications are
        /// listed and their order.
        /// </summary>
        private static int[] Ids(JToken publications) => publications.Select(p => (int)p["id"]).ToArray();

        [Fact]
        public async Task ReaderSignsInListsSearchesGroupsAndFavourites()
        {
            // A refused login comes back as an Error status carrying the server's message, not as
            // an exception.
            var refused = SignIn("ana@example.org", "wrong");
            Assert.Equal(PluginResult.Status.Error, refused.ResultStatus);
            Assert.Contains("Invalid login or password", refused.Message);

            Assert.Equal(PluginResult.Status.Ok, SignIn("ana@example.org", "ana-secret").ResultStatus);
            try
            {
                // Her own shelf: the open publications and those of her level, each with its local facts.
                var own = JArray.Parse(Process(Get("/users/publications.json")).Message);
                // The order is exact, and 105 is absent; the search below shows 105 as not
                // authorized.
                Assert.Equal(new[] { 101, 102, 103, 104, 106, 107 }, Ids(own));
                Assert.All(own, p => { Assert.Equal(0, (int)p["progress"]); Assert.True((bool)p["access_authorized"]); });

                // The store's chemistry book is found but not bought.
                var found = JObject.Parse(Process(Get("/public/publications/search.json", "clara")).Message);
                Assert.Equal(new[] { 104, 105 }, Ids(found["publications"]));
                // The flags pair with the ids in order: 104 is authorized and 105 is not.
                Assert.Equal(new[] { true, false }, found["publications"].Select(p => (bool)p["access_authorized"]));

                var groups = JArray.Parse(Process(new { pathname = "/groups.json", method = "POST" }).Message);
                // Group ids arrive as strings, and each group's embedded publication carries the
                // local access flag too.
                Assert.Equal(new[] { "1", "2" }, groups.Select(g => (string)g["id"]));
                Assert.True((bool)groups[0]["publication"]["access_authorized"]);

                // Two pages she marked while reading; the second is deleted by the id the listing gives.
                var editions = Mvx.IoCProvider.Resolve<IEditionService>();
                var favourites = Mvx.IoCProvider.Resolve<IFavoriteService>();
                foreach (var (pageSet, edition) in new[] { (7101, 101), (7102, 102) })
                {
                    // Each page set is first stored as a local page of its edition, then marked;
                    // the pairs are page set 7101 with edition 101 and 7102 with 102.
                    await new PageModel { PageSetId = pageSet, EditionFK = edition }.Insert();
                    Assert.True(await favourites.AddFavoritePage(pageSet, await editions.GetEdition(edition)));
                }
                // Keeps only pages starting with "71", so favourites from elsewhere don't affect
                // the assertions. As a local function it queries the plugin again on every call.
                JArray Marked() => new JArray(JArray.Parse(Process(Get("/users/favorites.json")).Message).Where(f => ((string)f["page"]).StartsWith("71")));
                var marked = Marked();
                Assert.Equal(new[] { "7101", "7102" }, marked.Select(f => (string)f["page"]));
                Assert.Equal(102, (int)marked[1]["publication"]["id"]);
                Assert.True((bool)marked[1]["publication"]["access_authorized"]);

                // The favourite id in the path comes from the listing entry, and 102 is that
                // entry's publication id.
                var deleted = Process(new { pathname = $"/users/publications/102/favorites/{marked[1]["id"]}.json", method = "DELETE" });
                Assert.Equal(PluginResult.Status.Ok, deleted.ResultStatus);
                Assert.Equal(new[] { "7101" }, Marked().Select(f => (string)f["page"]));
            }
            finally
            {
                // Sign-out runs even when an assertion fails, so the next test doesn't start
                // signed in.
                SignOut();
            }
        }

        [Fact]
        public void CommandsAreRoutedByNameAndByMethodAndPathTemplate()
        {
            // By name: the session callback is kept and told of each sign-in and sign-out.
            var kept = new ConcurrentQueue<string>();
            // Only results flagged KeepCallback are collected. The queue is concurrent because
            // WaitFor reads it while results may still be arriving.
            Action<CordovaWebViewImpl, string, PluginResult> listen = (view, id, result) => { if (result.KeepCallback) kept.Enqueue(result.Message); };
            CordovaWebViewImpl.PluginResultSent += listen;
            try
            {
                // With a wait of 0 there is no immediate result, so null is the expected outcome.
                Assert.Null(Process(new { name = "RegisterSessionChanges" }, 0));
                Assert.Equal(PluginResult.Status.Ok, SignIn("bruno@example.org", "bruno-secret").ResultStatus);
                Assert.True(AppHost.WaitFor(() => kept.Any(m => m.Contains("\"login\":\"bruno@example.org\"")), TimeSpan.FromSeconds(10)));
                SignOut();
                // Sign-out is reported on the kept callback as an empty message.
                Assert.True(AppHost.WaitFor(() => kept.Contains(""), TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // PluginResultSent is a static event, so the handler is detached here or it would
                // keep collecting in later tests.
                CordovaWebViewImpl.PluginResultSent -= listen;
            }

            // By method and template: one publication gets its local facts; the group route is a POST,
            // so a GET of it is no route of the plugin and the server's refusal comes back.
            var one = JObject.Parse(Process(Get("/public/publications/104.json")).Message);
            Assert.Equal(104, (int)one["id"]);
            Assert.True((bool)one["access_authorized"]);
            var wrongMethod = Process(Get("/groups.json"));
            Assert.Equal(PluginResult.Status.Error, wrongMethod.ResultStatus);
            // The refusal's Message is JSON whose status is 405, the HTTP code for a method not
            // allowed.
            Assert.Equal(405, (int)JObject.Parse(wrongMethod.Message)["status"]);
        }

        [Fact]
        public void SearchIsNotTakenForASinglePublication()
        {
            var found = JObject.Parse(Process(Get("/store/publications/search.json", "chemistry")).Message);

            // Only 105 matches, and its access flag sits on the element inside the list.
            Assert.Equal(new[] { 105 }, Ids(found["publications"]));
            Assert.Equal("pub.chemistry_basics", (string)found["publications"][0]["product_id"]);
            Assert.False((bool)found["publications"][0]["access_authorized"]);
            // No top-level access_authorized means the reply was not handled like the
            // single-publication route, which sets it at the top level as in the 104 case.
            Assert.Null(found["access_authorized"]);
        }

        [Fact]
        public void WithNoRouteTheCachedFetchAnswersOfflineAndWithoutCacheFailsWith604()
        {
            // This online fetch also fills the cache that the offline request below depends on.
            var online = Process(Get("/store/categories.json"));
            Assert.Equal(PluginResult.Status.Ok, online.ResultStatus);
            Assert.Equal(1, (int)JArray.Parse(online.Message).Single(c => (string)c["name"] == "Science")["publications_count"]);

            AppHost.OnMain(() => Android.Net.ConnectivityManager.Connected = false);
            try
            {
                // Counts the GET requests the host logged for a store path, to show whether a call
                // reached the server.
                int Asked(string path) => app.Requests.Count(r => r == "GET /library/store/" + path);
                var asked = Asked("categories.json");
                var offline = Process(Get("/store/categories.json"));
                Assert.Equal(PluginResult.Status.Ok, offline.ResultStatus);
                // The offline reply is identical to the online one.
                Assert.Equal(online.Message, offline.Message);

                var never = Process(Get("/store/authors.json"));
                Assert.Equal(PluginResult.Status.Error, never.ResultStatus);
                Assert.Equal(604, (int)JObject.Parse(never.Message)["status"]);
                // The request count for categories is unchanged, so the offline answer came
                // without contacting the server.
                Assert.Equal(asked, Asked("categories.json"));
                // Authors was never fetched online, so there is no cached copy, and no request is
                // made for it.
                Assert.Equal(0, Asked("authors.json"));
            }
            finally
            {
                // Connectivity is restored even on failure, because the "app" collection shares
                // this state.
                AppHost.OnMain(() => Android.Net.ConnectivityManager.Connected = true);
            }
        }
    }
}
