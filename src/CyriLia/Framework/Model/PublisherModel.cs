/*
 * Plain sqlite-net row describing a publisher, registered for IPublisherModel through InstanceIoC.
 */
using System;
using CyriLia.Framework.Repository;
using SQLite;
using Newtonsoft.Json;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IPublisherModel))]
    public class PublisherModel : CyriLia.Framework.Repository.Model, IPublisherModel
    {
        /// <summary>
        /// The JSON field "id" deserializes straight into the primary key, which has no
        /// AutoIncrement, so the server's id is the local key. Other properties use Json.NET's
        /// default name matching.
        /// </summary>
        [PrimaryKey]
        [JsonProperty(PropertyName = "id")]

        public int Id { get; set; }

        public int LabelId { get; set; }
        public int ProviderId { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Cnpj { get; set; }
        public string Website { get; set; }
        public string Slug { get; set; }
        public int SystemId { get; set; }

    }
}
