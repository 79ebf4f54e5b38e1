/*
 * Parses a URI into a name taken from the host, an action taken from the path, and a flat list of
 * comma-separated values from "args" or "arguments" query parameters. Resolve must run before
 * Name, Action and Arguments hold anything, and ToString returns the last URI passed to Resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Assets
{
    [InstanceIoC(SpecificType = typeof(IAssetArguments))]
    public class AssetArguments : IAssetArguments
    {
        public string Name { get; set; }

        public string Action { get; set; }

        public List<object> Arguments { get; private set; }
        private string rawAction { get; set; }
        public AssetArguments()
        {
            Arguments = new List<object>();
        }

        public async Task<bool> Resolve(string uri)
        {
            bool status = false;
            rawAction = uri;

            await Task.Run(() =>
            {
                // A relative or malformed string makes the Uri constructor throw, so Resolve
                // throws instead of returning false.
                var url = new Uri(uri);

                Name = url.Host;
                // Every slash is removed, so the path "/open/page" becomes the Action "openpage".
                Action = url.AbsolutePath.Replace("/", "");

                var args = UriUtilitie.ExtractParameters(uri)
                                      .Where((parameter) => parameter.Name == "args" || parameter.Name == "arguments")
                                      .Select((parameter) => parameter.Value.ToString())
                                      .Where((value) => !string.IsNullOrEmpty(value));

                foreach (string raw in args)
                {
                    // Values are kept as strings, so "args=a,b&arguments=c" adds "a", "b" and "c".
                    // They build up over repeated calls because the list is only created in the
                    // constructor.
                    Arguments.AddRange(raw.Split(','));
                }

                status = true;


            });

            return status;
        }

        public override string ToString()
        {
            return rawAction;
        }
    }
}
