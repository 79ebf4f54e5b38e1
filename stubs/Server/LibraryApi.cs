// Stand-in back end: the Library API that the web app's LibraryApiPlugin (010) reaches under /library
// (the MAIN_BASENAME service): sign-in, the publications of a route (public, users, store) one by
// one, listed, paged and searched, by category, author and interest, the categories, authors and
// interests themselves, the groups and the subscription types. The content comes from
// data/libraryapi; what a request may see is computed from the user of its token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class LibraryApi
    {
        /// <summary>
        /// The publications a page holds when the request names no per_page.
        /// </summary>
        private const int PageSize = 2;

        private static List<JsonObject> publications;
        private static List<JsonObject> categories;
        private static List<JsonObject> groups;
        private static List<JsonObject> subscriptionTypes;
        private static JsonObject interests;

        public static void MapLibraryApi(this WebApplication app, DataFolder data)
        {
            List<JsonObject> Read(string name) =>
                JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("libraryapi", name)))).AsArray().Select(n => n.AsObject()).ToList();
            publications = Read("publications.json");
            categories = Read("categories.json");
            groups = Read("groups.json");
            subscriptionTypes = Read("subscription_types.json");
            interests = JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("libraryapi", "interests.json")))).AsObject();

            var api = app.MapGroup("/library");

            api.MapPost("/users/sign_in.json", (HttpRequest request) => SignIn(request, data));

            // One publication.
            api.MapGet("/publications/{publicationId:int}.json", (HttpRequest request, int publicationId) => One(request, "public", publicationId));
            api.MapGet("/{routeType}/publications/{publicationId:int}.json", (HttpRequest request, string routeType, int publicationId) => One(request, routeType, publicationId));
            api.MapGet("/group/{publicationId:int}/publications.json", (HttpRequest request, int publicationId) => GroupPublication(request, publicationId));

            // Listings, pages and searches.
            api.MapGet("/publications.json", (HttpRequest request) => List(request, "public", p => true));
            api.MapGet("/{routeType}/publications.json", (HttpRequest request, string routeType) => List(request, routeType, p => true));
            api.MapGet("/{routeType}/publications/pages/{page:int}.json", (HttpRequest request, string routeType, int page) => Page(request, routeType, p => true, page));
            foreach (var search in new[] { "/{routeType}/publications/search.json", "/{routeType}/publications/v3/search.json",
                "/{routeType}/providers/publisher/publications/search.json", "/{routeType}/providers/publisher_v2/publications/v2/search.json" })
                api.MapGet(search, (HttpRequest request, string routeType) => Search(request, routeType, false));
            api.MapGet("/{routeType}/publications/facetable/search.json", (HttpRequest request, string routeType) => Search(request, routeType, true));

            // By category, author and interest, and those themselves.
            api.MapGet("/{routeType}/categories.json", (HttpRequest request, string routeType) => Categories(request, routeType, null));
            api.MapGet("/{routeType}/categories/{categoryId:int}/publications.json", (HttpRequest request, string routeType, int categoryId) =>
                List(request, routeType, p => InCategories(p, new[] { categoryId })));
            api.MapGet("/{routeType}/categories/{categoryId:int}/publications/{page:int}.json", (HttpRequest request, string routeType, int categoryId, int page) =>
                Page(request, routeType, p => InCategories(p, new[] { categoryId }), page));
            api.MapGet("/{routeType}/categories/{categoryId:int}/publications/pages/{page:int}.json", (HttpRequest request, string routeType, int categoryId, int page) =>
                Page(request, routeType, p => InCategories(p, new[] { categoryId }), page));
            api.MapGet("/{routeType}/authors.json", (HttpRequest request, string routeType) => Authors(request, routeType));
            api.MapGet("/{routeType}/authors/{authorId:int}/publications.json", (HttpRequest request, string routeType, int authorId) =>
                List(request, routeType, p => (int)p["author_id"] == authorId));
            api.MapGet("/{routeType}/interests.json", (HttpRequest request, string routeType) => Categories(request, routeType, Interests(request)));
            api.MapGet("/{routeType}/interests/publications.json", (HttpRequest request, string routeType) =>
                List(request, routeType, p => InCategories(p, Interests(request))));

            // Groups and subscription types.
            api.MapPost("/groups.json", (HttpRequest request) =>
                Json(new JsonArray(groups.Select(g => Group(request, g)).Where(g => g != null).ToArray())));
            api.MapPost("/groups/{groupId:int}.json", (HttpRequest request, int groupId) =>
            {
                var group = groups.FirstOrDefault(g => (int)g["id"] == groupId);
                var answer = group == null ? null : Group(request, group);
                return answer == null ? Results.NotFound() : Json(answer);
            });
            api.MapPost("/{routeType}/subscription_types.json", (HttpRequest request, string routeType) =>
                Visible(request, routeType, out _) ?? Json(new JsonArray(subscriptionTypes.Select(s => s.DeepClone()).ToArray())));

            // The covers the publications name: a small picture drawn from the title.
            api.MapGet("/thumbs/{publicationId:int}.svg", (int publicationId) =>
            {
                var publication = publications.FirstOrDefault(p => (int)p["id"] == publicationId);
                if (publication == null)
                    return Results.NotFound();
                var title = System.Security.SecurityElement.Escape((string)publication["title"]);
                return Results.Text($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"160\"><rect width=\"120\" height=\"160\" fill=\"#{publicationId * 2654435761 % 0xFFFFFF:x6}\"/>" +
                    $"<text x=\"8\" y=\"80\" font-size=\"10\">{title}</text></svg>", "image/svg+xml");
            });
        }

        /// <summary>
        /// The user of the form value "user" (JSON with login and password), with a new token; 401
        /// with the error the app shows when no user has that login and password.
        /// </summary>
        private static IResult SignIn(HttpRequest request, DataFolder data)
        {
            string login = null, password = null;
            if (request.HasFormContentType && request.Form.TryGetValue("user", out var value))
            {
                try
                {
                    var user = JsonNode.Parse((string)value);
                    login = (string)user?["login"];
                    password = (string)user?["password"];
                }
                catch (JsonException)
                {
                }
            }

            var account = Accounts.Users(data).FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase) && u.Password == password);
            if (account == null)
                return Json(new JsonObject { ["error"] = "Invalid login or password." }, StatusCodes.Status401Unauthorized);

            return Json(new JsonObject
            {
                ["id"] = account.Id,
                ["login"] = account.Login,
                ["name"] = account.Name,
                ["email"] = account.Email,
                ["authentication_token"] = Accounts.NewToken(account),
                ["subscriber"] = account.Levels.Count > 0,
                ["multisession"] = false,
                ["levels"] = new JsonArray(account.Levels.Select(l => (JsonNode)l).ToArray())
            });
        }

        /// <summary>
        /// The publications a route shows to the user of the request, or the answer when it shows
        /// none: public, the open catalogue (no access level needed to find them); users, what the
        /// signed-in user may read (open to all, or one of the user's levels), 401 without a user;
        /// store, what is sold.
        /// </summary>
        private static IResult Visible(HttpRequest request, string routeType, out List<JsonObject> list)
        {
            list = null;
            switch (routeType.ToLowerInvariant())
            {
                case "public":
                    list = publications.Where(p => Levels(p).Count == 0).ToList();
                    return null;
                case "users":
                    var user = Accounts.UserFrom(request);
                    if (user == null)
                        return Json(new JsonObject { ["error"] = "You need to sign in before continuing." }, StatusCodes.Status401Unauthorized);
                    list = publications.Where(p => (bool)p["public_access"] || Levels(p).Intersect(user.Levels).Any()).ToList();
                    return null;
                case "store":
                    list = publications.Where(p => p["android_product_id"] != null || p["ios_product_id"] != null).ToList();
                    return null;
                default:
                    return Results.NotFound();
            }
        }

        private static List<string> Levels(JsonObject publication) =>
            publication["levels"]?.AsArray().Select(l => (string)l).ToList() ?? new List<string>();

        private static bool InCategories(JsonObject publication, IEnumerable<int> ids) =>
            publication["category_ids"]?.AsArray().Any(c => ids.Contains((int)c)) ?? false;

        /// <summary>
        /// A publication as the app gets it: without the levels, with its cover and content addresses
        /// on this server.
        /// </summary>
        private static JsonObject Output(HttpRequest request, JsonObject publication)
        {
            var root = $"{request.Scheme}://{request.Host}/library";
            var copy = publication.DeepClone().AsObject();
            copy.Remove("levels");
            copy["thumb_url"] = $"{root}/thumbs/{publication["id"]}.svg";
            copy["provider_url"] = $"{root}/getEdition/{publication["id"]}";
            return copy;
        }

        private static IResult One(HttpRequest request, string routeType, int publicationId)
        {
            var refused = Visible(request, routeType, out var list);
            if (refused != null)
                return refused;
            var publication = list.FirstOrDefault(p => (int)p["id"] == publicationId);
            return publication == null ? Results.NotFound() : Json(Output(request, publication));
        }

        /// <summary>
        /// A publication with the groups it heads, when the user of the request may see it.
        /// </summary>
        private static IResult GroupPublication(HttpRequest request, int publicationId)
        {
            var publication = Reachable(request).FirstOrDefault(p => (int)p["id"] == publicationId);
            if (publication == null)
                return Results.NotFound();
            var answer = Output(request, publication);
            answer["groups"] = new JsonArray(groups.Where(g => (int)g["publication_id"] == publicationId)
                .Select(g => (JsonNode)new JsonObject { ["id"] = (int)g["id"], ["name"] = (string)g["name"] }).ToArray());
            return Json(answer);
        }

        /// <summary>
        /// What the user of the request may see on any route: the open catalogue, and once signed in
        /// what the user may read.
        /// </summary>
        private static List<JsonObject> Reachable(HttpRequest request)
        {
            Visible(request, "public", out var open);
            if (Visible(request, "users", out var own) == null)
                open = open.Union(own).ToList();
            return open;
        }

        /// <summary>
        /// A group with its publication, or null when the user of the request may not see that.
        /// </summary>
        private static JsonObject Group(HttpRequest request, JsonObject group)
        {
            var publication = Reachable(request).FirstOrDefault(p => (int)p["id"] == (int)group["publication_id"]);
            if (publication == null)
                return null;
            // The publication goes before its id: the app's group wrapper sets the id into it.
            var answer = group.DeepClone().AsObject();
            answer.Remove("publication_id");
            answer["publication"] = Output(request, publication);
            answer["publication_id"] = (int)group["publication_id"];
            return answer;
        }

        private static IResult List(HttpRequest request, string routeType, Func<JsonObject, bool> filter)
        {
            var refused = Visible(request, routeType, out var list);
            return refused ?? Json(new JsonArray(list.Where(filter).Select(p => (JsonNode)Output(request, p)).ToArray()));
        }

        /// <summary>
        /// One page (from 1) of the publications that pass the filter, per_page a page (default
        /// PageSize), with the counts; a page past the end is empty.
        /// </summary>
        private static IResult Page(HttpRequest request, string routeType, Func<JsonObject, bool> filter, int page, JsonObject extra = null)
        {
            var refused = Visible(request, routeType, out var list);
            if (refused != null)
                return refused;
            var perPage = int.TryParse(request.Query["per_page"], out var asked) && asked > 0 ? asked : PageSize;
            var found = list.Where(filter).ToList();
            var answer = new JsonObject
            {
                ["publications"] = new JsonArray(found.Skip((Math.Max(page, 1) - 1) * perPage).Take(perPage).Select(p => (JsonNode)Output(request, p)).ToArray()),
                ["page"] = page,
                ["per_page"] = perPage,
                ["total_count"] = found.Count,
                ["total_pages"] = (found.Count + perPage - 1) / perPage
            };
            foreach (var field in extra ?? new JsonObject())
                answer[field.Key] = field.Value.DeepClone();
            return Json(answer);
        }

        /// <summary>
        /// The publications of the route whose title, author, ISBN or category names hold every word
        /// of the query "q", a page at a time ("page", from 1); the facetable search also counts the
        /// matches by category.
        /// </summary>
        private static IResult Search(HttpRequest request, string routeType, bool facets)
        {
            var words = ((string)request.Query["q"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool Matches(JsonObject p)
            {
                var text = string.Join(" ", new[] { (string)p["title"], (string)p["author"], (string)p["isbn"] }
                    .Concat(categories.Where(c => InCategories(p, new[] { (int)c["id"] })).Select(c => (string)c["name"])));
                return words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
            }
            var page = int.TryParse(request.Query["page"], out var asked) ? asked : 1;
            var extra = new JsonObject { ["q"] = string.Join(" ", words) };
            if (facets && Visible(request, routeType, out var list) == null)
                extra["facets"] = new JsonArray(categories.Select(c => (JsonNode)new JsonObject
                {
                    ["id"] = (int)c["id"],
                    ["name"] = (string)c["name"],
                    ["count"] = list.Where(Matches).Count(p => InCategories(p, new[] { (int)c["id"] }))
                }).ToArray());
            return Page(request, routeType, Matches, page, extra);
        }

        /// <summary>
        /// The categories (all, or those given) with the number of the route's publications in each.
        /// </summary>
        private static IResult Categories(HttpRequest request, string routeType, List<int> only)
        {
            var refused = Visible(request, routeType, out var list);
            return refused ?? Json(new JsonArray(categories.Where(c => only == null || only.Contains((int)c["id"])).Select(c => (JsonNode)new JsonObject
            {
                ["id"] = (int)c["id"],
                ["name"] = (string)c["name"],
                ["publications_count"] = list.Count(p => InCategories(p, new[] { (int)c["id"] }))
            }).ToArray()));
        }

        private static IResult Authors(HttpRequest request, string routeType)
        {
            var refused = Visible(request, routeType, out var list);
            return refused ?? Json(new JsonArray(list.GroupBy(p => (int)p["author_id"]).OrderBy(a => a.Key).Select(a => (JsonNode)new JsonObject
            {
                ["id"] = a.Key,
                ["name"] = (string)a.First()["author"],
                ["publications_count"] = a.Count()
            }).ToArray()));
        }

        /// <summary>
        /// The categories of interest: those the query "interests" names (comma-separated ids), else
        /// those the signed-in user keeps (data/libraryapi/interests.json), else none.
        /// </summary>
        private static List<int> Interests(HttpRequest request)
        {
            string asked = request.Query["interests"];
            if (!string.IsNullOrEmpty(asked))
                return asked.Split(',').Select(s => int.TryParse(s, out var id) ? id : 0).Where(id => id > 0).ToList();
            var user = Accounts.UserFrom(request);
            return user != null && interests[user.Login] is JsonArray kept ? kept.Select(i => (int)i).ToList() : new List<int>();
        }

        private static IResult Json(JsonNode content, int status = StatusCodes.Status200OK) =>
            Results.Text(content.ToJsonString(), "application/json", null, status);
    }
}
