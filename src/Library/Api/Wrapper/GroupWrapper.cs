/*
 * JSON shape of a group, with NAme mapped to "name". PublicationId reads and writes id on the
 * dynamic Publication, which must therefore be assigned first.
 */
using Library.Api.Service;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace Library.Api.Wrapper
{
    public class GroupWrapper
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string NAme { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("publication_id")]
        public int PublicationId { get => Publication.id; set => Publication.id = value; }

        [JsonProperty("publication")]
        public dynamic Publication { get; set; }
    }
}
