/*
 * Drives the paged reader's drawing and pin-note layers end to end. Tests that need a page insert
 * a fresh one of a shared edition and show it through ShownPage: the render view goes into the top
 * activity's content, and the layer manager is set up and loaded. They then feed it synthetic
 * touch events and drawing-toolbar clicks, and check both the live layer objects and what the
 * annotation service stored. UI work is marshalled through AppHost.OnMain, and asynchronous
 * results are awaited with AppHost.WaitFor polls that have timeouts. Drawing tests bracket their
 * tool clicks with OpenDrawingTools and CloseDrawingTools, because the toolbar buttons are only
 * found while edit mode shows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Page.Layers;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;
using IXVELIOPinNotes.Droid.Views;
using MvvmCross;
using Newtonsoft.Json.Linq;
using NorvaNex;
using SkiaSharp;
using SkiaSharp.Views.Android;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The page layers of the paged reader: drawing and pin notes, on a page
    /// shown as the reader shows it (its render container in the window, the layers found and loaded
    /// by the page's layer manager), driven by touches and by the drawing toolbar's buttons. Each test
    /// uses a page of its own and leaves the drawing tools closed.
    /// </summary>
    [Collection("app")]
    public class PageLayersTests
    {
        /// <summary>
        /// Pixel size of every shown page. The asserts convert percentages and stage width against
        /// these: 0.25 of 800 is 200, and 0.25 of 1000 is 250.
        /// </summary>
        private const int Width = 800, Height = 1000;
        /// <summary>
        /// Serializes the check-and-insert of the shared edition, so two callers can never both see
        /// it null and insert it twice.
        /// </summary>
        private static readonly SemaphoreSlim editionLock = new SemaphoreSlim(1);
        /// <summary>
        /// Null until the first Page call inserts it; every later call reuses the same record.
        /// </summary>
        private static EditionModel edition;

        private readonly AppHost app = AppHost.Instance;
        private readonly IAnnotationService annotations = Mvx.IoCProvider.Resolve<IAnnotationService>();

        // ---- drawing ----

        [Fact]
        public async Task StrokesDrawnWithPenAndMarkerAreStoredAsThePageDrawingAndShownAgainOnReopen()
        {
            var model = await Page(1);
            string penColor;
            using (var page = ShownPage.Open(model))
            {
                var layer = page.DrawingLayer();
                OpenDrawingTools();
                Tool("penImage");
                // A three-point pen stroke; all three points are expected back in the stored JSON.
                page.Stroke((100, 100), (200, 150), (300, 120));
                Tool("markImage");
                page.Stroke((100, 400), (250, 420), (400, 410));
                // Both strokes land on this page's layer in the order drawn, each tagged with the
                // tool that was active.
                Assert.Equal(new[] { RichMode.Pen, RichMode.Mark }, layer.Polylines.Select(p => p.Mode));
                // Kept as text so it can be compared with the colour string in the stored JSON
                // after the page is closed.
                penColor = layer.Polylines[0].Paint.Color.ToString();
                CloseDrawingTools();
            }

            // Single also checks that pen and marker strokes share one stored record for the page,
            // not one record each.
            var stored = (await annotations.RichAnnotations(model)).Single();
            Assert.Equal(Width, stored.StageWidth);
            Assert.False(stored.EditMode);
            Assert.True(stored.LastUpdate > stored.LastSync, "the drawing is not waiting for its sync");
            var strokes = JArray.Parse(stored.Content);
            Assert.Equal(2, strokes.Count);
            // The pen keeps every point, flattened as x,y pairs: (100,100), (200,150), (300,120).
            Assert.Equal(new[] { 100f, 100f, 200f, 150f, 300f, 120f }, Points(strokes[0]));
            Assert.Equal(penColor, (string)strokes[0]["paint"]["color"]);
            // The marker draws at half opacity.
            Assert.StartsWith("#7f", (string)strokes[1]["paint"]["color"]);
            Assert.Equal(6f, (float)strokes[0]["paint"]["strokeWidth"]);
            Assert.Equal("square", (string)strokes[1]["paint"]["strokeCap"]);
            // The marker is a straight line from where it started to where it ended.
            Assert.Equal(new[] { 100f, 400f, 400f, 410f }, Points(strokes[1]));

            // A second, fresh ShownPage; its drawing loads asynchronously, hence the wait for two
            // polylines.
            using (var page = ShownPage.Open(model))
            {
                var layer = page.DrawingLayer();
                Assert.True(AppHost.WaitFor(() => layer.Polylines.Count == 2, TimeSpan.FromSeconds(10)), "the drawing was not loaded again");
                // Re-serializing the loaded polylines through the same wrapper must give exactly
                // the stored JSON, so the round trip neither loses nor reorders anything.
                Assert.Equal(strokes.ToString(), new JArray(layer.Polylines.Select(p => JObject.FromObject(new NorvaNex.Wrapper.WrapperPaintPolyline(p)))).ToString());
                var canvas = page.Canvas();
                // Forces a redraw before the snapshot is taken. (200,150) is a pen point, and
                // (600,800) is far from both strokes, so it must stay transparent.
                AppHost.OnMain(() => canvas.Invalidate());
                Assert.NotEqual(0, Pixel(canvas, 200, 150).Alpha);
                Assert.Equal(0, Pixel(canvas, 600, 800).Alpha);
            }
        }

        [Fact]
        public async Task UndoRemovesTheLastStrokeOfTheLayerDrawnOnLast()
        {
            using (var left = ShownPage.Open(await Page(2)))
            using (var right = ShownPage.Open(await Page(3)))
            {
                var leftLayer = left.DrawingLayer();
                var rightLayer = right.DrawingLayer();
                OpenDrawingTools();
                try
                {
                    Tool("penImage");
                    // One stroke at y=50 on the right page, then strokes at y=300 and y=600 on the
                    // left page.
                    right.Stroke((50, 50), (150, 50));
                    left.Stroke((50, 300), (150, 300));
                    left.Stroke((50, 600), (150, 600));
                    // The right page's stroke is a second older than the left page's last one.
                    rightLayer.Polylines[0].Timestamp = leftLayer.Polylines[1].Timestamp - 1;

                    // Undo chooses by timestamp across both pages' layers. The left y=600 stroke
                    // is now the newest, so it goes, and the y=300 stroke and the right stroke
                    // stay.
                    Tool("backImage");
                    Assert.Equal(new[] { 300f }, leftLayer.Polylines.Select(p => p.Path.Points[0].Y));
                    Assert.Single(rightLayer.Polylines);

                    // Strokes of two pages made in the same second: one of them goes, and undo goes on.
                    rightLayer.Polylines[0].Timestamp = leftLayer.Polylines[0].Timestamp;
                    Tool("backImage");
                    // With tied timestamps, the test only requires that exactly one of the two
                    // strokes was removed, not which one.
                    Assert.Equal(1, leftLayer.Polylines.Count + rightLayer.Polylines.Count);
                    Tool("backImage");
                    Assert.Empty(leftLayer.Polylines.Concat(rightLayer.Polylines));
                }
                finally
                {
                    CloseDrawingTools();
                }
            }
        }

        [Fact]
        public async Task TheEraserRemovesTheStrokesItCrossesOnly()
        {
            using (var page = ShownPage.Open(await Page(4)))
            {
                var layer = page.DrawingLayer();
                OpenDrawingTools();
                try
                {
                    Tool("penImage");
                    // Three horizontal strokes from x=100 to x=500, at y=100, 300 and 500.
                    page.Stroke((100, 100), (500, 100));
                    page.Stroke((100, 300), (500, 300));
                    page.Stroke((100, 500), (500, 500));
                    Tool("eraserImage");
                    // Down to the side of every stroke, then across the middle of the second one.
                    page.Stroke((700, 250), (300, 290), (300, 330));
                    // Only the y=300 stroke is crossed. The eraser starts at x=700, past every
                    // stroke's end at 500, and reaches x=300 at y=290, then goes straight down
                    // through y=300.
                    Assert.Equal(new[] { 100f, 500f }, layer.Polylines.Select(p => p.Path.Points[0].Y));
                }
                finally
                {
                    CloseDrawingTools();
                }
            }
        }

        [Fact]
        public async Task TheWebEditorTemplateNamedByTheModuleConfigIsDownloadedAndUnpacked()
        {
            // Returns a task for the unpacked template's local path, not the path itself.
            var path = RichAnnotationService.Instance.Legacy.ContentLocalPath();

            Assert.True(path.Wait(TimeSpan.FromSeconds(30)), "the drawing editor's template did not come");
            Assert.EndsWith("index.html", await path);
            Assert.Contains("<title>Rich annotation</title>", System.IO.File.ReadAllText(await path));
            // The host's request log shows the zip was fetched from the server.
            Assert.Contains(app.Requests, r => r == "GET /templates/richannotation.zip");
        }

        // ---- pin notes ----

        [Fact]
        public async Task LongPressCreatesANoteStoredWithItsPageAndItsPlaceInPercent()
        {
            var model = await Page(11);
            // longPressAction adds the long-press element that the layer manager needs before it
            // will start a long press.
            using (var page = ShownPage.Open(model, longPressAction: true))
            {
                // The press is at (423,520). The asserts expect a centre of 0.5 and 0.5, and a pin
                // rect corner at 400,500, which is 0.5 of 800 and 0.5 of 1000.
                page.LongPress(423, 520);
                var note = await StoredNote(model);

                // The page-set id 11 is stored as a string.
                Assert.Equal("11", note.PageSetId);
                Assert.Equal(model.EditionFK, note.EditionFK);
                Assert.Equal(0.5f, note.CenterXInPercent, 3);
                Assert.Equal(0.5f, note.CenterYInPercent, 3);
                Assert.True(note.LastUpdate > note.LastSync, "the note is not waiting for its sync");
                var pin = page.Pin();
                Assert.Equal((400, 500), (pin.Rect.X, pin.Rect.Y));
            }
        }

        [Fact]
        public async Task DraggingAPinSavesItsNewPlace()
        {
            var model = await Page(12);
            // The note is placed at 0.25/0.25 and persisted before the page opens, so it is loaded
            // as an existing pin.
            var note = await annotations.CreateAnnotation(null, null, model, "");
            note.CenterXInPercent = 0.25f;
            note.CenterYInPercent = 0.25f;
            note.RegisterSync();
            await note.Update();

            using (var page = ShownPage.Open(model))
            {
                var pin = page.Pin();
                Assert.Equal((200, 250), (pin.Rect.X, pin.Rect.Y));
                // A finger drag in small steps; the first move past the touch slop begins it, and the pin
                // follows the finger from there: 4 steps of (20, 20).
                page.Stroke((210, 260), (230, 280), (250, 300), (270, 320), (290, 340), (310, 360));

                // The save is asynchronous, so the test polls the stored record until its X
                // percent leaves 0.25.
                Assert.True(AppHost.WaitFor(() => annotations.Annotation(note.Id).Result.CenterXInPercent != 0.25f, TimeSpan.FromSeconds(10)), "the new place was not saved");
                var moved = await annotations.Annotation(note.Id);
                Assert.Equal(0.35f, moved.CenterXInPercent, 3);
                Assert.Equal(0.33f, moved.CenterYInPercent, 3);
                Assert.True(moved.LastUpdate > moved.LastSync, "the move is not waiting for its sync");
            }
        }

        [Fact]
        public async Task TappingAPinOpensTheEditorThatSavesItsTextAndDeletesTheNoteWithItsPin()
        {
            var model = await Page(13);
            using (var page = ShownPage.Open(model, longPressAction: true))
            {
                page.LongPress(223, 220);
                var note = await StoredNote(model);

                // Tapping the pin opens a modal; NoteInfo is searched for inside it.
                var editor = page.OpenEditor();
                // The buttons take the colour the server's config gives.
                var save = editor.FindViewById<Button>(CalnoTor.Resource.Id.buttonSave);
                Assert.True(AppHost.WaitFor(() => (save.Background as Android.Graphics.Drawables.ColorDrawable)?.Color == Android.Graphics.Color.ParseColor("#1a73e8"), TimeSpan.FromSeconds(10)), "the editor's buttons lack the configured colour");
                AppHost.OnMain(() =>
                {
                    editor.FindViewById<EditText>(CalnoTor.Resource.Id.annotationContent).Text = "Ver a tabela da página 3";
                    editor.FindViewById<Button>(CalnoTor.Resource.Id.buttonSave).PerformClick();
                });
                // The modal is gone once Save has run.
                Assert.True(AppHost.WaitFor(() => !(ActivityStack.Top is CyriLia.Framework.Views.ModalView), TimeSpan.FromSeconds(10)), "the editor did not close");
                Assert.True(AppHost.WaitFor(() => annotations.Annotation(note.Id).Result.Content == "Ver a tabela da página 3", TimeSpan.FromSeconds(10)), "the text was not saved");

                // Reopening the editor shows the saved text, so the edit text is filled from the
                // stored note.
                editor = page.OpenEditor();
                Assert.Equal("Ver a tabela da página 3", editor.FindViewById<EditText>(CalnoTor.Resource.Id.annotationContent).Text);
                AppHost.OnMain(() => editor.FindViewById<Button>(CalnoTor.Resource.Id.buttonDelete).PerformClick());

                Assert.True(AppHost.WaitFor(() => page.Pins().Count == 0, TimeSpan.FromSeconds(10)), "the pin is still on the page");
                // The per-page listing drops the deleted note, while the lookup by id below still
                // returns it, flagged Deleted.
                Assert.True(AppHost.WaitFor(() => annotations.Annotations(model).Result.Count == 0, TimeSpan.FromSeconds(10)), "the note is still on the page");
                // The deletion stays behind as a change for the server.
                var deleted = await annotations.Annotation(note.Id);
                Assert.True(deleted.Deleted);
                Assert.True(deleted.LastUpdate > deleted.LastSync, "the deletion is not waiting for its sync");
                Assert.True(AppHost.WaitFor(() => !(ActivityStack.Top is CyriLia.Framework.Views.ModalView), TimeSpan.FromSeconds(10)), "the editor did not close");
            }
        }

        [Fact]
        public async Task WithPinNotesSwitchedOffInTheConfigAPageShowsNoPins()
        {
            var model = await Page(14);
            var note = await annotations.CreateAnnotation(null, null, model, "");
            var config = Mvx.IoCProvider.Resolve<CyriLia.Framework.Config.IConfigManager>();
            // With the config off, a page that has a stored note shows no pins.
            await config.SaveConfig(CyriLia.Framework.Config.ConfigType.EnablePinNotes, "false");
            try
            {
                using (var page = ShownPage.Open(model))
                    Assert.Empty(page.Pins());
            }
            finally
            {
                // Restored in finally, so later tests still get pins even if the assert above
                // fails.
                await config.SaveConfig(CyriLia.Framework.Config.ConfigType.EnablePinNotes, "true");
            }

            // The same note shows one pin once the config is back on, so the empty result above
            // came from the config.
            using (var page = ShownPage.Open(model))
                Assert.Single(page.Pins());
        }

        // ---- helpers ----

        /// <summary>
        /// A page of the test edition (stored once), by its page-set id.
        /// </summary>
        private static async Task<PageModel> Page(int pageSetId)
        {
            // Only the shared edition's one-time insert is locked; page inserts run outside the
            // lock.
            await editionLock.WaitAsync();
            try
            {
                if (edition == null)
                {
                    edition = new EditionModel { Id = 7001, Uid = "layers-test-edition" };
                    Assert.True(await edition.Insert());
                }
            }
            finally
            {
                editionLock.Release();
            }

            // Every call inserts a new page, so no test sees another test's strokes or notes.
            var page = new PageModel { EditionFK = edition.Id, PageSetId = pageSetId, Orientation = PublicationOrientation.Portrait };
            Assert.True(await page.Insert());
            return page;
        }

        private async Task<IAnnotationModel> StoredNote(IPageModel model)
        {
            // Waits for exactly one note; a second stored note would time out here.
            Assert.True(AppHost.WaitFor(() => annotations.Annotations(model).Result.Count == 1, TimeSpan.FromSeconds(10)), "no note was stored");
            return (await annotations.Annotations(model)).Single();
        }

        /// <summary>
        /// The reader's drawing button: edit mode on, and the drawing toolbar shows.
        /// </summary>
        private void OpenDrawingTools()
        {
            // Edit mode is set on the UI thread, and the toolbar appears asynchronously, hence the
            // poll.
            AppHost.OnMain(() => annotations.RichAnnotationEditMode = true);
            Assert.True(AppHost.WaitFor(() => ToolbarView() != null, TimeSpan.FromSeconds(10)), "the drawing toolbar did not open");
        }

        private void CloseDrawingTools()
        {
            AppHost.OnMain(() => annotations.RichAnnotationEditMode = false);
            Assert.True(AppHost.WaitFor(() => ToolbarView() == null, TimeSpan.FromSeconds(10)), "the drawing toolbar did not close");
        }

        private static View ToolbarView()
        {
            View found = null;
            // The toolbar is taken to be the parent of the pen button. The result is null when no
            // such button is in the top window, which is how open and closed are told apart.
            AppHost.OnMain(() => found = ActivityStack.Top.Window.DecorView.FindViewById(CalnoTor.Resource.Id.penImage)?.Parent as View);
            return found;
        }

        /// <summary>
        /// A tap on a button of the drawing toolbar.
        /// </summary>
        private static void Tool(string name)
        {
            // The name must be a field of Resource.Id. Its static value is read by reflection to
            // get the view id.
            var id = (int)typeof(CalnoTor.Resource.Id).GetField(name).GetValue(null);
            AppHost.OnMain(() => ActivityStack.Top.Window.DecorView.FindViewById(id).PerformClick());
        }

        /// <summary>
        /// Flattens the stroke's points array of pairs: [[100,400],[400,410]] becomes 100, 400,
        /// 400, 410.
        /// </summary>
        private static float[] Points(JToken stroke) => stroke["points"].SelectMany(p => p.Select(v => (float)v)).ToArray();

        private static SKColor Pixel(SKCanvasView canvas, int x, int y)
        {
            // Reads the canvas's last drawn snapshot into a bitmap so single pixels can be
            // checked.
            using (var bitmap = SKBitmap.FromImage(canvas.Snapshot))
                return bitmap.GetPixel(x, y);
        }

        /// <summary>
        /// A page as the paged reader shows it: the page view with its render container in the window
        /// of the activity on top, its layer manager set up and its layers loaded. Disposing closes
        /// it as the reader does when the page goes.
        /// </summary>
        private sealed class ShownPage : IDisposable
        {
            private readonly IPageRenderView render;
            private readonly IPageLayerManager layers;
            private readonly View root;
            /// <summary>
            /// Set on each Down and reused by the Move and Up events that follow, so the whole
            /// gesture carries one down time, as MotionEvent expects.
            /// </summary>
            private long downTime;

            private ShownPage(IPageRenderView render, IPageLayerManager layers)
            {
                this.render = render;
                this.layers = layers;
                // All synthetic touches are dispatched to this native root of the master
                // container.
                root = render.MasterContainer.NativeView<View>();
            }

            /// <summary>
            /// With longPressAction, an element of the page takes long presses (the page layer
            /// manager begins a long press only on a page that has one such element action).
            /// </summary>
            public static ShownPage Open(IPageModel model, bool longPressAction = false)
            {
                IPageRenderView render = null;
                AppHost.OnMain(() =>
                {
                    // The render view is built on the UI thread. It gets an empty render container
                    // and an 800x1000 rect, and is attached to the top activity's content view so
                    // it is laid out.
                    render = Mvx.IoCProvider.Resolve<IPageRenderView>();
                    render.Model = model;
                    render.RenderContainer = new ElementView();
                    render.MasterContainer.AddSubView(render.RenderContainer.View);
                    render.MasterContainer.Rect = CoreRect.Make(0, 0, Width, Height);
                    render.PageRect = CoreRect.Make(0, 0, Width, Height);
                    var content = (ViewGroup)ActivityStack.Top.Window.DecorView.FindViewById(Android.Resource.Id.Content);
                    content.AddView(render.MasterContainer.NativeView<View>());
                });
                // Layout is asynchronous; PrepareView completes once the page view is laid out.
                Assert.True(render.RenderContainer.View.PrepareView.Wait(TimeSpan.FromSeconds(10)), "the page view was not laid out");
                if (longPressAction)
                {
                    var element = new ElementView();
                    Assert.True(render.RenderContainer.AddSubElement(element).Wait(TimeSpan.FromSeconds(10)));
                    // Gives the page an element with a long-press action, the condition for the
                    // layer manager to start long presses.
                    element.CreateAction(ActionType.LongPress, "note");
                }

                IPageLayerManager layers = null;
                AppHost.OnMain(() =>
                {
                    layers = Mvx.IoCProvider.Resolve<IPageLayerManager>();
                    // Setup binds the manager to this render view before LoadLayers adds the
                    // drawing and pin layers.
                    layers.Setup(render);
                    layers.LoadLayers();
                });
                return new ShownPage(render, layers);
            }

            public ILayerComponent DrawingLayer()
            {
                ILayerComponent found = null;
                Assert.True(AppHost.WaitFor(() => (found = DrawingComponent()) != null, TimeSpan.FromSeconds(10)), "the drawing layer is not on the page");
                return found;
            }

            private ILayerComponent DrawingComponent()
            {
                ILayerComponent found = null;
                // ActiveComponents holds weak references, and collected ones yield null. Of those
                // still alive, the first whose view sits in this page's layer container is taken,
                // which keeps two open pages apart.
                AppHost.OnMain(() => found = RichAnnotationService.Instance.ActiveComponents
                    .Select(w => w.TryGetTarget(out var c) ? c : null)
                    .FirstOrDefault(c => c?.View != null && layers.Container.SubViews.Contains(c.View)));
                return found;
            }

            /// <summary>
            /// The drawing surface is the first child of the drawing layer's native view group.
            /// </summary>
            public SKCanvasView Canvas() => (SKCanvasView)((ViewGroup)DrawingLayer().View.NativeView<View>()).GetChildAt(0);

            public List<ICoreView> Pins()
            {
                List<ICoreView> pins = null;
                // A pin is any layer-container subview that has a child with this name; the name
                // is used as it stands.
                AppHost.OnMain(() => pins = layers.Container.SubViews.Where(v => v.SubViews.Any(s => s.Name == "IXVELIOPinNote")).ToList());
                return pins;
            }

            public ICoreView Pin()
            {
                Assert.True(AppHost.WaitFor(() => Pins().Count == 1, TimeSpan.FromSeconds(10)), "the pin is not on the page");
                return Pins().Single();
            }

            /// <summary>
            /// A finger put down at the first point, moved through the others and lifted at the last.
            /// </summary>
            public void Stroke(params (float X, float Y)[] points)
            {
                // The Up repeats the last point, so a single point gives a plain tap.
                Touch(MotionEventActions.Down, points[0]);
                foreach (var point in points.Skip(1))
                    Touch(MotionEventActions.Move, point);
                Touch(MotionEventActions.Up, points[points.Length - 1]);
            }

            public void LongPress(float x, float y)
            {
                // Holds the finger down until a new pin appears or 3 seconds pass. The wait's
                // result is not checked; callers check the stored note.
                var notes = Pins().Count;
                Touch(MotionEventActions.Down, (x, y));
                AppHost.WaitFor(() => Pins().Count > notes, TimeSpan.FromSeconds(3));
                Touch(MotionEventActions.Up, (x, y));
            }

            /// <summary>
            /// A tap on the page's pin; the editor it opens.
            /// </summary>
            public NoteInfo OpenEditor()
            {
                var rect = Pin().Rect;
                // Taps 10 pixels inside the pin's corner, so the touch lands on the pin.
                Touch(MotionEventActions.Down, (rect.X + 10, rect.Y + 10));
                Touch(MotionEventActions.Up, (rect.X + 10, rect.Y + 10));
                Assert.True(AppHost.WaitFor(() => ActivityStack.Top is CyriLia.Framework.Views.ModalView, TimeSpan.FromSeconds(10)), "the note editor did not open");
                NoteInfo editor = null;
                // The modal can show before its content is inflated, so the test polls until a
                // NoteInfo is found.
                Assert.True(AppHost.WaitFor(() => (editor = Find<NoteInfo>(ActivityStack.Top.Window.DecorView)) != null, TimeSpan.FromSeconds(10)), "the note editor is empty");
                return editor;
            }

            private static T Find<T>(View view) where T : View
            {
                // Depth-first search in pre-order: the view itself first, then each child subtree
                // in child order.
                if (view is T found)
                    return found;
                if (view is ViewGroup group)
                    for (var i = 0; i < group.ChildCount; i++)
                        if (Find<T>(group.GetChildAt(i)) is T child)
                            return child;
                return null;
            }

            private void Touch(MotionEventActions action, (float X, float Y) point)
            {
                // The same millisecond clock supplies both the down time and the event time.
                var now = System.Environment.TickCount64;
                if (action == MotionEventActions.Down)
                    downTime = now;
                AppHost.OnMain(() => root.DispatchTouchEvent(MotionEvent.Obtain(downTime, now, action, point.X, point.Y, MetaKeyStates.None)));
                // The gestures settle on the main looper (a release ends the touch asynchronously).
                AppHost.OnMain(() => { });
            }

            public void Dispose()
            {
                AppHost.OnMain(() =>
                {
                    // The layer manager is disposed first, then the page's native view is detached
                    // from the content and the render view is disposed, all on the UI thread.
                    layers.Dispose();
                    var native = render.MasterContainer.NativeView<View>();
                    (native.Parent as ViewGroup)?.RemoveView(native);
                    render.Dispose();
                });
            }
        }
    }
}
