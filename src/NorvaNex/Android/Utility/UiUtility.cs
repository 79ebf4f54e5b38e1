/*
 * Android helpers for density-aware sizing and for turning an SVG icon stream into a bitmap on a
 * view, optionally with a colour filled into its placeholder.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Android;
using System;
using System.Drawing;
using System.IO;
using System.Xml;

namespace NorvaNex.Android.Utility
{
    public static class UiUtility
    {
        public static float ScreenDensity { get { return Application.Context.Resources.DisplayMetrics.Density; } }
        public static int AdjustDpi(float dp)
        {
            // Truncates toward zero: 24 dp at density 2.625 gives 63, and 10 dp at 1.5 gives 15.
            return (int)(ScreenDensity * dp);
        }

        public static void LoadSvgIcon(this Stream stream, global::Android.Views.View component,string color = null)
        {
            // Disposing the reader also closes the passed stream, so callers cannot reuse it.
            using (StreamReader reader = new StreamReader(stream))
            {
                string svgFile = reader.ReadToEnd();
                if (!String.IsNullOrEmpty(color))
                {
                    // Only the literal {activeColor} placeholder is replaced, and only when a
                    // colour is given.
                    svgFile = svgFile.Replace("{activeColor}", color);
                }
                XmlReader x = XmlReader.Create(new StringReader(svgFile));
                SKSvg svg = new SKSvg();

                SKPicture picture = svg.Load(x);

                // The bitmap is the SVG size times density; with the canvas scaled by the same
                // factor, a 24 by 24 SVG at density 3 fills a 72 by 72 bitmap.
                using (var tempBitmap = new SKBitmap(AdjustDpi(svg.CanvasSize.Width), AdjustDpi(svg.CanvasSize.Height)))
                using (var canvas = new SKCanvas(tempBitmap))
                {
                    tempBitmap.Erase(System.Drawing.Color.Transparent.ToSKColor());

                    float scale = ScreenDensity;

                    var paint = new SKPaint();
                    paint.IsAntialias = true;

                    canvas.Save();
                    canvas.Scale(scale, scale);
                    canvas.DrawPicture(picture, paint);
                    canvas.Restore();
                    canvas.Flush();

                    var img = tempBitmap.ToBitmap();

                    if(component is ImageView imgView)
                    {
                        imgView.SetImageDrawable(null);
                        imgView.SetImageBitmap(img);
                    }

                    // Components that are not ImageViews receive no image and are only redrawn.
                    component.Invalidate();
                }
            }

        }
    }
}
