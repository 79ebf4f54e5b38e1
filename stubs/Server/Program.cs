// Stand-in for the app's back end: a small web server on 127.0.0.1 that does the work of the services
// the app calls, from its own in-memory state and the data folder beside it. Every URL it hands out
// points back at itself, built from the request's own host, so any port works. Each area of the back
// end maps its routes in its own file, and lists its services and configs in data/services/<area>.json.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;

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

            app.MapConfiguration(data);
            app.MapSync(data);
            app.MapLibraryApi(data);
            app.MapSignIn(data);
            app.MapLearning(data);
            app.MapEditions(data);
            app.MapEventHubs(data);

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
