/*
 * Loads image data for the attached ICoreBitmap by trying several sources in turn and handing the
 * first stream found to it. Load tries local storage first: an asset copy, then the preferred
 * cache file, then the raw path. It then tries an HTTP download, assets again, and finally an
 * embedded assembly resource. Each stage returns Stream.Null when it does not apply, so the next
 * stage runs. CoreBitmap must be set before Load is called, and the memory cache and file system
 * are resolved once in the constructor.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.IO;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Assets;
using CyriLia.Framework.Manager.Cache;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class CoreBitmapCommon : ICoreBitmapCommon
    {
        bool isLoaded = false;
        static readonly ILog log = LogManager.GetLogger(typeof(CoreBitmapCommon));

        private IRDPFileSystem fileSystem;

        public ICoreBitmap CoreBitmap
        {
            get; set;
        }
        public IMemoryCache MemoryCache
        {
            get;
            private set;
        }

        public CoreBitmapCommon()
        {
            MemoryCache = Mvx.IoCProvider.Resolve<IMemoryCache>();
            fileSystem = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
        }

        public void Dispose()
        {
            CoreBitmap = null;
        }

        /// <summary>
        /// Builds the same "u:…|w:…|h:…" key as CreateBitmapHash from the bitmap's Uri and
        /// AdjustSize, so a bitmap can be matched against a key that a view computes. For Uri
        /// "a.png" sized 100x50 it yields "u:a.png|w:100|h:50", and with no bitmap attached it
        /// yields an empty string.
        /// </summary>
        public string BitmapHash
        {
            get
            {
                if (CoreBitmap == null)
                    return "";

                return $"u:{CoreBitmap.Uri}|w:{CoreBitmap.AdjustSize.Width}|h:{CoreBitmap.AdjustSize.Height}";
            }
        }

        public async Task Load(string uriOrPath, string preferredCacheFile = null)
        {
            var uri = uriOrPath;

            if (string.IsNullOrEmpty(uri) || CoreBitmap == null)
                return;

            // The bitmap is registered with the memory cache before any data is read, and only
            // when the bitmap has caching enabled.
            if (!string.IsNullOrEmpty(uri) && CoreBitmap.IsCacheEnabled)
            {
                MemoryCache.AddBitmap(CoreBitmap);
            }

            Stream stream = await FindInLocalStorage(uri, preferredCacheFile);

            if (stream == Stream.Null)
            {
                stream = await LoadFromServer(uri, preferredCacheFile);
            }

            if (stream == Stream.Null)
            {
                stream = await LoadFromAssets(uri);
            }

            if (stream == Stream.Null)
            {
                stream = AssembliesUtility.Resource(uriOrPath);
            }

            // Dispose may clear CoreBitmap while the awaits above are pending, so the check is
            // repeated here and the stream already opened is disposed instead of being handed on.
            if (CoreBitmap == null)
            {
                stream?.Dispose();
                return;
            }

            CoreBitmap.Load(stream);
        }

        /// <summary>
        /// Within local storage the order is an asset URI first, then the preferred cache file,
        /// then the URI treated as a file path; the first result that is not Stream.Null wins.
        /// </summary>
        private async Task<Stream> FindInLocalStorage(string uri, string cache)
        {
            var stream = await LoadFromAssets(uri).ConfigureAwait(false);

            if (stream == Stream.Null)
                stream = await LoadPath(cache).ConfigureAwait(false);

            if (stream == Stream.Null)
                stream = await LoadPath(uri).ConfigureAwait(false);

            return stream;
        }

        private async Task<Stream> LoadPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Contains("http"))
                return Stream.Null;

            var exist = await fileSystem.File.Exists(path).ConfigureAwait(false);

            if (!exist)
                return Stream.Null;

            return await fileSystem.File.OpenRead(path).ConfigureAwait(false);
        }

        private async Task<Stream> LoadFromAssets(string uri)
        {
            // Only URIs containing "asset" are resolved here; the asset service turns the URI into
            // a local path, and the file is opened only if that path exists.
            if (!uri.Contains("asset"))
                return Stream.Null;


            // Try find in Assets
            var assetArgs = Mvx.IoCProvider.Resolve<IAssetArguments>();

            var assetExists = await assetArgs.Resolve(uri);

            if (!assetExists)
                return Stream.Null;


            var path = await Mvx.IoCProvider.Resolve<IAssetsService>().ProcessAsset<string>(assetArgs);

            if (string.IsNullOrEmpty(path) || !await fileSystem.File.Exists(path))
                return Stream.Null;

            return await fileSystem.File.OpenRead(path).ConfigureAwait(false);
        }

        private async Task<Stream> LoadFromServer(string uri, string saveFileName)
        {
            if (!uri.Contains("http"))
                return Stream.Null;

            // The download manager reports through a callback, so a TaskCompletionSource turns
            // that callback into the awaited result of this method.
            var downloadTask = new TaskCompletionSource<Stream>();

            var downloadManager = Mvx.IoCProvider.Resolve<IDownloadManager>();


            var callback = new Action<IDownloadResult>(
               async (info) =>
               {
                   // On success the downloaded file at FullPath is opened through LoadPath; on
                   // failure the result is Stream.Null, so Load moves on to the asset and resource
                   // fallbacks.
                   if (info.ResponseSuccess)
                   {
                       var response = await LoadPath(info.FullPath).ConfigureAwait(false);
                       downloadTask.SetResult(response);

                   }
                   else
                   {
                       downloadTask.SetResult(Stream.Null);
                   }
               });


            var downloadArgs = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            downloadArgs.Url = uri;
            downloadArgs.Type = DownloadType.InDisk;
            downloadArgs.Method = DownloadMethod.GET;
            downloadArgs.Callback = callback;
            downloadArgs.SaveFileName = saveFileName;

            downloadManager.Request(downloadArgs);
            return await downloadTask.Task;
        }

        /// <summary>
        /// Static form of the key used by BitmapHash; width and height default to 0, so
        /// CreateBitmapHash("a.png") gives "u:a.png|w:0|h:0".
        /// </summary>
        public static string CreateBitmapHash(string uri, int width = 0, int height = 0)
        {
            return $"u:{uri}|w:{width}|h:{height}";

        }
    }
}
