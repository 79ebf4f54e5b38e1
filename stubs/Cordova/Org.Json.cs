// Stand-in for Android's org.json (Org.Json in the Xamarin binding): JSON arrays and objects parsed for real
// (with Newtonsoft.Json underneath), JSONException on malformed input.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    internal static class JSON
    {
        /// <summary>Parses the whole text as one value of type T (a JArray or JObject), else throws JSONException.</summary>
        internal static T Parse<T>(string json, string typeName) where T : JToken
        {
            if (json == null) throw new JSONException("Value null cannot be converted to " + typeName);
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    token = JToken.ReadFrom(reader);
                    while (reader.Read())
                        if (reader.TokenType != JsonToken.Comment) throw new JSONException("Unexpected text after the value in " + json);
                }
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
            return token as T ?? throw new JSONException($"Value {json} of type {token.Type} cannot be converted to {typeName}");
        }

        /// <summary>A value as org.json's optString gives it: strings as they are, null as "null", arrays and objects as JSON text.</summary>
        internal static string ToText(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.String: return (string)value;
                case JTokenType.Null: case JTokenType.Undefined: return "null";
                case JTokenType.Boolean: return (bool)value ? "true" : "false";
                case JTokenType.Integer: return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    var text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
                    return text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? text + ".0" : text;
                default: return value.ToString(Formatting.None);
            }
        }
    }

    public class JSONArray : Java.Lang.Object
    {
        private readonly JArray values;

        public JSONArray(string json) { values = JSON.Parse<JArray>(json, "JSONArray"); }

        public int Length() => values.Count;

        /// <summary>The value at index as text, or fallback when there is none.</summary>
        public string OptString(int index, string fallback) =>
            index >= 0 && index < values.Count ? JSON.ToText(values[index]) : fallback;

        public override string ToString() => values.ToString(Formatting.None);
    }

    public class JSONObject : Java.Lang.Object
    {
        private readonly JObject values;

        public JSONObject(string json) { values = JSON.Parse<JObject>(json, "JSONObject"); }

        public int Length() => values.Count;

        /// <summary>The value named name as text, or fallback when there is none.</summary>
        public string OptString(string name, string fallback) =>
            values.TryGetValue(name, out var value) ? JSON.ToText(value) : fallback;

        public override string ToString() => values.ToString(Formatting.None);
    }
}
