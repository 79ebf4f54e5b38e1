// Stand-in for the Android host's Android.Content.Res: the app's resources (ids from the generated Resource classes, strings,
// dimensions and layout files read from the app's Resources folder), the packaged assets, and the configuration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList() { }
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration() { }

        /// <summary>
        /// A new Configuration reports Portrait here; Android leaves a freshly made Configuration
        /// unset, with its orientation Undefined.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>
    /// The app's packaged assets; the stand-in serves them from the folder "assets" beside the program.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "assets");

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Root, fileName));

        public string[] List(string path)
        {
            var dir = Path.Combine(Root, path);
            return Directory.Exists(dir)
                ? Array.ConvertAll(Directory.GetFileSystemEntries(dir), Path.GetFileName)
                : new string[0];
        }
    }

    /// <summary>
    /// The app's resources. Ids come from the app's generated Resource class (CalnoTor.Resource, nested Layout, Id, String…),
    /// found by reflection in the loaded assemblies; files come from <see cref="Root"/>: layout/&lt;name&gt;.xml (or .axml,
    /// any case), values/*.xml (string, dimen, color, integer, bool) and the AndroidManifest.xml beside or above it.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private static string root;
        private static ResourceTables tables;
        private static Dictionary<string, string> values;
        private static ManifestInfo manifest;

        public static Resources System { get; } = new Resources();

        /// <summary>
        /// The app's resource folder. Unless the host sets it, the first found of: "Resources" beside the program,
        /// or src/CalnoTor/Resources in the program's folder or a folder above it (then the same from the current folder).
        /// </summary>
        public static string Root
        {
            get => root ??= FindRoot();
            set { root = value; values = null; manifest = null; }
        }

        private static string FindRoot()
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var beside = Path.Combine(start, "Resources");
                if (Directory.Exists(Path.Combine(beside, "layout")) || Directory.Exists(Path.Combine(beside, "values")))
                    return beside;
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "src", "CalnoTor", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public Configuration Configuration { get; internal set; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public AssetManager Assets { get; } = new AssetManager();

        public string GetString(int id) => Value("string", id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        /// <summary>
        /// defPackage is ignored, and a name that carries "type/" or "package:type/" is not split,
        /// so it gives 0. Android reads the type and package from such a name and searches only the
        /// given package. An unknown name gives 0, as on Android, and a '.' in the name is also
        /// tried as '_'.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Tables.IdOf(defType, name);

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 px gives 2 where Android gives 3. A non-zero
        /// size under half a pixel gives 0 here, where Android gives at least 1 (or -1).
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        private float GetDimension(int id) => ParseDimension(Value("dimen", id) ?? throw new NotFoundException("Dimension resource ID #0x" + id.ToString("x")));

        /// <summary>
        /// Any id gives a blank Drawable that carries the id; Android throws NotFoundException for
        /// an id it does not know.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable { ResourceId = id };

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        // ---- the stand-in's own lookups ----

        internal static ResourceTables Tables
        {
            get
            {
                var count = AppDomain.CurrentDomain.GetAssemblies().Length;
                if (tables == null || tables.AssemblyCount != count) tables = new ResourceTables(count);
                return tables;
            }
        }

        /// <summary>The file of a layout id, or null.</summary>
        internal static string LayoutFile(int id)
        {
            var name = Tables.NameOf("layout", id);
            if (name == null) return null;
            var dir = Path.Combine(Root, "layout");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) &&
                (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".axml", StringComparison.OrdinalIgnoreCase)));
        }

        private static string Value(string kind, int id)
        {
            var name = Tables.NameOf(kind, id);
            return name == null ? null : Value(kind, name);
        }

        /// <summary>A value from values/*.xml: kind is "string", "dimen", "color", "integer" or "bool".</summary>
        internal static string Value(string kind, string name)
        {
            if (values == null)
            {
                var read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var dir = Path.Combine(Root, "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root?.Elements() ?? Enumerable.Empty<XElement>())
                        {
                            var n = (string)e.Attribute("name");
                            if (n == null) continue;
                            var k = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            read[k + "/" + n] = k == "string" ? Unescape(e.Value) : e.Value.Trim();
                        }
                values = read;
            }
            if (!values.TryGetValue(kind + "/" + name, out var value)) return null;
            return value.StartsWith("@" + kind + "/", StringComparison.Ordinal) ? Value(kind, value.Substring(kind.Length + 2)) : value;
        }

        /// <summary>Resolves a layout attribute value: "@string/x" to its text, anything else as written.</summary>
        internal static string Text(string value)
        {
            if (value != null && value.StartsWith("@string/", StringComparison.Ordinal))
                return Value("string", value.Substring(8)) ?? value;
            if (value != null && value.StartsWith("@android:string/", StringComparison.Ordinal))
                return value.Substring(16);
            return value == null ? null : Unescape(value);
        }

        /// <summary>"12dp", "4px", "16sp" or "@dimen/x", in pixels of the stand-in screen.</summary>
        internal static float ParseDimension(string value)
        {
            if (value == null) return 0;
            value = value.Trim();
            if (value.StartsWith("@dimen/", StringComparison.Ordinal)) return ParseDimension(Value("dimen", value.Substring(7)));
            var density = System.DisplayMetrics.Density;
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var unit = value.Substring(number.Length);
            var n = float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;
            // Units other than dp, dip, sp and pt, such as in and mm, count as plain pixels, so
            // "2mm" gives 2. sp is scaled by density alone. Android turns in and mm into pixels by
            // the screen's dpi and also scales sp by the user's font size.
            return unit switch { "dp" or "dip" or "sp" => n * density, "pt" => n * density * 160f / 72f, _ => n };
        }

        private static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\t", "\t");
        }

        internal static ManifestInfo Manifest => manifest ??= ManifestInfo.Read(Root);

        internal sealed class ManifestInfo
        {
            public string Package = "com.calnotor";
            public string VersionName = "1.0";
            public int VersionCode = 1;

            public static ManifestInfo Read(string resourceRoot)
            {
                var info = new ManifestInfo();
                var parent = Path.GetDirectoryName(Path.GetFullPath(resourceRoot));
                var file = new[] { Path.Combine(resourceRoot, "AndroidManifest.xml"), Path.Combine(parent ?? "", "AndroidManifest.xml"), Path.Combine(parent ?? "", "Properties", "AndroidManifest.xml") }
                    .FirstOrDefault(File.Exists);
                if (file == null) return info;
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var m = XDocument.Load(file).Root;
                info.Package = (string)m.Attribute("package") ?? info.Package;
                info.VersionName = (string)m.Attribute(android + "versionName") ?? info.VersionName;
                if (int.TryParse((string)m.Attribute(android + "versionCode"), out var code)) info.VersionCode = code;
                return info;
            }
        }
    }

    /// <summary>Names and ids of the generated Resource classes: the app's first, then the framework's (Android.Resource).</summary>
    internal sealed class ResourceTables
    {
        private readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<int, string>> names = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);

        public int AssemblyCount { get; }

        public ResourceTables(int assemblyCount)
        {
            AssemblyCount = assemblyCount;
            var resourceTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == "Resource" && !t.IsNested && t.GetNestedTypes().Any(n => n.Name == "Layout" || n.Name == "Id" || n.Name == "String"))
                .OrderBy(t => t.Namespace == "CalnoTor" ? 0 : t.Namespace == "Android" ? 2 : 1);
            foreach (var type in resourceTypes)
                foreach (var nested in type.GetNestedTypes())
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var kind = Kind(nested.Name);
                        var id = (int)field.GetValue(null);
                        if (!ids.TryGetValue(kind, out var byName)) { ids[kind] = byName = new Dictionary<string, int>(); names[kind] = new Dictionary<int, string>(); }
                        var key = type.Namespace == "Android" ? "android:" + field.Name : field.Name;
                        if (!byName.ContainsKey(key)) byName[key] = id;
                        if (!names[kind].ContainsKey(id)) names[kind][id] = field.Name;
                    }
        }

        // "Layout" -> "layout", "Dimension" -> "dimen", "Attribute" -> "attr"
        private static string Kind(string nestedName) => nestedName switch
        {
            "Dimension" => "dimen",
            "Attribute" => "attr",
            _ => nestedName.ToLowerInvariant(),
        };

        public string NameOf(string kind, int id) => names.TryGetValue(kind, out var n) && n.TryGetValue(id, out var name) ? name : null;

        public int IdOf(string kind, string name)
        {
            if (kind == null || name == null || !ids.TryGetValue(kind, out var byName)) return 0;
            if (byName.TryGetValue(name, out var id)) return id;
            // Resource field names turn '.' into '_'.
            return byName.TryGetValue(name.Replace('.', '_'), out id) ? id : 0;
        }
    }
}
