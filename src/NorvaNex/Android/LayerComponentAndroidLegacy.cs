/*
 * Android legacy layer that renders a loaded SVG into a platform bitmap and shows it in the
 * layer's image view; a view of any other type is left untouched.
 */
using Android.Graphics;
using Android.Widget;
using CyriLia.Framework.Components.Primitive;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Android;
using System;
using System.Threading.Tasks;

namespace NorvaNex.Android
{
    public class LayerComponentAndroidLegacy : LayerComponentLegacy
    {
        public override Task LoadSvg(SKSvg svg)
        {
            var view = View as ICoreImageView;
            if (view == null) { return Task.CompletedTask; }

            global::Android.Graphics.Bitmap bitmap = null;
            // The bitmap takes the SVG canvas size truncated to whole pixels, so 100.7 by 50.2
            // becomes 100 by 50, with no density scaling.
            using (var skBitmap = new SKBitmap((int)svg.CanvasSize.Width, (int)svg.CanvasSize.Height))
            using (var canvas = new SKCanvas(skBitmap))
            {
                // Draw onto canvas
                canvas.DrawPicture(svg.Picture);
                // Convert to bitmap
                bitmap = skBitmap.ToBitmap();
            }

            ICoreBitmap coreBmp = RichAnnotationService.InstanceService.Resolve<ICoreBitmap>();
            coreBmp.Load(bitmap);
            view.Load(coreBmp);
            // All the work runs synchronously on the caller's thread.
            return Task.CompletedTask;
        }
    }
}
