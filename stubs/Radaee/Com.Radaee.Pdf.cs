// Stand-in for the Radaee PDF SDK's Com.Radaee.Pdf (not served; its native librdpdf cannot run here): only the members
// ZenvaLix.Android calls. Documents are read for real through PdfPig: pages and their sizes, the characters of a page
// with their boxes (in PDF units, origin bottom left, as Radaee gives them), words, metadata and annotations. Metadata,
// annotations and added page content are kept and saved back through the document's stream as an incremental update,
// which Radaee also does. Rendering leaves the bitmap blank. Global.Init, the licence activation, always refuses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Writer;

namespace Com.Radaee.Pdf
{
    /// <summary>The SDK's global set-up. The licence activation is a licence check: this stand-in holds no licence server and always refuses.</summary>
    public static class Global
    {
        /// <summary>Activates a licence (1 = professional, 2 = premium). Always false: no key is ever accepted.</summary>
        public static bool Init(global::Android.App.Activity act, int licenseType, string companyName, string mail, string serial) => false;
    }

    /// <summary>A transform from PDF units to bitmap pixels: x' = x * sx + x0, y' = y * sy + y0.</summary>
    public class Matrix : Java.Lang.Object
    {
        public Matrix(float scaleX, float scaleY, float x0, float y0)
        {
            ScaleX = scaleX;
            ScaleY = scaleY;
            X0 = x0;
            Y0 = y0;
        }

        public float ScaleX { get; }
        public float ScaleY { get; }
        public float X0 { get; }
        public float Y0 { get; }
    }

    /// <summary>A PDF document read from a stream (PdfPig) and saved back through it.</summary>
    public class Document : Java.Lang.Object
    {
        /// <summary>Radaee's PDFStream (a Java interface, so a Java object): the bytes of the document, read and (when writeable) written through it.</summary>
        public interface IPDFStream : global::Android.Runtime.IJavaObject
        {
            bool Writeable();
            int Get_size();
            int Read(byte[] buffer);
            int Write(byte[] buffer);
            void Seek(int position);
            int Tell();
        }

        /// <summary>A font made for the document (NewFontCID); a page takes it in as a resource font.</summary>
        public class DocFont : Java.Lang.Object
        {
            internal DocFont(string name, int style) { Name = name; Style = style; }
            internal string Name { get; }
            internal int Style { get; }
        }

        private IPDFStream stream;
        private byte[] data;
        private PdfDocument pdf;
        private readonly Dictionary<string, string> pendingMeta = new Dictionary<string, string>();
        private readonly Dictionary<int, PageState> pageStates = new Dictionary<int, PageState>();
        private List<IndirectReference> pageRefs;

        public bool IsOpened => pdf != null;

        public int PageCount => Pdf.NumberOfPages;

        /// <summary>Opens the document the stream holds: 0 on success, -1 when a password is needed or wrong, -2 for an encryption it cannot read, -3 when the data is damaged or no PDF, -10 when there is no stream.</summary>
        public int OpenStream(IPDFStream stream, string password)
        {
            Close();
            if (stream == null)
                return -10;
            byte[] bytes;
            try
            {
                bytes = ReadAll(stream);
            }
            catch (Exception)
            {
                return -10;
            }

            try
            {
                pdf = PdfDocument.Open(bytes, new ParsingOptions { Password = password ?? string.Empty, UseLenientParsing = true });
                _ = pdf.NumberOfPages;
            }
            catch (Exception e) when (e.GetType().Name == "PdfDocumentEncryptedException")
            {
                pdf = null;
                return string.IsNullOrEmpty(password) ? -1 : -2;
            }
            catch (Exception)
            {
                pdf = null;
                return -3;
            }

            this.stream = stream;
            data = bytes;
            return 0;
        }

        public void Close()
        {
            pdf?.Dispose();
            pdf = null;
            data = null;
            stream = null;
            pageRefs = null;
            pendingMeta.Clear();
            pageStates.Clear();
        }

        /// <summary>The page of a 0-based number, or null when there is none.</summary>
        public Page GetPage(int pageno)
        {
            if (pdf == null || pageno < 0 || pageno >= pdf.NumberOfPages)
                return null;
            return new Page(this, pageno);
        }

