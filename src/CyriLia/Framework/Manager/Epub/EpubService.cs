/*
 * Opens EPUB editions on demand and keeps each opened book, and its reading order, cached by
 * edition id for the life of the service. Requests go through GetOrPrepare: a cache hit returns
 * the book, otherwise the edition file is opened from disk or downloaded, then parsed and
 * registered. A shared semaphore guards the caches, while a per-edition semaphore keeps two
 * callers from preparing the same edition at once. The service also builds chapter and content
 * lists, serves files from inside a book and derives the local file path. It stores reader
 * settings and the last-read position per credential level, falling back to the everyone level
 * when none is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using VersOne.Epub;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Epub
{
    /// <summary>
    /// Interface extension for epub
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IEpubService))]    
    public class EpubService : IEpubService
    {
        #region Private member

        private IRepository Repository { get; set; }

        private IAuthService AuthService { get; set; }

        private IDeviceInfo DeviceInfo { get; set; }

        private IRDPFileSystem FileSystem { get; set; }

        private IDownloadManager DownloadManager { get; set; }

        /// <summary>
        /// Used only after a download whose saved path ends in .s.
        /// </summary>
        private ICryptoServiceBase CryptoService { get; set; }        

        /// <summary>
        /// Opened books keyed by edition id; RegisterEpub adds entries and UnregisterEpub disposes
        /// and removes them, both under Semaphore.
        /// </summary>
        private Dictionary<int, EpubBookRef> EpubLoaded { get; set; } = new Dictionary<int, EpubBookRef>();

        /// <summary>
        /// Reading-order files keyed by edition id, filled lazily by MapEpubContent and not removed
        /// anywhere in this class.
        /// </summary>
        private Dictionary<int, List<EpubLocalTextContentFileRef>> EpubContent { get; set; } = new Dictionary<int, List<EpubLocalTextContentFileRef>>();

        /// <summary>
        /// One lock per edition id, created on the first Prepare for that id and kept afterwards;
        /// it serializes preparation of that edition.
        /// </summary>
        private Dictionary<int, SemaphoreSlim> Semaphores { get; set; } = new Dictionary<int, SemaphoreSlim>();

        /// <summary>
        /// Guards EpubLoaded and EpubContent; it is held for dictionary work and, in
        /// MapEpubContent, while the reading order is read, but never while a book is opened or
        /// downloaded.
        /// </summary>
        private SemaphoreSlim Semaphore { get; set; } = new SemaphoreSlim(1);

        #endregion //Private member

        /// <summary>
        /// Public
        /// </summary>
        public Func<IDownloadArgs, IEditionModel, Task<IDownloadArgs>> PrepareContentRequest { get; set; }

        /// <summary>
        /// Static, so each construction replaces the instance seen by every EpubService object;
        /// Settings and DownloadEpub resolve messages and download arguments through it.
        /// </summary>
        public static IInstanceService InstanceService { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public EpubService(IRepository repository, IAuthService authService, IDeviceInfo deviceInfo, IRDPFileSystem fileSystem, IDownloadManager downloadManager, ICryptoServiceBase cryptoService, IInstanceService instanceService)
        {
            Repository = repository;
            AuthService = authService;
            DeviceInfo = deviceInfo;
            FileSystem = fileSystem;
            DownloadManager = downloadManager;
            CryptoService = cryptoService;
            InstanceService = instanceService;
        }

        #region Public methods

        /// <summary>
        /// False means the edition is not an Epub, could not be downloaded, or failed to parse.
        /// </summary>
        public async Task<bool> Initialize(IEditionModel model)
        {
            var epub = await GetOrPrepare(model).ConfigureAwait(false);
            return epub != null;
        }

        private async Task<EpubBookRef> GetOrPrepare(IEditionModel model)
        {
            EpubBookRef epub = null;

            try
            {
                await Semaphore.WaitAsync();
                if (EpubLoaded.ContainsKey(model.Id))
                    epub = EpubLoaded[model.Id];
            }
            finally
            {
                Semaphore.Release();
            }

            // Only the cache lookup runs under the shared lock; on a miss Prepare rechecks under
            // the per-edition lock before opening anything.
            if (epub == null)
                epub = await Prepare(model).ConfigureAwait(false);

            return epub;
        }

        private async Task<EpubBookRef> Prepare(IEditionModel model)
        {
            SemaphoreSlim semaphore = null;
            EpubBookRef result = null;
            try
            {
                // Finds or creates this edition's lock, so concurrent callers for one id queue on
                // the same semaphore while other editions proceed.
                if (Semaphores.ContainsKey(model.Id))
                    semaphore = Semaphores[model.Id];
                else
                {
                    semaphore = new SemaphoreSlim(1);
                    Semaphores[model.Id] = semaphore;
                }

                // A caller that waited here takes the book the first caller opened, and opens
                // the edition only when none was registered.
                await semaphore.WaitAsync();
                await Semaphore.WaitAsync();
                EpubLoaded.TryGetValue(model.Id, out result);
                Semaphore.Release();
                // A null result after the recheck means no caller has opened the book yet;
                // InternalPrepare then runs while the per-edition lock is still held.
                result = result ?? await InternalPrepare(model).ConfigureAwait(false);
            }
            finally
            {
                semaphore?.Release();
            }
            return result;
        }

        private async Task<EpubBookRef> InternalPrepare(IEditionModel model)
        {
            // Non-Epub editions, and a null model, yield null without touching the disk.
            if (model?.ContentType != ContentType.Epub)
                return null;

            // A local copy is preferred; the download runs only when no file exists at
            // EpubLocalPath.
            var stream = await EpubStream(model);
            if (stream == null)
            {
                stream = await DownloadEpub(model);
                if (stream == null)
                    return null;
            }

            EpubBookRef book = null;
            try
            {
                // A file that fails to parse is deleted, so the next attempt downloads it again
                // instead of reopening the same bytes.
                book = await EpubReader.OpenBookAsync(stream);
            }
            catch (System.Exception)
            {
                stream?.Dispose();
                await RemoveEpub(model);
                book = null;
            }

            if (book == null)
                return null;

            // Registration replaces any book already cached under this id, disposing the old one
            // first.
            await RegisterEpub(book, model).ConfigureAwait(false);
            return book;
        }

        private async Task<List<EpubLocalTextContentFileRef>> MapEpubContent(IEditionModel model)
        {
            List<EpubLocalTextContentFileRef> result = null;
            // The book is fetched before taking the lock, since GetOrPrepare takes the same shared
            // lock and SemaphoreSlim is not reentrant.
            var book = await GetOrPrepare(model).ConfigureAwait(false);

            await Semaphore.WaitAsync();
            try
            {
            // The reading order is read once per edition and cached; later calls return the same
            // list instance.
            if (!EpubContent.ContainsKey(model.Id))
            {
                var reading = await book.GetReadingOrderAsync();
                EpubContent.Add(model.Id, reading);
                result = reading;
            }
            else
                result = EpubContent[model.Id];
            }
            finally
            {
            Semaphore.Release();
            }

            return result;
        }

        private async Task RemoveEpub(IEditionModel model)
        {
            string localFile = EpubLocalPath(model);
            bool fileExist = await FileSystem.File.Exists(localFile);
            if (fileExist)
            {
                await FileSystem.File.Delete(localFile);
            }
        }

        #region IEpubService implementation
        /// <summary>
        /// Chapters come back flattened in depth-first order: each parent comes before its nested
        /// items. The result is null when the book can't be opened.
        /// </summary>
        public async Task<List<IEpubChapter>> Chapters(IEditionModel model)
        {
            var epub = await GetOrPrepare(model).ConfigureAwait(false);
            if (epub == null)
                return null;

            var result = new List<IEpubChapter>();
            var itens = await epub.GetNavigationAsync();
            // Starting at depth 0 makes top-level entries level 1, because Extract increments
            // before use.
            Extract(itens, model, result, 0);

            return result;
        }

        /// <summary>
        /// Each item is appended before its nested items, and its index is the list size at that
        /// moment. For A containing A1 and A2, followed by B: A is index 0 level 1, A1 is 1 level
        /// 2, A2 is 2 level 2, and B is 3 level 1.
        /// </summary>
        void Extract(List<EpubNavigationItemRef> itens, IEditionModel model, List<IEpubChapter> result, int parentCount)
        {
            parentCount++;
            foreach (var item in itens)
            {
                var chapter = new EpubChapterWrapper(item, model, result.Count, parentCount);
                result.Add(chapter);
                Extract(item.NestedItems, model, result, parentCount);
            }
        }

        public async Task<List<IEpubContent>> Contents(IEditionModel model)
        {
            var result = new List<IEpubContent>();
            // Index counts from 0 in the book's reading order, the same order EpubContent caches.
            var epubContents = await MapEpubContent(model).ConfigureAwait(false);

            int index = 0;
            foreach (var item in epubContents)
            {
                result.Add(new EpubContentWrapper(item, model, index));
                index++;
            }

            return result;
        }

        public async Task<IEpubSettingsModel> Settings()
        {
            IEpubSettingsModel result;

            // With no active level, settings and reading history are kept against the everyone
            // level.
            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
                activeLevel = await AuthService.EveryoneLevel().ConfigureAwait(false);

            var settings = await Repository.QueryFirst<EpubSettingsModel>(sty => sty.CredentialLevelId == activeLevel.Id).ConfigureAwait(false);
            // The first request for a level stores defaults: font level -1, no color style and an
            // empty font family.
            if (settings == null)
            {
                settings = new EpubSettingsModel();
                settings.CredentialLevelId = activeLevel.Id;
                settings.FontLevel = -1;
                settings.ColorStyle = EpubColorStyle.None;
                settings.FontFamily = "";
                await Repository.Insert(settings).ConfigureAwait(false);
            }

            var messageModel = InstanceService.Resolve<IRDPMessageModel>();

            result = settings;
            // The returned model keeps the repository and message model, so its own Update can
            // save and notify, as UpdateSettings relies on.
            settings.Repository = this.Repository;
            settings.MessageModel = messageModel;

            return result;
        }

        /// <summary>
        /// Copies the highlight color, font level, color style and font family.
        /// </summary>
        public async Task<bool> UpdateSettings(IEpubSettingsModel settings)
        {
            // The incoming object is never saved itself; its values go onto the stored row for the
            // current level, which Settings creates if missing. The result is false only if
            // Settings yields something other than an EpubSettingsModel.
            if (await Settings() is EpubSettingsModel model)
            {
                model.ActiveHighlightColor = settings.ActiveHighlightColor;
                model.FontLevel = settings.FontLevel;
                model.ColorStyle = settings.ColorStyle;
                model.FontFamily = settings.FontFamily;
                // Saved through the model, which also tells the open reader (an Updated message).
                await model.Update();
                return true;
            }
            return false;
        }

        public async Task<Stream> Resource(IEditionModel model, string file)
        {
            var book = await GetOrPrepare(model).ConfigureAwait(false);
            Stream stream = null;
            // The file argument is a content key inside the book; an unknown key or a book that
            // can't be opened gives a null stream.
            if (book != null && book.Content.AllFiles.ContainsLocalFileRefWithKey(file))
            {
                EpubLocalContentFileRef epubContentFileRef = book.Content.AllFiles.GetLocalFileRefByKey(file);
                var bytes = await epubContentFileRef.ReadContentAsBytesAsync().ConfigureAwait(false);
                stream = new MemoryStream(bytes);
            }

            return stream;
        }

        /// <summary>
        /// Opens the local copy at EpubLocalPath, or returns null when none exists; the caller owns
        /// the returned stream.
        /// </summary>
        public async Task<Stream> EpubStream(IEditionModel model)
        {
            string path = EpubLocalPath(model);
            Stream result = null;
            bool fileExist = await FileSystem.File.Exists(path);
            if (fileExist)
            {
                result = await FileSystem.File.OpenRead(path).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Checks only that the file exists, not that it parses as an EPUB.
        /// </summary>
        public async Task<bool> IsDownloaded(IEditionModel model)
        {
            var localFile = EpubLocalPath(model);
            var fileExist = await FileSystem.File.Exists(localFile);
            if (fileExist)
            {
                return true;
            }
            return false;
        }

        public async Task<Stream> DownloadEpub(IEditionModel model)
        {
            string savePath = EpubLocalPath(model);

            var args = InstanceService.Resolve<IDownloadArgs>();
            IRDPDownloadProgressInteraction downloadMessage = null;
            args.Url = model.DirectContentUrl;
            args.Type = DownloadType.InDisk;
            args.Method = DownloadMethod.GET;
            args.SaveFileName = savePath;
            // Progress arrives as a fraction and is truncated: 0.375 becomes 37 and "37%". Each
            // report sends an EditionProgressUpdated message carrying the edition.
            args.DownloadProgress = (prog) =>
            {
                model.DownloadProgress = (int)(prog.Progress * 100);
                model.DownloadProgressString = ($"{model.DownloadProgress.ToString()}%");
                downloadMessage = InstanceService.Resolve<IRDPDownloadProgressInteraction>();
                downloadMessage.Type = IxvelioMessageDownloadProgressType.EditionProgressUpdated;
                downloadMessage.Data = model;
                downloadMessage.Send();
            };

            // Any existing file at the target is deleted first, so a failed download leaves no
            // local copy behind.
            if (await FileSystem.File.Exists(savePath))
            {
                await FileSystem.File.Delete(savePath);
            }

            // An optional hook may adjust or replace the request for this edition; a null task or
            // a null result keeps the prepared arguments.
            var argsTask = this.PrepareContentRequest?.Invoke(args, model);
            if (argsTask != null)
            {
                var result = await argsTask;
                if (result != null)
                    args = result;
            }

            var downloadResult = await DownloadManager.Execute(args);
            // A failed response returns null without updating the edition or sending the final
            // messages.
            if (!downloadResult.ResponseSuccess)
            {
                return null;
            }

            // On success the edition is marked 100% with the current time as its download date,
            // and saved before the final progress and loaded messages go out.
            model.DownloadProgress = 100;
            model.DownloadProgressString = "100%";
            model.DownloadDate = DateTime.Now;
            await model.Update();

            downloadMessage = InstanceService.Resolve<IRDPDownloadProgressInteraction>();
            downloadMessage.Type = IxvelioMessageDownloadProgressType.EditionProgressUpdated;
            downloadMessage.Data = model;
            downloadMessage.Send();

            downloadMessage = InstanceService.Resolve<IRDPDownloadProgressInteraction>();
            downloadMessage.Type = IxvelioMessageDownloadProgressType.EditionLoaded;
            downloadMessage.Data = model;
            downloadMessage.Send();

            // Files that EpubLocalPath named with .s go to the crypto service with the edition's
            // EstructureId after the download and before they are opened.
            if (savePath.EndsWith(".s", StringComparison.InvariantCulture))
            {
                await CryptoService.ReencryptSunflowerContent(savePath, model.EstructureId).ConfigureAwait(false);
            }

            // The returned stream is open for reading; InternalPrepare passes it to the EPUB
            // reader.
            Stream bookStream = await FileSystem.File.OpenRead(savePath).ConfigureAwait(false);

            return bookStream;
        }

        /// <summary>
        /// Disposes and drops the cached book for this id, if there is one; the reading-order cache
        /// in EpubContent is left as it is.
        /// </summary>
        private async Task UnregisterEpub(IEditionModel model)
        {
            await Semaphore.WaitAsync();
            if (EpubLoaded.ContainsKey(model.Id))
            {
                var epub = EpubLoaded[model.Id];
                epub?.Dispose();
                EpubLoaded.Remove(model.Id);
            }
            Semaphore.Release();
        }

        private async Task RegisterEpub(EpubBookRef epub, IEditionModel model)
        {
            if (model == null || epub == null)
                return;

            // The earlier book for this id is removed first, so Add finds the key free.
            await UnregisterEpub(model);

            await Semaphore.WaitAsync();
            EpubLoaded.Add(model.Id, epub);
            Semaphore.Release();
        }

        #endregion //IEpubService implementation

        /// <summary>
        /// Path where the epub file is downloaded.
        /// Returns "undefined.epub" when the edition has no content url.
        /// The file is saved in the edition folder.
        /// If the file name ends in .s or the edition version is 2 or later, the .s suffix is appended to the file name.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public string EpubLocalPath(IEditionModel model)
        {
            // No edition folder is combined in this case; the bare name is returned.
            if (string.IsNullOrEmpty(model.DirectContentUrl))
                return "undefined.epub";

            string fileName = System.IO.Path.GetFileName(model.DirectContentUrl);

            // Check if file name ends in .s
            bool fileEndsInS = fileName.EndsWith(".s", StringComparison.Ordinal);

            // The name is the SHA1 hash of the whole url, so any change in the url, query
            // included, changes the file; the url's own file name only decides the suffix.
            string name = $"{SHA1.Hash(model.DirectContentUrl)}.epub";
            // A missing version counts as 1.0, a bare major ("2") as that major; a string that is not a valid
            // version counts as 1.0.
            if (!Version.TryParse(model.Version?.Contains('.') == false ? model.Version + ".0" : model.Version, out var version))
                version = new Version(1, 0);
            // For example, version "2" becomes 2.0 and adds .s, while "1.5" with a url not ending
            // in .s keeps the plain .epub name.
            if (fileEndsInS || version.Major >= 2)
                name += ".s";

            // Each edition's file sits in the directory DeviceInfo gives for that edition id.
            string savePath = FileSystem.Path.Combine(DeviceInfo.GetEditionDir(model.Id), name);

            return savePath;
        }
        #endregion //Public methods

        #region Last Reading

        public async Task<IEditionHistoryReading> LastRead(IEditionModel edition)
        {
            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
                activeLevel = await AuthService.EveryoneLevel().ConfigureAwait(false);

            // One row per edition and level: PageIndex is the position in reading order, PageContentProgress the
            // percent read of it (see RegisterChapterRead).
            return await Repository.QueryFirst<EditionHistoryReading>(r => r.EditionFk == edition.Id && r.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false);
        }

        public async Task RegisterChapterRead(IEditionModel edition, IEpubChapter chapter, float progressPercent)
        {
            if (edition == null || chapter == null)
                return;

            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
                activeLevel = await AuthService.EveryoneLevel().ConfigureAwait(false);

            // The chapter is stored as the reading-order position of its content, the one the reader reopens at.
            var contents = await Contents(edition).ConfigureAwait(false);
            // The first content in reading order whose key appears inside the chapter's Uri wins;
            // a chapter without a Uri matches none.
            var content = contents.Find(c => chapter.Uri?.Contains(c.Uri) ?? false);
            // A chapter that matches no content file saves nothing.
            if (content == null)
                return;

            // Reuses the row for this edition and level or builds a new one; an Id of 0 marks a
            // row not yet stored, which is inserted rather than updated.
            var history = await Repository.QueryFirst<EditionHistoryReading>(r => r.EditionFk == edition.Id && r.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false)
                          ?? new EditionHistoryReading { EditionFk = edition.Id, CredentialLevelFk = activeLevel.Id };
            history.PageIndex = content.Index;
            history.PageContentProgress = progressPercent;
            history.LastUpdate = DateTime.Now;
            if (history.Id == 0)
                await Repository.Insert(history).ConfigureAwait(false);
            else
                await Repository.Update(history).ConfigureAwait(false);
        }

        #endregion //LastReading
    }
}
