/*
 * Plain settings bag for a learning player, serialized under snake_case keys: four margins, a
 * width, a content-manager flag and a total and current index. There is no behavior.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.Wrapper;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLearningPlayer
    {
        /// <summary>
        /// No unit or range is enforced on the margins or width here.
        /// </summary>
        [JsonProperty("margin_top")]
        public int MarginTop{ get;set; }

        [JsonProperty("margin_left")]
        public int MarginLeft { get; set; }

        [JsonProperty("margin_right")]
        public int MarginRight { get; set; }

        [JsonProperty("margin_bottom")]
        public int MarginBottom { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("content_manager")]
        public bool ContentManager { get; set; }

        [JsonProperty("total_index")]
        public int TotalIndex { get; set; }

        [JsonProperty("current_index")]
        public int CurrentIndex { get; set; }
    }
}