        public float GetPageWidth(int pageno) => pdf == null || pageno < 0 || pageno >= pdf.NumberOfPages ? 0 : (float)pdf.GetPage(pageno + 1).Width;

        public float GetPageHeight(int pageno) => pdf == null || pageno < 0 || pageno >= pdf.NumberOfPages ? 0 : (float)pdf.GetPage(pageno + 1).Height;

        /// <summary>True when the document can be written back: opened from a writeable stream and not encrypted.</summary>
        public bool CanSave() => pdf != null && stream != null && stream.Writeable() && !pdf.IsEncrypted;

        /// <summary>A metadata value: the standard keys (Title, Author, Subject, Keywords, Creator, Producer, CreationDate, ModDate) or any other key of the information dictionary; "" when absent.</summary>
        public string GetMeta(string tag)
        {
            if (pdf == null || string.IsNullOrEmpty(tag))
                return null;
            if (pendingMeta.TryGetValue(tag, out var value))
                return value;
            var info = pdf.Information?.DocumentInformationDictionary;
            if (info != null && info.TryGet(NameToken.Create(tag), out IToken token))
            {
                token = Resolve(token);
                if (token is StringToken s)
                    return s.Data;
                if (token is HexToken h)
                    return h.Data;
            }
            return string.Empty;
        }

        /// <summary>Sets a metadata value, written by the next Save. False when the document cannot be saved.</summary>
        public bool SetMeta(string tag, string value)
        {
            if (!CanSave() || string.IsNullOrEmpty(tag))
                return false;
            pendingMeta[tag] = value ?? string.Empty;
            return true;
        }

        public DocFont NewFontCID(string name, int style) => pdf == null ? null : new DocFont(name, style);

        /// <summary>Writes the changes (metadata, annotations, page content) after the original bytes and reads the document again.</summary>
        public bool Save()
        {
            if (!CanSave())
                return false;
            var dirty = pageStates.Where(p => p.Value.Dirty).ToList();
            if (pendingMeta.Count == 0 && dirty.Count == 0)
                return true;

            byte[] update;
            try
            {
                update = new IncrementalUpdate(this).Write(dirty.Select(p => p.Value).ToList());
            }
            catch (Exception)
            {
                return false;
            }

            stream.Seek(data.Length);
            if (stream.Write(update) != update.Length)
                return false;

            var saved = new byte[data.Length + update.Length];
            Buffer.BlockCopy(data, 0, saved, 0, data.Length);
            Buffer.BlockCopy(update, 0, saved, data.Length, update.Length);
            var keep = stream;
            Close();
            pdf = PdfDocument.Open(saved, new ParsingOptions { UseLenientParsing = true });
            data = saved;
            stream = keep;
            return true;
        }

        internal PdfDocument Pdf => pdf ?? throw new InvalidOperationException("The document is not open.");

        internal PageState State(int pageno)
        {
            if (!pageStates.TryGetValue(pageno, out var state))
                pageStates[pageno] = state = new PageState(this, pageno);
            return state;
        }

        internal IReadOnlyDictionary<string, string> PendingMeta => pendingMeta;

        internal byte[] Data => data;

        /// <summary>The references of the page objects, in page order (walking the page tree).</summary>
        internal IndirectReference PageRef(int pageno)
        {
            if (pageRefs == null)
            {
                var refs = new List<IndirectReference>();
                if (Pdf.Structure.Catalog.CatalogDictionary.TryGet(NameToken.Pages, out IndirectReferenceToken root))
                    Walk(root.Data, refs, 0);
                pageRefs = refs;
            }
            return pageRefs[pageno];
        }

        private void Walk(IndirectReference reference, List<IndirectReference> refs, int depth)
        {
            if (depth > 64 || !(Resolve(new IndirectReferenceToken(reference)) is DictionaryToken node))
                return;
            if (node.TryGet(NameToken.Kids, out IToken kidsToken) && Resolve(kidsToken) is ArrayToken kids)
            {
                foreach (var kid in kids.Data.OfType<IndirectReferenceToken>())
                    Walk(kid.Data, refs, depth + 1);
            }
            else
            {
                refs.Add(reference);
            }
        }

