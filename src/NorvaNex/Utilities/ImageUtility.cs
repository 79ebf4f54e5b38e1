/*
 * Renders stored strokes with SkiaSharp. Preview reads model.Content as a JSON list of
 * WrapperPaintPolyline and takes each wrapper's PaintPolyline. Render then draws them on a
 * transparent bitmap of the given stage size. If parsing or drawing throws, the bitmap is returned
 * as far as it got, which may be blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Model;
using NorvaNex.Draw;
using NorvaNex.Wrapper;
using SkiaSharp;

namespace NorvaNex.Utilities
{
    public class ImageUtility
    {
        public static SKBitmap Preview(IRichAnnotationModel model, int stageWidth, int stageHeight)
        {
            SKBitmap result = new SKBitmap(stageWidth, stageHeight, false);
            // SKColor.Empty is fully transparent, so undrawn areas stay clear.
            result.Erase(SKColor.Empty);
            try
            {
                var wrappers = JsonConvert.DeserializeObject<List<WrapperPaintPolyline>>(model.Content);
                // JSON null deserializes to a null list, which becomes an empty one here.
                var polylines = wrappers?.Select(w => w.Model) ?? new List<PaintPolyline>();
                using (SKCanvas canvas = new SKCanvas(result))
                {
                    Render(canvas, polylines.ToList());
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        public static void Render(SKCanvas canvas, List<PaintPolyline> polylines)
        {
            // Strokes are drawn in list order, so later ones paint over earlier ones.
            foreach (var polyline in polylines)
            {
                canvas.DrawPath(polyline.Path, polyline.Paint);
            }
        }
    }
}
