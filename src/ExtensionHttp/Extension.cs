/*
 * Adds a Flurl extension that streams a GET response into a file under local storage and reports
 * progress through FlurlDownloadProgress when a callback is given. The file is created, replacing
 * any existing one, before the request is sent. The body is then copied through a StreamAdapter
 * whose LengthUpdated hook feeds the byte count to the progress object. Failure after the file
 * exists is signalled by returning null instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl.Http;
using PCLStorage;
using DraleTo;
using CyriLia.Framework.Config;
using CyriLia.Framework.Net;

namespace ExtensionHttp
{
    public static class Extension
    {
        public static async Task<HttpResponseMessage> DownloadFileAsync(
            this IFlurlRequest request,
            string localFolderPath,
            string localFileName = null,
            int bufferSize = 4096,
            Action<IDownloadProgress> progress = null)
        {
            if (localFileName == null)
            {
                // The default name is the last URL path segment, so "/files/a.zip" gives "a.zip"
                // and a path ending in '/' gives an empty name.
                localFileName = request.Url.Path.Split('/').Last();
            }


            var folder = await EnsureFolderAsync(localFolderPath).ConfigureAwait(false);
            var file = await folder.CreateFileAsync(localFileName, CreationCollisionOption.ReplaceExisting)
                .ConfigureAwait(false);

            HttpResponseMessage response = null;
            try
            {
                // ResponseHeadersRead lets the call return once headers arrive, so the body is
                // streamed to disk instead of being buffered in memory.
                response = await request.SendAsync(HttpMethod.Get, completionOption: HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                var httpStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using (httpStream)
                {
                    using (var filestream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite)
                        .ConfigureAwait(false))
                    {
                        using (var customStream = new StreamAdapter(filestream))
                        {
                            long contentLenght = 0;
                            long downloadedSize = 0;
                            if (progress != null)
                            {
                                var p = new FlurlDownloadProgress();
                                // Without a Content-Length header TotalSize stays 0, and the
                                // truncation check below is skipped.
                                if (response?.Content?.Headers?.ContentLength != null &&
                                    response.Content.Headers.ContentLength != null)
                                {
                                    p.TotalSize = (long) response.Content.Headers.ContentLength;
                                    contentLenght = (long) response.Content.Headers.ContentLength;
                                }


                                var lastProgress = p.Progress;

                                customStream.LengthUpdated = (l) =>
                                {
                                    p.DownloadedSize = l;
                                    downloadedSize = l;
                                    // Reports only when progress has risen by at least 0.01 since
                                    // the last report, or has reached 1; for example, 0.005 is
                                    // skipped and 0.012 is reported.
                                    if (p.Progress >= 1 || p.Progress - lastProgress >= 0.01)
                                    {
                                        lastProgress = p.Progress;
                                        progress(p);
                                    }                                    
                                };
                            }

                            await httpStream.CopyToAsync(customStream, bufferSize).ConfigureAwait(false);

                            // The counters are only updated when a progress callback exists, so a
                            // short body is detected only then; the partial file is left on disk.
                            if (downloadedSize < contentLenght && contentLenght != 0)
                            {
                                response = null;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Only failures after the file is created are turned into null; errors from
                // EnsureFolderAsync or CreateFileAsync reach the caller.
                response = null;
            }

            return response;
        }

        private static Task<IFolder> EnsureFolderAsync(string path)
        {
            // On phones and tablets, every occurrence of the local storage path plus separator is
            // removed, so "<root>/docs" becomes "docs", relative to LocalStorage; on other devices
            // the path is passed on as given.
            if (FlurlService.DeviceInfo != null)
            {
                if (FlurlService.DeviceInfo.DeviceType == DeviceType.Phone ||
                    FlurlService.DeviceInfo.DeviceType == DeviceType.Tablet)
                {
                    var local = FileSystem.Current.LocalStorage;
                    path = path.Replace(local.Path + PortablePath.DirectorySeparatorChar, string.Empty);  
                }

            }

            // OpenIfExists reuses an existing folder instead of failing.
            return FileSystem.Current.LocalStorage.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists);
        }
    }
}
