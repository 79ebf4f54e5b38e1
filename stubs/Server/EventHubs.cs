// Stand-in back end: the modules' config (data/services/modules.json, sent as the Onsignal_Module_Config
// config) and, for the analytics module (NorvaNex), the Azure Event Hubs REST endpoint the app posts its
// events to: POST /{hubPath}/messages with a shared access signature, checked against the namespace, key
// name and key this server put in the module config. Accepted events are kept in memory, in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    public static class EventHubs
    {
        /// <summary>
        /// Every event accepted, in order: the hub it was posted to and its JSON body.
        /// </summary>
        public static List<KeyValuePair<string, JsonNode>> Events { get; } = new List<KeyValuePair<string, JsonNode>>();

        public static void MapEventHubs(this WebApplication app, DataFolder data)
        {
            app.MapPost("/{hubPath}/messages", async (HttpContext context, string hubPath) =>
            {
                var hub = Module(data, "NorvaNex")?["config"];
                if (hub == null || (string)hub["hubPath"] != hubPath)
                    return Results.NotFound();
                if (!Authorized(context.Request.Headers.Authorization, hub))
                    return Results.Unauthorized();

                JsonNode body;
                try
                {
                    body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
                }
                catch (Exception)
                {
                    return Results.BadRequest();
                }
                if (body == null)
                    return Results.BadRequest();
                lock (Events)
                    Events.Add(new KeyValuePair<string, JsonNode>(hubPath, body));
                return Results.StatusCode(StatusCodes.Status201Created);
            });

            // What the hub holds, for whoever looks from outside (the events of that hub, oldest first).
            app.MapGet("/{hubPath}/messages", (string hubPath) =>
            {
                lock (Events)
                    return Results.Text(new JsonArray(Events.Where(e => e.Key == hubPath).Select(e => e.Value.DeepClone()).ToArray()).ToJsonString(), "application/json");
            });
        }

        /// <summary>
        /// The entry of a module in the module config this server sends, or null.
        /// </summary>
        public static JsonNode Module(DataFolder data, string name)
        {
            var list = JsonNode.Parse(File.ReadAllText(data.File(Path.Combine("services", "modules.json"))));
            var value = (string)list["configs"]?.AsArray().FirstOrDefault(c => (string)c["name"] == "Onsignal_Module_Config")?["value"];
            return value == null ? null : JsonNode.Parse(value).AsArray().FirstOrDefault(m => (string)m["name"] == name);
        }

        /// <summary>
        /// "SharedAccessSignature sr=…&amp;sig=…&amp;se=…&amp;skn=…": the key name is the module's, the
        /// resource is the module's namespace, the expiry (seconds since 1970 UTC) has not passed, and
        /// sig is the base64 HMAC-SHA256, with the module's key, of the resource as sent, a line feed
        /// and the expiry.
        /// </summary>
        static bool Authorized(string header, JsonNode hub)
        {
            const string scheme = "SharedAccessSignature ";
            if (string.IsNullOrEmpty(header) || !header.StartsWith(scheme, StringComparison.Ordinal))
                return false;

            var fields = new Dictionary<string, string>();
            foreach (var pair in header.Substring(scheme.Length).Split('&'))
            {
                var at = pair.IndexOf('=');
                if (at > 0)
                    fields[pair.Substring(0, at)] = pair.Substring(at + 1);
            }
            if (!fields.TryGetValue("sr", out var resource) || !fields.TryGetValue("sig", out var signature)
                || !fields.TryGetValue("se", out var expiry) || !fields.TryGetValue("skn", out var keyName))
                return false;

            if (keyName != (string)hub["sasName"])
                return false;
            if (!long.TryParse(expiry, out var seconds) || seconds < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return false;
            if (!Uri.TryCreate(WebUtility.UrlDecode(resource), UriKind.Absolute, out var uri)
                || !uri.Host.Equals((string)hub["namespace"] + ".servicebus.windows.net", StringComparison.OrdinalIgnoreCase))
                return false;

            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes((string)hub["sasKey"]));
            var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(WebUtility.UrlDecode(signature)));
        }
    }
}
