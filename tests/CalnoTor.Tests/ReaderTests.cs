/*
 * Drives the paged reader end to end. Each test downloads an edition through the ShelfPlugin and
 * opens it, then acts on the reader with synthetic touch events on the top window, interaction
 * messages, or the activity's menu and back stack, and checks which page set the reader shows.
 * Open and Close share the static lastOpened time, so an opening is never sent within 3.5 seconds
 * of the previous one. Reads of views and reader state go through OnMain, which runs a function on
 * the main thread and returns its value. Shown, Named and View walk the visible views by content
 * description, and Tap maps a view's centre into window coordinates before sending the touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using CyriLia.Framework;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Views;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The paged reader over the stand-in server's rich-pack editions: 101 (page sets 11,
    /// 12 and 13, one a screen; the cover has a hotspot to page set 13) and 107 (stacked: section 0
    /// holds page sets 71 and 72, section 7 page set 73 with a landscape page besides). Each test
    /// ends on the shelf with the edition off the disk.
    /// </summary>
    [Collection("app")]
    public class ReaderTests
    {
        private readonly AppHost app = AppHost.Instance;
        /// <summary>
        /// Static because xUnit makes a new instance for each test while the shelf's timing carries
        /// over from one test to the next.
        /// </summary>
        private static DateTime lastOpened;

        private static IEditionService Editions => Mvx.IoCProvider.Resolve<IEditionService>();

        [Fact]
        public async Task ReaderOpensAtTheLastPageReadTurnsPagesFollowsAHotspotOpensItsMenuAndRecordsThePageRead()
        {
            try
            {
                // The default afresh Open removes the edition first, yet the reader may still open
                // at the page last recorded, hence the two drags back.
                await Open(101);
                // Back to the first page, whichever page was read last.
                Swipe(200, 900);
                Swipe(200, 900);
                Shows(11);
                // The cover's image view has a content description ending in /page.png.
                Assert.Contains(Named(), name => name.EndsWith("/page.png"));

                // A drag from 900 to 200, right to left, turns forward a page.
                Swipe(900, 200);
                Shows(12);
                Swipe(200, 900);
                Shows(11);
                // "Teste" names the cover's hotspot view, which leads to page set 13.
                Tap(View("Teste"));
                Shows(13);
                // Going back from page set 13 shows 12: the reader follows page order, not the
                // path taken through the hotspot.
                Swipe(200, 900);
                Shows(12);

                // A new menu item with Android.Resource.Id.Home stands for the home button, which
                // opens the navigation drawer.
                AppHost.OnMain(() => ActivityStack.Top.OnOptionsItemSelected(new Menu().Add(0, Android.Resource.Id.Home, 0, "")));
                Assert.True(DrawerOpen());
                // The first back closes the drawer; the second leaves the reader for the shelf.
                Back();
                Assert.False(DrawerOpen());
                Back();
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(10)));

                // Each entry's EditionHistoryReading holds the edition key and the page index
                // recorded for it.
                var history = JArray.Parse(app.Exec("CustomListPlugin", "ContinueReadingList", "[]").Message);
                Assert.Equal(2, (int)history.Select(h => h["EditionHistoryReading"]).Single(h => (int)h["EditionFk"] == 101)["PageIndex"]);
                // afresh false keeps the download and its reading record, so the reader opens
                // where it was left.
                await Open(101, afresh: false);
                Shows(12);
            }
            finally
            {
                // Runs even when an assertion fails, so the next test starts from the shelf.
                await Close(101);
            }
        }

        [Fact]
        public async Task PagesAreGroupedByOrientationAndStackedBySection()
        {
            try
            {
                await Open(107);
                Swipe(200, 900);
                // Section 0 stacks page sets 71 and 72, so both are active pages at once.
                Assert.Equal(new[] { 71, 72 }, Active().Select(p => p.PageSetId));
                Swipe(900, 200);
                // Polled, since the active pages change only after the drag settles; Active also
                // waits until each active page has elements.
                Assert.True(AppHost.WaitFor(() => Active().Select(p => p.PageSetId).SequenceEqual(new[] { 73 }), TimeSpan.FromSeconds(10)));
                // The one active page is the portrait one; section 7's landscape page is not among
                // the active pages.
                Assert.Equal(PublicationOrientation.Portrait, Assert.Single(Active()).Orientation);
            }
            finally
            {
                await Close(107);
            }
        }

        [Fact]
        public async Task NextPreviousAndGoToStayWithinThePages()
        {
            try
            {
                await Open(101);
                // The index is zero-based: 2 is page set 13, the last.
                Send(IxvelioMessageUserInteractionType.OpenTargetPageIndex, 2);
                Shows(13);
                // Next on the last page stays there, so next then previous ends on page set 12.
                Send(IxvelioMessageUserInteractionType.ShowNextPage);
                Send(IxvelioMessageUserInteractionType.ShowPreviousPage);
                Shows(12);
                Send(IxvelioMessageUserInteractionType.OpenTargetPageIndex, 0);
                Shows(11);
                // Previous on the first page stays there, so previous then next ends on page set
                // 12.
                Send(IxvelioMessageUserInteractionType.ShowPreviousPage);
                Send(IxvelioMessageUserInteractionType.ShowNextPage);
                Shows(12);

                // A hotspot's page label that the edition lacks is answered with an alert.
                AppHost.OnMain(() => IxvelioMessageInteraction.Create(IXVELIOMessageType.UserSelectedPageLabel, new[] { "9" }).Send());
                Assert.True(AppHost.WaitFor(() => Dialog.Showing.OfType<AlertDialog>().Any(d => d.Message == UiMessages.NotFoundPageResultMessage), TimeSpan.FromSeconds(10)));
                // Dismissed on the main thread; the page shown does not change.
                AppHost.OnMain(() => Dialog.Showing.OfType<AlertDialog>().Last(d => d.Message == UiMessages.NotFoundPageResultMessage).Dismiss());
                Shows(12);
            }
            finally
            {
                await Close(101);
            }
        }

        [Fact]
        public async Task PageSubsBecomeTheElementTree()
        {
            try
            {
                await Open(101);
                Send(IxvelioMessageUserInteractionType.OpenTargetPageIndex, 0);
                Shows(11);
                // The cover image has a tap, so a view holds the image and the tap's region.
                var cover = Assert.Single(OnMain(() => Page().RenderContainer.ListSubElements));
                Assert.Equal(new[] { ("IElementView", 0, 0, 768, 1024), ("IElementImage", 0, 0, 768, 1024), ("IElementTap", 568, 900, 200, 124) }, Tree(cover));

                Send(IxvelioMessageUserInteractionType.OpenTargetPageIndex, 2);
                Shows(13);
                var frame = Assert.Single(OnMain(() => Page().RenderContainer.ListSubElements));
                // Page set 13 has an image but no tap: 600 by 800 with margins 84 and 112, centred
                // on the 768 by 1024 page.
                Assert.Equal(new[] { ("IElementView", 0, 0, 768, 1024), ("IElementImage", 84, 112, 600, 800) }, Tree(frame));
            }
            finally
            {
                await Close(101);
            }
        }

        [Fact]
        public async Task PageTheUserMayNotUseShowsTheBlockedOverlay()
        {
            var access = Mvx.IoCProvider.Resolve<IContentAccessService>();
            try
            {
                // Access control on (as a module turns it on): a page needs a fragment the user
                // may read, and edition 101 has none.
                access.ControlAccessEnabled = true;
                // rendered is false, since a blocked page gets no elements and Open would
                // otherwise wait for them until it fails.
                await Open(101, rendered: false);
                Assert.True(AppHost.WaitFor(() => Named().Contains("PageViewStatusBlocked"), TimeSpan.FromSeconds(20)));
                // No elements and no page image are shown behind the overlay.
                Assert.Empty(OnMain(() => Page().Elements));
                Assert.DoesNotContain(Named(), name => name.EndsWith("/page.png"));
            }
            finally
            {
                // Turned off again so other tests open pages without access control.
                access.ControlAccessEnabled = false;
                await Close(101);
            }
        }

        /// <summary>
        /// On the PDF page of edition 104, a long press is the PDF element's long-press action, and
        /// pins a note there.
        /// </summary>
        [Fact]
        public async Task ALongPressOnAPdfPagePinsANote()
        {
            var repository = Mvx.IoCProvider.Resolve<CyriLia.Framework.Repository.IRepository>();
            try
            {
                await Open(104);
                // Held until a pin shows (the page's layers load a moment after its elements).
                var pinned = false;
                // Up to five presses; each holds the finger down while waiting up to two seconds
                // for the pin, then lifts it.
                for (var tries = 0; tries < 5 && !pinned; tries++)
                {
                    var down = System.Environment.TickCount64;
                    AppHost.OnMain(() => ActivityStack.Top.Window.DecorView.DispatchTouchEvent(MotionEvent.Obtain(down, down, MotionEventActions.Down, 400, 900, MetaKeyStates.None)));
                    pinned = AppHost.WaitFor(() => Named().Contains("IXVELIOPinNote"), TimeSpan.FromSeconds(2));
                    // The up event is stamped 2000 ms after the down, so the touch reads as a long
                    // hold.
                    AppHost.OnMain(() => ActivityStack.Top.Window.DecorView.DispatchTouchEvent(MotionEvent.Obtain(down, down + 2000, MotionEventActions.Up, 400, 900, MetaKeyStates.None)));
                }
                Assert.True(pinned, "no pin");
                // Exactly one undeleted annotation of edition 104, and it lies on page set 41.
                Assert.Equal("41", Assert.Single(await repository.Execute<AnnotationModel>(n => n.EditionFK == 104 && !n.Deleted)).PageSetId);
            }
            finally
            {
                await Close(104);
                // Deletes every note of edition 104, also those marked deleted, so a later run
                // finds only its own.
                foreach (var note in await repository.Execute<AnnotationModel>(n => n.EditionFK == 104))
                    await note.Delete();
            }
        }

        /// <summary>
        /// The shelf downloads the edition and opens it; the reader shows a page.
        /// </summary>
        private async Task Open(int id, bool rendered = true, bool afresh = true)
        {
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.Edition).Result != null, TimeSpan.FromSeconds(30)));
            // Downloaded afresh, so that the user now signed in (or nobody) may read it.
            if (afresh)
                await Editions.RemoveFromDisk(id);
            // The plugin answers Ok at once; the download itself is waited for below.
            Assert.Equal(PluginResult.Status.Ok, app.Exec("ShelfPlugin", "DownloadEdition", $"[\"{id}\"]").ResultStatus);
            Assert.True(AppHost.WaitFor(() =>
            {
                var edition = (EditionModel)Editions.GetEdition(id).Result;
                // Done when the edition exists, reports more than zero local pages and all of them
                // are downloaded.
                return edition != null && edition.TotalPagesLocal().Result > 0 && edition.TotalDownloadedPages().Result == edition.TotalPagesLocal().Result;
            }, TimeSpan.FromSeconds(30)));
            // The shelf takes no second opening within three seconds of the last one.
            for (var tries = 0; tries < 3 && !(ActivityStack.Top is ReaderView); tries++)
            {
                // For example, opened last at 10.0 s and now 11.0 s: it waits 2.5 s.
                var wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
                if (wait > TimeSpan.Zero)
                    await Task.Delay(wait);
                app.Exec("ShelfPlugin", "OpenEdition", $"[\"{id}\"]", 0);
                // Recorded on each attempt, so Close and the next Open wait from this opening.
                lastOpened = DateTime.Now;
                // The result is not asserted here; the loop condition checks the top activity
                // again, for up to three attempts.
                AppHost.WaitFor(() => ActivityStack.Top is ReaderView, TimeSpan.FromSeconds(5));
            }
            // The page must belong to this edition, read through EditionFK on the main thread.
            Assert.True(AppHost.WaitFor(() => OnMain(() => Page()?.Model?.EditionFK) == id, TimeSpan.FromSeconds(20)));
            if (rendered)
                Assert.True(AppHost.WaitFor(() => OnMain(() => Page().Elements.Count) > 0, TimeSpan.FromSeconds(20)));
        }

        /// <summary>
        /// Back to the shelf, and the edition off the disk once the shelf takes an opening again.
        /// </summary>
        private static async Task Close(int id)
        {
            // At most three back presses, each waiting up to five seconds for the shelf.
            for (var presses = 0; presses < 3 && !(ActivityStack.Top is ShelfView); presses++)
            {
                Back();
                AppHost.WaitFor(() => ActivityStack.Top is ShelfView, TimeSpan.FromSeconds(5));
            }
            // Removing waits out the same 3.5 seconds since the last opening.
            var wait = lastOpened.AddSeconds(3.5) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait);
            await Editions.RemoveFromDisk(id);
        }

        private static T OnMain<T>(Func<T> read)
        {
            T value = default;
            // value is set inside the main-thread action and returned once OnMain has returned.
            AppHost.OnMain(() => value = read());
            return value;
        }

        /// <summary>
        /// Null when the top activity is not a ReaderView or its view model or reader is of another
        /// type.
        /// </summary>
        private static IIxvelioContentViewer Reader => ((ActivityStack.Top as ReaderView)?.ViewModel as CyriLia.Framework.ViewModels.ReaderViewModel)?.Reader as IIxvelioContentViewer;

        /// <summary>
        /// The first active page, or null outside the reader or before any page is active.
        /// </summary>
        private static IPageView Page() => ActivityStack.Top is ReaderView ? Reader?.ActivePages?.FirstOrDefault() : null;

        private static List<IPageModel> Active()
        {
            // The == true also holds the wait while the reader or its page list is null.
            Assert.True(AppHost.WaitFor(() => OnMain(() => Reader?.ActivePages?.All(p => p.Elements.Count > 0) == true), TimeSpan.FromSeconds(20)));
            return OnMain(() => Reader.ActivePages.Select(p => p.Model).ToList());
        }

        /// <summary>
        /// The failure message reads the page set shown at that moment.
        /// </summary>
        private static void Shows(int pageSetId) =>
            Assert.True(AppHost.WaitFor(() => OnMain(() => Page()?.Model?.PageSetId == pageSetId && Page().Elements.Count > 0), TimeSpan.FromSeconds(20)),
                $"page set {pageSetId} is not shown but {OnMain(() => Page()?.Model?.PageSetId)}");

        private static void Send(IxvelioMessageUserInteractionType type, object data = null) =>
            AppHost.OnMain(() => IxvelioMessageUserInteraction.Create(type, data).Send());

        /// <summary>
        /// Checks the drawer at the start edge of menuDrawerLayout in the top activity.
        /// </summary>
        private static bool DrawerOpen() => OnMain(() => ActivityStack.Top.FindViewById<DrawerLayout>(Resource.Id.menuDrawerLayout).IsDrawerOpen(GravityCompat.Start));

        private static void Back() => AppHost.OnMain(ActivityStack.Back);

        /// <summary>
        /// An element and the elements under it, by kind and place.
        /// </summary>
        private static List<(string, int, int, int, int)> Tree(IElementBase element) => OnMain(() =>
        {
            var list = new List<(string, int, int, int, int)>();
            void Add(IElementBase e)
            {
                // The kind is the first interface whose name starts with IElement, other than
                // IElementBase.
                var kind = e.GetType().GetInterfaces().First(i => i.Name.StartsWith("IElement") && i.Name != "IElementBase").Name;
                list.Add((kind, (int)e.ElementRect.X, (int)e.ElementRect.Y, (int)e.ElementRect.Width, (int)e.ElementRect.Height));
                // Each child is added right after its parent, so a parent always precedes its
                // sub-elements.
                e.ListSubElements.ForEach(Add);
            }
            Add(element);
            return list;
        });

        private static IEnumerable<View> Shown(View view)
        {
            // A null or not visible view hides all its children too.
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            // A view of zero width or height is left out, but its children are still walked.
            if (view.Width > 0 && view.Height > 0)
                yield return view;
            for (var i = 0; view is ViewGroup group && i < group.ChildCount; i++)
                foreach (var child in Shown(group.GetChildAt(i)))
                    yield return child;
        }

        /// <summary>
        /// The names (content descriptions) of the views shown in the window on top.
        /// </summary>
        private static List<string> Named() =>
            OnMain(() => Shown(ActivityStack.Top.Window.DecorView).Select(v => v.ContentDescription).Where(n => n != null).ToList());

        /// <summary>
        /// First throws when no shown view has that description.
        /// </summary>
        private static View View(string name) => OnMain(() => Shown(ActivityStack.Top.Window.DecorView).First(v => v.ContentDescription == name));

        /// <summary>
        /// A finger down at the middle of the view (in window pixels, through the places and scales
        /// of the views above it) and up again.
        /// </summary>
        private static void Tap(View view)
        {
            var point = OnMain(() =>
            {
                float x = view.Width / 2f, y = view.Height / 2f;
                // Walks up until the parent is not a View, which ends past the decor view.
                for (var v = view; v != null; v = v.Parent as View)
                {
                    // Maps the point into the parent's coordinates: scaled about the pivot, offset
                    // by Left and translation, less the parent's scroll; a 50-wide view at Left
                    // 100 with no transform in an unscrolled parent gives 100 + 25 = 125.
                    x = v.Left + v.TranslationX + v.PivotX + (x - v.PivotX) * v.ScaleX - ((v.Parent as View)?.ScrollX ?? 0);
                    y = v.Top + v.TranslationY + v.PivotY + (y - v.PivotY) * v.ScaleY - ((v.Parent as View)?.ScrollY ?? 0);
                }
                return new PointF(x, y);
            });
            // Down and up at the same point, so Touch sends no move events.
            Touch(point, point);
        }

        /// <summary>
        /// A horizontal drag across the middle of the screen, from x to x.
        /// </summary>
        private static void Swipe(float from, float to) => Touch(new PointF(from, 1000), new PointF(to, 1000));

        private static void Touch(PointF from, PointF to) => AppHost.OnMain(() =>
        {
            var window = ActivityStack.Top.Window.DecorView;
            var down = System.Environment.TickCount64;
            window.DispatchTouchEvent(MotionEvent.Obtain(down, down, MotionEventActions.Down, from.X, from.Y, MetaKeyStates.None));
            // Five moves 20 ms apart at fifths of the way; from 200 to 900 they fall at 340, 480,
            // 620, 760 and 900.
            for (var i = 1; i <= 5 && from != to; i++)
                window.DispatchTouchEvent(MotionEvent.Obtain(down, down + i * 20, MotionEventActions.Move, from.X + (to.X - from.X) * i / 5, from.Y + (to.Y - from.Y) * i / 5, MetaKeyStates.None));
            // The up comes 120 ms after the down, at the end point.
            window.DispatchTouchEvent(MotionEvent.Obtain(down, down + 120, MotionEventActions.Up, to.X, to.Y, MetaKeyStates.None));
        });
    }
}
