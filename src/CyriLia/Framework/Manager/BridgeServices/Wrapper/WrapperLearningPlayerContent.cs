/*
 * Pairs a content index with a web activity and an activity for JSON.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Learning.Wrapper;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLearningPlayerContent
    {
        [JsonProperty("content_index")]
        public int ContentIndex { get; set; }

        [JsonProperty("web_activity")]
        public WrapperWebActivity WebActivity { get; set; }

        [JsonProperty("activity")]
        public WrapperActivity Activity { get; set; }

        /// <summary>
        /// Both children start non-null; incoming JSON can still replace them.
        /// </summary>
        public WrapperLearningPlayerContent() {
            Activity = new WrapperActivity();
            WebActivity = new WrapperWebActivity();
        }
    }
}
