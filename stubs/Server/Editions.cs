// Stand-in back end: the editions. The catalogue (data/editions/editions.json) and its category tree
// (data/editions/categories.json) are listed per area, filtered, searched and paged as asked:
//   public - the editions anyone may read (public access);
//   user   - the signed-in user's editions: those whose level the user holds;
//   store  - the user's editions that are sold in the store.
// The app records every edition of the user and store lists as one the user may read, so those two
// lists never hold an edition the user has no level for. Each edition keeps its files in its own folder
// data/editions/<folder>: structure.xml (the edition structure the app parses; its type says rich pack,
// EPUB or PDF), cover.png, and files/ (served under the structure's baseUri: a folder files/<name> goes
// out zipped as <name>.zip, any other file as it is). An edition with a level is served only to a user
// holding that level, or against a download token the server issued for it to such a user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public class EditionEntry
    {
        public int Id { get; set; }

        /// <summary>
        /// The id of the edition's structure (the root id of structure.xml).
        /// </summary>
        public int StructureId { get; set; }

        public string Folder { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Isbn { get; set; }
        public bool PublicAccess { get; set; }

        /// <summary>
        /// The access level a user must hold to read the edition; null for a public one.
        /// </summary>
        public string Level { get; set; }

        public bool Store { get; set; }
        public string ProductId { get; set; }
        public List<int> Categories { get; set; } = new List<int>();
        public int Position { get; set; }
        public string PublishedAt { get; set; }
        public string UpdatedAt { get; set; }
    }

    public static class Editions
    {
        private const int PerPage = 20;
        private static List<EditionEntry> catalogue;
        private static JsonArray categories;
        private static readonly ConcurrentDictionary<string, (int Edition, DateTimeOffset Expires)> tokens = new ConcurrentDictionary<string, (int, DateTimeOffset)>();
        private static readonly string[] areas = { "public", "user", "store" };

        public static void MapEditions(this WebApplication app, DataFolder data)
        {
            var methods = new[] { "GET", "POST" };

            app.MapMethods("/editions/{area}", methods, async (HttpContext context, string area) =>
                await Listing(context, data, area, (e, values) => true));

            // in=metadata matches title, author and ISBN; in=content also the page titles of the
            // structure.
            app.MapMethods("/editions/{area}/search", methods, async (HttpContext context, string area) =>
                await Listing(context, data, area, (e, values) =>
                {
                    var words = (Value(values, "q") ?? Value(values, "query") ?? Value(values, "term") ?? "").ToLowerInvariant()
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var text = $"{e.Title} {e.Author} {e.Isbn}";
                    if (Value(values, "in") == "content")
                        text += " " + string.Join(" ", Structure(data, e).Descendants("pageSet").Select(s => (string)s.Attribute("title")));
                    text = text.ToLowerInvariant();
                    return words.Length > 0 && words.All(text.Contains);
                }));

            app.MapMethods("/editions/{area}/oldest", methods, async (HttpContext context, string area) =>
            {
                var (visible, refusal) = Visible(context, data, area);
                if (refusal != null)
                    return refusal;
                var oldest = visible.OrderBy(e => e.PublishedAt, StringComparer.Ordinal).FirstOrDefault();
                await Task.CompletedTask;
                return oldest == null ? Results.NotFound() : Json(Wrapper(context, data, oldest));
            });

            app.MapMethods("/editions/{area}/item", methods, async (HttpContext context, string area) =>
            {
                var (visible, refusal) = Visible(context, data, area);
                if (refusal != null)
                    return refusal;
                var values = await Values(context.Request);
                var id = Int(Value(values, "id"), -1);
                var edition = visible.FirstOrDefault(e => e.Id == id);
                if (edition != null)
                    return Json(Wrapper(context, data, edition));
                return Catalogue(data).Any(e => e.Id == id) ? Results.StatusCode(403) : Results.NotFound();
            });

            app.MapMethods("/categories/{area}", methods, (HttpContext context, string area) =>
            {
                var (visible, refusal) = Visible(context, data, area);
                if (refusal != null)
                    return refusal;
                var used = visible.SelectMany(e => e.Categories).ToHashSet();
                return Json(CategoryTree(Categories(data), used));
            });

            // A download token for one edition, to a user who may read it: {token, expireAt}.
            app.MapMethods("/editions/token", methods, async (HttpContext context) =>
            {
                var values = await Values(context.Request);
                var edition = Find(data, Value(values, "edition_id"));
                if (edition == null)
                    return Results.NotFound();
                if (!MayRead(Accounts.UserFrom(context.Request), edition))
                    return Results.StatusCode(403);
                var token = Guid.NewGuid().ToString("N");
                var expires = DateTimeOffset.Now.AddHours(1);
                tokens[token] = (edition.Id, expires);
                return Json(new JsonObject { ["token"] = token, ["expireAt"] = expires.ToString("o") });
            });

            // The edition structure, its baseUri pointing at the edition's files on this server.
            app.MapMethods("/editions/structure", methods, async (HttpContext context) =>
            {
                var values = await Values(context.Request);
                var edition = Find(data, Value(values, "edition_id"));
                if (edition == null)
                    return Results.NotFound();
                if (!Allowed(context.Request, edition, Value(values, "token")))
                    return Results.StatusCode(403);
                var document = new XDocument(Structure(data, edition));
                var files = $"{Root(context)}/editions/{edition.Id}/files";
                document.Root.SetAttributeValue("baseUri", files);
                foreach (var attribute in document.Descendants().Attributes().Where(a => a.Name == "thumb" || a.Name == "epubFile"))
                    if (!attribute.Value.Contains("://"))
                        attribute.Value = files + "/" + attribute.Value;
                return Results.Text(document.ToString(), "application/xml");
            });

            app.MapGet("/editions/{id:int}/cover.png", (int id) =>
            {
                var edition = Catalogue(data).FirstOrDefault(e => e.Id == id);
                var file = edition == null ? null : Path.Combine(Folder(data, edition), "cover.png");
                return file != null && File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
            });

            app.MapGet("/editions/{id:int}/files/{*path}", (HttpContext context, int id, string path) =>
            {
                var edition = Catalogue(data).FirstOrDefault(e => e.Id == id);
                if (edition == null)
                    return Results.NotFound();
                if (!Allowed(context.Request, edition, context.Request.Query["token"]))
                    return Results.StatusCode(403);
                var root = Path.GetFullPath(Path.Combine(Folder(data, edition), "files"));
                var target = Path.GetFullPath(Path.Combine(root, path ?? ""));
                if (!target.StartsWith(root + Path.DirectorySeparatorChar))
                    return Results.NotFound();
                var pack = target.EndsWith(".zip") ? target.Substring(0, target.Length - 4) : null;
                if (pack != null && Directory.Exists(pack))
                    return Results.File(Zip(pack), "application/zip", Path.GetFileName(target));
                if (!File.Exists(target))
                    return Results.NotFound();
                var type = Path.GetExtension(target) switch
                {
                    ".png" => "image/png",
                    ".jpg" => "image/jpeg",
                    ".xml" => "application/xml",
                    ".epub" => "application/epub+zip",
                    ".pdf" => "application/pdf",
                    _ => "application/octet-stream",
                };
                return Results.File(target, type);
            });
        }

        /// <summary>
        /// The editions of an area the request's user sees, filtered (category_id or category,
        /// author, and the given match), ordered (order=title or recent, else by position) and paged
        /// (page from 1, per_page), as the app's edition list: a JSON array.
        /// </summary>
        private static async Task<IResult> Listing(HttpContext context, DataFolder data, string area, Func<EditionEntry, Dictionary<string, string>, bool> match)
        {
            var (visible, refusal) = Visible(context, data, area);
            if (refusal != null)
                return refusal;
            var values = await Values(context.Request);

            var category = Int(Value(values, "category_id") ?? Value(values, "category"), 0);
            if ((Value(values, "category_id") ?? Value(values, "category")) != null && category == 0)
                return Results.BadRequest();
            var withParent = ParentsOf(Categories(data));
            var author = Value(values, "author")?.ToLowerInvariant();

            var found = visible
                .Where(e => category == 0 || e.Categories.Any(c => c == category || withParent.TryGetValue(c, out var parent) && parent == category))
                .Where(e => author == null || (e.Author ?? "").ToLowerInvariant().Contains(author))
                .Where(e => match(e, values));
            found = Value(values, "order") switch
            {
                "title" => found.OrderBy(e => e.Title, StringComparer.CurrentCulture),
                "recent" => found.OrderByDescending(e => e.PublishedAt, StringComparer.Ordinal),
                _ => found.OrderBy(e => e.Position),
            };
            var page = Math.Max(1, Int(Value(values, "page"), 1));
            var perPage = Math.Max(1, Int(Value(values, "per_page"), PerPage));

            var list = new JsonArray();
            foreach (var edition in found.Skip((page - 1) * perPage).Take(perPage))
                list.Add(Wrapper(context, data, edition));
            return Json(list);
        }

        /// <summary>
        /// The editions of an area for the request's user, or the refusal: an unknown area is not
        /// found, and the user and store areas want a signed-in user.
        /// </summary>
        private static (List<EditionEntry>, IResult) Visible(HttpContext context, DataFolder data, string area)
        {
            if (!areas.Contains(area))
                return (null, Results.NotFound());
            var user = Accounts.UserFrom(context.Request);
            if (area != "public" && user == null)
                return (null, Results.Unauthorized());
            var visible = Catalogue(data).Where(e => area switch
            {
                "public" => e.PublicAccess,
                "user" => e.Level != null && MayRead(user, e),
                _ => e.Store && MayRead(user, e),
            });
            return (visible.ToList(), null);
        }

        private static bool MayRead(Account user, EditionEntry edition)
        {
            return edition.PublicAccess || edition.Level != null && user?.Levels?.Contains(edition.Level) == true;
        }

        /// <summary>
        /// Whether the request may have the edition's content: the edition is public, the signed-in
        /// user may read it, or the request brings an unexpired download token issued for it.
        /// </summary>
        private static bool Allowed(HttpRequest request, EditionEntry edition, string token)
        {
            if (MayRead(Accounts.UserFrom(request), edition))
                return true;
            return token != null && tokens.TryGetValue(token, out var issued) && issued.Edition == edition.Id && issued.Expires > DateTimeOffset.Now;
        }

        /// <summary>
        /// An edition as the app's list parser (WrapperEdition) reads it.
        /// </summary>
        private static JsonObject Wrapper(HttpContext context, DataFolder data, EditionEntry edition)
        {
            var root = Root(context);
            return new JsonObject
            {
                ["id"] = edition.Id,
                ["position"] = edition.Position,
                ["sunflower_id"] = edition.StructureId,
                ["title"] = edition.Title,
                ["author"] = edition.Author,
                ["isbn"] = edition.Isbn,
                ["number_of_pages"] = Structure(data, edition).Descendants("pageSet").Count(),
                ["thumb_url"] = $"{root}/editions/{edition.Id}/cover.png",
                ["published_at"] = edition.PublishedAt,
                ["publication_year"] = Int(edition.PublishedAt?.Split('-')[0], 0),
                ["updated_at"] = edition.UpdatedAt,
                ["public_access"] = edition.PublicAccess,
                ["android_product_id"] = edition.ProductId,
                ["active"] = true,
            };
        }

        /// <summary>
        /// The categories in use (directly or through a subcategory) as the app's category parser
        /// reads them.
        /// </summary>
        private static JsonArray CategoryTree(JsonArray nodes, HashSet<int> used, int parent = 0)
        {
            var result = new JsonArray();
            foreach (var node in nodes)
            {
                var id = (int)node["id"];
                var children = CategoryTree(node["subcategories"]?.AsArray() ?? new JsonArray(), used, id);
                if (!used.Contains(id) && children.Count == 0)
                    continue;
                result.Add(new JsonObject
                {
                    ["id"] = id,
                    ["name"] = (string)node["name"],
                    ["slug"] = (string)node["slug"],
                    ["position"] = (int)node["position"],
                    ["parent_id"] = parent,
                    ["subcategories"] = children,
                });
            }
            return result;
        }

        private static Dictionary<int, int> ParentsOf(JsonArray nodes, int parent = 0, Dictionary<int, int> map = null)
        {
            map ??= new Dictionary<int, int>();
            foreach (var node in nodes)
            {
                map[(int)node["id"]] = parent;
                ParentsOf(node["subcategories"]?.AsArray() ?? new JsonArray(), (int)node["id"], map);
            }
            return map;
        }

        private static List<EditionEntry> Catalogue(DataFolder data)
        {
            return catalogue ??= JsonSerializer.Deserialize<List<EditionEntry>>(File.ReadAllText(data.File(Path.Combine("editions", "editions.json"))),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        private static JsonArray Categories(DataFolder data)
        {
            return categories ??= JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("editions", "categories.json")))).AsArray();
        }

        private static EditionEntry Find(DataFolder data, string id)
        {
            var number = Int(id, -1);
            return Catalogue(data).FirstOrDefault(e => e.Id == number);
        }

        private static string Folder(DataFolder data, EditionEntry edition) => data.File(Path.Combine("editions", edition.Folder));

        private static XElement Structure(DataFolder data, EditionEntry edition)
        {
            return XDocument.Load(Path.Combine(Folder(data, edition), "structure.xml")).Root;
        }

        private static byte[] Zip(string folder)
        {
            using var memory = new MemoryStream();
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
            return memory.ToArray();
        }

        /// <summary>
        /// The request's values: its query, then its form.
        /// </summary>
        private static async Task<Dictionary<string, string>> Values(HttpRequest request)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in request.Query)
                values.TryAdd(pair.Key, pair.Value.FirstOrDefault());
            if (request.HasFormContentType)
                foreach (var pair in await request.ReadFormAsync())
                    values.TryAdd(pair.Key, pair.Value.FirstOrDefault());
            return values;
        }

        private static string Value(Dictionary<string, string> values, string key) => values.TryGetValue(key, out var value) ? value : null;

        private static int Int(string value, int fallback) => int.TryParse(value, out var number) ? number : fallback;

        private static string Root(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

        private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");
    }
}
