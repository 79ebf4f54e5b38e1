/*
 * URL and title of a web activity, plus its activity, for JSON; the constructor creates the
 * activity so it starts non-null.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Learning.Wrapper;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperWebActivity
    {
        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("activity")]
        public WrapperActivity Activity { get; set; }

        public WrapperWebActivity() {
            Activity = new WrapperActivity();
        }

    }
}
