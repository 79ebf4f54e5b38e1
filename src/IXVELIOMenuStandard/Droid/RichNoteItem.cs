/*
 * Lists rich annotations as recycled rows, each showing its page thumbnail and a preview of the
 * annotation. Bind loads the page, then its thumbnail, then the preview. After every await it
 * rechecks an incrementing session counter, so a reused row keeps only the latest model's images.
 * When Content is set, the preview comes from an image utility sized by the page frame. Otherwise
 * it comes from the annotation's SVG content or, failing that, from a base64 image stream decoded
 * into a bitmap. The click handler navigates to the annotation's page and turns on rich-annotation
 * visibility.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Base;
using IXVELIOMenuStandard.Service;
using CyriLia.Framework.Manager;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Model;
using CyriLia.Framework.Services;
using CyriLia.Framework.Utilities;
using NorvaNex;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using SkiaSharp.Views.Android;
using System;
using System.IO;
using System.Threading.Tasks;
using static Android.Views.View;

namespace IXVELIOMenuStandard.Droid
{
    public class RichNotesRecycle : BaseRecycle<IRichAnnotationModel, RichNoteItem>
    {
        public RichNotesRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public RichNotesRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {

        }

        public RichNotesRecycle(Context ctx) : base(ctx)
        {

        }
    }

    public partial class RichNoteItem : BaseRecycleItem<IRichAnnotationModel>
    {
        private ImageView PageImage { get; set; }

        private ImageView ContentImage { get; set; }

        private IRichAnnotationModel Model { get; set; }

        private ILayerComponent RichAnnotationView { get; set; }

        /// <summary>
        /// Incremented on each Bind; an in-flight Bind whose captured value no longer matches stops
        /// without touching the views.
        /// </summary>
        private int thumbSession;

        public RichNoteItem() : base(global::Android.App.Application.Context) { Initialize(); }
        public RichNoteItem(Context ctx) : base(ctx) { Initialize(); }

        protected override void Dispose(bool disposing)
        {
            // Only RichAnnotationView is disposed and nulled here, so a repeated Dispose skips it.
            base.Dispose(disposing);

            RichAnnotationView?.Dispose();
            RichAnnotationView = null;
        }

        private async void OnClick(object sender, EventArgs eventArgs)
        {
            // A click before any Bind has no model to open.
            if (Model == null)
                return;

            // The page is awaited before the menu is hidden, so the menu stays up while the page
            // model loads.
            var page = await Model.Page();
            SystemUtilities.ChangeMenuVisibleStatus(false);
            await SharedUtilities.SharedUtilities.GoToPage(page);

            // Only after navigation completes is the annotation service resolved and its
            // RichAnnotationVisible flag set.
            var annotationService = MenuService.InstanceService.Resolve<IAnnotationService>();
            annotationService.RichAnnotationVisible = true;
        }

        /// <summary>
        /// As in PageListItem, a session stamp guards the awaits here, so a reused row ignores
        /// images from an earlier model.
        /// </summary>
        public override async void Bind(IRichAnnotationModel model)
        {
            base.Bind(model);
            Model = model;

            // Pre-increment gives each call a fresh value, for example 3 then 4, so any earlier
            // call sees a mismatch.
            var session = ++thumbSession;

            PageImage.SetImageBitmap(null);

            var page = await model.Page();
            if (session != thumbSession)
                return;
            var thumbPath = await SharedUtilities.SharedUtilities.GetLocalOrDownloadThumb(page);
            if (session != thumbSession)
                return;

            var image = BitmapFactory.DecodeFile(thumbPath);

            PageImage.SetImageBitmap(image);

            // Frame is read as "width,height": "768,1024" gives width 768 and height 1024. Any
            // other number of parts leaves ContentImage as it was, and non-numeric parts make
            // Convert.ToInt32 throw.
            var frameSplit = page.Frame.Split(',');
            if (frameSplit.Length != 2)
                return;

            var width = Convert.ToInt32(frameSplit[0].Trim());
            var height = Convert.ToInt32(frameSplit[1].Trim());

            // With no Content, the preview comes from SVG or base64 data, and the size taken from
            // Frame is not used.
            if (string.IsNullOrEmpty(model.Content))
            {
                var previewImage = await ResolveSvgPreview(model);
                if (session != thumbSession)
                    return;
                ContentImage.SetImageBitmap(previewImage);
                return;
            }

            // No await follows the last session check, so this path needs no further check; the
            // preview object is disposed once converted.
            using (var svgPreview = NorvaNex.Utilities.ImageUtility.Preview(model, width, height))
                ContentImage.SetImageBitmap(svgPreview.ToBitmap());
        }

        /// <summary>
        /// Prefers the SVG content and falls back to a base64 stream only when that is null,
        /// returning null when neither exists. The stream is disposed after decoding.
        /// </summary>
        async Task<Bitmap> ResolveSvgPreview(IRichAnnotationModel model)
        {
            Bitmap svgBitmap = null;

            var svgImageContent = await DataUtilities.SvgContent(model);
            if (svgImageContent != null)
            {
                svgBitmap = await GenerateSvgBitmap(svgImageContent);

                return svgBitmap;
            }

            var imageStream = await DataUtilities.Base64Stream(model);
            if (imageStream == null)
                return null;

            var imageContent = await CreateBitMapFromStream(imageStream);

            svgBitmap = imageContent;

            imageStream.Dispose();

            return svgBitmap;
        }

        Task<Bitmap> GenerateSvgBitmap(SKSvg svg)
        {
            Bitmap imageContent = null;

            // Canvas size is truncated to whole pixels, so 100.7 by 50.2 gives a 100 by 50 bitmap.
            var skBitmap = new SKBitmap((int)svg.CanvasSize.Width, (int)svg.CanvasSize.Height);

            try
            {
                using (var canvas = new SKCanvas(skBitmap))
                {
                    canvas.DrawPicture(svg.Picture);
                    imageContent = skBitmap.ToBitmap();
                }
            }
            finally
            {

                // The Skia bitmap is disposed even if drawing or conversion throws; the work is
                // synchronous and wrapped in a completed task.
                skBitmap?.Dispose();
            }

            return Task.FromResult(imageContent);
        }

        async Task<Bitmap> CreateBitMapFromStream(Stream bitmapStream)
        {
            if (bitmapStream == null)
                return null;

            // Customize decoding
            var decodeOptions = new BitmapFactory.Options();

            if (bitmapStream.CanSeek)
            {
                // Rewinds a seekable stream so decoding starts at its first byte even if it was
                // read before; a non-seekable stream is decoded from its current position.
                bitmapStream.Seek(0, System.IO.SeekOrigin.Begin);
            }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'BitmapFactory.Options.InMutable' is unsupported on: 'android' 21.0 and later
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'BitmapFactory.Options.InPreferQualityOverSpeed' is unsupported on: 'android' 21.0 and later
            // On Honeycomb and later, the decoded bitmap is requested mutable, with speed
            // preferred over quality.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
            {
                decodeOptions.InMutable = true;
                decodeOptions.InPreferQualityOverSpeed = false;
            }
#pragma warning restore CA1416
#pragma warning restore CA1416

            // An empty Rect receives the padding, and the result is null if the data cannot be
            // decoded. ConfigureAwait(false) lets this continuation run off the caller's context.
            var image = await BitmapFactory.DecodeStreamAsync(bitmapStream, new Rect(), decodeOptions).ConfigureAwait(false);

            return image;
        }
    }
}