        internal IToken Resolve(IToken token)
        {
            var guard = 0;
            while (token is IndirectReferenceToken r && guard++ < 32)
                token = Pdf.Structure.GetObject(r.Data)?.Data;
            return token;
        }

        private static byte[] ReadAll(IPDFStream stream)
        {
            var size = stream.Get_size();
            stream.Seek(0);
            var result = new MemoryStream(Math.Max(size, 0));
            var buffer = new byte[64 * 1024];
            while (size <= 0 || result.Length < size)
            {
                var read = stream.Read(buffer);
                if (read <= 0)
                    break;
                result.Write(buffer, 0, read);
            }
            return result.ToArray();
        }
    }

    /// <summary>One page: its characters (the "objs" of Radaee), rendering and annotations.</summary>
    public class Page : Java.Lang.Object
    {
        private Document document;
        private readonly int pageno;

        internal Page(Document document, int pageno)
        {
            this.document = document;
            this.pageno = pageno;
        }

        private PageState State => (document ?? throw new InvalidOperationException("The page is closed.")).State(pageno);

        public void Close() => document = null;

        // ---- rendering: the stand-in draws nothing, so the bitmap stays as the caller prepared it ----

        public void RenderPrepare(global::Android.Graphics.Bitmap bitmap) { }

        public bool RenderToBmp(global::Android.Graphics.Bitmap bitmap, Matrix matrix) => document != null && bitmap != null;

        public bool RenderIsFinished() => true;

        public void RenderCancel() { }

        // ---- characters ----

        /// <summary>Prepares the characters of the page (reads them once).</summary>
        public void ObjsStart() => _ = State.Chars;

        public int ObjsGetCharCount() => State.Chars.Count;

        /// <summary>The first (dir &lt; 0) or the last (dir &gt; 0) index of the word the character belongs to; a character outside any word is its own word.</summary>
        public int ObjsAlignWord(int from, int dir)
        {
            var chars = State.Chars;
            if (chars.Count == 0)
                return -1;
            from = Math.Max(0, Math.Min(from, chars.Count - 1));
            if (!IsWordChar(chars[from].Value))
                return from;
            var step = dir < 0 ? -1 : 1;
            var i = from;
            while (i + step >= 0 && i + step < chars.Count && IsWordChar(chars[i + step].Value))
                i += step;
            return i;
        }

        /// <summary>The box of a character as [left, bottom, right, top] in PDF units (origin bottom left).</summary>
        public void ObjsGetCharRect(int index, float[] vals)
        {
            var chars = State.Chars;
            if (vals == null || vals.Length < 4 || index < 0 || index >= chars.Count)
                return;
            var c = chars[index];
            vals[0] = c.Left;
            vals[1] = c.Bottom;
            vals[2] = c.Right;
            vals[3] = c.Top;
        }

        /// <summary>The text of the characters from index (inclusive) to index (exclusive).</summary>
        public string ObjsGetString(int from, int to)
        {
            var chars = State.Chars;
            from = Math.Max(0, from);
            to = Math.Min(to, chars.Count);
            var text = new StringBuilder();
            for (var i = from; i < to; i++)
                text.Append(chars[i].Value);
            return text.ToString();
        }

