/*
 * Holds a service call as described in JSON and turns it into a ServiceApiAttribute. Result copies
 * the plain fields and falls back to the main base address from the URL service when Origin is
 * empty. It makes sure Origin has no trailing slash and PathName a leading one, then fills
 * `{name}` placeholders in both from the parameter values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Library.Api.Service;
using Newtonsoft.Json;
using CyriLia.Framework.Net;

namespace Library.Api.Wrapper {
    public class ServiceApiWrapper {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("origin")]
        public string Origin { get; set; }

        [JsonProperty("pathname")]
        public string PathName { get; set; }

        [JsonProperty("method")]
        public DownloadMethod Method { get; set; }

        [JsonProperty("downloadType")]
        public DownloadType DownloadType { get; set; }

        [JsonProperty("timeout")]
        public int TimeOut { get; set; }

        [JsonProperty("ignoreCache")]
        public bool IgnoreCache { get; set; }

        [JsonProperty("updateCacheIfPossible")]
        public bool UpdateCacheIfPossible { get; set; }

        [JsonProperty("parameters")]
        public List<ServiceApiParameter> Parameters { get; set; }

        /// <summary>
        /// Defaults applied when the JSON omits a field: GET, InMemory, cache update on, 15 timeout.
        /// </summary>
        public ServiceApiWrapper() {
            Parameters = new List<ServiceApiParameter>();
            Method = DownloadMethod.GET;
            DownloadType = DownloadType.InMemory;
            UpdateCacheIfPossible = true;
            IgnoreCache = false;
            TimeOut = 15;
        }

        public async Task<ServiceApiAttribute> Result() {
            // The list is copied, but it holds the same parameter objects, and placeholders filled
            // below stay in it as parameters.
            ServiceApiAttribute result = new ServiceApiAttribute {
                Name = Name,
                Method = Method,
                TimeOut = TimeOut,
                IgnoreCache = IgnoreCache,
                UpdateCacheIfPossible = UpdateCacheIfPossible,
                Parameters = new List<IDownloadParameter>(Parameters)
            };

            if (string.IsNullOrEmpty(Origin))
            {
                result.Origin = await (await LibraryApiService.UrlService.ServiceInfo(ServiceType.MAIN_BASENAME)).Url();
            }
            else
            {
                // Trimming the trailing slash here and adding a leading one to PathName below lets
                // Url join them as "o" + "/a". Both changes also rewrite this wrapper's own
                // properties.
                if (Origin.EndsWith("/"))
                {
                    Origin = Origin.Substring(0, Origin.Length - 1);
                }

                result.Origin = Origin;
            }

            // An empty PathName leaves result.PathName unset, so Url then returns the origin
            // alone.
            if (!string.IsNullOrEmpty(PathName))
            {
                if (!PathName.StartsWith("/"))
                {
                    PathName = $"/{PathName}";
                }

                result.PathName = PathName;
            }

            result.Origin = UpdateDynamicValues(result.Parameters, result.Origin);

            result.PathName = UpdateDynamicValues(result.Parameters, result.PathName);

            return result;
        }

        /// <summary>
        /// Replaces each "{Name}" tag with the parameter's value, in list order: "users/{id}" with
        /// id=42 becomes "users/42". A null value removes the tag, and tags without a matching
        /// parameter stay as they are.
        /// </summary>
        public string UpdateDynamicValues(List<IDownloadParameter> parameters, string content)
        {
            if (parameters == null || string.IsNullOrEmpty(content))
            {
                return content;
            }

            foreach (IDownloadParameter parameter in parameters)
            {
                string replaceTag = $"{{{parameter.Name}}}";
                content = content.Replace(replaceTag, parameter.Value?.ToString());
            }

            return content;
        }
    }
}
