// Stand-in for SkiaSharp.Views.Android (an Android view library, not served): SKCanvasView, a view of the Android
// stand-in that really paints into an SKSurface of its size each time it is invalidated or drawn, and the conversions
// the app calls (ToBitmap, ToSKColor).
using System;
using Android.Content;
using Android.Util;

namespace SkiaSharp.Views.Android
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view whose content is painted by its PaintSurface handlers: on each Invalidate, PostInvalidate or Draw it makes a
    /// raster surface of the view's size, raises PaintSurface with it and keeps what was painted (the stand-in's own
    /// <see cref="Snapshot"/>, which is what the screen would show).
    /// </summary>
    public class SKCanvasView : global::Android.Views.View
    {
        private readonly object paintLock = new object();
        private SKImage snapshot;

        public SKCanvasView(Context context) : base(context) { }

        public SKCanvasView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>What the view painted last (null before its first paint at a non-empty size).</summary>
        public SKImage Snapshot
        {
            get { lock (paintLock) return snapshot; }
        }

        public override void Invalidate()
        {
            base.Invalidate();
            Paint();
        }

        /// <summary>Repaints at once (the stand-in has no separate UI thread to post to; painting into a raster surface is thread-safe).</summary>
        public new void PostInvalidate() => Paint();

        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            Paint();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        private void Paint()
        {
            var width = Width;
            var height = Height;
            if (width <= 0 || height <= 0)
                return;

            lock (paintLock)
            {
                var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
                using (var surface = SKSurface.Create(info))
                {
                    if (surface == null)
                        return;
                    surface.Canvas.Clear(SKColors.Transparent);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                    snapshot?.Dispose();
                    snapshot = surface.Snapshot();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (paintLock)
                {
                    snapshot?.Dispose();
                    snapshot = null;
                }
            }
            base.Dispose(disposing);
        }
    }

    public static class AndroidExtensions
    {
        /// <summary>An Android bitmap of the Skia bitmap's size (the Android stand-in's bitmaps keep no pixels).</summary>
        public static global::Android.Graphics.Bitmap ToBitmap(this SKBitmap skiaBitmap)
        {
            if (skiaBitmap == null)
                return null;
            return global::Android.Graphics.Bitmap.CreateBitmap(Math.Max(1, skiaBitmap.Width), Math.Max(1, skiaBitmap.Height), global::Android.Graphics.Bitmap.Config.Argb8888);
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this System.Drawing.Color color) => new SKColor(color.R, color.G, color.B, color.A);
    }
}
