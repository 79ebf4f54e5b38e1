/*
 * Tests the EPUB reader two ways. One drives the real shelf and reader screen: download and open
 * edition 106, page through it, change settings from the toolbar popup, close it and reopen it at
 * the last chapter. The other calls EpubService directly on two-chapter books built in memory by
 * SmallEpub and put where the service looks for them by LocalEdition, with no download.
 * ChapterShowing polls the reader's view tree for the page showing a given text. Reader settings
 * are shared by the whole run, so tests that change them call ResetSettings.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using CyriLia.Framework;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Views;
using MvvmCross;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The EPUB reader: EpubService and the reader screen as the app runs them.
    /// </summary>
    [Collection("app")]
    public class EpubReaderTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// A two-chapter EPUB 3 whose table of contents has a header ("Parte") above its two links.
        /// </summary>
        internal static byte[] SmallEpub(string title)
        {
            // Each pair is an entry path inside the zip and its text. The package file's spine
            // lists ch1 then ch2, while nav.xhtml nests both links under the "Parte" header and
            // points the second at the "fim" anchor.
            var files = new (string, string)[]
            {
                ("META-INF/container.xml", "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>"),
                ("OEBPS/content.opf", "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\"><metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">" + title + "</dc:identifier><dc:title>" + title + "</dc:title><dc:language>pt</dc:language></metadata>"
                    + "<manifest><item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/><item id=\"c1\" href=\"Text/ch1.xhtml\" media-type=\"application/xhtml+xml\"/><item id=\"c2\" href=\"Text/ch2.xhtml\" media-type=\"application/xhtml+xml\"/></manifest>"
                    + "<spine><itemref idref=\"c1\"/><itemref idref=\"c2\"/></spine></package>"),
                ("OEBPS/nav.xhtml", "<?xml version=\"1.0\"?><html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><head><title>toc</title></head><body><nav epub:type=\"toc\"><ol><li><span>Parte</span><ol><li><a href=\"Text/ch1.xhtml\">Um</a></li><li><a href=\"Text/ch2.xhtml#fim\">Dois</a></li></ol></li></ol></nav></body></html>"),
                ("OEBPS/Text/ch1.xhtml", "<?xml version=\"1.0\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Um</title></head><body><p>Capitulo um.</p><a href=\"ch2.xhtml\">seguinte</a></body></html>"),
                ("OEBPS/Text/ch2.xhtml", "<?xml version=\"1.0\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Dois</title></head><body><p id=\"fim\">Capitulo dois.</p></body></html>"),
            };
            using (var memory = new MemoryStream())
            {
                // Disposing the archive writes its central directory and closes the MemoryStream;
                // ToArray still works on a closed MemoryStream.
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    // The EPUB container format wants "mimetype" as the first entry and stored
                    // without compression.
                    using (var mimetype = new StreamWriter(zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open()))
                        mimetype.Write("application/epub+zip");
                    foreach (var (name, text) in files)
                        using (var entry = new StreamWriter(zip.CreateEntry(name).Open()))
                            entry.Write(text);
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// An EPUB edition whose book is already where EpubService keeps it.
        /// </summary>
        private static Task<EditionModel> LocalEdition(int id)
        {
            // DirectContentUrl is set only because EpubLocalPath derives the file name from it;
            // the book is written straight to that path, so nothing is downloaded.
            var edition = new EditionModel { Id = id, Title = "Livro " + id, ContentType = ContentType.Epub, DirectContentUrl = AppHost.Instance.ServerUrl + "/editions/" + id + ".epub" };
            var path = ((EpubService)Mvx.IoCProvider.Resolve<IEpubService>()).EpubLocalPath(edition);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, SmallEpub("Livro " + id));
            return Task.FromResult(edition);
        }

        /// <summary>
        /// The chapter page on screen once it holds the text: the reader's web view, its last loaded page and its base URL.
        /// </summary>
        private static Android.Webkit.WebView ChapterShowing(string text)
        {
            // Retries for up to 20 seconds. It looks for the first ViewPager under a ReaderView on
            // top, then for a web view there whose last "data:" request contains the text.
            Android.Webkit.WebView shown = null;
            Assert.True(AppHost.WaitFor(() =>
            {
                var pager = ActivityStack.Top is ReaderView reader ? Views(reader.Window.DecorView).OfType<Android.Support.V4.View.ViewPager>().FirstOrDefault() : null;
                shown = pager == null ? null : AppHost.WebViews(pager).FirstOrDefault(w => w.Requests.LastOrDefault(r => r.StartsWith("data:"))?.Contains(text) == true);
                return shown != null;
            }, TimeSpan.FromSeconds(20)), "the reader does not show " + text);
            return shown;
        }

        /// <summary>
        /// Unlike AppHost.WebViews, this yields the root and every view under it, parent before
        /// children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Android.Views.View> Views(Android.Views.View view)
        {
            yield return view;
            if (view is Android.Views.ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Views(group.GetChildAt(i)))
                        yield return child;
        }

        /// <summary>
        /// Runs on the main thread; a missing id makes FindViewById return null, and the resulting
        /// exception is thrown again on the test thread.
        /// </summary>
        private static void Click(Android.Views.View root, int id) => AppHost.OnMain(() => root.FindViewById(id).PerformClick());

        [Fact]
        public async Task EpubEditionOpensPagesThroughAndKeepsItsPlaceAndSettings()
        {
            // Settings left by earlier tests would otherwise show up in the scripts checked below.
            await ResetSettings();
            Assert.True(AppHost.WaitFor(() => Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IUrlService>().ServiceInfo(CyriLia.Framework.Net.ServiceType.Edition).Result != null, TimeSpan.FromSeconds(20)));

            // The shelf lists the EPUB edition, downloads it and opens it.
            Assert.Contains("Travel Notebooks", app.Exec("ShelfPlugin", "GetPublicEditions", "[]").Message);
            Assert.Equal(Org.Apache.Cordova.PluginResult.Status.Ok, app.Exec("EditionPlugin", "DownloadEditionsById", "[[106]]").ResultStatus);
            // Seconds 0: opening starts the reader and gives no answer to wait for, so the test
            // waits on the screen instead.
            app.Exec("ShelfPlugin", "OpenEdition", "[\"106\"]", 0);
            var page = ChapterShowing("on a tram in Lisbon");

            // The chapter's files come from the reader's local server.
            var chapterUrl = new Uri(page.Url);
            Assert.Equal("/Text/chapter1.xhtml", chapterUrl.AbsolutePath);
            var served = await new HttpClient().GetAsync($"http://127.0.0.1:{chapterUrl.Port}/Text/chapter1.xhtml");
            Assert.Contains("<p>The first notebook starts on a tram in Lisbon.</p>", await served.Content.ReadAsStringAsync());
            Assert.Equal("application/xhtml+xml", served.Content.Headers.ContentType.MediaType);
            // A path the book does not contain gets a 404 from that server.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await new HttpClient().GetAsync($"http://127.0.0.1:{chapterUrl.Port}/Text/chapter9.xhtml")).StatusCode);

            // Next chapter by the link in the text, previous by a swipe back.
            AppHost.OnMain(() => page.LoadUrl($"http://localhost:{chapterUrl.Port}/Text/chapter2.xhtml"));
            ChapterShowing("the rain wrote half");
            // Page 0 of the pager is the first chapter; the true argument makes it scroll there
            // smoothly, as a swipe back would.
            AppHost.OnMain(() => Views(ActivityStack.Top.Window.DecorView).OfType<Android.Support.V4.View.ViewPager>().First().SetCurrentItem(0, true));
            page = ChapterShowing("on a tram in Lisbon");

            // Settings from the reader's toolbar: a larger font, sepia, Verdana; the page takes them at once.
            // The stored font is one the page knows and the popup does not list.
            var settings = await Mvx.IoCProvider.Resolve<IEpubService>().Settings();
            // The stored font is one the popup has no button for; setting it first checks that the
            // popup still opens and works.
            settings.FontFamily = "lora";
            await Mvx.IoCProvider.Resolve<IEpubService>().UpdateSettings(settings);
            var toolbar = (Android.Support.V7.Widget.Toolbar)ActivityStack.Top.FindViewById(Resource.Id.toolbar);
            // The toolbar menu is filled after the reader starts, so the test waits for its first
            // item.
            Assert.True(AppHost.WaitFor(() => toolbar.Menu.Size() > 0, TimeSpan.FromSeconds(10)));
            AppHost.OnMain(() => ((Android.Views.MenuItem)toolbar.Menu.GetItem(0)).Click());
            Assert.True(AppHost.WaitFor(() => Android.Widget.PopupWindow.LastShown?.IsShowing == true, TimeSpan.FromSeconds(10)));
            var popup = Android.Widget.PopupWindow.LastShown.ContentView;
            Click(popup, Resource.Id.increaseFontButton);
            Click(popup, Resource.Id.sepiaBackgroundButton);
            Click(popup, Resource.Id.verdanaFontButton);
            // Each button must send its script to the page at once; the checked strings are the
            // requests recorded on the web view.
            Assert.True(AppHost.WaitFor(() => new[] { "js:setFontSize('textSizeOne')", "js:setColorStyle('sepia')", "js:setFontName('verdana')" }.All(page.Requests.Contains), TimeSpan.FromSeconds(10)));

            // The last chapter read is chapter two; closing the reader closes its server.
            AppHost.OnMain(() => Views(ActivityStack.Top.Window.DecorView).OfType<Android.Support.V4.View.ViewPager>().First().SetCurrentItem(1, true));
            ChapterShowing("the rain wrote half");
            // The popup is dismissed before Back so that the reader closes.
            AppHost.OnMain(() => { Android.Widget.PopupWindow.LastShown.Dismiss(); ActivityStack.Back(); });
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
            using (var client = new System.Net.Sockets.TcpClient())
                await Assert.ThrowsAnyAsync<System.Net.Sockets.SocketException>(() => client.ConnectAsync(System.Net.IPAddress.Loopback, chapterUrl.Port));

            // Reopened, the reader is back at chapter two, with the settings chosen.
            await Task.Delay(3500); // the shelf takes no second opening within three seconds of the first
            app.Exec("ShelfPlugin", "OpenEdition", "[\"106\"]", 0);
            page = ChapterShowing("the rain wrote half");
            // On reopening, the page must get the same three scripts, so the settings were stored.
            Assert.True(AppHost.WaitFor(() => new[] { "js:setFontSize('textSizeOne')", "js:setColorStyle('sepia')", "js:setFontName('verdana')" }.All(page.Requests.Contains), TimeSpan.FromSeconds(10)));
            AppHost.OnMain(ActivityStack.Back);
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
            // Puts the settings back so later tests start from the defaults.
            await ResetSettings();
        }

        /// <summary>
        /// Builds a new EpubService rather than the registered one, so whatever it reports must
        /// come from storage.
        /// </summary>
        private static EpubService NewEpubService() => Mvx.IoCProvider.IoCConstruct<EpubService>();

        [Fact]
        public async Task ChaptersFollowTheTableOfContentsAndContentsTheReadingOrder()
        {
            var edition = await LocalEdition(9102);
            var epub = Mvx.IoCProvider.Resolve<IEpubService>();

            var chapters = await epub.Chapters(edition);
            // The header "Parte" counts as a chapter: level 1, no Uri, index 0. Its two links
            // follow at level 2 in table-of-contents order.
            Assert.Equal(new[] { "Parte", "Um", "Dois" }, chapters.Select(c => c.Title));
            Assert.Equal(new[] { 0, 1, 2 }, chapters.Select(c => c.Index));
            Assert.Equal(new[] { 1, 2, 2 }, chapters.Select(c => c.Level));
            Assert.Equal(new[] { null, "Text/ch1.xhtml", "Text/ch2.xhtml" }, chapters.Select(c => c.Uri));
            // The "#fim" part of the link is kept as Anchor, while Uri holds only
            // "Text/ch2.xhtml".
            Assert.Equal("fim", ((EpubChapterWrapper)chapters[2]).Anchor);

            // Contents follow the spine, the reading order, and so hold only the two chapter
            // files, indexed 0 and 1.
            var contents = await epub.Contents(edition);
            Assert.Equal(new[] { "Text/ch1.xhtml", "Text/ch2.xhtml" }, contents.Select(c => c.Uri));
            Assert.Equal(new[] { 0, 1 }, contents.Select(c => c.Index));
            using (var reader = new StreamReader(await epub.Resource(edition, "Text/ch2.xhtml")))
                Assert.Contains("<p id=\"fim\">Capitulo dois.</p>", reader.ReadToEnd());
            // A resource the book does not contain gives null rather than an exception.
            Assert.Null(await epub.Resource(edition, "Text/ch3.xhtml"));
        }

        [Fact]
        public async Task ABookThatDoesNotOpenIsDroppedAndLaterBooksStillOpen()
        {
            var broken = new EditionModel { Id = 9103, ContentType = ContentType.Epub, DirectContentUrl = app.ServerUrl + "/editions/9103.epub" };
            var epub = (EpubService)Mvx.IoCProvider.Resolve<IEpubService>();
            var path = epub.EpubLocalPath(broken);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The text "not a zip" cannot be opened as an EPUB.
            File.WriteAllText(path, "not a zip");

            await Assert.ThrowsAnyAsync<Exception>(() => epub.Contents(broken));

            // The failed open must delete the file, and the next book must still open within 10
            // seconds.
            Assert.False(File.Exists(path));
            var other = epub.Contents(await LocalEdition(9104));
            Assert.Same(other, await Task.WhenAny(other, Task.Delay(10000)));
            Assert.Equal(2, (await other).Count);
        }

        [Fact]
        public void StoredNameIsMarkedEncryptedByItsEndingOrAVersionFromTwo()
        {
            var epub = (EpubService)Mvx.IoCProvider.Resolve<IEpubService>();
            // The file name comes from the last part of DirectContentUrl and from Version.
            string Name(string file, string version) => Path.GetFileName(epub.EpubLocalPath(new EditionModel { Id = 9105, DirectContentUrl = "http://127.0.0.1/e/" + file, Version = version }));

            // "my.story.epub" with no version, and "book.epub" at version 1.9, are stored with a
            // ".epub" ending.
            Assert.EndsWith(".epub", Name("my.story.epub", null));
            Assert.EndsWith(".epub", Name("book.epub", "1.9"));
            // A file named "book.s" gets a ".epub.s" ending, and so does "book.epub" once the
            // version is 2.
            Assert.EndsWith(".epub.s", Name("book.s", null));
            Assert.EndsWith(".epub.s", Name("book.epub", "2"));
        }

        [Fact]
        public async Task SettingsSurviveANewEpubService()
        {
            var epub = Mvx.IoCProvider.Resolve<IEpubService>();
            var settings = await epub.Settings();
            settings.FontLevel = 4;
            settings.ColorStyle = EpubColorStyle.Black;
            settings.FontFamily = "lora";
            Assert.True(await epub.UpdateSettings(settings));

            try
            {
                var stored = await NewEpubService().Settings();
                Assert.Equal(4, stored.FontLevel);
                Assert.Equal(EpubColorStyle.Black, stored.ColorStyle);
                Assert.Equal("lora", stored.FontFamily);
                // The Black color style is sent to the page as setColorStyle('preto').
                Assert.Equal("setColorStyle('preto')", stored.GetScriptForColorStyle());
            }
            finally
            {
                await ResetSettings();
            }
        }

        /// <summary>
        /// FontLevel -1, ColorStyle None and an empty FontFamily are what these tests treat as the
        /// default settings.
        /// </summary>
        private static async Task ResetSettings()
        {
            var epub = Mvx.IoCProvider.Resolve<IEpubService>();
            var settings = await epub.Settings();
            settings.FontLevel = -1;
            settings.ColorStyle = EpubColorStyle.None;
            settings.FontFamily = "";
            await epub.UpdateSettings(settings);
        }

        [Fact]
        public async Task LastChapterReadIsRestored()
        {
            var edition = await LocalEdition(9106);
            var epub = Mvx.IoCProvider.Resolve<IEpubService>();
            var chapters = await epub.Chapters(edition);

            // chapters[2] is "Dois" in the table of contents, but LastRead reports PageIndex 1,
            // its place in the reading order, along with progress 40.
            await epub.RegisterChapterRead(edition, chapters[2], 40);
            var last = await NewEpubService().LastRead(edition);
            Assert.Equal(1, last.PageIndex);
            Assert.Equal(40, last.PageContentProgress);

            // Recording "Um" moves the last read to index 0; the edition still has only one
            // history record, so the second call replaces the first.
            await epub.RegisterChapterRead(edition, chapters[1], 0);
            Assert.Equal(0, (await NewEpubService().LastRead(edition)).PageIndex);
            Assert.Equal(1, await (await Mvx.IoCProvider.Resolve<IRepository>().Query<EditionHistoryReading>(r => r.EditionFk == edition.Id)).Count());
        }
    }
}
