/*
 * A request parameter as read from JSON, whose Value goes through ParameterConverter.
 */
using System;
using Newtonsoft.Json;
using CyriLia.Framework.Net;

namespace Library.Api.Wrapper
{
    public class ServiceApiParameter : IDownloadParameter
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value"), JsonConverter(typeof(ParameterConverter))]
        public object Value { get; set; }

        [JsonProperty("type")]
        public ParameterType Type { get; set; }
    }

    public class ParameterConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// Json.NET parses date-like strings into DateTime by default, and this turns such values
        /// back into text in the pattern shown. It formats the DateTime as parsed, without any time
        /// zone conversion. Other values pass through unchanged.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            object value = serializer.Deserialize(reader);

            if (value is DateTime dateTime) {
                value = dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
            }

            return value;
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }
}
