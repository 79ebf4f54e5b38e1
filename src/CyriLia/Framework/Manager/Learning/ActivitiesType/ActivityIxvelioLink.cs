/*
 * Builds a link activity from JSON through Create, which deserializes the JSON and keeps the
 * object only if IsValid passes. Exceptions are sent as an error system message and Create then
 * returns null.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Learning.ActivitiesType
{
    public class ActivityIxvelioLink
    {
        public static async Task<ActivityIxvelioLink> Create(string json)
        {
            ActivityIxvelioLink result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ActivityIxvelioLink>(json);
                if (!await result.IsValid())
                    result = null;
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
            return result;
        }


        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        public async Task<bool> IsValid()
        {
            // A link is valid only when Url, read from the JSON url key, is neither null nor
            // empty.
            if (string.IsNullOrEmpty(Url))
                return false;
            return true;
        }
    }
}
