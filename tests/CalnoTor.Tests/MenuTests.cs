using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using CyriLia.Framework;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Views;
using IXVELIOMenuStandard;
using IXVELIOMenuStandard.Droid;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Org.Apache.Cordova;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The reader menu: the drawer, the toolbar and the lists in the reader of the stand-in
    /// server's rich-pack edition 101 (page sets 11, 12, 13 in the sections "Opening" and "The
    /// courtyard", with a search database); its texts per language. Edition 101 ends off the disk.
    /// </summary>
    [Collection("app")]
    public class MenuTests
    {
        private readonly AppHost app = AppHost.Instance;
        private static DateTime lastOpened;

        private static T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        [Fact]
        public async Task RichPackReaderMenuListsGoesToPagesSearchesDeletesAndBookmarks()
        {
            var reader = await OpenEdition(101);
            var edition = await Resolve<IEditionService>().GetEdition(101);
            var pages = (await edition.Pages()).OrderBy(p => p.Order).ToList();
            var favorites = Resolve<IFavoriteService>();
            var highlights = Resolve<IHighlightService>();
            var notes = Resolve<IAnnotationService>();

            // What the user made: page 2 a favourite, a highlight on page 2, a note pinned on page 3.
            await favorites.AddFavoritePage(pages[1], edition);
            var highlight = await highlights.Create(new HighlightPosition { X = 10, Y = 10 }, new HighlightPosition { X = 90, Y = 10 });
            highlight.ReferenceContent = "the washerwomen are already at the tubs";
            await highlights.LinkTo(highlight, pages[1]);
            var note = await notes.CreateAnnotation(CorePoint.MakePoint(10, 10), CorePoint.MakePoint(10, 10), pages[2], "Lamps lit");
            try
            {
                // The drawer opens from the toolbar's home button.
                var drawer = (DrawerLayout)reader.FindViewById(Resource.Id.menuDrawerLayout);
                AppHost.OnMain(() => reader.OnOptionsItemSelected(new Menu().Add(0, Android.Resource.Id.Home, 0, "")));
                Assert.True(drawer.IsDrawerOpen(GravityCompat.Start));

                // The summary lists the sections; a tap goes to the first page of one.
                Pick(reader, UiMessages.MenuItemSummaryTitle);
                var sections = Rows<SummaryListItem>(2);
                Assert.Equal(new[] { "Opening", "The courtyard" }, sections.Select(s => Text(s, Resource.Id.summary_text)));
                AppHost.OnMain(() => sections[1].PerformClick());
                Assert.True(AppHost.WaitFor(() => ActivePageSets().SequenceEqual(new[] { 12 }), TimeSpan.FromSeconds(10)));
                Assert.False(drawer.IsDrawerOpen(GravityCompat.Start));
                Assert.Empty(OnScreen<SummaryListItem>());

                // The highlights list the highlight; it is deleted once the user confirms.
                Pick(reader, UiMessages.MenuItemHighlightsTitle);
                var highlightRow = Assert.Single(Rows<HighlightListItem>(1));
                Assert.Equal(highlight.ReferenceContent, Text(highlightRow, Resource.Id.referenceContent));
                AppHost.OnMain(() => highlightRow.FindViewById(Resource.Id.note_btn_remove).PerformClick());
                Answer(UiMessages.DeleteNoteAlertMessage, DialogButtonType.Positive);
                Assert.True(AppHost.WaitFor(() => OnScreen<HighlightListItem>().Count == 0, TimeSpan.FromSeconds(10)));
                Assert.DoesNotContain(await highlights.Models(edition), h => h.Id == highlight.Id);
                Back();

                // The notes list the note; its view button goes to its page; it is deleted once confirmed.
                Pick(reader, UiMessages.MenuNotesTitle);
                var noteRow = Assert.Single(Rows<NoteListItem>(1));
                Assert.Equal("Lamps lit", Text(noteRow, Resource.Id.userContent));
                AppHost.OnMain(() => noteRow.FindViewById(Resource.Id.note_btn_view).PerformClick());
                Assert.True(AppHost.WaitFor(() => ActivePageSets().SequenceEqual(new[] { 13 }), TimeSpan.FromSeconds(10)));
                Pick(reader, UiMessages.MenuNotesTitle);
                noteRow = Assert.Single(Rows<NoteListItem>(1));
                AppHost.OnMain(() => noteRow.FindViewById(Resource.Id.note_btn_remove).PerformClick());
                Answer(UiMessages.DeleteNoteAlertMessage, DialogButtonType.Positive);
                Assert.True(AppHost.WaitFor(() => OnScreen<NoteListItem>().Count == 0, TimeSpan.FromSeconds(10)));
                Assert.DoesNotContain(await notes.Annotations(edition), n => n.Id == note.Id);
                Back();

                // The favourites list the favourite page; a tap goes there.
                Pick(reader, UiMessages.MenuItemFavoritesTitle);
                var favorite = Assert.Single(Rows<PageListItem>((await favorites.FavoritesPages(edition)).Count));
                AppHost.OnMain(() => favorite.PerformClick());
                Assert.True(AppHost.WaitFor(() => ActivePageSets().SequenceEqual(new[] { 12 }), TimeSpan.FromSeconds(10)));

                // The toolbar's search finds a word on every page that has it; a hit opens its page.
                var search = ToolbarItem(reader, "Busca");
                AppHost.OnMain(() => { search.ExpandActionView(); ((Android.Support.V7.Widget.SearchView)search.ActionView).SetQuery("lanterns", true); });
                var hits = Rows<SearchListItem>(3);
                Assert.Equal(new[] { "Página 1", "Página 2", "Página 3" }, hits.Select(h => Text(h, Resource.Id.pageTitle)));
                AppHost.OnMain(() => hits[0].PerformClick());
                Assert.True(AppHost.WaitFor(() => ActivePageSets().SequenceEqual(new[] { 11 }), TimeSpan.FromSeconds(10)));
                Assert.Empty(OnScreen<SearchListItem>());

                // The bookmark toggles the page shown as a favourite, and says so.
                var bookmark = ToolbarItem(reader, UiMessages.MenuItemBookmarkTitle);
                AppHost.OnMain(() => bookmark.Click());
                Answer(UiMessages.FavoritePageAdded, DialogButtonType.Positive);
                Assert.Contains(await favorites.FavoritesPages(edition), f => f.PageSetId == 11);
                AppHost.OnMain(() => bookmark.Click());
                Answer(UiMessages.FavoritePageRemoved, DialogButtonType.Positive);
                Assert.DoesNotContain(await favorites.FavoritesPages(edition), f => f.PageSetId == 11);

                // The drawer's last entry goes back to the shelf.
                Pick(reader, UiMessages.MenuItemBackToShelf);
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                await favorites.RemoveFavoritePage(12);
                await CloseReader(101);
            }
        }

        /// <summary>
        /// In the reader of the stand-in server's EPUB edition 106 ("Lisbon", "Porto", "Home"), the
        /// drawer's summary lists the chapters and a tap shows that chapter. The reader is left at the
        /// chapter it opened at.
        /// </summary>
        [Fact]
        public async Task EpubReaderSummaryListsTheChaptersAndATapShowsOne()
        {
            WaitForEditionService();
            Assert.Equal(PluginResult.Status.Ok, app.Exec("EditionPlugin", "DownloadEditionsById", "[[106]]").ResultStatus);
            var wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            app.Exec("ShelfPlugin", "OpenEdition", "[\"106\"]", 0);
            lastOpened = DateTime.Now;
            var texts = new[] { "on a tram in Lisbon", "the rain wrote half", "the last page stayed empty" };
            var opened = -1;
            Assert.True(AppHost.WaitFor(() => (opened = Array.FindIndex(texts, t => ChapterShowing(t))) >= 0, TimeSpan.FromSeconds(20)), "no chapter shown");
            var reader = (ReaderView)ActivityStack.Top;
            Assert.True(AppHost.WaitFor(() => DrawerTitles(reader).Contains(UiMessages.MenuItemBackToShelf), TimeSpan.FromSeconds(10)));
            try
            {
                AppHost.OnMain(() => reader.OnOptionsItemSelected(new Menu().Add(0, Android.Resource.Id.Home, 0, "")));
                Pick(reader, UiMessages.MenuItemSummaryTitle);
                var chapters = Rows<SummaryListItem>(3);
                Assert.Equal(new[] { "Lisbon", "Porto", "Home" }, chapters.Select(c => Text(c, Resource.Id.summary_text)));
                var other = opened == 2 ? 0 : 2;
                AppHost.OnMain(() => chapters[other].PerformClick());
                Assert.True(AppHost.WaitFor(() => ChapterShowing(texts[other]), TimeSpan.FromSeconds(10)));
                Assert.Empty(OnScreen<SummaryListItem>());

                AppHost.OnMain(() => reader.OnOptionsItemSelected(new Menu().Add(0, Android.Resource.Id.Home, 0, "")));
                Pick(reader, UiMessages.MenuItemSummaryTitle);
                chapters = Rows<SummaryListItem>(3);
                AppHost.OnMain(() => chapters[opened].PerformClick());
                Assert.True(AppHost.WaitFor(() => ChapterShowing(texts[opened]), TimeSpan.FromSeconds(10)));
            }
            finally
            {
                AppHost.OnMain(ActivityStack.Back);
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));
                wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
                if (wait > TimeSpan.Zero)
                    await Task.Delay(wait);
                await Resolve<IEditionService>().RemoveFromDisk(106);
            }
        }

        /// <summary>
        /// Whether the EPUB reader's pager shows the chapter page holding the text.
        /// </summary>
        private static bool ChapterShowing(string text)
        {
            var shown = false;
            AppHost.OnMain(() =>
            {
                var pager = ActivityStack.Top is ReaderView reader ? Views(reader.Window.DecorView).OfType<ViewPager>().FirstOrDefault() : null;
                shown = pager != null && AppHost.WebViews(pager).Any(w => w.Requests.LastOrDefault(r => r.StartsWith("data:"))?.Contains(text) == true);
            });
            return shown;
        }

        /// <summary>
        /// A hit's text is the match with up to 65 characters on each side (cut at the ends of the
        /// page's text), around the first match of its page, and carries the page it was found on.
        /// </summary>
        [Fact]
        public async Task SearchSnippetsSurroundTheFirstMatchAndCarryTheirPage()
        {
            await OpenEdition(101);
            try
            {
                var hits = await DataUtilities.SearchContent("LANTERNS");

                Assert.Equal(new[] { 11, 12, 13 }, hits.Select(h => h.PageModel.PageSetId));
                Assert.Equal(new[] { "1", "2", "3" }, hits.Select(h => h.PageModel.PageLabel));
                // Page 1: cut at the end of the text.
                Assert.Equal("t. A novel of one courtyard, from the washerwomen at dawn to the lanterns at night.", hits[0].ContentSubstring);
                // Page 2 has the word twice: the text around the first one, 65 characters each side.
                Assert.Equal("and the first songs of the day rise over the courtyard while the lanterns of the night still burn in a few doors. By noon the lines are fu", hits[1].ContentSubstring);
                // Page 3 starts with it: cut at the start of the text.
                Assert.Equal("Lanterns at night. The courtyard sleeps, and only the dogs and the tram keep awake.", hits[2].ContentSubstring);
                Assert.Empty(await DataUtilities.SearchContent("tramway"));
            }
            finally
            {
                await CloseReader(101);
            }
        }

        /// <summary>
        /// A note's remove button asks first; cancelling keeps the note and its row.
        /// </summary>
        [Fact]
        public async Task DeleteAsksAndACancelKeepsTheNote()
        {
            WaitForEditionService();
            var edition = await Resolve<IEditionService>().LoadEdition(101);
            var page = (await edition.Pages()).OrderBy(p => p.Order).First();
            var notes = Resolve<IAnnotationService>();
            var note = await notes.CreateAnnotation(CorePoint.MakePoint(5, 5), CorePoint.MakePoint(5, 5), page, "Keep me");
            try
            {
                NoteListItem row = null;
                var deleted = false;
                AppHost.OnMain(() =>
                {
                    row = new NoteListItem { Deleted = () => deleted = true };
                    row.Bind(note);
                    row.FindViewById(Resource.Id.note_btn_remove).PerformClick();
                });

                var dialog = Answer(UiMessages.DeleteNoteAlertMessage, DialogButtonType.Neutral);
                Assert.Equal(UiMessages.Cancel, dialog.ButtonText(DialogButtonType.Neutral));
                Assert.Equal(UiMessages.Remover, dialog.ButtonText(DialogButtonType.Positive));
                await Task.Delay(500);
                Assert.False(deleted);
                var kept = await notes.Annotation(note.Id);
                Assert.NotNull(kept);
                Assert.False(kept.Deleted);
            }
            finally
            {
                await notes.RemoveAnnotation(note);
            }
        }

        /// <summary>
        /// The configured language picks the menu's texts (a regional language falls back to its base
        /// language); an unknown language leaves them as they are.
        /// </summary>
        [Fact]
        public async Task MenuTextsFollowTheConfiguredLanguage()
        {
            var config = Resolve<IConfigManager>();
            Assert.True(AppHost.WaitFor(() => config.GetValue<string>(ConfigType.Language).Result == "pt", TimeSpan.FromSeconds(20)));
            try
            {
                await Language(config, "en-US");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle == "Contents", TimeSpan.FromSeconds(10)));
                Assert.Equal("Do you really want to remove this note?", UiMessages.DeleteNoteAlertMessage);

                await Language(config, "xx");
                await Task.Delay(500);
                Assert.Equal("Contents", UiMessages.MenuItemSummaryTitle);

                await Language(config, "es");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle != "Contents", TimeSpan.FromSeconds(10)));
                Assert.NotEqual("Sumário", UiMessages.MenuItemSummaryTitle);
            }
            finally
            {
                await Language(config, "pt");
                Assert.True(AppHost.WaitFor(() => UiMessages.MenuItemSummaryTitle == "Sumário", TimeSpan.FromSeconds(10)));
            }
        }

        private static async Task Language(IConfigManager config, string language)
        {
            await config.SaveConfig(ConfigType.Language, language);
            IxvelioSystemMessage.Send(SystemMessageType.ConfigurationsUpdated);
        }

        private static void WaitForEditionService()
        {
            var urls = Resolve<IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.Edition).Result != null, TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Downloads the edition from the shelf (afresh, so that the user now signed in may read it),
        /// opens it and waits for the reader and its menu.
        /// </summary>
        private async Task<ReaderView> OpenEdition(int id)
        {
            WaitForEditionService();
            await Resolve<IEditionService>().RemoveFromDisk(id);
            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DownloadEdition", $"[\"{id}\"]").ResultStatus);
            Assert.True(AppHost.WaitFor(() =>
            {
                var edition = (EditionModel)Resolve<IEditionService>().GetEdition(id).Result;
                return edition != null && edition.TotalPagesLocal().Result > 0 && edition.TotalDownloadedPages().Result == edition.TotalPagesLocal().Result;
            }, TimeSpan.FromSeconds(30)));

            // The shelf takes no second opening within three seconds of the first.
            var wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            app.Exec("ShelfPlugin", "OpenEdition", $"[\"{id}\"]", 0);
            lastOpened = DateTime.Now;
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ReaderView, TimeSpan.FromSeconds(20)));
            var reader = (ReaderView)ActivityStack.Top;
            if (!AppHost.WaitFor(() => DrawerTitles(reader).Contains(UiMessages.MenuItemBackToShelf) && ActivePageSets().Length > 0, TimeSpan.FromSeconds(20)))
            {
                var shown = $"drawer: {string.Join(",", DrawerTitles(reader))}; pages: {string.Join(",", ActivePageSets())}; dialogs: {string.Join(",", Dialog.Showing.OfType<AlertDialog>().Select(d => d.Message))}";
                await CloseReader(id);
                Assert.Fail("the reader shows no page with its menu: " + shown);
            }
            return reader;
        }

        /// <summary>
        /// Back to the shelf; once the reader is done and the shelf takes an opening again, the
        /// edition goes off the disk.
        /// </summary>
        private static async Task CloseReader(int id)
        {
            for (var i = 0; i < 3 && !(ActivityStack.Top is ShelfView); i++)
            {
                AppHost.OnMain(ActivityStack.Back);
                AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(5));
            }
            var wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            await Resolve<IEditionService>().RemoveFromDisk(id);
        }

        private static List<string> DrawerTitles(Activity reader)
        {
            var titles = new List<string>();
            AppHost.OnMain(() =>
            {
                var menu = ((NavigationView)reader.FindViewById(Resource.Id.nav_view)).Menu;
                for (var i = 0; i < menu.Size(); i++)
                    titles.Add(menu.GetItem(i).TitleFormatted);
            });
            return titles;
        }

        /// <summary>
        /// The user picks the drawer's entry of that title.
        /// </summary>
        private static void Pick(Activity reader, string title)
        {
            AppHost.OnMain(() =>
            {
                var navigation = (NavigationView)reader.FindViewById(Resource.Id.nav_view);
                var menu = navigation.Menu;
                var item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem).First(i => i.TitleFormatted == title);
                navigation.Select(item);
            });
        }

        private static MenuItem ToolbarItem(Activity reader, string title)
        {
            var menu = ((Android.Support.V7.Widget.Toolbar)reader.FindViewById(Resource.Id.toolbar)).Menu;
            MenuItem item = null;
            Assert.True(AppHost.WaitFor(() =>
            {
                AppHost.OnMain(() => item = Enumerable.Range(0, menu.Size()).Select(menu.GetItem).OfType<MenuItem>().FirstOrDefault(i => i.TitleFormatted == title));
                return item != null;
            }, TimeSpan.FromSeconds(10)), "no toolbar item " + title);
            return item;
        }

        private static void Back()
        {
            AppHost.OnMain(ActivityStack.Back);
            AppHost.OnMain(() => { });
        }

        /// <summary>
        /// Waits for the alert with that message and presses one of its buttons.
        /// </summary>
        private static AlertDialog Answer(string message, DialogButtonType button)
        {
            AlertDialog dialog = null;
            Assert.True(AppHost.WaitFor(() => (dialog = Dialog.Showing.OfType<AlertDialog>().LastOrDefault(d => d.Message == message)) != null, TimeSpan.FromSeconds(10)), "no alert: " + message);
            AppHost.OnMain(() => dialog.Press(button));
            return dialog;
        }

        private static int[] ActivePageSets()
        {
            int[] pageSets = null;
            AppHost.OnMain(() =>
            {
                var viewer = Resolve<IGlobalInstances>().Get<IReaderViewer>() as IIxvelioContentViewer;
                pageSets = viewer?.ActivePages?.Select(p => p.Model?.PageSetId ?? 0).ToArray() ?? new int[0];
            });
            return pageSets;
        }

        private static List<T> OnScreen<T>() where T : View
        {
            var views = new List<T>();
            AppHost.OnMain(() => views = Views(ActivityStack.Top?.Window?.DecorView).OfType<T>().ToList());
            return views;
        }

        private static List<T> Rows<T>(int count) where T : View
        {
            Assert.True(AppHost.WaitFor(() => OnScreen<T>().Count == count, TimeSpan.FromSeconds(10)), $"not {count} {typeof(T).Name} on screen");
            return OnScreen<T>();
        }

        private static string Text(View row, int id)
        {
            string text = null;
            AppHost.OnMain(() => text = ((TextView)row.FindViewById(id)).Text);
            return text;
        }

        private static IEnumerable<View> Views(View view)
        {
            if (view == null)
                yield break;
            yield return view;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Views(group.GetChildAt(i)))
                        yield return child;
        }
    }
}
