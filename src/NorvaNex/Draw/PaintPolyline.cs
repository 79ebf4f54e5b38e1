/*
 * One drawn stroke: the path, the paint to draw it with, the rich mode it was made in, and a
 * creation time. A new stroke paints an antialiased outline with round caps, bevel joins and a
 * winding fill.
 */
using SkiaSharp;
using System;

namespace NorvaNex.Draw
{
    public class PaintPolyline
    {
        public SKPath Path { get; set; }
        public SKPaint Paint { get; set; }
        public long Timestamp { get; set; }
        public RichMode Mode { get; set; }

        public PaintPolyline(RichMode mode)
        {
            Mode = mode;
            Path = new SKPath();
            Paint = new SKPaint();
            Paint.IsAntialias = true;
            Paint.StrokeCap = SKStrokeCap.Round;
            Paint.StrokeJoin = SKStrokeJoin.Bevel;
            Paint.Style = SKPaintStyle.Stroke;
            Path.FillType = SKPathFillType.Winding;
            // Whole seconds from 1970-01-01 to DateTime.Now, with the fraction dropped by the
            // cast.
            Timestamp = (long)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
