/*
 * Drives the shelf and edition features two ways: through the Cordova plugins called with
 * AppHost.Exec, and directly through the edition and rich-pack services. The server offers public
 * edition 101 and level-restricted edition 102. The tests list, search, download, partly remove
 * and delete 101, parse its structure and rich packs, cancel and resume its download, and check
 * that 102 is refused. AppHost's request log proves which pack files did or did not reach the
 * server. Off, Downloaded and SectionProgress are the helpers the tests share for clearing 101,
 * checking a full download and reading section progress.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.RichPacks.Events;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Editions: the shelf lists, downloads and deletes editions, against the stand-in
    /// server's public edition 101 (three page sets in two sections) and edition 102 (level readers).
    /// Each test starts and ends with edition 101 off the disk.
    /// </summary>
    [Collection("app")]
    public class EditionsTests
    {
        private readonly AppHost app = AppHost.Instance;
        /// <summary>
        /// Resolved on every use, so each access gets whatever the container holds at that moment.
        /// </summary>
        private static IEditionService Editions => Mvx.IoCProvider.Resolve<IEditionService>();
        private static IRichPackService Packs => Mvx.IoCProvider.Resolve<IRichPackService>();

        public EditionsTests()
        {
            // The edition services come with the service list the app fetches after its start.
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            // xUnit builds a new instance for each test, so this wait runs before every test.
            // ServiceInfo(...).Result blocks on each 50 ms poll, for up to 30 seconds.
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.Edition).Result != null, TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public async Task ShelfListsSearchesDownloadsAndDeletesAnEditionAndRefusesOneTheUserMayNotRead()
        {
            // Plugin arguments are a JSON array string. The answer's Message is JSON whose
            // "editions" array holds objects with an "id".
            var listed = JObject.Parse(app.Exec("ShelfPlugin", "GetPublicEditions", "[{\"page\":1}]").Message)["editions"];
            Assert.Contains(101, listed.Select(e => (int)e["id"]));
            Assert.DoesNotContain(102, listed.Select(e => (int)e["id"]));
            // An edition listed under a public category shows in the public lists.
            var tenement = await Editions.GetEdition(101);
            // The flag is turned off here so that the category listing below can be seen turning
            // it back on: after that call, 101 reads as visible again.
            tenement.VisibleInPublic = false;
            await tenement.Update();
            var novels = JObject.Parse(app.Exec("ShelfPlugin", "GetPublicEditionsByCategory", "[\"Novels\",1]").Message)["editions"];
            Assert.Equal(new[] { 101 }, novels.Select(e => (int)e["id"]));
            Assert.True((await Editions.GetEdition(101)).VisibleInPublic);
            // Unlike the lists, the search answer is a bare JSON array.
            var found = JArray.Parse(app.Exec("ShelfPlugin", "SearchInPublicEditions", "[{\"q\":\"washerwomen\"}]").Message);
            Assert.Equal(new[] { 101 }, found.Select(e => (int)e["id"]));
            Assert.Equal(PluginResult.Status.Error, app.Exec("ShelfPlugin", "GetEditionFragments", "[\"no-such-edition\"]").ResultStatus);
            // Starts the download part from an edition with nothing on disk.
            Off(101);

            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DownloadEdition", "[\"101\"]").ResultStatus);
            // Waits until every section reports 100; an empty section list would also pass All,
            // but the names check below needs both sections.
            Assert.True(AppHost.WaitFor(() => SectionProgress().All(s => (int)s["downloaded_progress"] == 100), TimeSpan.FromSeconds(30)));
            Assert.Equal(new[] { "Opening", "The courtyard" }, SectionProgress().Select(s => (string)s["name"]));
            var edition = JObject.Parse(app.Exec("ShelfPlugin", "GetLocalEdition", "[\"101\"]").Message)["editionList"];
            Assert.Equal(100, (int)edition["progress"]);
            var pages = await (await Editions.GetEdition(101)).Pages();
            // Each page's pack file must be at the path RichPackTempLocalPath gives for it.
            Assert.All(pages, p => Assert.True(File.Exists(Editions.RichPackTempLocalPath(p))));
            // Removing a fragment of portrait pages takes their files off the disk.
            await ((EditionService)Editions).RemoveFromDisk(new EditionFragmentModel { EditionFK = 101, PageSets = new[] { "11" } });
            // Only the file of page set 11 is checked as gone after the fragment removal.
            Assert.False(File.Exists(Editions.RichPackTempLocalPath(pages.Find(p => p.PageSetId == 11))));

            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DeleteEdition", "[\"101\"]").ResultStatus);
            // After the delete, the section progress list is empty and the local edition reports
            // progress 0.
            Assert.Empty(SectionProgress());
            Assert.All(pages, p => Assert.False(File.Exists(Editions.RichPackTempLocalPath(p))));
            Assert.Equal(0, (int)JObject.Parse(app.Exec("ShelfPlugin", "GetLocalEdition", "[\"101\"]").Message)["editionList"]["progress"]);

            // The request log shows that refusing 102 stopped before any of its files were asked
            // for.
            Assert.Equal(PluginResult.Status.Error, app.Exec("EditionPlugin", "DownloadEditionsById", "[[102]]").ResultStatus);
            Assert.DoesNotContain(app.Requests, r => r.StartsWith("GET /editions/102/files/"));
        }

        [Fact]
        public async Task StructureAndPageSetsAreParsedIntoTheRichPackClasses()
        {
            Off(101);
            // A load that fails does not hold up the next one.
            await Assert.ThrowsAnyAsync<NullReferenceException>(() => Editions.LoadEdition(0));
            var loading = Editions.LoadEdition(101);
            // WhenAny returns the load task itself only if it finished before the 20-second delay.
            Assert.Same(loading, await Task.WhenAny(loading, Task.Delay(20000)));
            var edition = await loading;

            Assert.Equal(ContentType.Ixvelio, edition.ContentType);
            Assert.Equal(9101, edition.EstructureId);
            // BasePackUri is the server URL plus "/editions/101/files", and thumbnails sit under
            // its "thumbs" folder.
            Assert.Equal(app.ServerUrl + "/editions/101/files", edition.BasePackUri);
            var pages = (await edition.Pages()).OrderBy(p => p.Order).ToList();
            Assert.Equal(new[] { 11, 12, 13 }, pages.Select(p => p.PageSetId));
            Assert.Equal(new[] { "p1.zip", "p2.zip", "p3.zip" }, pages.Select(p => p.RichPack));
            Assert.All(pages, p => Assert.Equal(PublicationOrientation.Portrait, p.Orientation));
            Assert.Equal(app.ServerUrl + "/editions/101/files/thumbs/p2.png", pages[1].ThumbUri);
            // The portrait pages fall into two sections, one of one page and one of two.
            Assert.Equal(new[] { 1, 2 }, (await edition.Sections(PublicationOrientation.Portrait)).Select(s => s.Count));
            // Pages are grouped by their bookmark, an empty one included.
            var marked = new[] { "", "", "b" }.Select(b => (IPageModel)new PageModel { Bookmark = b, SectionName = "Section " + b, Orientation = PublicationOrientation.Portrait }).ToList();
            Assert.Equal(new[] { 2, 1 }, (await edition.Sections(PublicationOrientation.Portrait, marked)).Select(s => s.Count));

            await Packs.Download(edition);
            Assert.True(AppHost.WaitFor(() => Downloaded(101), TimeSpan.FromSeconds(30)));
            // Each page's pack is loaded by blocking on its task, in page order 11, 12, 13.
            var packs = pages.Select(p => Packs.LoadRichPack(p).Result).ToList();

            // The nested Single calls require the first pack to hold exactly one page with exactly
            // one sub-element, and that element must be an Image.
            var cover = Assert.IsType<Image>(Assert.Single(Assert.Single(packs[0].PageList).Subs));
            Assert.Equal("portrait", packs[0].PageList[0].Id);
            Assert.Equal(ContentMode.AspectFit, cover.ContentMode);
            Assert.Equal(768, cover.Rect.Width);
            Assert.True(File.Exists(cover.Url));
            var boat = Assert.IsType<Image>(Assert.Single(packs[1].PageList[0].Subs));
            Assert.Equal(ContentMode.ScaleToFill, boat.ContentMode);
            var link = Assert.IsType<Tap>(Assert.Single(boat.Taps));
            Assert.Equal(TapEventType.Link, link.Type);
            Assert.Equal("https://example.org/the-tenement", link.Uri);
            // The third pack's single sub-element is a View whose only child is an Image.
            var frame = Assert.IsType<View>(Assert.Single(packs[2].PageList[0].Subs));
            Assert.Equal(ContentMode.Center, Assert.IsType<Image>(Assert.Single(frame.Childs)).ContentMode);
            Off(101);
        }

        [Fact]
        public async Task DownloadCompletesAndResumesAfterACancel()
        {
            Off(101);
            var edition = await Editions.LoadEdition(101);
            var service = (RichPackService)Packs;
            var names = new[] { "p1", "p2", "p3" };
            // Counts only GET requests for the pack file that carry a token query, e.g. "GET
            // /editions/101/files/p2.zip?token=...".
            int Fetched(string pack) => app.Requests.Count(r => r.StartsWith($"GET /editions/101/files/{pack}.zip?token="));
            // The request log lasts the whole run, so counts from earlier tests are taken first
            // and later compared as differences.
            var before = names.ToDictionary(n => n, Fetched);

            // Downloading only the "Opening" section fetches one page (page set 11, the one-page
            // section).
            await Packs.Download(edition, new[] { "Opening" }.ToList());
            Assert.True(AppHost.WaitFor(() => edition.TotalDownloadedPages().Result == 1, TimeSpan.FromSeconds(30)));
            // While paused, a full download is asked for and then its status is reset, which must
            // leave the other pages Canceled. Resume sits in finally so the shared service is
            // never left paused.
            try
            {
                service.PauseDownloads();
                await Packs.Download(edition);
                await Packs.ResetDownloadStatus(101);
            }
            finally
            {
                service.ResumeDownloads();
            }
            // Gives any download work that wrongly survived the cancel a second to show up before
            // counting.
            await Task.Delay(1000);
            Assert.Equal(1, await edition.TotalDownloadedPages());
            Assert.All((await (await Editions.GetEdition(101)).Pages()).Where(p => p.PageSetId != 11), p => Assert.Equal(EditionDownloadStatus.Canceled, p.DownloadStatus));

            await Packs.Download(await Editions.GetEdition(101));
            Assert.True(AppHost.WaitFor(() => Downloaded(101), TimeSpan.FromSeconds(30)));
            Assert.True(await (await Editions.GetEdition(101)).IsDownloadFinished());
            // Each pack must have been fetched exactly once in this test. p1 was fetched in the
            // first step and not again; p2 and p3 were not fetched during the cancelled request,
            // only in the final download.
            Assert.All(names, n => Assert.Equal(before[n] + 1, Fetched(n)));
            Off(101);
        }

        [Fact]
        public async Task PrivateEditionIsRefusedToAUserWithNoLevelForIt()
        {
            var access = Mvx.IoCProvider.Resolve<IContentAccessService>();
            var auth = Mvx.IoCProvider.Resolve<IAuthService>();
            // Signs in a user whose level does not cover 102. Logout is in finally so later tests
            // never run signed in.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Authenticate", "[\"bruno@example.org\",\"bruno-secret\"]").ResultStatus);
            try
            {
                var own = JObject.Parse(app.Exec("ShelfPlugin", "GetEditionsWithFilters", "[1]").Message)["editions"];
                Assert.DoesNotContain(102, own.Select(e => (int)e["id"]));
                Assert.Equal(PluginResult.Status.Error, app.Exec("EditionPlugin", "DownloadEditionsById", "[[102]]").ResultStatus);
                var edition = await Editions.GetEdition(102);
                // None of 102's pages has a rich-pack name.
                Assert.DoesNotContain(await edition.Pages(), p => p.RichPack != null);
                // Being listed in a private list is kept per device (any signed-in user may use such
                // an edition): here as if no user had listed it on this device.
                edition.VisibleInPrivate = false;
                await edition.Update();
                Assert.False(await access.CanUse(edition));
                Assert.False((await access.DownloadAccess(edition)).IsValid());

                // A stored access record counts only with the passphrase computed from its fields.
                var forged = new ContentAccessModel { ContentId = "102", CredentialLevelFk = (await auth.ActiveLevel()).Id, ContentDonwloadAccessToken = "forged", ContentDonwloadAccessExpireAt = DateTime.Now.AddHours(1), Passphrase = "forged" };
                await forged.Insert();
                Assert.False(await access.CanUse(edition));
                await forged.Delete();
            }
            finally
            {
                Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Logout", "[]").ResultStatus);
            }
            // Across the whole test, no file of 102 reached the server.
            Assert.DoesNotContain(app.Requests, r => r.StartsWith("GET /editions/102/files/"));
        }

        private JArray SectionProgress() => JArray.Parse(app.Exec("ShelfPlugin", "EditionSectionProgress", "[\"101\"]").Message);

        private static bool Downloaded(int id)
        {
            // Blocks on the tasks. An edition with no local pages counts as not downloaded, so 0
            // of 0 does not pass.
            var edition = (EditionModel)Editions.GetEdition(id).Result;
            return edition.TotalPagesLocal().Result > 0 && edition.TotalDownloadedPages().Result == edition.TotalPagesLocal().Result;
        }

        /// <summary>
        /// Blocks until all of the edition's files are removed from the disk.
        /// </summary>
        private static void Off(int id) => Editions.RemoveFromDisk(id).Wait();
    }
}
