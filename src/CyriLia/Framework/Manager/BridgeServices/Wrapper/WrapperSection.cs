/*
 * Summarizes a section's pages for JSON: the id, name and thumbnail come from the first page,
 * alongside the page count and the summed rich pack size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using MvvmCross;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperSection
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("section_name")]
        public string SectionName { get; set; }

        [JsonProperty("thumb")]
        public string Thumb { get; set; }

        [JsonProperty("total_size")]
        public long TotalSize { get; set; }

        [JsonProperty("total_pages")]
        public int TotalPages { get; set; }

        public async Task Populate(List<IPageModel> pages)
        {
            // An empty list returns at once and leaves every property at its default.
            var refModel = pages.FirstOrDefault();
            if (refModel == null)
            {
                return;
            }

            // The first page's cache file names are resolved before ThumbUriForHtml is read from
            // it.
            await Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>().Resolve(refModel, true);

            this.Id = refModel.Id;
            this.SectionName = refModel.Bookmark;
            this.Thumb = refModel.ThumbUriForHtml;
            this.TotalPages = pages.Count;

            // Adds onto the current TotalSize without resetting it first: on a fresh instance,
            // pages of 100 and 250 give 350, and a second call with the same pages would give 700.
            pages.ForEach(delegate (IPageModel obj)
            {
                this.TotalSize += obj.RichPackSize;
            });
        }
    }
}
