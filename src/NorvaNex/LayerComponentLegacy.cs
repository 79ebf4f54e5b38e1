/*
 * Shows an annotation's saved content in an image view. The JSON in the model's SvgContent is
 * tried first as SVG markup under the "svg" key, and a parsed result goes to the subclass's
 * LoadSvg. When that yields nothing, the code falls back to a PNG data URI found at canvasContent,
 * objects[0], src, and shows it as a bitmap. Setup must run before Load so that Model is set. A
 * static semaphore makes Load calls from all instances run one at a time.
 */
using Android.Widget;
using Newtonsoft.Json;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using NorvaNex.Draw;
using SkiaSharp.Extended.Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NorvaNex {
    public abstract class LayerComponentLegacy : ILayerComponent {
        /// <summary>
        /// Static with a count of 1, so Load calls from different instances wait in turn instead of
        /// parsing and rendering at the same time.
        /// </summary>
        static SemaphoreSlim renderSemaphore = new SemaphoreSlim(1);

        protected LayerComponentLegacy() {
            // Resolved once per instance and exposed as View; Dispose nulls it, which
            // LoadImageStream checks before using it.
            ImageView = RichAnnotationService.InstanceService.Resolve<ICoreImageView>();
        }

        public virtual void Dispose() {
            ImageView?.Dispose();
            ImageView = null;
        }

        public Task Setup(IRichAnnotationModel model) {
            Model = model;
            return Task.FromResult(0);
        }

        public async Task Load() {
            await renderSemaphore.WaitAsync();
            try {
                // The SVG path wins; its early return still passes through finally, so the
                // semaphore is always released.
                var content = await SvgData();

                if (content != null) {
                    await LoadSvg(content).ConfigureAwait(false);
                    return;
                }

                // Reached only when SvgData gave null, for example when the "svg" key is missing
                // or the markup fails to parse.
                var stream = await Base64Stream();
                if (stream != null) {
                    LoadImageStream(stream);
                }
            }
            finally {
                renderSemaphore.Release();
            }
        }

        void LoadImageStream(Stream stream) {
            if (ImageView == null) {
                // Nothing will take the stream once the view is gone, so it is disposed here.
                stream?.Dispose();
                return;
            }

            var bitmap = RichAnnotationService.InstanceService.Resolve<ICoreBitmap>();
            // On the normal path the stream goes to the bitmap and is not disposed here.
            bitmap.Load(stream);
            ImageView.Load(bitmap);
        }

        public abstract Task LoadSvg(SKSvg svg);

        /// <summary>
        /// Any exception in the lambda makes it return null. A null SvgContent becomes "{}", which
        /// parses to an empty dictionary, so the "svg" lookup throws and the result is null.
        /// </summary>
        Task<SKSvg> SvgData() {
            return Task.Run(() => {
                SKSvg svg = null;

                try {
                    string content = Model.SvgContent ?? "{}";
                    var result = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(content);
                    string canvasContent = result["svg"].ToString();

                    byte[] byteArray = Encoding.UTF8.GetBytes(canvasContent);

                    using (var stream = new MemoryStream(byteArray)) {
                        var parsed = new SKSvg();
                        parsed.Load(stream);
                        // Assigned only after Load returns, so a half-parsed SKSvg is never handed
                        // out.
                        svg = parsed;
                    }
                }
                catch (Exception) {
                    // ignored
                }

                return svg;
            });
        }

        [Obsolete]
        Task<Stream> Base64Stream() {
            return Task.Run<Stream>(() => {
                MemoryStream stream = null;
                try {
                    string content = Model.SvgContent ?? "{}";
                    var result = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(content);

                    // The canvasContent value is itself a JSON string and is parsed a second time
                    // before the first object's src is read.
                    var canvasContent = result["canvasContent"].ToString();
                    result = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(canvasContent);
                    var src = result["objects"][0]["src"].ToString();

                    // Any src without this PNG data URI prefix gives null, so Load then shows
                    // nothing.
                    if (!src.Contains("data:image/png;base64,")) return null;

                    src = src.Replace("data:image/png;base64,","");
                    // FromBase64String throws on a malformed payload, and the catch turns that
                    // into a null result.
                    stream = new MemoryStream(Convert.FromBase64String(src));
                }
                catch (Exception) {
                    // ignored
                }

                return stream;
            });
        }

        /// <summary>
        /// Unload does nothing; the image view stays until Dispose.
        /// </summary>
        public Task Unload() => Task.CompletedTask;

        public void SaveChanges() {

        }

        public void RemoveLastDraw() {

        }

        public ICoreView View => ImageView;

        public ICoreImageView ImageView { get; set; }

        public IRichAnnotationModel Model { get; set; }

        public bool EnableUserInteraction { get; set; }

        /// <summary>
        /// Each get builds a new empty list, so items added to it are not kept.
        /// </summary>
        public List<PaintPolyline> Polylines => new List<PaintPolyline>();

        static bool t = false;
    }
}
