/*
 * Snapshot of one section's download progress, copied once from an IEditionSectionProgress when
 * constructed and serialized under snake_case keys. Later changes to the source do not reach this
 * object.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperEditionSectionProgress
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("total_pages")]
        public int TotalPages { get; set; }

        [JsonProperty("downloaded_pages")]
        public int DownloadedPages { get; set; }

        [JsonProperty("downloaded_progress")]
        public int DownloadProgress { get; set; }

        [JsonProperty("downloaded_progress_string")]
        public string DownloadProgressString { get; set; }

        /// <summary>
        /// The model must be non-null, because every field is read from it here.
        /// </summary>
        public WrapperEditionSectionProgress(IEditionSectionProgress model) {
            this.Name = model.Name;
            this.TotalPages = model.TotalPages;
            this.DownloadedPages = model.DownloadedPages;
            this.DownloadProgress = model.DownloadProgress;
            this.DownloadProgressString = model.DownloadProgressString;
        }
    }
}
