/*
 * Shows a page as a thumbnail image until its full content is rendered into the container view,
 * then switches between the two. The constructor adds the thumbnail as a subview. LoadPreview
 * resolves cache file names and loads the local thumbnail, falling back to its URI. LoadContent
 * prepares the container and renders the model. When rendering completes the thumbnail is unloaded
 * and a flag is set, so that UnloadContent brings it back. Assigning a model with a different Id,
 * or null, clears both content and preview, and Dispose does this through the Model setter.
 */
using System;

using CyriLia.Framework.Components.Primitive;
using LanroRel;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Net;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework;
using CyriLia.Framework.IO;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC(SpecificType = typeof(IPageView))]
    public class PageView : PageRenderView, IPageView
    {     
        private readonly IDownloadProgressCentral downloadProgressCentral;
        private readonly IDeviceInfo deviceInfo;
        private readonly ICacheFileNameBuilder cacheFileName;

        private ICoreImageView pageThumb;
     
        private bool disposed;
        public bool Initialized { get; private set; }
        
        public bool RequestThumb { get; private set; }
        public bool RequestContent { get; private set; }
        private bool AutoUnloadThumb { get; set; }

        private ICoreSize thumbSize;
        public ICoreSize ThumbSize
        {
            get { return thumbSize; }
            set
            {
                thumbSize = value;
                // Needs pageThumb, which Dispose sets to null.
                pageThumb.Rect = CoreRect.Make(thumbSize);
            }
        }

        public Action PageInitialized { get; set; }

        private IPageModel model;
        public override IPageModel Model
        {
            get
            {
                return model;
            }
            set
            {
                // A model with the same Id only replaces the reference, so loaded content, preview
                // and Orientation stay as they are.
                if (value != null && model?.Id == value.Id)
                {
                    model = value;
                    return;
                }
                if (value != null)
                {
                    // Orientation is taken from the incoming model.
                    Orientation = ConvertToInterfaceOrientation(value.Orientation);
                }
                model = value;
                // Content is unloaded before the preview. If AutoUnloadThumb was set,
                // UnloadContent calls LoadPreview, which sets RequestThumb before its first await.
                // UnLoadPreview then clears it, so the reload either stops at its RequestThumb
                // check or is unloaded at once.
                UnloadContent();
                UnLoadPreview();
            }
        }
        
        public InterfaceOrientation Orientation { get; set; }

        public PageView(IRichPackService richPackService, ICoreView masterView,
            ICoreImageView pageThumb, IPageUtilities pageUtilities, IDownloadProgressCentral downloadProgressCentral,
            IContentAccessService accessService, IDeviceInfo deviceInfo, ICacheFileNameBuilder cacheFile) : 
            base(masterView, richPackService, deviceInfo, pageUtilities, accessService)
        {
            this.pageThumb = pageThumb;
            this.downloadProgressCentral = downloadProgressCentral;
            this.deviceInfo = deviceInfo;
            this.cacheFileName = cacheFile;

            // Unsubscribed in Dispose.
            PageRenderCompleted += UnloadThumbAfterPageLoaded;
                
            masterView.AddSubView(pageThumb);            
            pageThumb.Rect = pageThumb.FullRect();
            pageThumb.AdjustSize = true;
        }

        public override ICoreRect PageRect
        {
            get => base.PageRect;
            set
            {
                View.Rect = value;
                base.PageRect = value;
            }
        }

        public ICorePoint PageCenter
        {
            get
            {
                return View.Center;
            }
            set
            {
                View.Center = value; 
            }
        }

        private InterfaceOrientation ConvertToInterfaceOrientation(PublicationOrientation pubOrientation)
        {
            var orientation = InterfaceOrientation.Portrait;
            if (pubOrientation == PublicationOrientation.Landscape)
            {
                orientation = InterfaceOrientation.Landscape;
            }
            return orientation;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            // Goes through the Model setter so content and preview are unloaded while pageThumb
            // still exists.
            Model = null;

            PageRenderCompleted -= UnloadThumbAfterPageLoaded;

            pageThumb?.Dispose();
            pageThumb = null;
            base.Dispose(disposing);
        }

        private void UnloadThumbAfterPageLoaded()
        {
            // The rendered content replaces the thumbnail; the flag is read when content is
            // unloaded so the thumbnail is brought back in its place.
            UnLoadPreview();
            // Must follow UnLoadPreview, because that method resets this flag to false.
            AutoUnloadThumb = true;
        }

        public async void LoadContent()
        {
            if (Model == null) return;

            RequestContent = true;
            // If preparation fails, rendering is skipped, but RequestContent stays true.
            if (!(await View.PrepareView)) return;
            await StartRender(Model);
        }

        public async void LoadPreview()
        {
            if (Model == null || pageThumb == null) return;

            RequestThumb = true;
            if (!(await pageThumb.PrepareView)) return;

            // Model may have been cleared while awaiting preparation.
            if (Model == null) return;

            await cacheFileName.Resolve(Model, false, false);
            
            // UnLoadPreview may have cleared the request during Resolve, so a stale thumbnail is
            // not loaded.
            if (!RequestThumb) return;

            pageThumb?.Load(Model?.ThumbLocal ?? Model?.ThumbUri, null);
        }

        public async void UnloadContent()
        {
            if(AutoUnloadThumb)
            {
                LoadPreview();
            }

            RequestContent = false;

            // Runs after RequestContent is cleared, even when no content was loaded.
            await RemoveAllElements(true);
        }

        public void UnLoadPreview()
        {
            // Unload and the AutoUnloadThumb reset happen only while a preview is requested, so a
            // second call does nothing.
            if (!RequestThumb) return;

            RequestThumb = false;
            AutoUnloadThumb = false;

            pageThumb?.Unload();
        }

        public ICoreView View => MasterContainer;
    }
}
