// Stand-in back end: the editions the shelf lists, downloads and opens. The catalogue is the server's
// one list of publications (data/libraryapi/publications.json, with its categories), listed per area,
// filtered, searched and paged as asked:
//   public - the catalogue open to all (no access level);
//   user   - what the signed-in user may read (public access, or one of the user's levels);
//   store  - the sold editions (a product id) the signed-in user may read.
// The app records every edition of the user and store lists as one the user may read, so those lists
// never hold an edition the user has no level for. The content of a publication is kept in
// data/editions/<id>: structure.xml (the edition structure the app parses; its editionType says rich
// pack or EPUB) and files/ (served under the structure's baseUri: a folder files/<name> goes out
// zipped as <name>.zip, any other file as it is). A publication without that folder is listed but has
// no structure. Content of an edition the user may not read is refused, unless the request brings a
// download token the server issued for it to a user who may.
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
        public string Title { get; set; }
        public string Author { get; set; }
        public string Isbn { get; set; }
        public bool PublicAccess { get; set; }

        /// <summary>
        /// The access levels that may read the edition (any one of them); none for an open one.
        /// </summary>
        public List<string> Levels { get; set; } = new List<string>();

        public string ProductId { get; set; }
        public List<int> Categories { get; set; } = new List<int>();
        public int Position { get; set; }
        public int NumberOfPages { get; set; }
        public int PublicationYear { get; set; }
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

            // in=metadata matches title, author, ISBN and category names; in=content also the page
            // titles of the structure.
            app.MapMethods("/editions/{area}/search", methods, async (HttpContext context, string area) =>
                await Listing(context, data, area, (e, values) =>
                {
                    var words = (Value(values, "q") ?? Value(values, "query") ?? Value(values, "term") ?? "").ToLowerInvariant()
                        .Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var text = string.Join(" ", new[] { e.Title, e.Author, e.Isbn }
                        .Concat(Categories(data).Where(c => e.Categories.Contains((int)c["id"])).Select(c => (string)c["name"])));
                    if (Value(values, "in") == "content")
                        text += " " + string.Join(" ", Structure(data, e)?.Descendants("pageSet").Select(s => (string)s.Attribute("title")) ?? new string[0]);
                    text = text.ToLowerInvariant();
                    return words.Length > 0 && words.All(text.Contains);
                }));

            app.MapMethods("/editions/{area}/oldest", methods, (HttpContext context, string area) =>
            {
                var (visible, refusal) = Visible(context, data, area);
                if (refusal != null)
                    return refusal;
                var oldest = visible.OrderBy(e => e.PublishedAt, StringComparer.Ordinal).FirstOrDefault();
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
                var list = new JsonArray();
                var position = 0;
                foreach (var category in Categories(data))
                {
                    position++;
                    if (used.Contains((int)category["id"]))
                        list.Add(new JsonObject
                        {
                            ["id"] = (int)category["id"],
                            ["name"] = (string)category["name"],
                            ["position"] = position,
                            ["parent_id"] = 0,
                        });
                }
                return Json(list);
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
                var structure = Structure(data, edition);
                if (structure == null)
                    return Results.NotFound();
                var document = new XDocument(structure);
                var files = $"{Root(context)}/editions/{edition.Id}/files";
                document.Root.SetAttributeValue("baseUri", files);
                foreach (var attribute in document.Descendants().Attributes().Where(a => a.Name == "thumb" || a.Name == "epubFile"))
                    if (!attribute.Value.Contains("://"))
                        attribute.Value = files + "/" + attribute.Value;
                return Results.Text(document.ToString(), "application/xml");
            });

            // The edition's files; the app fetches the search database (the structure's search
            // attribute) with a POST.
            app.MapMethods("/editions/{id:int}/files/{*path}", methods, async (HttpContext context, int id, string path) =>
            {
                var edition = Catalogue(data).FirstOrDefault(e => e.Id == id);
                if (edition == null)
                    return Results.NotFound();
                if (!Allowed(context.Request, edition, Value(await Values(context.Request), "token")))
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
        /// author, and the given match), ordered (order=title or recent, else as in the catalogue)
        /// and paged (page from 1, per_page), as the app's edition list: a JSON array.
        /// </summary>
        private static async Task<IResult> Listing(HttpContext context, DataFolder data, string area, Func<EditionEntry, Dictionary<string, string>, bool> match)
        {
            var (visible, refusal) = Visible(context, data, area);
            if (refusal != null)
                return refusal;
            var values = await Values(context.Request);

            var asked = Value(values, "category_id") ?? Value(values, "category");
            var category = Int(asked, 0);
            if (asked != null && category == 0)
                return Results.BadRequest();
            var author = Value(values, "author")?.ToLowerInvariant();

            var found = visible
                .Where(e => category == 0 || e.Categories.Contains(category))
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
                "public" => e.Levels.Count == 0,
                "user" => MayRead(user, e),
                _ => e.ProductId != null && MayRead(user, e),
            });
            return (visible.ToList(), null);
        }

        private static bool MayRead(Account user, EditionEntry edition)
        {
            return edition.PublicAccess || user != null && edition.Levels.Intersect(user.Levels).Any();
        }

        /// <summary>
        /// Whether the request may have the edition's content: the signed-in user (or anyone, for a
        /// public edition) may read it, or the request brings an unexpired download token issued for
        /// it.
        /// </summary>
        private static bool Allowed(HttpRequest request, EditionEntry edition, string token)
        {
            if (MayRead(Accounts.UserFrom(request), edition))
                return true;
            return token != null && tokens.TryGetValue(token, out var issued) && issued.Edition == edition.Id && issued.Expires > DateTimeOffset.Now;
        }

        /// <summary>
        /// An edition as the app's list parser (WrapperEdition) reads it; the structure id comes from
        /// its structure when it has one.
        /// </summary>
        private static JsonObject Wrapper(HttpContext context, DataFolder data, EditionEntry edition)
        {
            return new JsonObject
            {
                ["id"] = edition.Id,
                ["position"] = edition.Position,
                ["sunflower_id"] = Int((string)Structure(data, edition)?.Attribute("id"), 0),
                ["title"] = edition.Title,
                ["author"] = edition.Author,
                ["isbn"] = edition.Isbn,
                ["number_of_pages"] = edition.NumberOfPages,
                ["thumb_url"] = $"{Root(context)}/library/thumbs/{edition.Id}.svg",
                ["published_at"] = edition.PublishedAt,
                ["publication_year"] = edition.PublicationYear,
                ["updated_at"] = edition.UpdatedAt,
                ["public_access"] = edition.PublicAccess,
                ["android_product_id"] = edition.ProductId,
                ["active"] = true,
            };
        }

        /// <summary>
        /// Every edition of the catalogue as the app reads it (the publications of the sync area's
        /// records).
        /// </summary>
        public static IEnumerable<JsonObject> AsTheAppReadsThem(HttpContext context, DataFolder data) =>
            Catalogue(data).Select(edition => Wrapper(context, data, edition));

        private static List<EditionEntry> Catalogue(DataFolder data)
        {
            if (catalogue != null)
                return catalogue;
            var position = 0;
            return catalogue = JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("libraryapi", "publications.json")))).AsArray().Select(p => new EditionEntry
            {
                Id = (int)p["id"],
                Title = (string)p["title"],
                Author = (string)p["author"],
                Isbn = (string)p["isbn"],
                PublicAccess = (bool?)p["public_access"] ?? false,
                Levels = p["levels"]?.AsArray().Select(l => (string)l).ToList() ?? new List<string>(),
                ProductId = (string)p["android_product_id"],
                Categories = p["category_ids"]?.AsArray().Select(c => (int)c).ToList() ?? new List<int>(),
                Position = ++position,
                NumberOfPages = (int?)p["number_of_pages"] ?? 0,
                PublicationYear = (int?)p["publication_year"] ?? 0,
                PublishedAt = (string)p["published_at"],
                UpdatedAt = (string)p["updated_at"],
            }).ToList();
        }

        private static JsonArray Categories(DataFolder data)
        {
            return categories ??= JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("libraryapi", "categories.json")))).AsArray();
        }

        private static EditionEntry Find(DataFolder data, string id)
        {
            var number = Int(id, -1);
            return Catalogue(data).FirstOrDefault(e => e.Id == number);
        }

        private static string Folder(DataFolder data, EditionEntry edition) => data.File(Path.Combine("editions", edition.Id.ToString()));

        /// <summary>
        /// The root of the edition's structure.xml; null when the edition has no content here.
        /// </summary>
        private static XElement Structure(DataFolder data, EditionEntry edition)
        {
            var file = Path.Combine(Folder(data, edition), "structure.xml");
            return File.Exists(file) ? XDocument.Load(file).Root : null;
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
