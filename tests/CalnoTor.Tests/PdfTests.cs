using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using MvvmCross;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// PDF: documents opened, read, selected and highlighted through the framework's PDF
    /// service and view on the Radaee stand-in, and the social mark with the engine's licence refused.
    /// </summary>
    [Collection("app")]
    public class PdfTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>A small PDF: two pages of A5 and A4, "Hello world" on the first.</summary>
        private string MakePdf(string name)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(PageSize.A5).AddText("Hello world", 12, new PdfPoint(50, 500), font);
            builder.AddPage(PageSize.A4);
            var path = Path.Combine(app.DataRoot, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Fact]
        public async Task PagesOpenWithTheirCountSizesAndWords()
        {
            var service = Mvx.IoCProvider.Resolve<ICorePdfService>();
            Assert.True(await service.Load(MakePdf("read.pdf")));

            var a5 = await service.PageSize(0);
            var a4 = await service.PageSize(1);
            Assert.Equal((420, 595), (a5.Width, a5.Height));
            Assert.Equal((595, 842), (a4.Width, a4.Height));
            var words = await service.Words(0, await service.ObjectsCount(0), 0);
            Assert.Equal(new[] { "Hello", "world" }, words.Select(w => w.Text));
            Assert.Equal((50, 85), (words[0].Rect.X, words[0].Rect.Y));
            service.Dispose();
        }

        /// <summary>
        /// The PDF view as the page's PDF element makes it: the element's size, its URL up to '#'
        /// (ElementPDF.Render), a document loaded.
        /// </summary>
        private static ICorePDF OpenView(PDF element)
        {
            ICorePDF view = null;
            Task load = null;
            AppHost.OnMain(() =>
            {
                view = Mvx.IoCProvider.Resolve<ICorePDF>();
                view.Rect = CoreRect.Make(0, 0, element.Rect.Width, element.Rect.Height);
                load = view.Load(element.Url.Split('#')[0]);
            });
            Assert.True(load.Wait(TimeSpan.FromSeconds(20)));
            return view;
        }

        /// <summary>The user touches a word: the selection options come up; the user picks one of them.</summary>
        private static void SelectAndPick(ICorePDF view, int x, int y, int item)
        {
            var shown = Android.Widget.PopupMenu.Shown.Count;
            AppHost.OnMain(() => view.InitSelection(CorePoint.MakePoint(x, y)));
            Assert.True(AppHost.WaitFor(() => Android.Widget.PopupMenu.Shown.Count > shown, TimeSpan.FromSeconds(20)), "no selection options");
            var menu = Android.Widget.PopupMenu.Shown.Last();
            AppHost.OnMain(() => menu.Click(menu.Menu.FindItem(item)));
        }

        private static Android.Content.ClipboardManager Clipboard() =>
            (Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);

        [Fact]
        public async Task ThePdfPageOfADownloadedEditionIsSelectedCopiedAndNotedAndItsNoteComesBack()
        {
            // Edition 104 of the stand-in server: one page, a PDF element over the whole page.
            var urls = Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(CyriLia.Framework.Net.ServiceType.Edition).Result != null, TimeSpan.FromSeconds(30)));
            var editions = Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.Edition.IEditionService>();
            Assert.Equal(Org.Apache.Cordova.PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DownloadEdition", "[\"104\"]").ResultStatus);
            Assert.True(AppHost.WaitFor(() => editions.GetEdition(104).Result?.TotalDownloadedPages().Result == 1, TimeSpan.FromSeconds(30)));
            var page = (await (await editions.GetEdition(104)).Pages()).Single();
            var pack = await Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.RichPacks.IRichPackService>().LoadRichPack(page);
            var element = Assert.IsType<PDF>(Assert.Single(pack.PageList.Single(p => p.Id == "portrait").Subs));
            var highlights = Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.HighLight.IHighlightService>();
            var view = OpenView(element);
            Assert.Equal((768, 1024), ((await view.Size()).Width, (await view.Size()).Height));

            SelectAndPick(view, 125, 158, CalnoTor.Resource.Id.copy);
            Assert.True(AppHost.WaitFor(() => Clipboard().PrimaryClip?.Text == "rises", TimeSpan.FromSeconds(10)));

            // A note: the selection becomes a highlight and its editor opens over the reader.
            var before = (await highlights.Models()).Count;
            var reader = Android.App.ActivityStack.Top;
            SelectAndPick(view, 88, 158, CalnoTor.Resource.Id.note);
            Assert.True(AppHost.WaitFor(() => Android.App.ActivityStack.Top != reader, TimeSpan.FromSeconds(10)), "no note editor");
            var editor = Android.App.ActivityStack.Top.Window.DecorView;
            Assert.Equal("Orion", editor.FindViewById<Android.Widget.TextView>(CalnoTor.Resource.Id.SelectedText).Text);
            AppHost.OnMain(() =>
            {
                editor.FindViewById<Android.Widget.EditText>(CalnoTor.Resource.Id.ContentText).Text = "the hunter";
                editor.FindViewById<Android.Widget.Button>(CalnoTor.Resource.Id.btnSave).PerformClick();
            });
            Assert.True(AppHost.WaitFor(() => Android.App.ActivityStack.Top == reader, TimeSpan.FromSeconds(10)), "the note editor stays");
            Assert.True(AppHost.WaitFor(() => highlights.Models().Result.Count > before && !highlights.Models().Result.Last().EditMode, TimeSpan.FromSeconds(10)));
            var saved = (await highlights.Models()).Last();
            Assert.Equal(("Orion", "the hunter"), (saved.ReferenceContent, saved.UserContent));
            AppHost.OnMain(() => view.Dispose());

            view = OpenView(element);
            var stored = await highlights.Model(saved.Id);
            Task<bool> shown = null;
            AppHost.OnMain(() => shown = view.Load(stored));
            Assert.True(await shown);
            AppHost.OnMain(() => view.Dispose());
            await stored.Delete();
            Assert.Equal(Org.Apache.Cordova.PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DeleteEdition", "[\"104\"]").ResultStatus);
        }

        /// <summary>
        /// The PDF as an edition's secure download comes: the secure header and the content encrypted
        /// with the edition's key (the app's own header and cipher make it, as the server does).
        /// </summary>
        private static string MakeSecureDownload(string pdf, int editionId)
        {
            var crypto = Mvx.IoCProvider.Resolve<CyriLia.Framework.Security.ICryptoService>();
            var content = File.ReadAllBytes(pdf);
            var header = new CyriLia.Framework.Security.SecureFileHeader();
            header.CreateHeader(fileSize: content.Length, keyIndex: 3);
            var path = pdf + ".s";
            using (var file = File.Create(path))
            {
                header.HeaderStream.Seek(0, SeekOrigin.Begin);
                header.HeaderStream.CopyTo(file);
                var key = crypto.AesKeyFromString(CyriLia.Framework.Security.MD5.Hash(editionId + CyriLia.Framework.Security.SecureKeys.CorrectKey(3)));
                crypto.EncryptAes(key, new MemoryStream(content), file);
            }
            return path;
        }

        [Fact]
        public async Task TheLicenceIsRefusedAndADownloadedPdfIsMarkedWithoutTheStampsItGates()
        {
            var config = Mvx.IoCProvider.Resolve<CyriLia.Framework.Config.IConfigManager>();
            var crypto = Mvx.IoCProvider.Resolve<CyriLia.Framework.Security.ICryptoService>();
            // The licence comes in the server's module list (no key); a config message has it
            // activated again.
            Assert.True(AppHost.WaitFor(() => (config.GetPluginConfigContent().Result ?? "").Contains("ZenvaLix"), TimeSpan.FromSeconds(20)));
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                CyriLia.Framework.Notification.IxvelioSystemMessage.Send(CyriLia.Framework.Notification.SystemMessageType.CONFIG, config);
                Assert.True(AppHost.WaitFor(() => log.ToString().Contains("Radaee PRO Inicializado: False - CalnoTor"), TimeSpan.FromSeconds(10)));
            }
            finally
            {
                Console.SetOut(console);
            }

            var path = MakeSecureDownload(MakePdf("marked.pdf"), 77);
            await crypto.ReencryptSunflowerContent(path, 77);

            // The app opens the marked download as it reads any secure file: the mark is there, the
            // hidden text the licence gates is not.
            var document = Mvx.IoCProvider.Resolve<ICorePdfDoc>();
            var files = Mvx.IoCProvider.Resolve<CyriLia.Framework.IO.IRDPFileSystem>();
            Assert.True(document.OpenDocument(await files.File.OpenRead(path)));
            Assert.Equal("0.1", await document.GetMetadata("Version"));
            using (var page = document.GetPage(0))
                Assert.Equal(new[] { "Hello", "world" }, (await page.Words(0, await page.ObjectsCount())).Select(w => w.Text));
            document.Dispose();
        }
}
}
