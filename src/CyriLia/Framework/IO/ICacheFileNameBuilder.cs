/*
 * Maps file names and URLs to cache file names: general, per edition and for downloads, each able
 * to create subdirectories on request. Resolve and ResolveUriForHtml can also download, and wait
 * for it, but both flags default to false.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace CyriLia.Framework.IO
{
    public interface ICacheFileNameBuilder
    {
        /// <summary>
        /// Assignable hook given the download args and thumb model, returning the IDownloadArgs to
        /// use.
        /// </summary>
        Func<IDownloadArgs, IThumbModel, Task<IDownloadArgs>> PrepareThumbRequest { get; set; }

        Task<string> CacheFileName(string originalFilename, string baseDir, bool autoCreateSubDirs = false);

        Task<string> EditionCacheFileName(int editionId, string filename, bool autoCreateSubDirs = false);

        Task<string> DownloadCache(string originalFilename, bool autoCreateSubDirs = false);

        /// <summary>
        /// Synchronous, unlike the other members; it takes the URL together with its download
        /// parameters.
        /// </summary>
        string NormalizeURLForCache(string url, System.Collections.Generic.List<IDownloadParameter> parameters);

        Task Resolve(IThumbModel model, bool downloadIfNecessary = false, bool waitDownload = false);

        Task<string> ResolveUriForHtml(string uri, bool downloadIfNecessary = false, bool waitDownload = false);

        Task<string> ExtractAndCacheUri(string content);
    }
}
