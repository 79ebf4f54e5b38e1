// Stand-in for SkiaSharp.Extended.Svg (not served): its SKSvg, a thin replacement handing the SVG on to the served
// Svg.Skia. Only the members the app calls: Load (stream or XML reader), Picture, CanvasSize and ThrowOnUnsupportedElement.
using System;
using System.IO;
using System.Xml;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        private global::Svg.Skia.SKSvg svg;

        /// <summary>When true (the default), an SVG that cannot be turned into a picture throws; when false, Load answers null.</summary>
        public bool ThrowOnUnsupportedElement { get; set; } = true;

        /// <summary>The picture of the last SVG loaded.</summary>
        public SKPicture Picture { get; private set; }

        /// <summary>The size of the SVG's canvas (its width and height, else its view box).</summary>
        public SKSize CanvasSize { get; private set; }

        public SKPicture Load(Stream stream) => Take(s => s.Load(stream));

        public SKPicture Load(XmlReader reader) => Take(s => s.Load(reader));

        private SKPicture Take(Func<global::Svg.Skia.SKSvg, SKPicture> load)
        {
            svg?.Dispose();
            svg = new global::Svg.Skia.SKSvg();
            SKPicture picture;
            try
            {
                picture = load(svg);
            }
            catch (Exception e) when (!ThrowOnUnsupportedElement && !(e is IOException))
            {
                picture = null;
            }

            if (picture == null && ThrowOnUnsupportedElement)
                throw new NotSupportedException("The SVG could not be read.");

            Picture = picture;
            CanvasSize = picture?.CullRect.Size ?? SKSize.Empty;
            return picture;
        }
    }
}
