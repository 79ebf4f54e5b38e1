// Stand-in back end: the service list and configuration (GetList) and the web templates.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class Configuration
    {
        public static void MapConfiguration(this WebApplication app, DataFolder data)
        {
            // GetList: every area's services and configs, their URLs on this server. HEAD answers only
            // the Last-Modified of the newest list file.
            app.MapMethods("/services", new[] { "GET", "HEAD" }, (HttpContext context) =>
            {
                var files = Directory.GetFiles(data.File("services"), "*.json").OrderBy(f => f).ToList();
                context.Response.Headers.LastModified = files.Max(File.GetLastWriteTimeUtc).ToString("R");
                if (HttpMethods.IsHead(context.Request.Method))
                    return Results.Ok();

                var root = $"{context.Request.Scheme}://{context.Request.Host}";
                var services = new JsonArray();
                var configs = new JsonArray();
                foreach (var file in files)
                {
                    var list = JsonNode.Parse(File.ReadAllText(file));
                    foreach (var service in list["services"]?.AsArray() ?? new JsonArray())
                    {
                        var copy = service.DeepClone();
                        copy["url"] = root + (string)copy["url"];
                        services.Add(copy);
                    }
                    foreach (var config in list["configs"]?.AsArray() ?? new JsonArray())
                        configs.Add(config.DeepClone());
                }
                return Results.Text(new JsonObject { ["services"] = services, ["configs"] = configs }.ToJsonString(), "application/json");
            });

            // The web templates (shelf, reader menu, EPUB menu): HEAD answers their Last-Modified.
            app.MapMethods("/templates/{name}", new[] { "GET", "HEAD" }, (HttpContext context, string name) =>
            {
                var file = data.File(Path.Combine("templates", Path.GetFileName(name)));
                if (!File.Exists(file))
                    return Results.NotFound();
                context.Response.Headers.LastModified = File.GetLastWriteTimeUtc(file).ToString("R");
                return HttpMethods.IsHead(context.Request.Method) ? Results.Ok() : Results.File(file, "application/zip");
            });
        }
    }
}
