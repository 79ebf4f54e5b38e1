/*
 * Maps an SKPaint to and from JSON. Each property reads or writes the wrapped Paint directly, so
 * deserializing fills a new SKPaint and serializing reads the live values of an existing one. Cap,
 * join and style are written as lowercase enum names and read back without regard to case. For
 * example, "round" becomes SKStrokeCap.Round.
 */
using System;
using SkiaSharp;
using Newtonsoft.Json;

namespace NorvaNex.Wrapper
{
    public class WrapperPaint
    {
        [JsonIgnore]
        public SKPaint Paint { get; private set; }

        [JsonProperty("strokeCap")]
        public string StrokeCap
        {
            get
            {
                return Paint.StrokeCap.ToString().ToLower();
            }
            set
            {
                // When the text is not a valid name, TryParse yields the default value, Butt, and
                // that is what gets set.
                Enum.TryParse<SKStrokeCap>(value, true, out var cap);
                Paint.StrokeCap = cap;
            }
        }

        [JsonProperty("strokeJoin")]
        public string StrokeJoin
        {
            get
            {
                return Paint.StrokeJoin.ToString().ToLower();
            }
            set
            {
                // Unknown text falls back to Miter, the default SKStrokeJoin.
                Enum.TryParse<SKStrokeJoin>(value, true, out var join);
                Paint.StrokeJoin = join;
            }
        }

        [JsonProperty("style")]
        public string Style
        {
            get
            {
                return Paint.Style.ToString().ToLower();
            }
            set
            {
                // Unknown text falls back to Fill, the default SKPaintStyle.
                Enum.TryParse<SKPaintStyle>(value, true, out var style);
                Paint.Style = style;
            }
        }

        [JsonProperty("strokeWidth")]
        public float StrokeWidth
        {
            get
            {
                return Paint.StrokeWidth;
            }
            set
            {
                Paint.StrokeWidth = value;
            }
        }

        [JsonProperty("color")]
        public string Color
        {
            get
            {
                // SKColor.ToString gives "#aarrggbb" hex, which SKColor.Parse reads back; unlike
                // the enum setters, Parse throws on text it cannot read.
                return Paint.Color.ToString();
            }
            set
            {
                Paint.Color = SKColor.Parse(value);
            }
        }

        [JsonProperty("isStroke")]
        public bool IsStroke
        {
            get
            {
                return Paint.IsStroke;
            }
            set
            {
                Paint.IsStroke = value;
            }
        }

        [JsonProperty("isAntialias")]
        public bool IsAntialias
        {
            get
            {
                return Paint.IsAntialias;
            }
            set
            {
                Paint.IsAntialias = value;
            }
        }

        public WrapperPaint()
        {
            Paint = new SKPaint();
        }

        /// <summary>
        /// Wraps the given paint without copying it, so the setters change that paint.
        /// </summary>
        public WrapperPaint(SKPaint paint)
        {
            Paint = paint;
        }
    }
}
