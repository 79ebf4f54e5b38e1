// Stand-in for the app's back end: a small web server on 127.0.0.1 that does the work of the services
// the app calls, from its own in-memory state and the data folder beside it. Every URL it hands out
// points back at itself, built from the request's own host, so any port works.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var data = new DataFolder(Path.Combine(AppContext.BaseDirectory, "data"));

            // GetList: the service list and the configuration. HEAD answers only its Last-Modified.
            app.MapMethods("/services", new[] { "GET", "HEAD" }, (HttpContext context) =>
            {
                var file = data.File("services.json");
                context.Response.Headers.LastModified = File.GetLastWriteTimeUtc(file).ToString("R");
                if (HttpMethods.IsHead(context.Request.Method))
                    return Results.Ok();

                var list = JsonNode.Parse(File.ReadAllText(file));
                var root = $"{context.Request.Scheme}://{context.Request.Host}";
                foreach (var service in list["services"].AsArray())
                    service["url"] = root + (string)service["url"];
                return Results.Text(list.ToJsonString(), "application/json");
            });

            // The web templates (shelf, reader menu, EPUB menu): HEAD answers their Last-Modified.
            app.MapMethods("/templates/{name}", new[] { "GET", "HEAD" }, (HttpContext context, string name) =>
            {
                var file = data.File(System.IO.Path.Combine("templates", System.IO.Path.GetFileName(name)));
                if (!File.Exists(file))
                    return Results.NotFound();
                context.Response.Headers.LastModified = File.GetLastWriteTimeUtc(file).ToString("R");
                return HttpMethods.IsHead(context.Request.Method) ? Results.Ok() : Results.File(file, "application/zip");
            });

            return app;
        }
    }

    /// <summary>
    /// The server's data folder.
    /// </summary>
    public class DataFolder
    {
        public DataFolder(string path) { Path = path; }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);
    }
}
