/*
 * Checks start-up and the shared plumbing beneath the screens against the running host and its
 * test server. Several tests count entries in app.Requests before and after an action, so they
 * depend only on the difference and not on requests made by earlier tests. One test instead runs
 * the example app as a separate process with an unreachable server and its own data folder,
 * reading its console output. Remote configuration is awaited by polling the download limit until
 * it reads 4.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using CyriLia.Framework.Config;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Views;
using MvvmCross;
using Org.Apache.Cordova;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The start, the remote configuration and downloads and the Cordova bridge, as the app runs
    /// them.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        private readonly AppHost app = AppHost.Instance;

        [Fact]
        public void BootReachesTheShelfWithItsTemplatePage()
        {
            var shelf = Assert.IsType<ShelfView>(ActivityStack.Top);
            // Request entries carry a "url:" prefix that Substring(4) removes. The last file URL
            // loaded is taken as the shelf page, and its file must contain the shelf marker.
            var page = AppHost.WebViews(shelf.Window.DecorView).SelectMany(w => w.Requests)
                .Where(r => r.StartsWith("url:file://")).Select(r => new Uri(r.Substring(4)).LocalPath).Last();
            Assert.EndsWith("index.html", page);
            Assert.Contains("id=\"shelf\"", File.ReadAllText(page));
            // The start screen stays listed beneath the shelf.
            Assert.Contains(ActivityStack.Activities, a => a is AppConfigView);
        }

        /// <summary>A web view's first load on a domain with no cookie yet sets the "iammobile" cookie, with no error.</summary>
        [Fact]
        public void AWebViewsFirstLoadSetsTheMobileCookie()
        {
            var errors = new IxvelioSystemMessage();
            var failed = false;
            // Any error message published while the load runs sets failed, and |= keeps it set
            // once true.
            errors.NewMessage = m => failed |= ((IxvelioSystemMessage)m).Type == SystemMessageType.Error;
            errors.Subscribe();
            // Cookies are cleared first so the load happens on a domain with no cookie yet.
            Android.Webkit.CookieManager.Instance.RemoveAllCookie();
            AppHost.OnMain(() => Mvx.IoCProvider.Resolve<CyriLia.Framework.Components.Primitive.ICoreWebView>().LoadUrl(app.ServerUrl + "/services"));
            errors.UnSubscribe();
            Assert.Contains("iammobile=true", Android.Webkit.CookieManager.Instance.GetCookie(new Uri(app.ServerUrl).Host));
            Assert.False(failed);
        }

        /// <summary>
        /// The start itself, as a fresh install with no server to reach: the shipped service list and
        /// template still take the app to its shelf.
        /// </summary>
        [Fact]
        public void WithoutServerTheStartReachesTheShelfFromWhatItShips()
        {
            // The example app's build output is found five folders above the test output folder.
            var example = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..",
                "example", "bin", "Debug", "net10.0", "CalnoTor.Example.dll"));
            // With --server set to an address that does not answer, the start has to fall back on
            // the service list and template it ships.
            var start = new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{example}\" --server http://127.0.0.1:9")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // XDG_DATA_HOME gives the child process its own folder under the data root, apart from
            // the shared host's data.
            start.Environment["XDG_DATA_HOME"] = Path.Combine(app.DataRoot, "offline-install");
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Closing standard input and reading all output before waiting keeps the child
                // from blocking on either stream; the wait is capped at 60 seconds.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Contains("[host] on top: ShelfView", output);
                Assert.Contains("templates/embed/shelftemplate/index.html", output);
            }
        }

        [Fact]
        public async Task RemoteConfigurationIsStoredAndItsUrlsResolve()
        {
            var config = Mvx.IoCProvider.Resolve<IConfigManager>();
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            // A DownloadMaxLimit of 4 shows that the remote configuration has been stored.
            Assert.True(AppHost.WaitFor(() => config.GetValue<int>(ConfigType.DownloadMaxLimit).Result == 4, TimeSpan.FromSeconds(20)));

            Assert.Equal(app.ServerUrl + "/templates/shelf.zip", await (await urls.ServiceInfo(ServiceType.Newsstand)).Url());
            Assert.Equal(app.ServerUrl + "/services", await (await urls.ServiceInfo(ServiceType.GetList)).Url());
            // A dynamic URL starting with :IXVELIOLibraryDomain has that prefix replaced by the
            // server URL, e.g. :IXVELIOLibraryDomain/x becomes ServerUrl + "/x".
            Assert.Equal(app.ServerUrl + "/x", await urls.ProcessDynamicUrl(":IXVELIOLibraryDomain/x"));
        }

        [Fact]
        public async Task ServiceListIsDownloadedOnlyWhenItChanged()
        {
            var config = Mvx.IoCProvider.Resolve<IConfigManager>();
            var remote = Mvx.IoCProvider.Resolve<IConfigRemoteService>();
            Assert.True(AppHost.WaitFor(() => config.GetValue<int>(ConfigType.DownloadMaxLimit).Result == 4, TimeSpan.FromSeconds(20)));
            int Count(string request) => app.Requests.Count(r => r == request);
            // A first Prepare settles the list, so the counts taken next start from an up-to-date
            // state.
            await remote.Prepare();

            var gets = Count("GET /services");
            var heads = Count("HEAD /services");
            // Preparing again with an unchanged list costs one HEAD request and no GET.
            await remote.Prepare();
            Assert.Equal(heads + 1, Count("HEAD /services"));
            Assert.Equal(gets, Count("GET /services"));

            var updated = new IxvelioSystemMessage();
            var received = false;
            updated.NewMessage = m => received |= ((IxvelioSystemMessage)m).Type == SystemMessageType.ConfigurationsUpdated;
            updated.Subscribe();
            var list = Path.Combine(AppContext.BaseDirectory, "data", "services", "config.json");
            // Moving the served file's modification time a minute ahead makes the list count as
            // changed, so the next Prepare fetches it once and publishes ConfigurationsUpdated.
            File.SetLastWriteTimeUtc(list, DateTime.UtcNow.AddMinutes(1));
            await remote.Prepare();
            updated.UnSubscribe();
            Assert.Equal(gets + 1, Count("GET /services"));
            Assert.True(received);
        }

        [Fact]
        public async Task EqualDownloadsAreMergedAndLandOnDisk()
        {
            var manager = Mvx.IoCProvider.Resolve<IDownloadManager>();
            var target = Path.Combine(app.DataRoot, "menu-copy.zip");
            IDownloadArgs Request()
            {
                var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
                // The query string keeps this URL apart from other requests for the same zip, so
                // the count below sees only these two downloads.
                args.Url = app.ServerUrl + "/templates/menu.zip?copy=merged";
                args.Method = DownloadMethod.GET;
                args.Type = DownloadType.InDisk;
                args.SaveFileName = target;
                return args;
            }

            // Both equal requests start at once; both must succeed, the server must see a single
            // GET, and the saved file must match the served zip byte for byte.
            var results = await Task.WhenAll(manager.Execute(Request()), manager.Execute(Request()));

            Assert.All(results, r => Assert.True(r.ResponseSuccess));
            Assert.Equal(1, app.Requests.Count(r => r == "GET /templates/menu.zip?copy=merged"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "templates", "menu.zip")), File.ReadAllBytes(target));
        }

        [Fact]
        public void PageCallsReachTheirPluginsAndAnswer()
        {
            var config = app.Exec("ApplicationPlugin", "GetConfig", "[\"Schedule\"]");
            Assert.Equal(PluginResult.Status.Ok, config.ResultStatus);
            Assert.Equal("180", config.Message);

            var bookmarks = app.Exec("ShelfPlugin", "GetBookmarks", "[]");
            Assert.Equal(PluginResult.Status.Ok, bookmarks.ResultStatus);
            Assert.Equal("{\"bookmarks\":[]}", bookmarks.Message);

            // InsertValue's own result is not checked; reading the key back shows that the value
            // was stored.
            app.Exec("StoragePlugin", "InsertValue", "[\"theme\",\"dark\"]", 0);
            Assert.Equal("dark", app.Exec("StoragePlugin", "GetValue", "[\"theme\"]").Message);
        }

        [Fact]
        public void BadPageCallsAnswerWithTheirError()
        {
            // Each call expects a distinct status: an unknown action, an argument array that does
            // not parse, an unknown plugin, and malformed or mistyped arguments inside valid
            // arrays, which some plugins report as Error and others as JsonException.
            Assert.Equal(PluginResult.Status.InvalidAction, app.Exec("ShelfPlugin", "NoSuchAction", "[]").ResultStatus);
            Assert.Equal(PluginResult.Status.JsonException, app.Exec("StoragePlugin", "GetValue", "{not json").ResultStatus);
            Assert.Equal(PluginResult.Status.ClassNotFoundException, app.Exec("NoSuchPlugin", "Any", "[]").ResultStatus);
            Assert.Equal(PluginResult.Status.Error, app.Exec("CustomListPlugin", "PublicPublishers", "[\"{bad\"]").ResultStatus);
            Assert.Equal(PluginResult.Status.JsonException, app.Exec("EditionPlugin", "PublicEditionsByCategory", "[\"1\",\"x\"]").ResultStatus);
            Assert.Equal(PluginResult.Status.Error, app.Exec("UtilPlugin", "OAuth2", "[\"{bad\"]").ResultStatus);
        }
    }
}
