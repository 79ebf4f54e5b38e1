// Stand-in for the Android host's Android.Graphics: colours, geometry, bitmaps as size holders (decoding reads the image's
// size, compressing writes a blank PNG of that size), and canvases, paints and drawables that draw nothing.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly uint argb;

        public Color(int argb) { this.argb = unchecked((uint)argb); }
        public Color(byte r, byte g, byte b, byte a = 255) { argb = (uint)(a << 24 | r << 16 | g << 8 | b); }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => unchecked((int)argb);

        public static int Argb(int alpha, int red, int green, int blue) => (alpha & 0xff) << 24 | (red & 0xff) << 16 | (green & 0xff) << 8 | (blue & 0xff);

        /// <summary>#RRGGBB, #AARRGGBB or a colour name as Android knows them; anything else throws IllegalArgumentException.</summary>
        public static Color ParseColor(string colorString)
        {
            if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#' &&
                (colorString.Length == 7 || colorString.Length == 9) &&
                uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xff000000 : value)));
            // Android's parseColor also accepts lime, maroon, navy, olive, purple, silver and
            // teal; those names throw here.
            uint? named = colorString?.ToLowerInvariant() switch
            {
                "black" => 0xFF000000, "darkgray" or "darkgrey" => 0xFF444444, "gray" or "grey" => 0xFF888888,
                "lightgray" or "lightgrey" => 0xFFCCCCCC, "white" => 0xFFFFFFFF, "red" => 0xFFFF0000, "green" => 0xFF00FF00,
                "blue" => 0xFF0000FF, "yellow" => 0xFFFFFF00, "cyan" or "aqua" => 0xFF00FFFF, "magenta" or "fuchsia" => 0xFFFF00FF,
                "transparent" => 0u, _ => null,
            };
            return named.HasValue ? new Color(unchecked((int)named.Value)) : throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));
        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static explicit operator int(Color c) => c.ToArgb();

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (int)argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Color [A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
    }

    public class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
        public override bool Equals(object o) => o is Point p && p.X == X && p.Y == Y;
        public override int GetHashCode() => X * 31 + Y;
        public override string ToString() => "Point(" + X + ", " + Y + ")";
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

        public override bool Equals(object o) => o is Rect r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    /// <summary>A 2D affine matrix: scale about a point, translate, and map a radius.</summary>
    public class Matrix : Java.Lang.Object
    {
        // [a b tx; c d ty; 0 0 1]
        private float a = 1, b, tx, c, d = 1, ty;

        // this = n * this
        private void Post(float na, float nb, float ntx, float nc, float nd, float nty)
        {
            var ra = na * a + nb * c; var rb = na * b + nb * d; var rtx = na * tx + nb * ty + ntx;
            var rc = nc * a + nd * c; var rd = nc * b + nd * d; var rty = nc * tx + nd * ty + nty;
            a = ra; b = rb; tx = rtx; c = rc; d = rd; ty = rty;
        }

        public bool PostScale(float sx, float sy, float px, float py) { Post(sx, 0, px - sx * px, 0, sy, py - sy * py); return true; }
        public bool PostTranslate(float dx, float dy) { Post(1, 0, dx, 0, 1, dy); return true; }

        /// <summary>The mean of the lengths the (r, 0) and (0, r) vectors map to, translation left out.</summary>
        public float MapRadius(float radius)
        {
            double x1 = a * radius, y1 = c * radius, x2 = b * radius, y2 = d * radius;
            return (float)Math.Sqrt(Math.Sqrt(x1 * x1 + y1 * y1) * Math.Sqrt(x2 * x2 + y2 * y2));
        }
    }

    public class Paint : Java.Lang.Object
    {
        private Style style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12; // the reader menu's icon-font drawable (012 IconDrawable)
        public Typeface Typeface { get; private set; } // the reader menu's icon-font drawable (012 IconDrawable)
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; } // the reader menu's icon-font drawable (012 IconDrawable)

        public void SetStyle(Style style) => this.style = style;

        public sealed class Style : Java.Lang.Object
        {
            private readonly string name;
            private Style(string name) { this.name = name; }
            public static Style Fill { get; } = new Style("FILL");
            public static Style Stroke { get; } = new Style("STROKE");
            public override string ToString() => name;
        }
    }

    [Flags]
    public enum SaveFlags { Matrix = 1, Clip = 2, HasAlphaLayer = 4, FullColorLayer = 8, ClipToLayer = 16, All = 31 }

    /// <summary>A canvas over a bitmap; it has a clip (the bitmap's bounds) but draws nothing.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { ClipBounds = new Rect(0, 0, bitmap.Width, bitmap.Height); }

        public Rect ClipBounds { get; }

        /// <summary>
        /// Always 1, and nothing is saved; Android returns the save count to hand to
        /// RestoreToCount, which grows with each save.
        /// </summary>
        public int SaveLayerAlpha(RectF bounds, int alpha, SaveFlags saveFlags) => 1;
        public void DrawColor(Color color) { }
        public void DrawRect(RectF rect, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { } // the reader menu's icon-font drawable (012 IconDrawable)
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
    }

    /// <summary>A bitmap's size and config; its pixels are not kept.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly Config config;

        private Bitmap(int width, int height, Config config) { Width = width; Height = height; this.config = config; }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, config);
        }

        internal static Bitmap Sized(int width, int height) => new Bitmap(width, height, Config.Argb8888);

        public void Recycle() => IsRecycled = true;

        public void EraseColor(int c) { }

        /// <summary>Writes a blank (transparent) PNG of the bitmap's size, whatever the format asked.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Png.Write(stream, Width, Height);
            return true;
        }

        public sealed class Config : Java.Lang.Object
        {
            private readonly string name;
            private Config(string name) { this.name = name; }
            public static Config Argb4444 { get; } = new Config("ARGB_4444");
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string name;
            private CompressFormat(string name) { this.name = name; }
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public override string ToString() => name;
        }

        private static class Png
        {
            private static readonly uint[] crcTable = BuildTable();

            private static uint[] BuildTable()
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                return t;
            }

            public static void Write(Stream stream, int width, int height)
            {
                stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                var header = new byte[13];
                BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
                header[8] = 8; header[9] = 6; // 8-bit RGBA
                Chunk(stream, "IHDR", header);
                using (var data = new MemoryStream())
                {
                    using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                    {
                        var row = new byte[1 + width * 4];
                        for (var y = 0; y < height; y++) z.Write(row);
                    }
                    Chunk(stream, "IDAT", data.ToArray());
                }
                Chunk(stream, "IEND", Array.Empty<byte>());
            }

            private static void Chunk(Stream s, string type, byte[] data)
            {
                var len = new byte[4];
                BigEndian(len, 0, (uint)data.Length);
                s.Write(len);
                var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
                s.Write(typeBytes);
                s.Write(data);
                var crc = 0xFFFFFFFFu;
                foreach (var b in typeBytes) crc = crcTable[(crc ^ b) & 0xff] ^ (crc >> 8);
                foreach (var b in data) crc = crcTable[(crc ^ b) & 0xff] ^ (crc >> 8);
                var c = new byte[4];
                BigEndian(c, 0, crc ^ 0xFFFFFFFFu);
                s.Write(c);
            }

            private static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        }
    }

    /// <summary>Decoding reads only the image's size (PNG, JPEG, GIF, BMP, WebP); what cannot be read gives null, as on Android.</summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InMutable { get; set; }
            public bool InPreferQualityOverSpeed { get; set; }
            // Bounds-only decoding and down-sampling: the app's bitmap (IxvelioAndroidBitmap) decodes down to the size shown.
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName)
        {
            try
            {
                using (var s = File.OpenRead(pathName)) return Decode(s);
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
            catch (ArgumentException) { return null; } // no path, as Android answers it (012 PageListItem with a page that has no thumb)
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => Decode(stream, opts));

        // The app's bitmap (IxvelioAndroidBitmap) decodes on the calling thread.
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => Decode(stream, opts);

        private static Bitmap Decode(Stream stream, Options opts = null)
        {
            if (stream == null) return null;
            // Only the first 64 KB are read, so a JPEG whose frame header comes later, for example
            // after a large EXIF block, gives null where Android decodes it.
            var header = new byte[64 * 1024];
            var n = 0;
            int r;
            while (n < header.Length && (r = stream.Read(header, n, header.Length - n)) > 0) n += r;
            if (!ImageSize.TryRead(header, n, out var w, out var h)) return null;
            if (opts != null)
            {
                // The out sizes are always the source's. On Android, when InJustDecodeBounds is
                // false, they are the size of the bitmap returned after sampling.
                opts.OutWidth = w;
                opts.OutHeight = h;
                if (opts.InJustDecodeBounds) return null;
                // The size is divided by InSampleSize as given, so 3 turns a 900x600 image into
                // 300x200. Android rounds the sample size down to a power of two and would give
                // 450x300.
                if (opts.InSampleSize > 1) { w /= opts.InSampleSize; h /= opts.InSampleSize; }
            }
            return Bitmap.Sized(Math.Max(1, w), Math.Max(1, h));
        }
    }

    internal static class ImageSize
    {
        public static bool TryRead(byte[] b, int n, out int width, out int height)
        {
            width = height = 0;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
               
                return true;
            }
            if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | b[7] << 8; height = b[8] | b[9] << 8;
                return true;
            }
            if (n >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18); height = Math.Abs(BitConverter.ToInt32(b, 22));
                return true;
            }
            if (n >= 30 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
            {
                if (b[12] == 'V' && b[13] == 'P' && b[14] == '8' && b[15] == ' ') { width = (b[26] | b[27] << 8) & 0x3fff; height = (b[28] | b[29] << 8) & 0x3fff; return true; }
                if (b[12] == 'V' && b[13] == 'P' && b[14] == '8' && b[15] == 'L') { var bits = b[21] | b[22] << 8 | b[23] << 16 | b[24] << 24; width = (bits & 0x3fff) + 1; height = ((bits >> 14) & 0x3fff) + 1; return true; }
                if (b[12] == 'V' && b[13] == 'P' && b[14] == '8' && b[15] == 'X') { width = (b[24] | b[25] << 8 | b[26] << 16) + 1; height = (b[27] | b[28] << 8 | b[29] << 16) + 1; return true; }
                return false;
            }
            if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < n)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    var marker = b[i + 1];
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i++; continue; }
                    var len = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = b[i + 5] << 8 | b[i + 6]; width = b[i + 7] << 8 | b[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }
        internal string Family { get; }
        public TypefaceStyle Style { get; }
        public static Typeface Create(string familyName, [GeneratedEnum] TypefaceStyle style) => new Typeface(familyName, style);
        /// <summary>
        /// No font is read and a missing asset goes unnoticed; Android throws a RuntimeException
        /// when the font asset is not found.
        /// </summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName) { }
        public void Release() { }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Graphics;

    /// <summary>A drawable: what it was made from; nothing is drawn.</summary>
    public class Drawable : Java.Lang.Object
    {
        internal int ResourceId { get; set; }
        public Rect Bounds { get; set; } = new Rect(); // the reader menu's icon-font drawable (012 IconDrawable)
        public virtual void Draw(Canvas canvas) { }
        public void InvalidateSelf() { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public Paint Paint { get; } = new Paint();
    }

    public enum ClipDrawableOrientation { Horizontal = 1, Vertical = 2 }

    public class ClipDrawable : Drawable
    {
        /// <summary>
        /// Gravity and orientation are dropped here.
        /// </summary>
        public ClipDrawable(Drawable drawable, Android.Views.GravityFlags gravity, ClipDrawableOrientation orientation) { Drawable = drawable; }
        public Drawable Drawable { get; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int[] Colors { get; private set; }
        public void SetColor(Color argb) => Color = argb;
        public void SetColors(int[] colors) => Colors = colors;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        /// <summary>
        /// The stroke is ignored; only the colour, colours and corner radius are kept.
        /// </summary>
        public void SetStroke(int width, Color color) { }
    }

    public class ShapeDrawable : Drawable
    {
        /// <summary>
        /// The shape is not kept.
        /// </summary>
        public ShapeDrawable(Android.Graphics.Drawables.Shapes.Shape s) { }
        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object { }

    public class RoundRectShape : Shape
    {
        public RoundRectShape(float[] outerRadii, Android.Graphics.RectF inset, float[] innerRadii) { }
    }
}
