/*
 * Maps a page model to JSON with camelCase names, with each property forwarding to a private
 * model. Populate swaps in a given model, runs the cache file-name builder over it, and then sets
 * ModelName. Because the model is private and unserialized, Populate is the only way to attach an
 * existing model. Otherwise, deserialization fills the fresh PageModel created by the constructor.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using MvvmCross;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperPage
    {
        /// <summary>
        /// Private, so Newtonsoft does not serialize it; only the attributed properties below
        /// appear in the JSON.
        /// </summary>
        private IPageModel Model { get; set; }

        public WrapperPage()
        {
            this.Model = new PageModel();
        }

        [JsonProperty(PropertyName = "id")]
        public int Id
        {
            get => this.Model.Id;
            set => Model.Id = value;
        }
        
        [JsonProperty(PropertyName = "sectionId")]
        public int SectionId
        {
            get => this.Model.SectionId;
            set => this.Model.SectionId = value;
        }
        
        [JsonProperty(PropertyName = "sectionName")]
        public string SectionName
        {
            get => this.Model.SectionName;
            set => this.Model.SectionName = value;
        }

        [JsonProperty(PropertyName = "sectionDescription")]
        public string SectionDescription
        {
            get => this.Model.SectionDescription;
            set => this.Model.SectionDescription = value;
        }

        [JsonProperty(PropertyName = "pageSetId")]
        public int PageSetId
        {
            get => this.Model.PageSetId;
            set => this.Model.PageSetId = value;
        }

        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get => this.Model.Title;
            set => this.Model.Title = value;
        }

        [JsonProperty(PropertyName = "orderIndex")]
        public string OrderIndex
        {
            get => this.Model.OrderIndex;
            set => this.Model.OrderIndex = value;
        }

        [JsonProperty(PropertyName = "pageLabel")]
        public string PageLabel
        {
            get => this.Model.PageLabel;
            set => this.Model.PageLabel = value;
        }

        /// <summary>
        /// The JSON "thumb" maps to the model's HTML thumbnail URI, which is kept separate from
        /// ThumbLocal below.
        /// </summary>
        [JsonProperty(PropertyName = "thumb")]
        public string Thumb
        {
            get => this.Model.ThumbUriForHtml;
            set => this.Model.ThumbUriForHtml = value;
        }

        [JsonProperty(PropertyName = "thumbLocal")]
        public string ThumbLocal
        {
            get => this.Model.ThumbLocal;
            set => this.Model.ThumbLocal = value;
        }

        [JsonProperty(PropertyName = "bookmark")]
        public string Bookmark
        {
            get => this.Model.Bookmark;
            set => this.Model.Bookmark = value;
        }

        /// <summary>
        /// Stored only on the wrapper, not the model. It stays null until Populate completes,
        /// unless incoming JSON sets it.
        /// </summary>
        [JsonProperty(PropertyName = "modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// A null model returns at once and leaves the current model and ModelName unchanged.
        /// </summary>
        public async Task Populate(IPageModel model)
        {
            if (model == null)
                return;
            Model = model;

            // Resolved on each call, so ICacheFileNameBuilder must be registered in the container.
            var cacheResolverFilename = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>();
            
            // Runs after the model swap, so the getters read the same instance the builder was
            // given. If this throws, Model is already replaced but ModelName stays unset.
            await cacheResolverFilename.Resolve(model, true, false);
            
            ModelName = "PageModel";
        }
    }
}
