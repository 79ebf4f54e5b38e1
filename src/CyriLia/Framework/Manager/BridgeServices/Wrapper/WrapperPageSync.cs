/*
 * Pairs a page with a favorited flag for JSON; the flag stays false until Process is called.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperPageSync
    {
        [JsonProperty("favorited")]
        public bool Favorited { get; set; }

        [JsonProperty("page")]
        public PageModel Page { get; set; }

        public WrapperPageSync(PageModel model)
        {
            this.Page = model;
        }

        /// <summary>
        /// Always sets Favorited to true and returns an already-completed task.
        /// </summary>
        public Task Process()
        {
            this.Favorited = true;
            return Task.FromResult(0);
        }
    }
}
