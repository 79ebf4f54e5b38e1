/*
 * Holds one annotation layer's freehand strokes, turns touch input into pen, highlighter and
 * eraser actions, and moves the strokes to and from the model's JSON content. Load deserializes
 * stored strokes and scales them from the saved stage width to the current view width. SaveChanges
 * writes them back together with the current view size. A touch sequence runs InitEvent, then
 * UpdatePosition for each move, then InteractionEnd; inProgressPolyline and deletePolyline hold
 * the state of the current gesture between these calls. Each change to the stroke list is followed
 * by UpdateLayout, and DrawCanvas paints from completedPolylines and a cached snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using NorvaNex.Draw;
using NorvaNex.Utilities;
using NorvaNex.Wrapper;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace NorvaNex
{
    public abstract class LayerComponent : ILayerComponent
    {
        /// <summary>
        /// Finished strokes in drawing order; the last entry is what RemoveLastDraw removes and
        /// what the service compares by timestamp.
        /// </summary>
        internal List<PaintPolyline> completedPolylines { get; set; } = new List<PaintPolyline>();
        /// <summary>
        /// The stroke being drawn by the current pen or highlighter gesture; null between gestures.
        /// </summary>
        internal PaintPolyline inProgressPolyline { get; set; } = null;
        /// <summary>
        /// Set only during an erase gesture; RemovePointOnHit extends its path, so it must be
        /// non-null when that runs.
        /// </summary>
        internal PaintPolyline deletePolyline { get; set; } = null;
        /// <summary>
        /// Bitmap of the completed strokes, reused by DrawCanvas so an in-progress stroke can be
        /// painted over it.
        /// </summary>
        internal SKImage CanvasSnapshot { get; set; } = null;

        public SKCanvasView Canvas { get; set; }
        public ICoreView View => LayerContainer;
        public ICoreView LayerContainer { get; set; }
        public IRichAnnotationModel Model { get; set; }
        public List<PaintPolyline> Polylines => completedPolylines;
        public virtual bool EnableUserInteraction { get; set; }

        /// <summary>
        /// Multipliers from the user's size setting to stroke width: the default size 3 gives a
        /// 6-unit pen and a 21-unit highlighter.
        /// </summary>
        private static int PenFactor = 2;
        private static int MarkFactor = 7;
        private bool initialized = false;
        private bool disposed = false;
        private bool loadFailed = false;

        /// <summary>
        /// Static, so the Load calls of all layers run one at a time.
        /// </summary>
        private static System.Threading.SemaphoreSlim renderSemaphore = new System.Threading.SemaphoreSlim(1);

        /// <summary>
        /// Resolves the view through the service's static container, so RichAnnotationService must
        /// already be constructed or LayerContainer stays null.
        /// </summary>
        protected LayerComponent()
        {
            if (RichAnnotationService.InstanceService != null)
                LayerContainer = RichAnnotationService.InstanceService.Resolve<ICoreView>();
        }

        public virtual void Dispose()
        {
            LayerContainer?.Dispose();
            LayerContainer = null;

            CanvasSnapshot?.Dispose();
            CanvasSnapshot = null;

            completedPolylines.Clear();
            inProgressPolyline = null;
            deletePolyline = null;

            Canvas?.Dispose();
            Canvas = null;
        }


        public virtual Task Setup(IRichAnnotationModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no strokes, so saving an empty
        /// layer clears the stored content.
        /// </summary>
        private string Content()
        {
            if (completedPolylines.Count == 0)
                return null;

            var enumerable = completedPolylines.Select(m => new WrapperPaintPolyline(m));
            return JsonConvert.SerializeObject(enumerable);
        }

        public virtual async Task Load()
        {
            // initialized is set in finally even when loading fails, so a layer loads only once
            // until Unload clears the flag.
            if (initialized == true)
                return;

            await renderSemaphore.WaitAsync();
            try
            {
                loadFailed = false;
                await View.PrepareView;

                // Ratio of the current view width to the width saved with the content. For
                // example, a view 1080 wide with a stored width of 540 gives 2, so the point (10,
                // 20) becomes (20, 40). A stored width of 0 gives 0, and the points are left
                // unchanged.
                var scale = Model.StageWidth != 0 ? (float)View.Rect.Width / Model.StageWidth : 0;
                // No stored content or a null deserialize result becomes an empty list, so a page
                // with no strokes loads with nothing added.
                var content = (Model.Content == null ? null : JsonConvert.DeserializeObject<List<WrapperPaintPolyline>>(Model.Content)) ?? new List<WrapperPaintPolyline>();
                // Points are scaled in place inside the wrapper objects, and the lazy query runs
                // only when AddRange enumerates it.
                var wrapperPolylines = content.Select(w =>
                {
                    var points = w.Points.Select(point =>
                    {
                        if (scale > 0)
                        {
                            point[0] = point[0] * scale;
                            point[1] = point[1] * scale;
                        }
                        return point;
                    });
                    w.Points = points.ToList();
                    return w.Model;
                });
                completedPolylines.AddRange(wrapperPolylines);
                UpdateLayout();
            }
            catch (Exception ex)
            {
                // Marks the stored content as unread so SaveChanges will not overwrite it with a
                // partial or empty list.
                loadFailed = true;
                Console.WriteLine(ex);
            }
            finally
            {
                initialized = true;
                renderSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears the strokes and the snapshot, and resets initialized so a later Load reads the
        /// model again.
        /// </summary>
        public virtual Task Unload()
        {
            if (disposed == true)
                return Task.CompletedTask;

            initialized = false;

            inProgressPolyline = null;
            deletePolyline = null;
            completedPolylines.Clear();

            CanvasSnapshot?.Dispose();
            CanvasSnapshot = null;
            UpdateLayout();
            return Task.CompletedTask;
        }

        public virtual void SaveChanges()
        {
            // Stored content is kept when it could not be loaded, so it is not replaced.
            if (loadFailed)
                return;

            // The view size is stored with the points so the next Load can rescale them to a
            // different view width.
            var rect = View.Rect;
            Model.StageWidth = rect.Width;
            Model.StageHeight = rect.Height;
            Model.Content = Content();
        }

        /// <summary>
        /// Requires at least one completed stroke; the service calls it only for a layer whose last
        /// stroke it has found.
        /// </summary>
        public void RemoveLastDraw()
        {
            this.completedPolylines.RemoveAt(completedPolylines.Count - 1);
            UpdateLayout();
        }


        #region CanvasView

        public virtual void CleanCanvas()
        {
            var canvas = Canvas;
        }


        /// <summary>
        /// Empty here; it is called after each change to the strokes, so an override is where
        /// redrawing is triggered.
        /// </summary>
        public virtual void UpdateLayout()
        {

        }

        /// <summary>
        /// Unless both an in-progress stroke and an erase path exist, repaints all completed
        /// strokes and replaces the snapshot. When a stroke is in progress, it then clears again
        /// and draws the snapshot with the current path on top.
        /// </summary>
        internal void DrawCanvas(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;

            if (inProgressPolyline == null || deletePolyline == null)
            {
                canvas.Clear();
                ImageUtility.Render(canvas, completedPolylines);
                CanvasSnapshot?.Dispose();
                CanvasSnapshot = surface.Snapshot();
            }

            if (inProgressPolyline != null)
            {
                canvas.Clear();
                canvas.DrawImage(CanvasSnapshot, SKPoint.Empty);
                canvas.DrawPath(inProgressPolyline.Path, inProgressPolyline.Paint);
            }
        }
        #endregion

        #region Canvas UpdateCanvasEvents

        /// <summary>
        /// Starts a gesture at the touch point according to the global RichMode; modes other than
        /// Pen, Mark and Erase do nothing.
        /// </summary>
        internal void InitEvent(float x, float y)
        {
            var richType = RichOptions.RichMode;
            if (richType == RichMode.Pen ||
                richType == RichMode.Mark)
            {
                var opacity = 0f;
                var size = 0;
                var color = "";

                var polyline = new PaintPolyline(richType);

                if (richType == RichMode.Pen)
                {
                    color = RichOptions.PenColorHex;
                    opacity = RichOptions.PenOpcacity;
                    size = RichOptions.PenSize * PenFactor;
                }
                else if (richType == RichMode.Mark)
                {
                    color = RichOptions.MarkColorHex;
                    opacity = RichOptions.MarkOpcacity;
                    size = RichOptions.MarkSize * MarkFactor;
                    polyline.Paint.StrokeCap = SKStrokeCap.Square;
                }
                // Keeps the hue, saturation and value of the chosen color and replaces its alpha
                // with 255 × opacity, truncated; the highlighter default of 0.5 gives 127.
                var skColor = SKColor.Parse(color);
                skColor.ToHsv(out var h, out var s, out var v);
                var alpha = (byte)(255 * opacity);
                skColor = SKColor.FromHsv(h, s, v, alpha);



                polyline.Paint.Color = skColor;
                polyline.Paint.StrokeWidth = size;
                polyline.Paint.IsStroke = true;
                polyline.Paint.IsAntialias = true;
                polyline.Path.MoveTo(x, y);
                inProgressPolyline = polyline;
                return;
            }

            // An erase touch removes any stroke hit at the first point right away, not only on
            // move.
            if (richType == RichMode.Erase)
            {
                var delete = new PaintPolyline(richType);
                delete.Paint.Color = SKColor.Parse("#220314e4");
                delete.Path.FillType = SKPathFillType.Winding;
                delete.Paint.Style = SKPaintStyle.StrokeAndFill;
                delete.Paint.StrokeWidth = 2;
                delete.Path.MoveTo(x, y);
                delete.Path.LineTo(x + 1, y + 1);
                deletePolyline = delete;

                var aux = RemovePointOnHit(completedPolylines, x, y);
                // The list is replaced and UpdateLayout is called only when some stroke was hit,
                // detected by the changed count.
                if (aux.Count != completedPolylines.Count)
                {
                    completedPolylines.Clear();
                    completedPolylines.AddRange(aux);
                    UpdateLayout();
                }
            }
        }

        internal void UpdatePosition(float x, float y)
        {
            if (inProgressPolyline != null)
            {
                var points = inProgressPolyline.Path.Points;
                // A highlighter path is rebuilt from its first point on each move, so it stays one
                // straight segment from the start to the finger; a pen path gains a new segment
                // instead.
                if (inProgressPolyline.Mode == RichMode.Mark &&
                    points.Length > 0)
                {
                    var path = new SKPath();
                    path.MoveTo(points[0].X, points[0].Y);
                    inProgressPolyline.Path = path;
                }
                inProgressPolyline.Path.LineTo(x, y);

                UpdateLayout();
            }

            if (deletePolyline != null)
            {
                var aux = RemovePointOnHit(completedPolylines, x, y);
                if (aux.Count != completedPolylines.Count)
                {
                    this.completedPolylines.Clear();
                    this.completedPolylines.AddRange(aux);
                    this.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Returns the strokes with no point inside a circle of radius 22 around (x, y). Each path
        /// is densified first, so a long segment that crosses the circle is still hit. Also extends
        /// deletePolyline to the point.
        /// </summary>
        private List<PaintPolyline> RemovePointOnHit(List<PaintPolyline> polylines, float x, float y)
        {
            var remain = new List<PaintPolyline>();
            deletePolyline.Path.LineTo(x, y);

            var area = new SKPath();
            area.AddCircle(x, y, 22, SKPathDirection.Clockwise);

            foreach (var item in polylines)
            {
                // Eight passes split each highlighter segment into 256 parts; four split a pen
                // segment into 16.
                var path = MorePoints(item.Path, item.Mode == RichMode.Mark ? 8 : 4);
                var valid = true;
                foreach (var p in path.Points)
                {
                    if (area.Contains(p.X, p.Y))
                    {
                        valid = false;
                        break;
                    }
                }
                if (valid)
                    remain.Add(item);
            }
            return remain;
        }

        /// <summary>
        /// Applies the single-pass split repeatedly; each pass turns n points into 2n − 1.
        /// </summary>
        private SKPath MorePoints(SKPath path, int passes)
        {
            var auxPath = path;
            for (var i = 0; i < passes; i++)
            {
                auxPath = MorePoints(auxPath);
            }
            return auxPath;
        }

        /// <summary>
        /// Inserts the midpoint between each pair of consecutive points, e.g. (0,0),(4,0) becomes
        /// (0,0),(2,0),(4,0). All points are joined as one line, whatever the verbs of the source
        /// path.
        /// </summary>
        private SKPath MorePoints(SKPath path)
        {
            var aux = new SKPath();
            foreach (var p in path.Points)
            {
                if (aux.PointCount == 0)
                {
                    aux.MoveTo(p);
                    continue;
                }

                var mid = new SKPoint((aux.LastPoint.X + p.X) / 2, (aux.LastPoint.Y + p.Y) / 2);
                aux.LineTo(mid);
                aux.LineTo(p);
            }
            return aux;
        }

        /// <summary>
        /// Ends a gesture. It commits the in-progress stroke, runs a final hit test at the release
        /// point in erase mode, clears both gesture fields and calls UpdateLayout. It then raises
        /// PolylineCompleted so the service can recompute BackEnabled.
        /// </summary>
        internal void InteractionEnd(float x, float y)
        {
            if (inProgressPolyline != null)
                completedPolylines.Add(inProgressPolyline);

            if (RichOptions.RichMode == RichMode.Erase)
            {
                // A fresh delete path is built here so the final hit test has one even if the
                // gesture did not begin in erase mode.
                var delete = new PaintPolyline(RichMode.Erase);
                delete.Paint.Color = SKColor.Parse("#220314e4");
                delete.Path.FillType = SKPathFillType.Winding;
                delete.Paint.Style = SKPaintStyle.StrokeAndFill;
                delete.Paint.StrokeWidth = 2;
                delete.Path.MoveTo(x, y);
                delete.Path.LineTo(x + 1, y + 1);
                deletePolyline = delete;
            }

            if (deletePolyline != null)
            {
                var aux = RemovePointOnHit(completedPolylines, x, y);
                if (aux.Count != completedPolylines.Count)
                {
                    this.completedPolylines.Clear();
                    this.completedPolylines.AddRange(aux);
                }
            }

            inProgressPolyline = null;
            deletePolyline = null;
            UpdateLayout();

           RichOptions.PolylineCompleted?.Invoke();
        }

        #endregion
    }
}
