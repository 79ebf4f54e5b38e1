// Stand-in back end: the signed-in user's own data, kept in step with the app's sync tasks. The user
// API (favourite pages, PDF and EPUB highlights, rich notes: list, create under an edition, change,
// delete) and the library routes (reading history, custom lists with their publications, ratings,
// interests, pins and favourite pages by ISBN). Everything a user sends is kept in memory per user
// (the user a request comes from is Accounts.UserFrom); lists answer the user's full list with an
// ETag that changes with every change, so a HEAD tells whether anything changed since the tag the
// client holds.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class Sync
    {
        /// <summary>
        /// The lists of the user API, under /user/v1.1/.
        /// </summary>
        public static readonly string[] ApiLists = { "favorites", "highlights/pdf", "highlights/epub", "rich_annotations" };

        // Fields of the user API that the app reads as numbers.
        private static readonly HashSet<string> NumberFields = new HashSet<string> { "page_id", "chapter_index", "stage_width", "stage_height" };

        private static readonly ConcurrentDictionary<int, UserData> users = new ConcurrentDictionary<int, UserData>();
        private static int lastId;

        /// <summary>
        /// The editions the server serves, as the app reads them for the request's user (edition
        /// JSON, with "id" and "isbn"): the publications of reading history, custom lists and the
        /// library's pins and favourites, and the publication a rated ISBN belongs to: the editions
        /// area's catalogue.
        /// </summary>
        public static Func<HttpContext, IEnumerable<JsonObject>> Editions { get; set; }

        /// <summary>
        /// One user's lists: list name → records by id, and a version a list, raised on every change.
        /// </summary>
        private class UserData
        {
            public readonly Dictionary<string, SortedDictionary<int, JsonObject>> Lists = new Dictionary<string, SortedDictionary<int, JsonObject>>();
            public readonly Dictionary<string, int> Versions = new Dictionary<string, int>();

            public SortedDictionary<int, JsonObject> List(string name)
            {
                if (!Lists.TryGetValue(name, out var list))
                    Lists[name] = list = new SortedDictionary<int, JsonObject>();
                return list;
            }

            public void Changed(string name) => Versions[name] = Version(name) + 1;

            public int Version(string name) => Versions.TryGetValue(name, out var version) ? version : 0;
        }

        /// <summary>
        /// A copy of the user's list (what a second device would read), for tests and checks.
        /// </summary>
        public static List<JsonObject> Records(Account user, string list)
        {
            var data = Data(user);
            lock (data)
                return data.List(list).Values.Select(r => (JsonObject)r.DeepClone()).ToList();
        }

        public static void MapSync(this WebApplication app, DataFolder data)
        {
            Editions = context => StandInServer.Editions.AsTheAppReadsThem(context, data);

            foreach (var name in ApiLists)
                MapApiList(app, name);

            // Reading history: one record a publication.
            app.MapMethods("/users/history_readings.json", new[] { "GET", "HEAD" }, (HttpContext context) => ListOf(context, "history"));
            app.MapPost("/users/history_readings.json", Handler(context => Change(context, "history", async (list, user) =>
            {
                var fields = await Fields(context.Request);
                var publication = Int(fields, "history_reading[publication_id]");
                var record = list.Values.FirstOrDefault(r => (int)r["publication_id"] == publication) ?? NewRecord(list);
                SetHistory(record, fields, publication);
                return Results.Text(record.ToJsonString(), "application/json");
            })));
            app.MapPut("/users/history_readings/{id:int}.json", (HttpContext context, int id) => Change(context, "history", async (list, user) =>
            {
                if (!list.TryGetValue(id, out var record))
                    return Results.NotFound();
                var fields = await Fields(context.Request);
                SetHistory(record, fields, fields.ContainsKey("history_reading[publication_id]") ? Int(fields, "history_reading[publication_id]") : (int)record["publication_id"]);
                return Results.Text(record.ToJsonString(), "application/json");
            }));
            app.MapDelete("/users/history_readings/{id:int}.json", (HttpContext context, int id) => Change(context, "history", (list, user) =>
                Task.FromResult(list.Remove(id) ? Results.Ok() : Results.NotFound())));

            // Custom lists and their publications.
            app.MapMethods("/users/custom_lists.json", new[] { "GET", "HEAD" }, (HttpContext context) => ListOf(context, "custom_lists"));
            app.MapPost("/users/custom_lists.json", Handler(context => Change(context, "custom_lists", async (list, user) =>
            {
                var fields = await Fields(context.Request);
                var record = NewRecord(list);
                record["name"] = Text(fields, "custom_list[name]");
                record["user_id"] = user.Id;
                var ids = new JsonArray();
                var sent = Text(fields, "custom_list[publication_ids]");
                if (!string.IsNullOrEmpty(sent))
                    foreach (var id in JsonNode.Parse(sent).AsArray())
                        ids.Add((int)id);
                record["publication_ids"] = ids;
                return Results.Text(CustomList(context, record).ToJsonString(), "application/json");
            })));
            app.MapPut("/users/custom_lists/{id:int}.json", (HttpContext context, int id) => Change(context, "custom_lists", async (list, user) =>
            {
                if (!list.TryGetValue(id, out var record))
                    return Results.NotFound();
                var fields = await Fields(context.Request);
                if (fields.ContainsKey("custom_list[name]"))
                    record["name"] = Text(fields, "custom_list[name]");
                var ids = record["publication_ids"].AsArray();
                if (fields.ContainsKey("custom_list[publication_id]"))
                {
                    var publication = Int(fields, "custom_list[publication_id]");
                    if (!ids.Any(i => (int)i == publication))
                        ids.Add(publication);
                }
                return Results.Text(CustomList(context, record).ToJsonString(), "application/json");
            }));
            app.MapDelete("/users/custom_lists/{id:int}.json", (HttpContext context, int id) => Change(context, "custom_lists", (list, user) =>
                Task.FromResult(list.Remove(id) ? Results.Ok() : Results.NotFound())));
            app.MapDelete("/users/custom_lists/{id:int}/publications/{publication:int}.json", (HttpContext context, int id, int publication) => Change(context, "custom_lists", (list, user) =>
            {
                if (!list.TryGetValue(id, out var record))
                    return Task.FromResult(Results.NotFound());
                var ids = record["publication_ids"].AsArray();
                var found = ids.FirstOrDefault(i => (int)i == publication);
                if (found == null)
                    return Task.FromResult(Results.NotFound());
                ids.Remove(found);
                return Task.FromResult(Results.Text(CustomList(context, record).ToJsonString(), "application/json"));
            }));

            // Ratings: one a publication (by ISBN); a new value replaces the old one.
            app.MapMethods("/users/ratings.json", new[] { "GET", "HEAD" }, (HttpContext context) => ListOf(context, "ratings"));
            app.MapPost("/users/publications/{isbn}/ratings.json", (HttpContext context, string isbn) => Change(context, "ratings", async (list, user) =>
            {
                var fields = await Fields(context.Request);
                var record = list.Values.FirstOrDefault(r => (string)r["isbn"] == isbn) ?? NewRecord(list);
                record["isbn"] = isbn;
                record["publication_id"] = (int?)Editions(context).FirstOrDefault(e => e["isbn"]?.ToString() == isbn)?["id"] ?? 0;
                record["rvalue"] = Int(fields, "rating[rvalue]");
                return Results.Text(record.ToJsonString(), "application/json");
            }));

            // Interests: the categories the user chose (PUT category_ids), answered as categories.
            app.MapGet("/users/interests.json", (HttpContext context) => ListOf(context, "interests"));
            app.MapPut("/users/interests.json", Handler(context => Change(context, "interests", async (list, user) =>
            {
                var fields = await Fields(context.Request);
                list.Clear();
                var ids = fields.TryGetValue("category_ids", out var sent) && sent is JsonArray array ? array.Select(i => Number(i)) : Enumerable.Empty<int>();
                var position = 1;
                foreach (var id in ids)
                    list[position] = new JsonObject { ["id"] = id, ["position"] = position++ };
                return Results.Text(new JsonArray(list.Values.Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json");
            })));

            // The library's pins (pin notes, and the drawings of the legacy version) and favourite
            // pages, under a publication's ISBN; their records carry the publication.
            MapLibraryList(app, "pins", "pin");
            MapLibraryList(app, "favorites", "favorite");
        }

        /// <summary>
        /// One list of the user API: GET the user's records; POST under an edition's uid; PUT and
        /// DELETE by the record's id.
        /// </summary>
        private static void MapApiList(WebApplication app, string name)
        {
            var root = "/user/v1.1/" + name;
            app.MapMethods(root, new[] { "GET", "HEAD" }, (HttpContext context) => ListOf(context, name));
            app.MapPost(root + "/content/{uid}", (HttpContext context, string uid) => Change(context, name, async (list, user) =>
            {
                var record = NewRecord(list);
                record["content_uid"] = uid;
                SetFields(record, await Fields(context.Request));
                return Results.Text(record.ToJsonString(), "application/json");
            }));
            app.MapPut(root + "/{id:int}", (HttpContext context, int id) => Change(context, name, async (list, user) =>
            {
                if (!list.TryGetValue(id, out var record))
                    return Results.NotFound();
                SetFields(record, await Fields(context.Request));
                return Results.Text(record.ToJsonString(), "application/json");
            }));
            app.MapDelete(root + "/{id:int}", (HttpContext context, int id) => Change(context, name, (list, user) =>
                Task.FromResult(list.Remove(id) ? Results.Ok() : Results.NotFound())));
        }

        /// <summary>
        /// A handler that takes only the context is taken for a RequestDelegate, whose result is
        /// never written; typed as a Func it is answered with its result.
        /// </summary>
        private static Delegate Handler(Func<HttpContext, Task<IResult>> handler) => handler;

        /// <summary>
        /// One list of the library under /users: GET /users/{name}.json; POST, PUT and DELETE under
        /// /users/publications/{isbn}/{name}. Fields come as "{field}[…]" (in the query, the form or
        /// the JSON body). Kept apart from the user API's lists as "library_{name}".
        /// </summary>
        private static void MapLibraryList(WebApplication app, string name, string field)
        {
            var list = "library_" + name;
            app.MapMethods($"/users/{name}.json", new[] { "GET", "HEAD" }, (HttpContext context) => ListOf(context, list));
            app.MapPost($"/users/publications/{{isbn}}/{name}.json", (HttpContext context, string isbn) => Change(context, list, async (records, user) =>
            {
                var record = NewRecord(records);
                SetLibraryFields(context, record, await Fields(context.Request), field, isbn);
                return Results.Text(Answer(context, list, record).ToJsonString(), "application/json");
            }));
            app.MapPut($"/users/publications/{{isbn}}/{name}/{{id:int}}.json", (HttpContext context, string isbn, int id) => Change(context, list, async (records, user) =>
            {
                if (!records.TryGetValue(id, out var record))
                    return Results.NotFound();
                SetLibraryFields(context, record, await Fields(context.Request), field, isbn);
                return Results.Text(Answer(context, list, record).ToJsonString(), "application/json");
            }));
            app.MapDelete($"/users/publications/{{isbn}}/{name}/{{id:int}}.json", (HttpContext context, string isbn, int id) => Change(context, list, (records, user) =>
                Task.FromResult(records.Remove(id) ? Results.Ok() : Results.NotFound())));
        }

        private static void SetLibraryFields(HttpContext context, JsonObject record, Dictionary<string, JsonNode> fields, string field, string isbn)
        {
            foreach (var sent in fields.Where(f => f.Key.StartsWith(field + "[")))
            {
                var name = sent.Key.Substring(field.Length + 1).TrimEnd(']');
                record[name] = name == "page" ? Number(sent.Value)
                    : name == "x" || name == "y" ? double.TryParse(sent.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var at) ? at : 0
                    : sent.Value?.DeepClone();
            }
            record["isbn"] = isbn;
            record["publication_id"] = (int?)Editions(context).FirstOrDefault(e => e["isbn"]?.ToString() == isbn)?["id"] ?? 0;
            record["updated_at"] = DateTimeOffset.Now.ToString("o");
        }

        private static UserData Data(Account user) => users.GetOrAdd(user.Id, _ => new UserData());

        /// <summary>
        /// The user's full list, with its version as ETag; 401 without a signed-in user.
        /// </summary>
        private static IResult ListOf(HttpContext context, string name)
        {
            var user = Accounts.UserFrom(context.Request);
            if (user == null)
                return Results.Unauthorized();

            var data = Data(user);
            lock (data)
            {
                context.Response.Headers.ETag = $"\"{name}-{data.Version(name)}\"";
                if (HttpMethods.IsHead(context.Request.Method))
                    return Results.Ok();
                var records = data.List(name).Values.Select(r => name == "custom_lists" ? CustomList(context, r) : Answer(context, name, r));
                return Results.Text(new JsonArray(records.ToArray()).ToJsonString(), "application/json");
            }
        }

        /// <summary>
        /// Runs a change on the user's list (one change at a time a user) and raises its version when
        /// it worked.
        /// </summary>
        private static async Task<IResult> Change(HttpContext context, string name, Func<SortedDictionary<int, JsonObject>, Account, Task<IResult>> change)
        {
            var user = Accounts.UserFrom(context.Request);
            if (user == null)
                return Results.Unauthorized();

            var data = Data(user);
            // The request is read before the lock is taken; inside, the change finds it read.
            await Fields(context.Request);
            lock (data)
            {
                var result = change(data.List(name), user).GetAwaiter().GetResult();
                if (result is not Microsoft.AspNetCore.Http.HttpResults.NotFound)
                    data.Changed(name);
                return result;
            }
        }

        private static JsonObject NewRecord(SortedDictionary<int, JsonObject> list)
        {
            var id = Interlocked.Increment(ref lastId);
            var record = new JsonObject { ["id"] = id };
            list[id] = record;
            return record;
        }

        private static void SetFields(JsonObject record, Dictionary<string, JsonNode> fields)
        {
            foreach (var field in fields)
            {
                if (field.Key == "id" || field.Key == "content_uid" || field.Key == "token")
                    continue;
                record[field.Key] = NumberFields.Contains(field.Key) ? Number(field.Value) : field.Value?.DeepClone();
            }
            record["updated_at"] = DateTimeOffset.Now.ToString("o");
        }

        private static void SetHistory(JsonObject record, Dictionary<string, JsonNode> fields, int publication)
        {
            record["publication_id"] = publication;
            if (fields.ContainsKey("history_reading[page_index]"))
                record["page_index"] = Int(fields, "history_reading[page_index]");
            if (fields.ContainsKey("history_reading[page_content_progress]"))
                record["page_content_progress"] = float.TryParse(Text(fields, "history_reading[page_content_progress]"), NumberStyles.Float, CultureInfo.InvariantCulture, out var progress) ? progress : 0;
            record["updated_at"] = DateTimeOffset.Now.ToString("o");
        }

        /// <summary>
        /// A record as the app reads it: reading history carries its publication.
        /// </summary>
        private static JsonObject Answer(HttpContext context, string name, JsonObject record)
        {
            var copy = (JsonObject)record.DeepClone();
            if (name == "history" || name.StartsWith("library_"))
                copy["publication"] = Publication(context, (int)record["publication_id"]);
            return copy;
        }

        private static JsonObject CustomList(HttpContext context, JsonObject record)
        {
            return new JsonObject
            {
                ["id"] = (int)record["id"],
                ["name"] = (string)record["name"],
                ["user_id"] = (int)record["user_id"],
                ["publications"] = new JsonArray(record["publication_ids"].AsArray().Select(i => (JsonNode)Publication(context, (int)i)).ToArray())
            };
        }

        /// <summary>
        /// What the request sent: its query, then its form (POST) or JSON body (PUT, nested objects
        /// flattened back to "a[b]" names).
        /// </summary>
        private static async Task<Dictionary<string, JsonNode>> Fields(HttpRequest request)
        {
            if (request.HttpContext.Items.TryGetValue(nameof(Fields), out var read))
                return (Dictionary<string, JsonNode>)read;

            var fields = new Dictionary<string, JsonNode>();
            foreach (var query in request.Query)
                fields[query.Key] = JsonValue.Create((string)query.Value);
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                foreach (var field in form)
                    fields[field.Key] = field.Value.Count > 1
                        ? new JsonArray(field.Value.Select(v => (JsonNode)JsonValue.Create(v)).ToArray())
                        : JsonValue.Create((string)field.Value);
            }
            else if (request.ContentType?.StartsWith("application/json") == true)
            {
                var text = await new StreamReader(request.Body).ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text))
                    Flatten(JsonNode.Parse(text), "", fields);
            }

            request.HttpContext.Items[nameof(Fields)] = fields;
            return fields;
        }

        private static void Flatten(JsonNode node, string name, Dictionary<string, JsonNode> fields)
        {
            if (node is JsonObject obj)
            {
                foreach (var pair in obj)
                    Flatten(pair.Value, name == "" ? pair.Key : name + "[" + pair.Key + "]", fields);
                return;
            }
            fields[name] = node?.DeepClone();
        }

        private static string Text(Dictionary<string, JsonNode> fields, string name)
        {
            return fields.TryGetValue(name, out var value) && value != null ? value.ToString() : null;
        }

        private static int Int(Dictionary<string, JsonNode> fields, string name)
        {
            return fields.TryGetValue(name, out var value) ? Number(value) : 0;
        }

        private static int Number(JsonNode value)
        {
            return int.TryParse(value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : 0;
        }

        /// <summary>
        /// The edition's JSON from the catalogue, or only its id when the catalogue has not got it.
        /// </summary>
        private static JsonObject Publication(HttpContext context, int id)
        {
            var edition = Editions(context).FirstOrDefault(e => (int?)e["id"] == id);
            return edition != null ? (JsonObject)edition.DeepClone() : new JsonObject { ["id"] = id };
        }
    }
}
