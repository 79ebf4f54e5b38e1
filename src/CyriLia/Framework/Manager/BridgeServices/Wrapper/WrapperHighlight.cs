/*
 * Flattens a PDF or EPUB highlight into one JSON shape tagged "HighlightModel", with its edition
 * nested as publication. The two Populate overloads differ in what they fill: the PDF one sets
 * page and orientation, while the EPUB one leaves them at whatever they held before.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperHighlight
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "page")]
        public int PageSet { get; set; }

        [JsonProperty(PropertyName = "orientation")]
        public string Orientation { get; set; }

        [JsonProperty(PropertyName = "reference_content")]
        public string ReferenceContent { get; set; }

        [JsonProperty(PropertyName = "content")]
        public string UserContent { get; set; }

        [JsonProperty(PropertyName = "content_color")]
        public string Color { get; set; }

        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// Holds the highlight's edition only when it is an EditionModel instance; any other
        /// implementation leaves this null.
        /// </summary>
        [MergeIgnore]
        [JsonProperty(PropertyName = "publication")]
        public EditionModel Publication { get; set; }

        public async Task Populate(IHighlightPdfModel model)
        {
            // A null model returns without changes, so ModelName also stays unset.
            if (model == null)
            {
                return;
            }

            this.ModelName = "HighlightModel";
            this.Id = model.Id;
            this.PageSet = model.PageSet;
            this.ReferenceContent = model.ReferenceContent;
            this.UserContent = model.UserContent;
            this.Color = model.Color;

            // The orientation's string form is lowercased, e.g. "Landscape" becomes "landscape".
            this.Orientation = model.Orientation.ToString().ToLower();

            var edition = await model.Edition();
            this.Publication = edition as EditionModel;
        }

        /// <summary>
        /// PageSet and Orientation are not set here, so on a fresh instance they serialize as 0 and
        /// null.
        /// </summary>
        public async Task Populate(IHighlightEpubModel model)
        {
            if (model == null)
            {
                return;
            }

            this.ModelName = "HighlightModel";
            this.Id = model.Id;
            this.ReferenceContent = model.ReferenceContent;
            this.UserContent = model.UserContent;
            this.Color = model.Color;

            var edition = await model.Edition();
            this.Publication = edition as EditionModel;
        }
    }
}
