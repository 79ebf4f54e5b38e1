/*
 * Builds a web content activity from JSON through Create, which reads the url key into ZipContent
 * and the path key into InternalPath. Exceptions are sent as an error system message instead of
 * being thrown.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Learning.ActivitiesType
{
    public class ActivityIxvelioWebContent
    {
        public static async Task<ActivityIxvelioWebContent> Create(string json)
        {
            ActivityIxvelioWebContent result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ActivityIxvelioWebContent>(json);
                if (!await result.IsValid())
                    result = null;
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
            return result;
        }

        [JsonProperty("url")]
        public string ZipContent { get; set; }

        [JsonProperty("path")]
        public string InternalPath { get; set; }

        async Task<bool> IsValid()
        {
            
            return true;
        }

        /// <summary>
        /// Json.NET runs this constructor before applying JSON values, so InternalPath stays
        /// index.html only when the path key is absent; an explicit null in the JSON replaces it.
        /// </summary>
        public ActivityIxvelioWebContent()
        {
            InternalPath = "index.html";
        }
    }
}