        /// <summary>The index of the character nearest to a point [x, y] in PDF units, or -1 when the page has none.</summary>
        public int ObjsGetCharIndex(float[] pt)
        {
            var chars = State.Chars;
            if (pt == null || pt.Length < 2 || chars.Count == 0)
                return -1;
            var best = -1;
            var bestDistance = double.MaxValue;
            for (var i = 0; i < chars.Count; i++)
            {
                var c = chars[i];
                var dx = pt[0] < c.Left ? c.Left - pt[0] : pt[0] > c.Right ? pt[0] - c.Right : 0;
                var dy = pt[1] < c.Bottom ? c.Bottom - pt[1] : pt[1] > c.Top ? pt[1] - c.Top : 0;
                // A character on the line of the point wins over a nearer one on another line.
                var distance = dy * 1000 + dx;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '\'' || c == '’' || c == '_' || char.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;

        // ---- annotations ----

        public int AnnotCount => State.Annotations.Count(a => !a.Removed);

        public Annotation GetAnnot(int index)
        {
            var live = State.Annotations.Where(a => !a.Removed).ToList();
            return index >= 0 && index < live.Count ? live[index] : null;
        }

        /// <summary>Marks the characters from cindex1 to cindex2 (inclusive): type 0 highlight, 1 underline, 2 strike-out, 4 squiggly; color is ARGB.</summary>
        public bool AddAnnotMarkup(int cindex1, int cindex2, int type, int color)
        {
            var chars = State.Chars;
            if (chars.Count == 0)
                return false;
            if (cindex1 > cindex2)
                (cindex1, cindex2) = (cindex2, cindex1);
            cindex1 = Math.Max(0, cindex1);
            cindex2 = Math.Min(chars.Count - 1, cindex2);
            if (cindex1 > cindex2)
                return false;

            // One quadrilateral per line run of the characters.
            var quads = new List<PageChar>();
            PageChar run = null;
            for (var i = cindex1; i <= cindex2; i++)
            {
                var c = chars[i];
                if (c.Value == '\n')
                    continue;
                if (run != null && Math.Abs(run.Bottom - c.Bottom) < 0.01 && Math.Abs(run.Top - c.Top) < 0.01)
                {
                    run = new PageChar(' ', Math.Min(run.Left, c.Left), run.Bottom, Math.Max(run.Right, c.Right), run.Top);
                    quads[quads.Count - 1] = run;
                }
                else
                {
                    run = new PageChar(' ', c.Left, c.Bottom, c.Right, c.Top);
                    quads.Add(run);
                }
            }
            if (quads.Count == 0)
                return false;

            var subtype = type switch { 1 => "Underline", 2 => "StrikeOut", 4 => "Squiggly", _ => "Highlight" };
            var quadPoints = new List<IToken>();
            foreach (var q in quads)
                foreach (var v in new[] { q.Left, q.Top, q.Right, q.Top, q.Left, q.Bottom, q.Right, q.Bottom })
                    quadPoints.Add(new NumericToken((double)v));
            var entries = new Dictionary<NameToken, IToken>
            {
                { NameToken.Create("Type"), NameToken.Create("Annot") },
                { NameToken.Create("Subtype"), NameToken.Create(subtype) },
                { NameToken.Create("Rect"), Numbers(quads.Min(q => q.Left), quads.Min(q => q.Bottom), quads.Max(q => q.Right), quads.Max(q => q.Top)) },
                { NameToken.Create("QuadPoints"), new ArrayToken(quadPoints) },
                { NameToken.Create("C"), Rgb(color) },
                { NameToken.Create("CA"), new NumericToken(((color >> 24) & 0xff) / 255.0) },
                { NameToken.Create("F"), new NumericToken(4) },
            };
            State.Add(new Annotation(State, new DictionaryToken(entries), null));
            return true;
        }

        /// <summary>Adds a line from pt1 to pt2 (PDF units): style1/style2 are the line endings, width the line width, color and icolor ARGB.</summary>
        public bool AddAnnotLine(float[] pt1, float[] pt2, int style1, int style2, float width, int color, int icolor)
        {
            if (pt1 == null || pt2 == null || pt1.Length < 2 || pt2.Length < 2)
                return false;
            _ = State;
            var endings = new[] { "None", "Square", "Circle", "Diamond", "OpenArrow", "ClosedArrow", "Butt", "ROpenArrow", "RClosedArrow", "Slash" };
            var pad = Math.Max(width, 1);
            var entries = new Dictionary<NameToken, IToken>
            {
                { NameToken.Create("Type"), NameToken.Create("Annot") },
                { NameToken.Create("Subtype"), NameToken.Create("Line") },
                { NameToken.Create("Rect"), Numbers(Math.Min(pt1[0], pt2[0]) - pad, Math.Min(pt1[1], pt2[1]) - pad, Math.Max(pt1[0], pt2[0]) + pad, Math.Max(pt1[1], pt2[1]) + pad) },
                { NameToken.Create("L"), Numbers(pt1[0], pt1[1], pt2[0], pt2[1]) },
                { NameToken.Create("LE"), new ArrayToken(new IToken[] { NameToken.Create(endings[Math.Max(0, Math.Min(style1, endings.Length - 1))]), NameToken.Create(endings[Math.Max(0, Math.Min(style2, endings.Length - 1))]) }) },
                { NameToken.Create("BS"), new DictionaryToken(new Dictionary<NameToken, IToken> { { NameToken.Create("W"), new NumericToken((double)width) } }) },
                { NameToken.Create("C"), Rgb(color) },
                { NameToken.Create("IC"), Rgb(icolor) },
                { NameToken.Create("CA"), new NumericToken(((color >> 24) & 0xff) / 255.0) },
                { NameToken.Create("F"), new NumericToken(4) },
            };
            State.Add(new Annotation(State, new DictionaryToken(entries), null));
            return true;
        }

        // ---- page content ----

        /// <summary>Takes a document font in as a resource of this page.</summary>
        public ResFont AddResFont(Document.DocFont font)
        {
            if (font == null)
                return null;
            var res = new ResFont(font, "RdF" + (State.Fonts.Count + 1));
            State.Fonts.Add(res);
            return res;
        }

        /// <summary>Adds content drawn over the page (written by the document's next Save).</summary>
        public bool AddContent(PageContent content, bool flush)
        {
            if (content == null)
                return false;
            State.Contents.Add(content.Operators());
            State.Dirty = true;
            return true;
        }

        internal static ArrayToken Numbers(params double[] values) => new ArrayToken(values.Select(v => (IToken)new NumericToken(v)).ToList());

        internal static ArrayToken Rgb(int argb) => Numbers(((argb >> 16) & 0xff) / 255.0, ((argb >> 8) & 0xff) / 255.0, (argb & 0xff) / 255.0);

        /// <summary>An annotation of the page, read from the document or added to it.</summary>
        public class Annotation : Java.Lang.Object
        {
            private readonly PageState page;
            private bool hide;

            internal Annotation(PageState page, DictionaryToken dictionary, IndirectReference? reference)
            {
                this.page = page;
                Dictionary = dictionary;
                Reference = reference;
                hide = dictionary.TryGet(NameToken.Create("F"), out NumericToken flags) && (flags.Int & 2) != 0;
            }

            internal DictionaryToken Dictionary { get; set; }
            internal IndirectReference? Reference { get; }
            internal bool Removed { get; private set; }
            internal bool Changed { get; private set; }

            /// <summary>The index among the page's annotations, or -1 once removed.</summary>
            public int IndexInPage => Removed ? -1 : page.Annotations.Where(a => !a.Removed).ToList().IndexOf(this);

            public bool Hide
            {
                get => hide;
                set
                {
                    if (Removed || hide == value)
                        return;
                    hide = value;
                    var flags = Dictionary.TryGet(NameToken.Create("F"), out NumericToken f) ? f.Int : 0;
                    Dictionary = Dictionary.With("F", new NumericToken(value ? flags | 2 : flags & ~2));
                    Changed = true;
                    page.Dirty = true;
                }
            }

            public bool RemoveFromPage()
            {
                if (Removed)
                    return false;
                Removed = true;
                page.Dirty = true;
                return true;
            }
        }
    }

    /// <summary>A font taken in by a page (Page.AddResFont).</summary>
    public class ResFont : Java.Lang.Object
    {
        internal ResFont(Document.DocFont font, string name) { Font = font; Name = name; }
        internal Document.DocFont Font { get; }
        internal string Name { get; }
    }

    /// <summary>Page content being built: text and colours, as PDF content operators.</summary>
    public class PageContent : Java.Lang.Object
    {
        private readonly StringBuilder ops = new StringBuilder();

        internal List<ResFont> Fonts { get; } = new List<ResFont>();

        public void TextBegin() => ops.Append("BT\n");

        public void TextEnd() => ops.Append("ET\n");

        public void TextSetFont(ResFont font, float size)
        {
            if (font == null)
                return;
            if (!Fonts.Contains(font))
                Fonts.Add(font);
            ops.Append('/').Append(font.Name).Append(' ').Append(N(size)).Append(" Tf\n");
        }

        /// <summary>The fill colour as ARGB (the alpha goes with the colour, as Radaee takes it).</summary>
        public void SetFillColor(int color) => ops.Append(Color(color)).Append(" rg\n");

        public void SetStrokeColor(int color) => ops.Append(Color(color)).Append(" RG\n");

        public void TextMove(float x, float y) => ops.Append(N(x)).Append(' ').Append(N(y)).Append(" Td\n");

        public void DrawText(string text)
        {
            ops.Append('(');
            foreach (var c in text ?? string.Empty)
            {
                var b = c < 256 ? c : '?';
                if (b == '(' || b == ')' || b == '\\')
                    ops.Append('\\');
                if (b < 32 || b > 126)
                    ops.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                else
                    ops.Append(b);
            }
            ops.Append(") Tj\n");
        }

        internal string Operators() => "q\n" + ops + "Q\n";

        private static string N(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

        private static string Color(int argb) => N(((argb >> 16) & 0xff) / 255.0) + " " + N(((argb >> 8) & 0xff) / 255.0) + " " + N((argb & 0xff) / 255.0);
    }

    /// <summary>A character of a page in Radaee's terms: its text and its box in PDF units.</summary>
    internal sealed class PageChar
    {
        public PageChar(char value, float left, float bottom, float right, float top)
        {
            Value = value;
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }

        public char Value { get; }
        public float Left { get; }
        public float Bottom { get; }
        public float Right { get; }
        public float Top { get; }
    }

    /// <summary>What the stand-in knows of one page: its characters, annotations and the content added to it.</summary>
    internal sealed class PageState
    {
        private readonly Document document;
        private List<PageChar> chars;
        private List<Page.Annotation> annotations;

        public PageState(Document document, int pageno)
        {
            this.document = document;
            Number = pageno;
        }

        public int Number { get; }
        public bool Dirty { get; set; }
        public List<ResFont> Fonts { get; } = new List<ResFont>();
        public List<string> Contents { get; } = new List<string>();

        public List<PageChar> Chars => chars ??= ReadChars(document.Pdf.GetPage(Number + 1));

        public List<Page.Annotation> Annotations => annotations ??= ReadAnnotations();

        public void Add(Page.Annotation annotation)
        {
            Annotations.Add(annotation);
            Dirty = true;
        }

        /// <summary>The page's existing annotations, from its /Annots array.</summary>
        private List<Page.Annotation> ReadAnnotations()
        {
            var list = new List<Page.Annotation>();
            var page = document.Resolve(new IndirectReferenceToken(document.PageRef(Number))) as DictionaryToken;
            if (page != null && page.TryGet(NameToken.Annots, out IToken annots) && document.Resolve(annots) is ArrayToken array)
                foreach (var item in array.Data)
                    if (document.Resolve(item) is DictionaryToken dictionary)
                        list.Add(new Page.Annotation(this, dictionary, (item as IndirectReferenceToken)?.Data));
            return list;
        }

        /// <summary>
        /// The characters in content order, as Radaee lists them: each glyph with a box from its baseline (a fifth of the
        /// font size below it to four fifths above, so a line's boxes share bottom and top), a space where the text leaves a
        /// gap without one, and a line break between lines.
        /// </summary>
        private static List<PageChar> ReadChars(UglyToad.PdfPig.Content.Page page)
        {
            var result = new List<PageChar>();
            PageChar last = null;
            double lastBaseline = 0, lastSize = 0;
            foreach (var letter in page.Letters)
            {
                if (string.IsNullOrEmpty(letter.Value))
                    continue;
                var size = letter.PointSize > 0 ? letter.PointSize : Math.Max(letter.GlyphRectangle.Height, 1);
                var baseline = letter.StartBaseLine.Y;
                var left = (float)Math.Min(letter.StartBaseLine.X, letter.EndBaseLine.X);
                var right = (float)Math.Max(letter.StartBaseLine.X, letter.EndBaseLine.X);
                if (right - left < 0.01)
                    right = left + (float)Math.Max(letter.Width, letter.GlyphRectangle.Width);
                var bottom = (float)(baseline - size * 0.2);
                var top = (float)(baseline + size * 0.8);

                if (last != null)
                {
                    var sameLine = Math.Abs(baseline - lastBaseline) < Math.Max(size, lastSize) * 0.5 && left >= last.Left - 0.5;
                    if (!sameLine)
                    {
                        if (last.Value != '\n')
                            result.Add(last = new PageChar('\n', last.Right, last.Bottom, last.Right, last.Top));
                    }
                    else if (!char.IsWhiteSpace(last.Value) && !string.IsNullOrWhiteSpace(letter.Value) && left - last.Right > size * 0.15)
                    {
                        result.Add(last = new PageChar(' ', last.Right, last.Bottom, left, last.Top));
                    }
                }

                foreach (var c in letter.Value)
                {
                    var value = char.IsWhiteSpace(c) ? ' ' : c;
                    if (value == ' ' && last != null && (last.Value == ' ' || last.Value == '\n'))
                        continue;
                    result.Add(last = new PageChar(value, left, bottom, right, top));
                }
                lastBaseline = baseline;
                lastSize = size;
            }
            return result;
        }
    }

    /// <summary>
    /// Writes the changes of a document as a PDF incremental update: changed and new objects after the original bytes,
    /// with their own cross-reference section and a trailer pointing back at the previous one.
    /// </summary>
    internal sealed class IncrementalUpdate
    {
        private readonly Document document;
        private readonly MemoryStream output = new MemoryStream();
        private readonly SortedDictionary<long, long> offsets = new SortedDictionary<long, long>();
        private readonly Dictionary<long, int> generations = new Dictionary<long, int>();
        private long nextNumber;

        public IncrementalUpdate(Document document)
        {
            this.document = document;
        }

        public byte[] Write(List<PageState> pages)
        {
            var structure = document.Pdf.Structure;
            nextNumber = Math.Max(structure.Trailer.Size, 1);
            var last = document.Data[document.Data.Length - 1];
            if (last != '\n' && last != '\r')
                Append("\n");

            foreach (var page in pages)
                WritePage(page);

            IndirectReference? info = null;
            if (document.PendingMeta.Count > 0)
            {
                var old = document.Resolve(structure.Trailer.Info) as DictionaryToken;
                var entries = old?.Data.ToDictionary(p => NameToken.Create(p.Key), p => p.Value) ?? new Dictionary<NameToken, IToken>();
                foreach (var meta in document.PendingMeta)
                    entries[NameToken.Create(meta.Key)] = Text(meta.Value);
                info = WriteObject(null, new DictionaryToken(entries));
            }
            else if (structure.Trailer.Info is IndirectReferenceToken oldInfo)
            {
                info = oldInfo.Data;
            }

            var xref = document.Data.Length + output.Length;
            var table = new StringBuilder("xref\n");
            var numbers = offsets.Keys.ToList();
            for (var i = 0; i < numbers.Count;)
            {
                var start = i;
                while (i + 1 < numbers.Count && numbers[i + 1] == numbers[i] + 1)
                    i++;
                table.Append(numbers[start]).Append(' ').Append(i - start + 1).Append('\n');
                for (var j = start; j <= i; j++)
                    table.Append(offsets[numbers[j]].ToString("D10")).Append(' ').Append(generations[numbers[j]].ToString("D5")).Append(" n\r\n");
                i++;
            }
            Append(table.ToString());

            var trailer = new Dictionary<NameToken, IToken>
            {
                { NameToken.Size, new NumericToken(nextNumber) },
                { NameToken.Root, new IndirectReferenceToken(structure.Trailer.Root) },
                { NameToken.Prev, new NumericToken(structure.XrefOffset) },
            };
            if (info.HasValue)
                trailer[NameToken.Info] = new IndirectReferenceToken(info.Value);
            if (structure.Trailer.Identifier != null && structure.Trailer.Identifier.Count == 2)
                trailer[NameToken.Id] = new ArrayToken(structure.Trailer.Identifier.Select(t => (IToken)t).ToList());
            Append("trailer\n");
            TokenWriter.Instance.WriteToken(new DictionaryToken(trailer), output);
            Append("\nstartxref\n" + xref + "\n%%EOF\n");
            return output.ToArray();
        }

        private void WritePage(PageState page)
        {
            var pageRef = document.PageRef(page.Number);
            var dictionary = (DictionaryToken)document.Resolve(new IndirectReferenceToken(pageRef));

            var annots = new List<IToken>();
            foreach (var annotation in page.Annotations.Where(a => !a.Removed))
            {
                if (annotation.Reference.HasValue && !annotation.Changed)
                {
                    annots.Add(new IndirectReferenceToken(annotation.Reference.Value));
                    continue;
                }
                var entries = annotation.Dictionary.Data.ToDictionary(p => NameToken.Create(p.Key), p => p.Value);
                entries[NameToken.P] = new IndirectReferenceToken(pageRef);
                annots.Add(new IndirectReferenceToken(WriteObject(annotation.Reference, new DictionaryToken(entries))));
            }
            dictionary = annots.Count > 0 ? dictionary.With(NameToken.Annots, new ArrayToken(annots)) : dictionary.Without(NameToken.Annots);

            if (page.Contents.Count > 0)
            {
                var contents = new List<IToken>();
                if (dictionary.TryGet(NameToken.Contents, out IToken old))
                {
                    if (old is ArrayToken oldArray)
                        contents.AddRange(oldArray.Data);
                    else if (old is IndirectReferenceToken r && document.Resolve(r) is ArrayToken resolvedArray)
                        contents.AddRange(resolvedArray.Data);
                    else
                        contents.Add(old);
                }
                foreach (var ops in page.Contents)
                {
                    var bytes = Encoding.ASCII.GetBytes(ops);
                    var stream = new StreamToken(new DictionaryToken(new Dictionary<NameToken, IToken> { { NameToken.Length, new NumericToken(bytes.Length) } }), bytes);
                    contents.Add(new IndirectReferenceToken(WriteObject(null, stream)));
                }
                dictionary = dictionary.With(NameToken.Contents, new ArrayToken(contents)).With(NameToken.Resources, Resources(dictionary, page));
            }

            WriteObject(pageRef, dictionary);
        }

        /// <summary>The page's resources (its own or inherited) with the fonts the added content uses, as Helvetica (a standard font every reader has).</summary>
        private DictionaryToken Resources(DictionaryToken page, PageState state)
        {
            DictionaryToken resources = null;
            var node = page;
            for (var depth = 0; node != null && resources == null && depth < 64; depth++)
            {
                if (node.TryGet(NameToken.Resources, out IToken r))
                    resources = document.Resolve(r) as DictionaryToken;
                node = node.TryGet(NameToken.Parent, out IToken parent) ? document.Resolve(parent) as DictionaryToken : null;
            }
            resources ??= new DictionaryToken(new Dictionary<NameToken, IToken>());
            var fonts = resources.TryGet(NameToken.Font, out IToken f) && document.Resolve(f) is DictionaryToken fd
                ? fd.Data.ToDictionary(p => NameToken.Create(p.Key), p => p.Value)
                : new Dictionary<NameToken, IToken>();
            foreach (var font in state.Fonts)
                fonts[NameToken.Create(font.Name)] = new DictionaryToken(new Dictionary<NameToken, IToken>
                {
                    { NameToken.Type, NameToken.Font },
                    { NameToken.Subtype, NameToken.Create("Type1") },
                    { NameToken.BaseFont, NameToken.Create("Helvetica") },
                    { NameToken.Encoding, NameToken.Create("WinAnsiEncoding") },
                });
            return resources.With(NameToken.Font, new DictionaryToken(fonts));
        }

        private IndirectReference WriteObject(IndirectReference? reference, IToken token)
        {
            var r = reference ?? new IndirectReference(nextNumber++, 0);
            offsets[r.ObjectNumber] = document.Data.Length + output.Length;
            generations[r.ObjectNumber] = r.Generation;
            Append(r.ObjectNumber + " " + r.Generation + " obj\n");
            TokenWriter.Instance.WriteToken(token, output);
            Append("\nendobj\n");
            return r;
        }

        /// <summary>A text string: PDFDocEncoding (Latin-1) when it fits, else UTF-16BE with its byte-order mark.</summary>
        private static StringToken Text(string value) =>
            value.All(c => c < 256)
                ? new StringToken(value, StringToken.Encoding.Iso88591)
                : new StringToken(value, StringToken.Encoding.Utf16BE);

        private void Append(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Com.Radaee.Util
{
    /// <summary>Radaee's utility namespace: 017 imports it and calls nothing in it.</summary>
    internal static class NamespaceOfRadaeeUtil
    {
    }
}

namespace Com.Radaee.View
{
    /// <summary>Radaee's view namespace: 017 imports it and calls nothing in it.</summary>
    internal static class NamespaceOfRadaeeView
    {
    }
}
