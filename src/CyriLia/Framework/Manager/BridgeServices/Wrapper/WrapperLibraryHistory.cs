/*
 * Maps a reading-history record from JSON onto an EditionHistoryReading, forwarding id, update
 * time, page progress, page index and publication key to it. The nested publication object is held
 * as raw dynamic JSON until Resolve runs. Resolve hands that JSON to a WrapperEdition and attaches
 * the resulting edition to the reading record. Resolve must therefore be called after
 * deserialization for InternalEdition to be set.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using MvvmCross;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibraryHistory
    {
        public EditionHistoryReading EditionHistoryReading { get; set; }

        public WrapperLibraryHistory()
        {
            EditionHistoryReading = new EditionHistoryReading
            {
                IgnoreAutoChildrenLoad = true
            };
        }

        [JsonProperty("id")]
        public int Id
        {
            get => EditionHistoryReading.ServerId;
            set => EditionHistoryReading.ServerId = value;
        }

        [JsonProperty("updated_at")]
        public DateTime LastUpdate
        {
            get => EditionHistoryReading.LastUpdate;
            set => EditionHistoryReading.LastUpdate = value;
        }

        [JsonProperty("page_content_progress")]
        public float PageProgress
        {
            get => EditionHistoryReading.PageContentProgress;
            set => EditionHistoryReading.PageContentProgress = value;
        }

        [JsonProperty("page_index")]
        public int PageCurrentIndex
        {
            get => EditionHistoryReading.PageIndex;
            set => EditionHistoryReading.PageIndex = value;
        }

        [JsonProperty("publication_id")]
        public int EditionFk
        {
            get => EditionHistoryReading.EditionFk;
            set => EditionHistoryReading.EditionFk = value;
        }

        /// <summary>
        /// Kept untyped so the publication can be parsed later by WrapperEdition rather than during
        /// this object's own deserialization.
        /// </summary>
        [JsonProperty("publication")]
        public dynamic EditionJson { get; set; }

        public async Task<IEditionHistoryReading> Resolve()
        {
            var edition = new WrapperEdition();

            // Turns the nested publication back into a JSON string for WrapperEdition.Populate; if
            // the field was absent, the string is "null".
            dynamic bookJson = JsonConvert.SerializeObject(this.EditionJson);

            await edition.Populate(bookJson);


            // The record returned is the same instance the setters above wrote to, now also linked
            // to the populated edition.
            this.EditionHistoryReading.InternalEdition = edition.Edition;
            return this.EditionHistoryReading;
        }
    }
}
