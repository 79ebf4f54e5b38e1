/*
 * Page element that shows a single image. It creates one image view, refuses sub-elements, and on
 * load passes the Url from an Image ElementInfo to that view.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Components.Page
{
    [InstanceIoC(SpecificType = typeof(IElementImage))]
    public class ElementImage : ElementBase, IElementImage
    {

        private ICoreImageView imageview;
        private bool disposed;

        public override void CreateViews()
        {
            base.CreateViews();
            // This makes AddSubElement and AddViewReference return false for this element.
            AcceptSubElement = false;

            imageview = CreateView<ICoreImageView>();
            imageview.Name = "ElementImage|Image";
        }

        internal override async Task InternalLoadContent()
        {

            var info = ElementInfo as Image;
            // With any other ElementInfo type, or none, the view stays empty.
            if (info == null) return;

            imageview.AdjustSize = false;
            imageview.Load(info.Url);
            await Task.FromResult(0);
        }

        /// <summary>
        /// Exposing the image view as View makes ElementBase's rect and attach logic act on it.
        /// </summary>
        public override ICoreView View => imageview;
    }
}
