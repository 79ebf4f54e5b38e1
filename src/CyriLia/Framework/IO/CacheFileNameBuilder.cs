/*
 * Maps file names and URLs to hashed paths in the device cache, and fills thumbnail models with
 * either a local path or a URL usable from HTML. CacheFileName does the hashing; the edition,
 * download and thumbnail paths each pick a base folder and then call it. Resolve works out a
 * model's cache path and, when asked and the file is missing, starts a download through the
 * download manager. It then writes ThumbLocal and ThumbUriForHtml. ExtractAndCacheUri sends every
 * quoted http URL in a text through Resolve. A single semaphore makes the PrepareThumbRequest hook
 * and the start of each download run one at a time.
 */
using MvvmCross;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CyriLia.Framework.IO
{
  [LazySingletonIoC(SpecificType = typeof(ICacheFileNameBuilder))]
  public class CacheFileNameBuilder : ICacheFileNameBuilder
  {
    #region Properties
    private IDeviceInfo deviceInfo;
    private IRDPFileSystem fs;
    private IDownloadManager downloadManager;
    /// <summary>
    /// Has a count of one, so only one Resolve call at a time runs the prepare hook and starts a
    /// download.
    /// </summary>
    SemaphoreSlim semaphore;
    /// <summary>
    /// Resolved from the MvvmCross container on first use rather than in the constructor.
    /// </summary>
    private IDownloadManager DownloadManager => downloadManager ??= Mvx.IoCProvider.Resolve<IDownloadManager>();

    #endregion Properties

    #region Events
    /// <summary>
    /// Called before each download with the download arguments and the model. The arguments it
    /// returns are the ones used, and a null result cancels the download and leaves the model
    /// unchanged.
    /// </summary>
    public Func<IDownloadArgs, IThumbModel, Task<IDownloadArgs>> PrepareThumbRequest { get; set; }
    #endregion Events

    #region Constructor

    public CacheFileNameBuilder(IDeviceInfo deviceInfo, IRDPFileSystem fs)
    {
      this.deviceInfo = deviceInfo;
      this.fs = fs;
      semaphore = new SemaphoreSlim(1);
    }

    #endregion Constructor

    #region Public Methods

		/// <summary>
		/// Hashes the name with MD5 and nests the result under a folder named by the hash's first
		/// two characters, so a hash ab12... gives baseDir/ab/ab12.... A null or empty name returns
		/// null.
		/// </summary>
		public async Task<String> CacheFileName(string originalFilename, string baseDir, bool autoCreateSubDirs = false)
		{
			if (string.IsNullOrEmpty(originalFilename))
			{

				return null;
			}

			// URLs are normalized first, so the order of their parameters and the scontrol and
			// stoken parameters do not change the cache name.
			if (originalFilename.StartsWith("http", StringComparison.InvariantCulture))
			{
				originalFilename = NormalizeURLForCache(originalFilename, null);
			}
			var filename = MD5.Hash(originalFilename);
			filename = fs.Path.Combine(baseDir, filename.Substring(0, 2), filename);

			// Only the parent folder is created, not the file itself.
			if (autoCreateSubDirs)
			{
				await fs.Directory.Create(fs.Path.FileFolder(filename));
			}
			return filename;
		}

    /// <summary>
    /// Places edition files under CacheDir/editionId/cache. An id of 0 throws; any other value,
    /// including a negative one, is accepted.
    /// </summary>
    public async Task<String> EditionCacheFileName(int editionId, string filename, bool autoCreateSubDirs = false)
    {
      if(editionId == 0)
      {
        throw new ArgumentException("EditionID deve ser > 0", "EditionId");
      }
      string baseDir = fs.Path.Combine(deviceInfo.CacheDir, editionId.ToString(), "cache");
      return await CacheFileName(filename, baseDir, autoCreateSubDirs);
    }

		public async Task<String> DownloadCache(string originalFilename, bool autoCreateSubDirs = false)
		{
			string baseDir = fs.Path.Combine(deviceInfo.CacheDir, "Downloads");
			return await CacheFileName(originalFilename, baseDir, autoCreateSubDirs);
		}

		/// <summary>
		/// Builds a cache key from a URL: its own parameters plus any extra ones, sorted by ordinal
		/// name, with scontrol and stoken removed, each appended as &amp;Name=Value. For example, a
		/// URL ending in b=2&amp;a=1 with no extras gives the bare URL followed by
		/// ?&amp;a=1&amp;b=2.
		/// </summary>
		public string NormalizeURLForCache(string url, List<IDownloadParameter> parameters)
		{
			var ordenedURL = UriUtilitie.UrlWithoutQuery(url);
			var urlarguments = UriUtilitie.ExtractParameters(url).ToList();

			// The bare URL is returned here only when the URL has no parameters and a non-null,
			// empty list was passed.
			if (urlarguments.Count == 0 && ((parameters == null) ? false : parameters.Count == 0))
			{
				return ordenedURL;
			}
			if (parameters != null)
			{
				urlarguments.AddRange(parameters);
			}
			string query = "";
			urlarguments.Sort((parameter, downloadParameter) =>
			{
				return string.CompareOrdinal(parameter.Name, downloadParameter.Name);
			});
			urlarguments.RemoveAll(parameter => parameter.Name == "scontrol" || parameter.Name == "stoken");
			urlarguments.ForEach(parameter => { query = $"{query}&{parameter.Name}={parameter.Value}"; });
			ordenedURL = $"{ordenedURL}?{query}";
			return ordenedURL;
		}

    /// <summary>
    /// Wraps a bare URI in a temporary model, runs it through Resolve and returns its HTML form, or
    /// the input when no HTML form was set.
    /// </summary>
    public async Task<string> ResolveUriForHtml(string thumbUri, bool downloadIfNecessary = false, bool waitDownload = false)
    {
      var temp = new TempCacheContent { ThumbUri = thumbUri };
      await Resolve(temp, downloadIfNecessary, waitDownload);

      return temp.ThumbUriForHtml ?? thumbUri;
    }

    /// <summary>
    /// Does nothing for a null model. If the hook cancels the download, the model's fields are left
    /// as they were.
    /// </summary>
    public async Task Resolve(IThumbModel model, bool downloadIfNecessary = false, bool waitDownload = false)
    {
      if (model == null)
        return;

      var localPath = await CorrectCachePath(model);
      var existFile = await fs.File.Exists(localPath);
      var finalUrl = await CustomUrl(model);
      IDownloadArgs downloadArgs = null;

      //Precisa baixar
      if (!existFile & downloadIfNecessary)
      {
        if (finalUrl?.StartsWith("http", StringComparison.InvariantCulture) ?? false)
        {
          downloadArgs = Mvx.IoCProvider.Resolve<IDownloadArgs>();
          downloadArgs.Type = DownloadType.InDisk;
          downloadArgs.Method = DownloadMethod.GET;
          downloadArgs.Url = finalUrl;
          downloadArgs.SaveFileName = localPath;
        }
      }

      if (downloadArgs is not null)
      {
        await semaphore.WaitAsync();
        try
        {
          var prepareTask = PrepareThumbRequest?.Invoke(downloadArgs, model);
          if (prepareTask is not null)
          {
            downloadArgs = await prepareTask;
            if (downloadArgs is null)
            {
              return;
            }
          }
          var task = DownloadManager.Execute(downloadArgs);
          // Without waitDownload the download keeps running after the semaphore is released, so
          // the existence check below may still find no file.
          if (waitDownload)
          {
            await task;
          }
        }
        finally
        {
          semaphore.Release();
        }
        // Checked again so that a download that has already finished shows up in the model.
        existFile = await fs.File.Exists(localPath);
      }

      // ThumbUriForHtml becomes a file URI when the file is cached, and the remote URL otherwise.
      model.ThumbLocal = existFile ? localPath : null;
      model.ThumbUriForHtml = existFile ? ConvertToHtmlUri(localPath) : finalUrl;
    }

    private Task<string> CustomUrl(IThumbModel model)
    {
      var uri = model?.ThumbUri;
      return Task.FromResult(uri);
    }


    private async Task<string> CorrectCachePath(IThumbModel model)
    {
      if (model == null)
        return null;

      if (!string.IsNullOrEmpty(model.ThumbUri) && !model.ThumbUri.Contains("http"))
      {
        return model.ThumbUri.Replace("file://", "");
      }

      string local = null;
      // In debug builds this flags an edition with Id 0 before EditionCacheFileName throws for it.
      System.Diagnostics.Debug.Assert(!(model is IEditionModel editionModel && editionModel.Id == 0));
      if (model is IEditionModel editionModel1)
      {
        local = await EditionCacheFileName(editionModel1.Id, model.ThumbUri).ConfigureAwait(false);
      }
      else if (model is IPageModel pageModel)
      {
        local = await EditionCacheFileName(pageModel.EditionFK, model.ThumbUri).ConfigureAwait(false);
      }
      else
      {
        local = await DownloadCache(model.ThumbUri).ConfigureAwait(false);
      }
      return local;
    }


    private string ConvertToHtmlUri(string uri)
    {
      if (uri.StartsWith("http", StringComparison.InvariantCulture))
        return uri;
      uri = "file://" + uri;
      uri = uri.Replace('\\', '/');
      return uri;
    }

    public async Task<String> ExtractAndCacheUri(String content)
    {
      Regex r = new Regex("(?<=\"http)([^\"\\\\]*)(?=\")");
      string newContent = content;
      var m = r.Match(content);
      while (m.Success)
      {
        for (int i = 0; i < m.Groups.Count; i++)
        {
          Group g = m.Groups[i];
          foreach (Capture c in g.Captures)
          {
            // Skips empty captures, .mp4, .mov and .wmv files (the extension match is
            // case-sensitive), and any URL containing getedition in any letter case.
            if (!String.IsNullOrEmpty(c.Value) &&
                  System.IO.Path.GetExtension(c.Value) != ".mp4" &&
                  System.IO.Path.GetExtension(c.Value) != ".mov" &&
                  System.IO.Path.GetExtension(c.Value) != ".wmv" &&
                 !c.Value.ToLower().Contains("getedition"))
            {
              string url = $"http{c}";
              // Starts a download without waiting for it, so a URL is replaced by its file URI
              // only if its file exists by the time Resolve checks.
              string cachedUrl = await ResolveUriForHtml(url, true);
              if ($"http{c}" != cachedUrl)
              {
                // string.Replace swaps every occurrence of this URL in the text.
                newContent = newContent.Replace(url, cachedUrl);
              }
            }
          }
        }
        m = m.NextMatch();
      }
      return newContent;
    }
    #endregion Public Methods
    #region Internal Classes
    /// <summary>
    /// Minimal IThumbModel for plain URIs. It is neither an edition nor a page, so its http URIs
    /// are cached under Downloads.
    /// </summary>
    internal class TempCacheContent : IThumbModel
    {
      public string ThumbUri { get; set; }
      public string ThumbUriForHtml { get; set; }
      public string ThumbLocal { get; set; }
    }
    #endregion Internal Classes
  }
}
