// Stand-in back end: the learning platform. The offers (with their contexts and activities) and the
// levels that may see them are read from data/learning/offers.json; an activity with content is the
// folder data/learning/activities/<id>, handed out as a zip. The answers and interactions the app
// posts are kept in memory per signed-in user, and come back in the offers as each activity's
// interaction.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class Learning
    {
        /// <summary>
        /// Everything each user (by id) posted: answers with their fields, and completed activities.
        /// </summary>
        private static readonly ConcurrentDictionary<int, List<Dictionary<string, string>>> answers = new ConcurrentDictionary<int, List<Dictionary<string, string>>>();
        private static readonly ConcurrentDictionary<int, List<int>> completed = new ConcurrentDictionary<int, List<int>>();

        public static void MapLearning(this WebApplication app, DataFolder data)
        {
            var offersFile = data.File(Path.Combine("learning", "offers.json"));

            // GetOffers: the offers the signed-in user may see, filtered by "search" (in the name) and
            // paged by "page" (from 0) and "size".
            app.MapPost("/learning/offers", (HttpContext context) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                var form = context.Request.HasFormContentType ? context.Request.Form : null;
                string Field(string key) => form != null && form.TryGetValue(key, out var v) ? (string)v : context.Request.Query[key];
                var search = Field("search");
                var page = int.TryParse(Field("page"), out var p) && p > 0 ? p : 0;
                var size = int.TryParse(Field("size"), out var s) && s > 0 ? s : 10;

                var visible = Offers(offersFile).Where(o => Visible(o, user))
                    .Where(o => string.IsNullOrEmpty(search) || ((string)o["offerName"] ?? "").Contains(search, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                var content = new JsonArray(visible.Skip(page * size).Take(size).Select(o => Offer(o, user, context.Request)).ToArray<JsonNode>());
                var totalPages = (visible.Count + size - 1) / size;
                var answer = new JsonObject
                {
                    ["content"] = content,
                    ["first"] = page == 0,
                    ["last"] = page >= totalPages - 1,
                    ["number"] = page,
                    ["numberOfElements"] = content.Count,
                    ["size"] = size,
                    ["totalElements"] = visible.Count,
                    ["totalPages"] = totalPages,
                    ["sort"] = new JsonObject { ["property"] = "position", ["direction"] = "ASC" }
                };
                return Results.Text(answer.ToJsonString(), "application/json");
            });

            // GetOffer: one offer with its whole tree; HEAD answers its Last-Modified, the version the
            // app compares with what it stored.
            app.MapMethods("/learning/offers/{id:int}", new[] { "GET", "HEAD" }, (HttpContext context, int id) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                var offer = Offers(offersFile).FirstOrDefault(o => (int)o["id"] == id);
                if (offer == null)
                    return Results.NotFound();
                if (!Visible(offer, user))
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                context.Response.Headers.LastModified = File.GetLastWriteTimeUtc(offersFile).ToString("R");
                return HttpMethods.IsHead(context.Request.Method) ? Results.Ok() : Results.Text(Offer(offer, user, context.Request).ToJsonString(), "application/json");
            });

            // ApplicationHost: the platform's own address; it tells the signed-in user where they
            // stand: the offers they may see, and what they answered and went through.
            app.MapGet("/learning", (HttpContext context) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                var offers = Offers(offersFile).Where(o => Visible(o, user)).Select(o => (int)o["id"]).ToArray();
                var given = answers.GetOrAdd(user.Id, _ => new List<Dictionary<string, string>>());
                var done = completed.GetOrAdd(user.Id, _ => new List<int>());
                lock (given)
                    lock (done)
                        return Results.Json(new { user = user.Login, offers, answers = given.Count, completed = done.ToArray() });
            });

            // The platform's pages (a reading, the web player's content manager).
            app.MapGet("/learning/{page}.html", (string page) =>
            {
                var file = data.File(Path.Combine("learning", "pages", Path.GetFileName(page) + ".html"));
                return File.Exists(file) ? Results.File(file, "text/html") : Results.NotFound();
            });

            // An activity's content: its folder as a zip.
            app.MapGet("/learning/activities/{id:int}/content.zip", (int id) =>
            {
                var folder = data.File(Path.Combine("learning", "activities", id.ToString()));
                if (!Directory.Exists(folder))
                    return Results.NotFound();
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                        archive.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
                zip.Position = 0;
                return Results.File(zip, "application/zip", "content.zip");
            });

            // learning_AddUserActivity: an answer, its fields as sent; "activityId" must name an
            // activity of an offer the user may see.
            app.MapPost("/learning/answers", (HttpContext context) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                if (!context.Request.HasFormContentType)
                    return Results.BadRequest();
                var fields = context.Request.Form.ToDictionary(f => f.Key, f => (string)f.Value);
                if (!fields.TryGetValue("activityId", out var activity) || !int.TryParse(activity, out var activityId))
                    return Results.BadRequest();
                if (!Offers(offersFile).Where(o => Visible(o, user)).SelectMany(Activities).Any(a => (int)a["id"] == activityId))
                    return Results.NotFound();
                var list = answers.GetOrAdd(user.Id, _ => new List<Dictionary<string, string>>());
                int count;
                lock (list)
                {
                    list.Add(fields);
                    count = list.Count(a => a["activityId"] == activity);
                }
                Console.WriteLine($"[learning] answer from {user.Login}: {string.Join(", ", fields.Select(f => f.Key + "=" + f.Value))}");
                return Results.Text(new JsonObject { ["activityId"] = activityId, ["answers"] = count }.ToJsonString(), "application/json", statusCode: StatusCodes.Status201Created);
            });

            // The signed-in user's answers, oldest first.
            app.MapGet("/learning/answers", (HttpContext context) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                var list = answers.GetOrAdd(user.Id, _ => new List<Dictionary<string, string>>());
                lock (list)
                    return Results.Json(list.ToList());
            });

            // PostRawContentInteractionCompleted: the user went through an activity's content.
            app.MapPost("/learning/activities/{id:int}/completed", (HttpContext context, int id) =>
            {
                var user = Accounts.UserFrom(context.Request);
                if (user == null)
                    return Results.Unauthorized();
                var list = completed.GetOrAdd(user.Id, _ => new List<int>());
                lock (list)
                    if (!list.Contains(id))
                        list.Add(id);
                Console.WriteLine($"[learning] activity {id} completed by {user.Login}");
                return Results.Ok();
            });
        }

        private static List<JsonNode> Offers(string file) => JsonNode.Parse(File.ReadAllText(file)).AsArray().ToList();

        /// <summary>
        /// An offer with no levels is open to every signed-in user; else the user needs one of them.
        /// </summary>
        private static bool Visible(JsonNode offer, Account user)
        {
            var levels = offer["levels"]?.AsArray().Select(l => (string)l).ToList() ?? new List<string>();
            return levels.Count == 0 || levels.Intersect(user.Levels).Any();
        }

        private static IEnumerable<JsonNode> Activities(JsonNode offer) => Contexts(offer["contexts"]).SelectMany(c => c["activities"]?.AsArray() ?? new JsonArray());

        private static IEnumerable<JsonNode> Contexts(JsonNode contexts) =>
            (contexts?.AsArray() ?? new JsonArray()).SelectMany(c => new[] { c }.Concat(Contexts(c["nodes"])));

        /// <summary>
        /// An offer as the app reads it: its tree of contexts, each activity with its properties (the
        /// address of its content or link) and, once the user answered it or went through it, the
        /// user's interaction.
        /// </summary>
        private static JsonObject Offer(JsonNode stored, Account user, HttpRequest request)
        {
            var root = $"{request.Scheme}://{request.Host}";
            var offer = stored.DeepClone().AsObject();
            offer.Remove("levels");
            var contexts = offer["contexts"];
            offer.Remove("contexts");
            foreach (var activity in Contexts(contexts).SelectMany(c => c["activities"]?.AsArray() ?? new JsonArray()).ToList())
            {
                var id = (int)activity["id"];
                var properties = new JsonObject();
                if (activity["link"] != null)
                    properties["url"] = ((string)activity["link"]).StartsWith("/") ? root + (string)activity["link"] : (string)activity["link"];
                else
                {
                    properties["url"] = $"{root}/learning/activities/{id}/content.zip";
                    properties["path"] = "index.html";
                }
                activity.AsObject().Remove("link");
                activity["properties"] = properties.ToJsonString();
                var interaction = Interaction(user, id);
                if (interaction != null)
                    activity["interaction"] = interaction;
            }
            offer["treeOffer"] = new JsonObject
            {
                ["id"] = (int)stored["treeId"],
                ["offerName"] = (string)stored["offerName"],
                ["offeredContextId"] = (int)stored["id"],
                ["contexts"] = contexts
            };
            offer.Remove("treeId");
            return offer;
        }

        private static JsonObject Interaction(Account user, int activityId)
        {
            int given = 0;
            if (answers.TryGetValue(user.Id, out var list))
                lock (list)
                    given = list.Count(a => a["activityId"] == activityId.ToString());
            bool done = false;
            if (completed.TryGetValue(user.Id, out var ids))
                lock (ids)
                    done = ids.Contains(activityId);
            if (given == 0 && !done)
                return null;
            return new JsonObject
            {
                ["id"] = user.Id * 100000 + activityId,
                ["activityId"] = activityId,
                ["userId"] = user.Id,
                ["status"] = "done",
                ["progress"] = 100,
                ["properties"] = new JsonObject { ["answers"] = given }.ToJsonString()
            };
        }
    }
}
