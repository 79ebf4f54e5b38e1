/*
 * Shows an SVG held inside the model's SvgContent JSON as a static image. Setup stores the model,
 * and Load must come after it: ContentStream pulls the "svg" string out of the JSON on a worker
 * thread, Svg parses it, and the picture is rasterized into a bitmap that is handed to the
 * resolved image view. Unload, SaveChanges and RemoveLastDraw do nothing here.
 */
using Android.Graphics;
using Android.Widget;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using NorvaNex.Draw;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Android;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Android.Util;

namespace NorvaNex.Android
{
    public class LayerCustomComponentLegacy : ILayerComponent
    {
        public ICoreView View { get; set; }
        SKSvg Svg { get; set; }
        public IRichAnnotationModel Model { get; set; }
        public bool EnableUserInteraction { get; set; }
        /// <summary>
        /// Returns a fresh empty list on every read, so items added to it are lost.
        /// </summary>
        public List<PaintPolyline> Polylines { get { return new List<PaintPolyline>(); } }

        public LayerCustomComponentLegacy()
        {
            View = RichAnnotationService.InstanceService.Resolve<ICoreImageView>();
            // Unsupported SVG elements are skipped instead of throwing, so partly supported files
            // still load.
            Svg = new SKSvg { ThrowOnUnsupportedElement = false };
        }

        public void Dispose()
        {
            View?.Dispose();
            View = null;
            Svg = null;
        }

        public Task Setup(IRichAnnotationModel model)
        {
            Model = model;
            return Task.FromResult(0);
        }

        public async Task Load()
        {
            bool status = false;

            using (var stream = await ContentStream())
            {
                if (stream != null)
                {
                    status = (Svg.Load(stream) != null);
                }
            }

            // Stops when there is no content or parsing returned no picture, leaving the view as
            // it was.
            if (!status) return;

            global::Android.Graphics.Bitmap bitmap = null;
            using (var skBitmap = new SKBitmap((int)Svg.CanvasSize.Width, (int)Svg.CanvasSize.Height))
            using (var canvas = new SKCanvas(skBitmap))
            {
                // Draw onto canvas
                canvas.DrawPicture(Svg.Picture);
                // Convert to bitmap
                bitmap = skBitmap.ToBitmap();
            }

            var view = View as ICoreImageView;

            ICoreBitmap coreBmp = RichAnnotationService.InstanceService.Resolve<ICoreBitmap>();
            coreBmp.Load(bitmap);
            view.Load(coreBmp);
        }
        /// <summary>
        /// Draws the parsed picture onto a SkiaSharp surface without changing the canvas scale;
        /// returns without drawing before an SVG is loaded.
        /// </summary>
        private void LayerComponentTest_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if(Svg?.Picture == null) { return; }

            var width = View.Rect.Width;
            var pageWidthPdfKit = Svg.Picture.CullRect.Size.Width;
            var adjustScale = width / pageWidthPdfKit;

            e.Surface.Canvas.DrawPicture(Svg.Picture);
        }

        private Task<Stream> ContentStream()
        {
            return Task.Run(() =>
            {
                // A null SvgContent becomes "{}", which has no "svg" key, so the lookup below
                // throws and the catch yields a null stream.
                string svg = Model.SvgContent ?? "{}";
                var svgContentDic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(svg);
                MemoryStream stream = null;

                try
                {
                    // Expects JSON such as {"svg":"<svg ...>...</svg>"}; the value's text is
                    // encoded as UTF-8 for the SVG parser.
                    string content = svgContentDic["svg"].ToString();
                    byte[] byteArray = Encoding.UTF8.GetBytes(content);
                    stream = new MemoryStream(byteArray);
                }
                catch (Exception)
                {
                    stream = null;
                }
                return (Stream)stream;
            });
        }

        public Task Unload()
        {
            return Task.CompletedTask;
        }

        public void SaveChanges()
        {
        }

        public void RemoveLastDraw()
        {
        }
    }
}
