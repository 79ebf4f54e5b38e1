// Stand-in for the Android host's Android.Graphics: colours, geometry with real math, bitmaps as size holders (decoding reads
// the image's size, compressing writes a blank PNG of that size), and canvases, paints and drawables that draw nothing.
using System;
using System.Collections.Generic;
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

        public byte A { get => (byte)(argb >> 24); }
        public byte R { get => (byte)(argb >> 16); }
        public byte G { get => (byte)(argb >> 8); }
        public byte B { get => (byte)argb; }

        public int ToArgb() => unchecked((int)argb);

        public static int Argb(int alpha, int red, int green, int blue) => (alpha & 0xff) << 24 | (red & 0xff) << 16 | (green & 0xff) << 8 | (blue & 0xff);
        public static int Rgb(int red, int green, int blue) => Argb(255, red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xff;
        public static int GetRedComponent(int color) => (color >> 16) & 0xff;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xff;
        public static int GetBlueComponent(int color) => color & 0xff;

        /// <summary>#RRGGBB, #AARRGGBB or a colour name as Android knows them; anything else throws IllegalArgumentException.</summary>
        public static Color ParseColor(string colorString)
        {
            if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#' &&
                (colorString.Length == 7 || colorString.Length == 9) &&
                uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xff000000 : value)));
            switch (colorString?.ToLowerInvariant())
            {
                case "black": return Black;
                case "darkgray": case "darkgrey": return DarkGray;
                case "gray": case "grey": return Gray;
                case "lightgray": case "lightgrey": return LightGray;
                case "white": return White;
                case "red": return Red;
                case "green": return Green;
                case "blue": return Blue;
                case "yellow": return Yellow;
                case "cyan": case "aqua": return Cyan;
                case "magenta": case "fuchsia": return Magenta;
                case "transparent": return Transparent;
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Cyan => new Color(unchecked((int)0xFF00FFFF));
        public static Color Magenta => new Color(unchecked((int)0xFFFF00FF));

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
        public void Set(int x, int y) { X = x; Y = y; }
        public override bool Equals(object o) => o is Point p && p.X == X && p.Y == Y;
        public override int GetHashCode() => X * 31 + Y;
        public override string ToString() => "Point(" + X + ", " + Y + ")";
    }

    public class PointF : Java.Lang.Object
    {
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
        public void Set(float x, float y) { X = x; Y = y; }
        public float Length() => (float)Math.Sqrt(X * X + Y * Y);
        public override bool Equals(object o) => o is PointF p && p.X == X && p.Y == Y;
        public override int GetHashCode() => X.GetHashCode() * 31 + Y.GetHashCode();
        public override string ToString() => "PointF(" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
        public Rect(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        public bool Intersects(int left, int top, int right, int bottom) => Left < right && left < Right && Top < bottom && top < Bottom;
        public static bool Intersects(Rect a, Rect b) => a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;

        public override bool Equals(object o) => o is Rect r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => "Rect(" + Left + ", " + Top + " - " + Right + ", " + Bottom + ")";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Set(left, top, right, bottom); }
        public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
        public RectF(RectF r) : this(r.Left, r.Top, r.Right, r.Bottom) { }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public float CenterX() => (Left + Right) * 0.5f;
        public float CenterY() => (Top + Bottom) * 0.5f;
        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public void Offset(float dx, float dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        public bool Intersects(float left, float top, float right, float bottom) => Left < right && left < Right && Top < bottom && top < Bottom;
        public void Union(float x, float y) { Left = Math.Min(Left, x); Top = Math.Min(Top, y); Right = Math.Max(Right, x); Bottom = Math.Max(Bottom, y); }

        public override bool Equals(object o) => o is RectF r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    /// <summary>A 3x3 affine matrix (scale, translate, rotate) with point mapping.</summary>
    public class Matrix : Java.Lang.Object
    {
        // [a b tx; c d ty; 0 0 1]
        private float a = 1, b, tx, c, d = 1, ty;

        public Matrix() { }
        public Matrix(Matrix src) { Set(src); }

        public bool IsIdentity => a == 1 && b == 0 && tx == 0 && c == 0 && d == 1 && ty == 0;

        public void Reset() { a = 1; b = 0; tx = 0; c = 0; d = 1; ty = 0; }
        public void Set(Matrix src) { if (src == null) { Reset(); return; } a = src.a; b = src.b; tx = src.tx; c = src.c; d = src.d; ty = src.ty; }

        private void Post(float na, float nb, float ntx, float nc, float nd, float nty)
        {
            // this = n * this
            var ra = na * a + nb * c; var rb = na * b + nb * d; var rtx = na * tx + nb * ty + ntx;
            var rc = nc * a + nd * c; var rd = nc * b + nd * d; var rty = nc * tx + nd * ty + nty;
            a = ra; b = rb; tx = rtx; c = rc; d = rd; ty = rty;
        }

        private void Pre(float na, float nb, float ntx, float nc, float nd, float nty)
        {
            // this = this * n
            var ra = a * na + b * nc; var rb = a * nb + b * nd; var rtx = a * ntx + b * nty + tx;
            var rc = c * na + d * nc; var rd = c * nb + d * nd; var rty = c * ntx + d * nty + ty;
            a = ra; b = rb; tx = rtx; c = rc; d = rd; ty = rty;
        }

        public void SetScale(float sx, float sy) { Reset(); a = sx; d = sy; }
        public void SetTranslate(float dx, float dy) { Reset(); tx = dx; ty = dy; }
        public bool PostScale(float sx, float sy) { Post(sx, 0, 0, 0, sy, 0); return true; }
        public bool PostScale(float sx, float sy, float px, float py) { Post(sx, 0, px - sx * px, 0, sy, py - sy * py); return true; }
        public bool PostTranslate(float dx, float dy) { Post(1, 0, dx, 0, 1, dy); return true; }
        public bool PreScale(float sx, float sy) { Pre(sx, 0, 0, 0, sy, 0); return true; }
        public bool PreTranslate(float dx, float dy) { Pre(1, 0, dx, 0, 1, dy); return true; }
        public bool PostRotate(float degrees)
        {
            var r = degrees * Math.PI / 180; var cos = (float)Math.Cos(r); var sin = (float)Math.Sin(r);
            Post(cos, -sin, 0, sin, cos, 0);
            return true;
        }

        public void MapPoints(float[] pts)
        {
            for (var i = 0; i + 1 < pts.Length; i += 2)
            {
                float x = pts[i], y = pts[i + 1];
                pts[i] = a * x + b * y + tx;
                pts[i + 1] = c * x + d * y + ty;
            }
        }

        public bool MapRect(RectF rect)
        {
            var p = new[] { rect.Left, rect.Top, rect.Right, rect.Top, rect.Left, rect.Bottom, rect.Right, rect.Bottom };
            MapPoints(p);
            rect.Set(Math.Min(Math.Min(p[0], p[2]), Math.Min(p[4], p[6])), Math.Min(Math.Min(p[1], p[3]), Math.Min(p[5], p[7])),
                     Math.Max(Math.Max(p[0], p[2]), Math.Max(p[4], p[6])), Math.Max(Math.Max(p[1], p[3]), Math.Max(p[5], p[7])));
            return b == 0 && c == 0;
        }

        public float MapRadius(float radius)
        {
            var p = new[] { radius, 0f, 0f, radius };
            var s = new Matrix(this) { tx = 0, ty = 0 };
            s.MapPoints(p);
            return (float)Math.Sqrt(Math.Sqrt(p[0] * p[0] + p[1] * p[1]) * Math.Sqrt(p[2] * p[2] + p[3] * p[3]));
        }

        public bool Invert(Matrix inverse)
        {
            var det = a * d - b * c;
            if (det == 0) return false;
            inverse.a = d / det; inverse.b = -b / det; inverse.c = -c / det; inverse.d = a / det;
            inverse.tx = -(inverse.a * tx + inverse.b * ty); inverse.ty = -(inverse.c * tx + inverse.d * ty);
            return true;
        }

        public void GetValues(float[] values)
        {
            values[0] = a; values[1] = b; values[2] = tx; values[3] = c; values[4] = d; values[5] = ty; values[6] = 0; values[7] = 0; values[8] = 1;
        }
    }

    /// <summary>A path, kept as its points; nothing is drawn.</summary>
    public class Path : Java.Lang.Object
    {
        public Path() { }
        public Path(Path src) { Points.AddRange(src.Points); FillType = src.FillType; }
        internal List<PointF> Points { get; } = new List<PointF>();
        public FillType FillType { get; set; }
        public bool IsEmpty => Points.Count == 0;
        public void MoveTo(float x, float y) => Points.Add(new PointF(x, y));
        public void LineTo(float x, float y) => Points.Add(new PointF(x, y));
        public void QuadTo(float x1, float y1, float x2, float y2) => Points.Add(new PointF(x2, y2));
        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Points.Add(new PointF(x3, y3));
        public void Close() { if (Points.Count > 0) Points.Add(Points[0]); }
        public void Reset() => Points.Clear();
        public void ComputeBounds(RectF bounds, bool exact)
        {
            if (Points.Count == 0) { bounds.Set(0, 0, 0, 0); return; }
            bounds.Set(Points[0].X, Points[0].Y, Points[0].X, Points[0].Y);
            foreach (var p in Points) bounds.Union(p.X, p.Y);
        }
    }

    public enum FillType { Winding = 0, EvenOdd = 1, InverseWinding = 2, InverseEvenOdd = 3 }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4 }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { Flags = flags; }
        public Paint(Paint paint) { Color = paint.Color; StrokeWidth = paint.StrokeWidth; style = paint.style; Flags = paint.Flags; StrokeCap = paint.StrokeCap; StrokeJoin = paint.StrokeJoin; TextSize = paint.TextSize; }

        private Style style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public int Alpha { get => Color.A; set => Color = new Color(Color.R, Color.G, Color.B, (byte)value); }
        public float StrokeWidth { get; set; }
        public PaintFlags Flags { get; set; }
        public bool AntiAlias { get => Flags.HasFlag(PaintFlags.AntiAlias); set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
        public Cap StrokeCap { get; set; } = Cap.Butt;
        public Join StrokeJoin { get; set; } = Join.Miter;
        public float TextSize { get; set; } = 12f;
        public Typeface Typeface { get; private set; }

        public Style GetStyle() => style;
        public void SetStyle(Style style) => this.style = style;
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.5f;

        public sealed class Style : Java.Lang.Object
        {
            private readonly string name;
            private Style(string name) { this.name = name; }
            public static Style Fill { get; } = new Style("FILL");
            public static Style Stroke { get; } = new Style("STROKE");
            public static Style FillAndStroke { get; } = new Style("FILL_AND_STROKE");
            public override string ToString() => name;
        }

        public sealed class Cap : Java.Lang.Object
        {
            private readonly string name;
            private Cap(string name) { this.name = name; }
            public static Cap Butt { get; } = new Cap("BUTT");
            public static Cap Round { get; } = new Cap("ROUND");
            public static Cap Square { get; } = new Cap("SQUARE");
            public override string ToString() => name;
        }

        public sealed class Join : Java.Lang.Object
        {
            private readonly string name;
            private Join(string name) { this.name = name; }
            public static Join Bevel { get; } = new Join("BEVEL");
            public static Join Miter { get; } = new Join("MITER");
            public static Join Round { get; } = new Join("ROUND");
            public override string ToString() => name;
        }
    }

    /// <summary>A canvas over a bitmap (or a view); it keeps its save stack and clip but draws nothing.</summary>
    public class Canvas : Java.Lang.Object
    {
        private readonly Stack<Rect> saves = new Stack<Rect>();

        public Canvas() { ClipBounds = new Rect(); }
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; ClipBounds = new Rect(0, 0, bitmap.Width, bitmap.Height); }

        internal Bitmap Bitmap { get; }
        public int Width => Bitmap?.Width ?? ClipBounds.Width();
        public int Height => Bitmap?.Height ?? ClipBounds.Height();
        public Rect ClipBounds { get; private set; }
        public int SaveCount => saves.Count + 1;

        public int Save() { saves.Push(new Rect(ClipBounds)); return saves.Count; }
        public int SaveLayerAlpha(RectF bounds, int alpha, SaveFlags saveFlags) => Save();
        public void Restore() { if (saves.Count > 0) ClipBounds = saves.Pop(); }
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy) { }
        public void Rotate(float degrees) { }
        public bool ClipRect(Rect rect) { ClipBounds = new Rect(Math.Max(ClipBounds.Left, rect.Left), Math.Max(ClipBounds.Top, rect.Top), Math.Min(ClipBounds.Right, rect.Right), Math.Min(ClipBounds.Bottom, rect.Bottom)); return !ClipBounds.IsEmpty; }
        public void DrawColor(Color color) { }
        public void DrawColor(Color color, PorterDuff.Mode mode) { }
        public void DrawRect(RectF rect, Paint paint) { }
        public void DrawRect(Rect rect, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint) { }
    }

    [Flags]
    public enum SaveFlags { Matrix = 1, Clip = 2, HasAlphaLayer = 4, FullColorLayer = 8, ClipToLayer = 16, All = 31 }

    public static class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object
        {
            private readonly string name;
            private Mode(string name) { this.name = name; }
            public static Mode Clear { get; } = new Mode("CLEAR");
            public static Mode Src { get; } = new Mode("SRC");
            public static Mode SrcOver { get; } = new Mode("SRC_OVER");
            public static Mode SrcIn { get; } = new Mode("SRC_IN");
            public static Mode Multiply { get; } = new Mode("MULTIPLY");
            public override string ToString() => name;
        }
    }

    /// <summary>A bitmap's size and config; its pixels are not kept.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, Config config) { Width = width; Height = height; config_ = config; }

        private readonly Config config_;

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }
        public bool IsMutable { get; internal set; } = true;
        public bool HasAlpha => config_ != Config.Rgb565;
        public int ByteCount => Width * Height * (config_ == Config.Argb8888 ? 4 : config_ == Config.Alpha8 ? 1 : 2);
        public int RowBytes => Width * (config_ == Config.Argb8888 ? 4 : config_ == Config.Alpha8 ? 1 : 2);

        public Config GetConfig() => config_;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, config);
        }

        public static Bitmap CreateBitmap(Bitmap source) => new Bitmap(source.Width, source.Height, source.config_) { IsMutable = false };

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => new Bitmap(width, height, source.config_) { IsMutable = false };

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.config_);

        public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, config) { IsMutable = isMutable };

        public void Recycle() => IsRecycled = true;

        public void EraseColor(int c) { }

        /// <summary>Writes a blank (transparent) PNG of the bitmap's size, whatever the format asked.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Png.Write(stream, Width, Height);
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));

        internal static Bitmap Sized(int width, int height) => new Bitmap(width, height, Config.Argb8888);

        public sealed class Config : Java.Lang.Object
        {
            private readonly string name;
            private Config(string name) { this.name = name; }
            public static Config Alpha8 { get; } = new Config("ALPHA_8");
            public static Config Argb4444 { get; } = new Config("ARGB_4444");
            public static Config Argb8888 { get; } = new Config("ARGB_8888");
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string name;
            private CompressFormat(string name) { this.name = name; }
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public static CompressFormat Png { get; } = new CompressFormat("PNG");
            public static CompressFormat Webp { get; } = new CompressFormat("WEBP");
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
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
            public bool InMutable { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public bool InPreferQualityOverSpeed { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            try
            {
                using (var s = File.OpenRead(pathName)) return DecodeStream(s, null, opts);
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.Run(() => DecodeFile(pathName, opts));

        public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            if (stream == null) return null;
            var header = new byte[64 * 1024];
            var n = 0;
            int r;
            while (n < header.Length && (r = stream.Read(header, n, header.Length - n)) > 0) n += r;
            if (!ImageSize.TryRead(header, n, out var w, out var h, out var mime)) return null;
            var sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null) { opts.OutWidth = w / sample; opts.OutHeight = h / sample; opts.OutMimeType = mime; }
            if (opts?.InJustDecodeBounds == true) return null;
            return Bitmap.Sized(Math.Max(1, w / sample), Math.Max(1, h / sample));
        }

        public static Task<Bitmap> DecodeStreamAsync(Stream stream) => Task.Run(() => DecodeStream(stream));

        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => DecodeStream(stream, outPadding, opts));

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) => DecodeStream(new MemoryStream(data, offset, length), null, opts);

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.Sized(1, 1);
    }

    internal static class ImageSize
    {
        public static bool TryRead(byte[] b, int n, out int width, out int height, out string mime)
        {
            width = height = 0; mime = null;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                mime = "image/png";
                return true;
            }
            if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | b[7] << 8; height = b[8] | b[9] << 8; mime = "image/gif";
                return true;
            }
            if (n >= 26 && b[0] == 'B' && b[1] == 'M')
            {
                width = BitConverter.ToInt32(b, 18); height = Math.Abs(BitConverter.ToInt32(b, 22)); mime = "image/bmp";
                return true;
            }
            if (n >= 30 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
            {
                mime = "image/webp";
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
                        height = b[i + 5] << 8 | b[i + 6]; width = b[i + 7] << 8 | b[i + 8]; mime = "image/jpeg";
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
        public string Family { get; }
        public TypefaceStyle Style { get; }
        public bool IsBold => Style.HasFlag(TypefaceStyle.Bold);
        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
        public static Typeface Create(string familyName, [GeneratedEnum] TypefaceStyle style) => new Typeface(familyName, style);
        public static Typeface Create(Typeface family, [GeneratedEnum] TypefaceStyle style) => new Typeface(family?.Family, style);
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);
        public static Typeface CreateFromFile(string path) => new Typeface(path, TypefaceStyle.Normal);
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName) { }
        public void SetDefaultBufferSize(int width, int height) { }
        public void Release() { }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Graphics;

    /// <summary>A drawable: bounds, alpha and what it was made from; nothing is drawn.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable() { }
        internal int ResourceId { get; set; }
        public Rect Bounds { get; private set; } = new Rect();
        public virtual int Alpha { get; set; } = 255;
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);
        public virtual void Draw(Canvas canvas) { }
        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void InvalidateSelf() { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public enum ClipDrawableOrientation { Horizontal = 1, Vertical = 2 }

    public class ClipDrawable : Drawable
    {
        public ClipDrawable(Drawable drawable, Android.Views.GravityFlags gravity, ClipDrawableOrientation orientation) { Drawable = drawable; }
        public Drawable Drawable { get; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public void SetColor(Color argb) => Color = argb;
        public void SetColor(int argb) => Color = new Color(argb);
        public int[] Colors { get; private set; }
        public void SetColors(int[] colors) => Colors = colors;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
        public void SetShape(ShapeType shape) { }
    }

    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable() { }
        public ShapeDrawable(Android.Graphics.Drawables.Shapes.Shape s) { Shape = s; }
        public Android.Graphics.Drawables.Shapes.Shape Shape { get; set; }
        public Paint Paint { get; } = new Paint();
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object { }

    public class RectShape : Shape { }

    public class OvalShape : Shape { }

    public class RoundRectShape : Shape
    {
        public RoundRectShape(float[] outerRadii, Android.Graphics.RectF inset, float[] innerRadii) { }
    }
}
