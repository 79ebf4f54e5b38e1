/*
 * Shows a reader's pages as a recycled list, with PagesRecycle hosting PageListItem rows. Each row
 * is labelled with its page label and a thumbnail that is found locally or downloaded. Bind can
 * run again on a reused row before the thumbnail await finishes, so a session stamp lets only the
 * latest Bind set the image. The click handler hides the menu and navigates to the bound page.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using Newtonsoft.Json.Linq;
using IXVELIOMenuStandard.Droid.Base;
using IXVELIOMenuStandard.Service;
using CyriLia.Framework.Model;
using CyriLia.Framework.Services;
using System;

namespace IXVELIOMenuStandard.Droid
{
    public class PagesRecycle : BaseRecycle<IPageModel, PageListItem>
    {
        public PagesRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
            Initialize();
        }

        public PagesRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
            Initialize();
        }

        public PagesRecycle(Context ctx) : base(ctx)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }

    public partial class PageListItem : BaseRecycleItem<IPageModel>
    {
        private TextView Title { get; set; }
        private ImageView Image { get; set; }
        private IPageModel Model { get; set; }
        /// <summary>
        /// Stamp of the latest Bind, compared after the thumbnail await to drop results that belong
        /// to an earlier model.
        /// </summary>
        private int thumbSession;

        public PageListItem() : base(global::Android.App.Application.Context) { Initialize(); }
        public PageListItem(Context ctx) : base(ctx) { Initialize(); }

        /// <summary>
        /// Disposes and clears the title and image views after the base disposal; the
        /// null-conditional calls make a second Dispose harmless.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Title?.Dispose();
            Title = null;

            Image?.Dispose();
            Image = null;
        }

        private async void OnClick(object sender, EventArgs eventArgs)
        {
            // Hides the menu before awaiting navigation to the page that the last Bind stored in
            // Model.
            SystemUtilities.ChangeMenuVisibleStatus(false);
            await SharedUtilities.SharedUtilities.GoToPage(Model);
        }

        public override async void Bind(IPageModel model)
        {
            base.Bind(model);
            Model = model;

            // A PageLabel of "12" shows as "Página 12".
            Title.Text = "Página " + model.PageLabel;
            // Clears the previous model's thumbnail so a reused row shows no stale image while
            // loading.
            Image.SetImageBitmap(null);

            thumbSession = DateTime.Now.GetHashCode();
            var session = this.thumbSession;

            var thumbPath = await SharedUtilities.SharedUtilities.GetLocalOrDownloadThumb(model);

            // A later Bind has replaced the stamp, so this thumbnail belongs to an older model and
            // is discarded.
            if (thumbSession != session)
                return;

            var image = BitmapFactory.DecodeFile(thumbPath);
            Image.SetImageBitmap(image);
        }
    }
}
