/*
 * Serializes all work on one PDF document and caches per-page objects and sizes. Load opens a file
 * into the document, and Unload disposes the caches and closes it. The query and render methods
 * check Initialized, fetch the page through GetPage, then do the page work while holding the
 * processing semaphore. Rendered native images are wrapped in ICoreBitmap instances from the IoC
 * container. Thumbnails are also saved to a cache folder keyed by document, page, area and scale.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.IO;
using CyriLia.Framework.Log;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Components.Pdf
{
  [InstanceIoC]
  public class CorePdfService : ICorePdfService, IDisposable
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(CorePdfService));
    public bool disposed             { get; set; }

    /// <summary>
    /// Filled lazily by page number and emptied by Unload, which also disposes their entries.
    /// </summary>
    private Dictionary<int, ICoreSize>       sizes;
    private Dictionary<int, ICorePdfPage>    pages;
    private ICorePdfDoc                      pdfDoc;
    /// <summary>
    /// URI of the open document; Load uses it to skip reopening the same file, and thumbnail paths
    /// are keyed by it.
    /// </summary>
    private string                           currentUri;
    /// <summary>
    /// One slot, so one document operation at a time. It is not reentrant: a method holding it must
    /// not await another method that takes it.
    /// </summary>
    private readonly SemaphoreSlim           processing;
    private IDeviceInfo                      deviceInfo;
    private IRDPFileSystem                   fileSystem;

    public CorePdfService(IDeviceInfo deviceInfo, IRDPFileSystem fileSystem)
    {
      this.deviceInfo = deviceInfo;
      this.fileSystem = fileSystem;
      this.processing = new SemaphoreSlim(1);
      this.pdfDoc     = Mvx.IoCProvider.Resolve<ICorePdfDoc>();
      sizes           = new Dictionary<int, ICoreSize>();
      pages           = new Dictionary<int, ICorePdfPage>();
    }

    /// <summary>
    /// pdfDoc is detached before Unload, so Initialized already reports false and Unload's close
    /// finds nothing; the detached document is disposed afterward. Being async void, it may return
    /// to its caller before this finishes.
    /// </summary>
    public async void Dispose()
    {
      disposed = true;
      ICorePdfDoc pdfDoc = this.pdfDoc;
      this.pdfDoc = null;
      await Unload();
      pdfDoc?.Dispose();
      sizes?.Clear();
      Dispose(true);
    }

    public virtual void Dispose(bool disposing) { }
    /// <summary>
    /// Takes and releases the lock only to read the open state, so callers await it before taking
    /// processing themselves. False after disposal or with no document.
    /// </summary>
    public async Task<bool> Initialized()
    {
      await processing.WaitAsync();
      bool opened = false;
      try
      {
        if (pdfDoc != null && !disposed)
        {
          opened = pdfDoc.IsOpened;
        }
      }
      finally
      {
        processing.Release();
      }
      return opened;
    }

    /// <summary>
    /// Returns true without work when the same URI is already open; another open document is
    /// unloaded first. Null or empty URIs are refused.
    /// </summary>
    public async Task<bool> Load(string uri)
    {
      if (string.IsNullOrEmpty(uri))
      {
        return false;
      }
      
      if (await Initialized())
      {
        if (uri == currentUri)
        {
          return true;
        }

        await Unload();
      }

      await processing.WaitAsync();
      bool status = false;
      // Set before opening, so it stays set even if opening fails.
      currentUri = uri;
      try
      {
        var stream = await Mvx.IoCProvider.Resolve<IRDPFileSystem>().File.OpenRead(currentUri).ConfigureAwait(false);
        // A null document means the service was disposed, so the stream is closed instead of
        // opened.
        if (pdfDoc == null)
        {
          stream.Dispose();
        }
        else if (stream != null)
        {
          status = await Task.Run(() => pdfDoc.OpenDocument(stream)).ConfigureAwait(false);
        }
      }
      catch (Exception e)
      {
        // Failures are reported as a system error message and become false.
        Notification.IxvelioSystemMessage.Create(Notification.SystemMessageType.Error, e).Send();
        status = false;
      }
      finally
      {
        processing.Release();
      }

      return status;
    }

    /// <summary>
    /// Forgets the URI and disposes every cached page and size before the document closes. Any
    /// exception gives false; the lock is released either way.
    /// </summary>
    public async Task<bool> Unload()
    {
      await processing.WaitAsync();
      try
      {
        currentUri = null;
        foreach (var size in sizes.Values)
        {
          size?.Dispose();
        }

        foreach (var page in pages.Values)
        {
          page?.Dispose();
        }

        sizes?.Clear();
        pages?.Clear();
        await Task.Run(() =>
        {
          pdfDoc?.CloseDocument();
        });
      }
      catch (Exception)
      {
        return false;
      }
      finally
      {
        processing.Release();
      }

      return true;
    }

    public async Task<ICorePdfAnnotation> AddHighlight(ICorePdfSel selection, string color, int page)
    {
      if (!await Initialized()) {
        return null;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return null;
      }

      await processing.WaitAsync();
      ICorePdfAnnotation highlight = null;
      try
      {
        highlight = await pageObj.AddHighlight(selection, color);
      }
      finally
      {
        processing.Release();
      }
      return highlight;
    }

    public async Task<ICorePdfSel> Select(ICorePoint start, ICorePoint end, int page)
    {
      if (!await Initialized()) {
        return null;
      }

      ICorePdfPage pageObj = GetPage(page);

      await processing.WaitAsync();
      ICorePdfSel selection = null;
      try
      {
        // Checked inside the try so the finally releases the lock on this early return.
        if (pageObj == null) {
          return null;
        }

        selection = await pageObj.Select(start, end);

        if (selection != null)
        {
          // The selection keeps the points it was made from.
          selection.StartPosition = start;
          selection.EndPosition   = end;
        }
      }
      finally
      {
        processing.Release();
      }

      return selection;
    }

    public async Task<object> GetRawViewFromSelection(ICorePdfSel selection, string color, int page, float scale)
    {
      // Negative object indexes are refused.
      if (!await Initialized() || selection == null || selection.StartIndex < 0 || selection.EndIndex < 0)
      {
        return null;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return null;
      }
      
      await processing.WaitAsync();
      object nativeImage = null;
      try
      {
        nativeImage = (await pageObj.DrawSelection(selection, color, scale));
      }
      finally
      {
        processing.Release();
      }
      return nativeImage;
    }

    public async Task<ICoreBitmap> RenderSelection(ICorePdfSel selection, string color, int page, float scale)
    {
      object nativeImage = await GetRawViewFromSelection(selection, color, page, scale);

      // An image that arrives after disposal is disposed rather than wrapped.
      if (nativeImage == null || disposed)
      {
        nativeImage?.DisposeIfDisposable();
        return null;
      }

      var image = Mvx.IoCProvider.Resolve<ICoreBitmap>();
      image.Load(nativeImage);
      return image;
    }

    /// <summary>
    /// Spans from the first object's top-left corner to the far corner of the last. Example: first
    /// at (10,20), last at (50,20) sized 6×8 give X 10, Y 20, width 50−10+6 = 46, height 20−20+8 =
    /// 8.
    /// </summary>
    public async Task<ICoreRect> SelectionArea(ICorePdfSel selection, int page)
    {
      if (!await Initialized() || selection == null) {
        return null;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return null;
      }

      await processing.WaitAsync();
      ICoreRect last = null;
      ICoreRect first;
      try
      {
        first = await pageObj.ObjectRect(selection.StartIndex);
        last  = await pageObj.ObjectRect(selection.EndIndex);
      }
      finally
      {
        processing.Release();
      }

      if (first == null || last == null) {
        return null;
      }
      return CoreRect.Make(first.X, first.Y, last.X - first.X + last.Width, last.Y - first.Y + last.Height);
    }

    /// <summary>
    /// Renders page 0.
    /// </summary>
    public Task<ICoreBitmap> RenderPage(ICoreRect rect, float scale)
    {
      return RenderPage(rect, scale, 0);
    }

    public Task<ICoreBitmap> RenderPage(ICoreRect rect, float scale, int page)
    {
      return InternalRenderPage(rect, scale, page);
    }

    /// <summary>
    /// Render errors are logged and give null rather than an exception.
    /// </summary>
    private async Task<ICoreBitmap> InternalRenderPage(ICoreRect rect, float scale, int page)
    {
      ICorePdfPage pageObj = GetPage(page);
      if (!await Initialized() || pageObj == null || rect == null) {
        return null;
      }

      object nativeImage = null;
      await processing.WaitAsync();
      try
      {
        nativeImage = await pageObj.DrawArea(rect, scale);
      }
      catch (Exception e)
      {
        log.Error(e);
      }
      finally
      {
        processing.Release();
      }

      if (nativeImage == null || disposed)
      {
        nativeImage?.DisposeIfDisposable();
        return null;
      }
      
      var image = Mvx.IoCProvider.Resolve<ICoreBitmap>();
      image.Load(nativeImage);
      return image;
    }

    public async Task<string> TextSelected(ICorePdfSel selection, int page)
    {
      if (!await Initialized()) {
        return string.Empty;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return string.Empty;
      }

      await processing.WaitAsync();
      string content = null;
      try
      {
        string text = await pageObj.TextFromSelection(selection);
        content = await AdjustTextFromSelection(text);
      }
      finally
      {
        processing.Release();
      }

      return content;
    }

    /// <summary>
    /// Joins words hyphenated across line breaks and turns a space before a line break into one
    /// space. Example: "exam-", a line break and "ple" become "example"; "one ", a line break and
    /// "two" become "one two".
    /// </summary>
    private Task<string> AdjustTextFromSelection(string content)
    {
      return Task.Run(() => content.Replace("-\n", "").Replace("-\r\n", "")
                           .Replace(" \n", " ").Replace(" \r\n", " "));
    }

    public async Task<int> ObjectsCount(int page)
    {
      if (!await Initialized()) {
        return 0;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return 0;
      }

      await processing.WaitAsync();
      try
      {
        return await pageObj.ObjectsCount();
      }
      finally
      {
        processing.Release();
      }
    }

    public async Task<List<ICorePdfWord>> Words(int from, int to, int page)
    {
      if (!await Initialized()) {
        return null;
      }

      ICorePdfPage pageObj = GetPage(page);
      if (pageObj == null) {
        return null;
      }

      await processing.WaitAsync();
      try
      {
        return await pageObj.Words(from, to);
      }
      finally
      {
        processing.Release();
      }
    }

    /// <summary>
    /// Null with no document open; CoreSize.Zero when the page cannot be fetched.
    /// </summary>
    public async Task<ICoreSize> PageSize(int page)
    {
      if (!await Initialized())
      {
        return null;
      }

      return GetPageSize(page);
    }

    /// <summary>
    /// Text that is not an integer gives null.
    /// </summary>
    public async Task<string> Thumb(string page)
    {
      if (int.TryParse(page, out int pageInt))
      {
        return await Thumb(pageInt).ConfigureAwait(false);
      }

      return null;
    }

    /// <summary>
    /// Renders the whole page at 0.4 scale unless a cached file already exists. The path is
    /// returned after the render attempt and is null when no URI is set.
    /// </summary>
    public async Task<string> Thumb(int page)
    {
      var pageObj = GetPage(page);
      var pageSize = GetPageSize(page);
      if (pageObj == null || pageSize == null || !(await Initialized()))
      {
        return null;
      }

      var size  = CoreRect.Make(pageSize);
      var scale = 0.4f;

      string path = PathToCache(currentUri, page, size, scale);
      if (!string.IsNullOrEmpty(path) && await fileSystem.File.Exists(path))
      {
        return path;
      } 
      else
      {
        var image = await RenderPage(size, scale, page);
        if (!string.IsNullOrEmpty(path) && image != null)
        {
          await image.Save(path);
        }
        image?.Dispose();

        return path;
      }
    }

    /// <summary>
    /// Hashes the URI, page, area and scale with MD5, so a change in any of them gives a different
    /// file under CacheDir/thumbs.
    /// </summary>
    private string PathToCache(string origin, int page, ICoreRect rect, float scale)
    {
      if (string.IsNullOrEmpty(origin))
      {
        return null;
      }
      var fileName = string.Format("origin:{0},page:{1},rect:{2},scale:{3}", origin, page, rect, scale);
      fileName = Security.MD5.Hash(fileName);
      return fileSystem.Path.Combine(deviceInfo.CacheDir, "thumbs", fileName);
    }

    /// <summary>
    /// Only pages the document returns are cached; a missing page is requested again on the next
    /// call.
    /// </summary>
    private ICorePdfPage GetPage(int page)
    {
      if (pages.ContainsKey(page)) 
      {
        return pages[page];
      }

      var pageObj = pdfDoc?.GetPage(page);
      if (pageObj != null && pages != null) 
      {
        pages[page] = pageObj;
      }
      return pageObj;
    }
    
    /// <summary>
    /// Missing pages give CoreSize.Zero, which is not cached.
    /// </summary>
    private ICoreSize GetPageSize(int page)
    {
      if (sizes.ContainsKey(page)) 
      {
        return sizes[page];
      }

      var pageObj = GetPage(page);
      if (pageObj == null) 
      {
        return CoreSize.Zero();
      }
      var size = CoreSize.Make(pageObj.Width, pageObj.Height);
      sizes[page] = size;
      return size;
    }
  }
}
