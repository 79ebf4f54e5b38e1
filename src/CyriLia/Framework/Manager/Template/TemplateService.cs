/*
 * Finds, installs and refreshes three HTML templates: the shelf, the menu and the EPUB watermark
 * menu. For each template, configuration stores a folder name relative to deviceInfo.TemplatesDir.
 * PathFromConfig turns that name into a full path to the entry HTML file, falling back to a zip
 * embedded in the assembly and then to a remote download. UpdateRemoteTemplate reads the server's
 * Last-Modified time and unzips any newer archive into a folder named after that time. It then
 * deletes the old folder, saves the new name and sends a system message. Shelf and menu download
 * progress arrives through the progress central and is averaged for Prepare's caller, while
 * ScheduleUpdate keeps re-running remote updates.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Template
{
    /// <summary>
    /// Resolved through the ITemplateService registration named in the attribute; the constructor
    /// subscribes to progress notifications as soon as an instance is created.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(ITemplateService))]
    public class TemplateService : ITemplateService
    {
        private IRDPFileSystem fileSystem
        { get; }
        private IConfigManager configManager
        { get; }
        private IDeviceInfo deviceInfo
        { get; }
        private IZipHelper zipHelper
        { get; }
        private IUrlService urlService
        { get; }
        private IDownloadManager downloadManager
        { get; }
        private INetworkReachabilty networkReachabilty
        { get; set; }
        private Repository.IRepository repository;
        /// <summary>
        /// Set once any remote update gets past its internet check; from then on every
        /// ScheduleUpdate pass waits the configured interval before updating.
        /// </summary>
        private bool templateUpdated;
        /// <summary>
        /// Stamp rewritten by every UpdateRemoteTemplate call from the hash of the current time;
        /// ScheduleUpdate compares its saved copy after waiting and skips its round if another
        /// update ran meanwhile.
        /// </summary>
        private int sessionUpdate;
        /// <summary>
        /// Every non-null callback given to Prepare is combined into this delegate with +=, so all
        /// of them receive each report.
        /// </summary>
        private Action<int> progressCallback;
        private IDownloadProgressCentral DownloadProgressCentral
        { get; }

        /// <summary>
        /// Latest fractions reported for the shelf and menu downloads, 1 meaning complete; Prepare
        /// sets both to 0 at its start and to 1 at its end.
        /// </summary>
        private float shelfProgress;
        private float menuProgress;
        /// <summary>
        /// Last percentage sent to the callbacks, so an unchanged value is not reported twice in a
        /// row.
        /// </summary>
        private int lastProgress;

        public TemplateService(IConfigManager configManager, IRDPFileSystem fileSystem,
                               IDeviceInfo deviceInfo, IZipHelper zipHelper, IUrlService urlService,
                               IDownloadManager downloadManager, INetworkReachabilty networkReachabilty,
                               Repository.IRepository repository, IDownloadProgressCentral downloadProgressCentral)
        {
            this.configManager = configManager;
            this.fileSystem = fileSystem;
            this.deviceInfo = deviceInfo;
            this.zipHelper = zipHelper;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
            this.networkReachabilty = networkReachabilty;
            this.repository = repository;
            this.DownloadProgressCentral = downloadProgressCentral;
            // Subscribing here lets progress arrive before any Prepare call; the fractions still
            // update, and the ?. invoke simply skips the callback while none is set.
            SetupDelegates();
        }

        private void SetupDelegates()
        {
            // The keys are service names, the same strings DownloadDynamicTemplate uses as
            // DownloadId, which ties shelf and menu downloads to these handlers; the EPUB
            // template's service has no subscription here.
            DownloadProgressCentral.SubscribeOnLiveProgressNotification(ServiceType.Newsstand.ToString(), ShelfDownloadProgress);
            DownloadProgressCentral.SubscribeOnLiveProgressNotification(ServiceType.EditionMenu.ToString(), MenuDownloadProgress);
        }

        private void ShelfDownloadProgress(IDownloadProgress obj)
        {
            shelfProgress = obj.Progress;
            NotifyProgress();
        }

        private void MenuDownloadProgress(IDownloadProgress obj)
        {
            menuProgress = obj.Progress;
            NotifyProgress();
        }

        private void NotifyProgress()
        {
            // Each fraction is truncated to a whole percent before averaging with integer
            // division, e.g. shelf 0.5 and menu 0.25 give (50 + 25) / 2 = 37.
            var progress = ((int) (shelfProgress *100) + (int) (menuProgress * 100)) / 2;

            if (lastProgress == progress) return;
            lastProgress = progress;
            progressCallback?.Invoke(progress);
        }

        /// <summary>
        /// A template counts as missing only when its service has remote info and PathFromConfig,
        /// called without downloading, finds no local copy; a service without info never makes this
        /// return false.
        /// </summary>
        public async Task<bool> IsReady()
        {
            var url = await urlService.ServiceInfo(ServiceType.Newsstand);
            var path = await PathFromConfig(ConfigType.ShelfTemplate, false);
            if (url != null && string.IsNullOrEmpty(path)) return false;

            url = await urlService.ServiceInfo(ServiceType.EditionMenu);
            path = await PathFromConfig(ConfigType.MenuTemplate, false);
            if (url != null && string.IsNullOrEmpty(path)) return false;

            url = await urlService.ServiceInfo(ServiceType.EditionMenuRefresh);
            path = await PathFromConfig(ConfigType.EpubWatermarkTemplate, false);
            if (url != null && string.IsNullOrEmpty(path)) return false;

            return true;
        }

        /// <summary>
        /// Resolves the shelf, menu and EPUB templates in that order, downloading any that have no
        /// stored, local or embedded copy.
        /// </summary>
        public async Task Prepare(Action<int> progress = null)
        {
            shelfProgress = 0f;
            menuProgress = 0f;
            
            if (progress != null) progressCallback += progress;
            await ShelfLocalPath();
            await MenuLocalPath();
            await MenuEpubLocalPath();
            // Forcing both fractions to 1 yields 100 even when no download reported anything, e.g.
            // when every template was already local, unless 100 was the last value sent.
            shelfProgress = 1f;
            menuProgress = 1f;
            NotifyProgress();
        }

        /// <summary>
        /// Each pass ends by starting the next, so once called this keeps cycling; it is async
        /// void, so callers cannot await it.
        /// </summary>
        public async void ScheduleUpdate ()
        {
            // Captured before any wait, so an UpdateRemoteTemplate call made elsewhere during the
            // delay changes sessionUpdate and this pass skips its own round.
            var thisSession = sessionUpdate;
            var hasInternet = networkReachabilty.HasInternet();
 
            // The first online pass before any update runs at once; later passes, or offline ones,
            // wait AutoSyncTemplate minutes, or 360 when that setting reads 0.
            if (templateUpdated || !hasInternet)
            {
                var minutes = await configManager.GetValue<int>(ConfigType.AutoSyncTemplate);
                if (minutes == 0) minutes = 360;
                await Task.Delay(TimeSpan.FromMinutes(minutes));
            }

            // hasInternet was read before the wait and is not refreshed here; UpdateRemoteTemplate
            // checks connectivity again itself.
            if (hasInternet && thisSession == sessionUpdate) {
                await UpdateRemoteTemplate(ConfigType.ShelfTemplate);
                await UpdateRemoteTemplate(ConfigType.MenuTemplate);
                await UpdateRemoteTemplate(ConfigType.EpubWatermarkTemplate);
            }
            
            // Not awaited; after one online round templateUpdated is true, so every following pass
            // begins with the delay.
            ScheduleUpdate();
        }

        public Task<string> ShelfLocalPath()
        {
            return PathFromConfig(ConfigType.ShelfTemplate);
        }

        /// <summary>
        /// The fixed-menu variant opens index_fixed.html inside the same menu template and never
        /// downloads, so it can return null when no stored, asset or embedded copy exists.
        /// </summary>
        public Task<string> MenuLocalPath(SubTypeTemplates subType = default(SubTypeTemplates))
        {
            var initFile = "index.html";
            var downloadIfNecessary = true;
            if (subType == SubTypeTemplates.FixedMenu)
            {
                initFile = "index_fixed.html";
                downloadIfNecessary = false;
            }

            return PathFromConfig(ConfigType.MenuTemplate, downloadIfNecessary, initFile);
        }

        public Task<string> MenuEpubLocalPath()
        {
            return PathFromConfig(ConfigType.EpubWatermarkTemplate);
        }

        /// <summary>
        /// Picks a folder name: the one stored in config, else the embedded zip, else a remote
        /// download if allowed and the service has remote info; that name is then stored. It looks
        /// for initFile in the folder, then tries the name as a bundled asset, then re-extracts the
        /// embedded zip. If all fail and downloading is allowed, the config entry is deleted and
        /// the whole lookup restarts.
        /// </summary>
        private async Task<string> PathFromConfig(ConfigType config, bool downloadIfNecessary = true, string initFile = "index.html")
        {
            var template = await configManager.GetValue<string>(config).ConfigureAwait(false);

            if (string.IsNullOrEmpty(template)) {
                // An embedded zip is preferred over a download; its result is the relative folder
                // embed/<config name in lower case>.
                template = await ProcessEmbedTemplate(config).ConfigureAwait(false);
                if (template == null)
                {
                    if (!downloadIfNecessary) return null;
                    var service = ServiceFromConfig(config);
                    var remote = await urlService.ServiceInfo(service);
                    if (remote == null) return null;

                    // UpdateRemoteTemplate returns null when offline, when the server time is not
                    // usable or when the download or unzip fails; each time this waits 10 seconds
                    // and starts the lookup over, for as long as that keeps happening.
                    template = await UpdateRemoteTemplate(config);
                    if (string.IsNullOrEmpty (template)) {
                        await Task.Delay (TimeSpan.FromSeconds (10));
                        return await PathFromConfig (config, true, initFile);
                    }
                }

                // Stores the embedded or downloaded folder name so the next lookup takes the
                // stored-name path; on the download path UpdateRemoteTemplate has already saved
                // the same name through SaveConfig.
                await configManager.InsertConfig(config, template);
            }

            var pathName = fileSystem.Path.Combine(deviceInfo.TemplatesDir, template);
            // The folder path is replaced by what FinderInPath returns for initFile inside it, and
            // that result is what gets checked on disk.
            pathName = await FileUtilities.FinderInPath(fileSystem, initFile, pathName).ConfigureAwait(false);

            if (await fileSystem.File.Exists(pathName))
            {
                template = pathName;
            }
            else
            {
                // When the file is not on disk, the stored name is tried as a bundled app asset
                // through ExistsAsset, whose result becomes the template path.
                template = await deviceInfo.ExistsAsset(template).ConfigureAwait(false);

                if (string.IsNullOrEmpty(template))
                {
                    // Last local resort: re-extract the embedded zip and look for index.html in
                    // the fresh embed folder.
                    template = await ProcessEmbedTemplate(config).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(template))
                    {
                        pathName = fileSystem.Path.Combine(deviceInfo.TemplatesDir, template);
                        template = pathName;
                    }

                    template = await FileUtilities.FinderInPath(fileSystem, "index.html", template).ConfigureAwait(false);
                }
            }

            // Deleting the stale entry makes the recursive call fall into the embedded or download
            // branch; with downloading disallowed the null result is returned instead.
            if (string.IsNullOrEmpty(template) && downloadIfNecessary)
            {
                var local = await configManager.GetConfig(config).ConfigureAwait(false);
                await local.Delete().ConfigureAwait(false);
                template = await PathFromConfig(config, true, initFile).ConfigureAwait (false);
            }

            return template;
        }

        /// <summary>
        /// Each template's entry file is found without downloading, and the folder FileFolder gives
        /// for it is deleted recursively; Erase itself leaves the config entries, so later lookups
        /// reach the missing-file fallbacks.
        /// </summary>
        public async Task Erase()
        {
            var root = await PathFromConfig(ConfigType.ShelfTemplate, false);
            if (!string.IsNullOrEmpty(root))
                await fileSystem.Directory.Delete(fileSystem.Path.FileFolder(root), true);

            root = await PathFromConfig(ConfigType.MenuTemplate, false);
            if (!string.IsNullOrEmpty(root))
                await fileSystem.Directory.Delete(fileSystem.Path.FileFolder(root), true);

            root = await PathFromConfig(ConfigType.EpubWatermarkTemplate, false);
            if (!string.IsNullOrEmpty(root))
                await fileSystem.Directory.Delete(fileSystem.Path.FileFolder(root), true);
        }

        /// <summary>
        /// Extracts shelf.zip, menu.zip or menuepub.zip from the assembly into
        /// TemplatesDir/embed/&lt;config name lowercased&gt; and returns that relative folder, e.g.
        /// embed/shelftemplate. Null means no resource for this config, an empty resource or a
        /// failed extraction.
        /// </summary>
        private async Task<string> ProcessEmbedTemplate(ConfigType config)
        {
            var name = "";

            if (config == ConfigType.ShelfTemplate) name = "shelf.zip";
            else if (config == ConfigType.MenuTemplate) name = "menu.zip";
            else if (config == ConfigType.EpubWatermarkTemplate) name = "menuepub.zip";

            if (string.IsNullOrEmpty(name)) return null;
            var memoryStream = AssembliesUtility.Resource(name);
            if (memoryStream == null || memoryStream.Length == 0) return null;

            var path = fileSystem.Path.Combine("embed", config.ToString().ToLower());
            var destFolder = fileSystem.Path.Combine(deviceInfo.TemplatesDir, path);

            // An earlier extraction is removed first so files it left behind cannot mix with the
            // new ones.
            if (true == await fileSystem.Directory.Exists(destFolder).ConfigureAwait(false))
            {
                await fileSystem.Directory.Delete(destFolder, true).ConfigureAwait(false);
            }

            try
            {
                await zipHelper.ExtractZip(memoryStream, destFolder, 0);
                memoryStream.Dispose();
            }
            catch (Exception)
            {
                path = null;
            }

            return path;
        }

        /// <summary>
        /// Returns the new folder name relative to TemplatesDir, or null when offline, when the
        /// server time is not newer, or when the download or unzip fails. On success the previous
        /// folder is deleted, config is pointed at the new one, and an updated message carrying the
        /// name is sent.
        /// </summary>
        private async Task<string> UpdateRemoteTemplate(ConfigType config)
        {
            // Done before the internet check, so even an offline attempt cancels the round a
            // waiting ScheduleUpdate pass was about to run.
            sessionUpdate = DateTime.Now.GetHashCode();

            if (!networkReachabilty.HasInternet())
            {
                return null;
            }

            // Set before knowing whether anything changed, so an online check that finds nothing
            // newer still makes ScheduleUpdate wait between rounds.
            templateUpdated = true;
            var serviceType = ServiceFromConfig(config);
            var messageType = SystemMessageFromConfig(config);

            var lastModified = await DynamicShelfUpdated(config, serviceType);
            if (lastModified <= 0)
            {
                return null;
            }

            var finalPath = await DownloadDynamicTemplate(config, serviceType, lastModified);
            if (string.IsNullOrEmpty(finalPath))
            {
                return null;
            }

            // Read before SaveConfig overwrites it; the old folder goes only after the new one is
            // extracted, so a failed download leaves the old template in use.
            var oldDir = await configManager.GetValue<string>(config);

            if (!string.IsNullOrEmpty(oldDir))
            {
                oldDir = fileSystem.Path.Combine(deviceInfo.TemplatesDir, oldDir);

                if (true == await fileSystem.Directory.Exists(oldDir))
                {
                    await fileSystem.Directory.Delete(oldDir, true);
                }
            }

            await configManager.SaveConfig(config, finalPath);
            IxvelioSystemMessage.Create(messageType, finalPath).Send();
            return finalPath;
        }

        /// <summary>
        /// Returns the server's modification time in milliseconds when it is positive and its text
        /// does not appear in the stored folder name, else 0. Downloaded folders are named
        /// &lt;config&gt;/&lt;milliseconds&gt;, so a template already fetched for that time is
        /// recognised and skipped.
        /// </summary>
        private async Task<double> DynamicShelfUpdated(ConfigType config, ServiceType serviceType)
        {
            var info = await urlService.ServiceInfo(serviceType);
            if (info == null)
            {
                return 0;
            }

            // A null result or response makes ExtractTokenFromRequest return 0, which means no
            // update.
            var result = await downloadManager.RequestServiceInfo(info);
            var existing = await configManager.GetValue<string>(config).ConfigureAwait(false);
            double token = ExtractTokenFromRequest(result?.Response);
            double difference = 0;

            if (token > 0)
            {
                if (string.IsNullOrEmpty(existing) || existing.IndexOf(token.ToString(), StringComparison.Ordinal) == -1)
                {
                    difference = token;
                }
            }

            return difference;
        }

        /// <summary>
        /// Gives milliseconds from DateTime.MinValue to the modification time, taking the
        /// Last-Modified header parsed by DateTime.TryParse with the current culture. The
        /// response's LastModified property is used when the header is missing or does not parse;
        /// if that is also MinValue the result is 0.
        /// </summary>
        private double ExtractTokenFromRequest(IDownloadResponse response)
        {
            if (response == null)
            {
                return 0;
            }
            var origin = DateTime.MinValue;
            if (response?.Headers?.ContainsKey("Last-Modified") == true)
            {
                var value = response.Headers["Last-Modified"];
                var sharpDate = DateTime.MinValue;
                if (DateTime.TryParse(value, out sharpDate))
                {
                    origin = sharpDate;
                }
            }

            if (origin == DateTime.MinValue)
            {
                origin = response.LastModified;
            }

            var time = origin - DateTime.MinValue;
            return time.TotalMilliseconds;
        }

        /// <summary>
        /// Downloads the archive to TemplatesDir/download/&lt;lastModified&gt; and unzips it into
        /// TemplatesDir/&lt;config lowercased&gt;/&lt;lastModified&gt;. It then deletes the archive
        /// and returns the relative folder, e.g. menutemplate/&lt;lastModified&gt;; both targets
        /// are cleared first so a repeated download for the same time starts empty.
        /// </summary>
        private async Task<string> DownloadDynamicTemplate(ConfigType config, ServiceType service, double lastModified)
        {
            var info = await urlService.ServiceInfo(service);

            if (info == null) {
                return null;
            }

            var args = await urlService.Convert(info);

            // InvariantCulture keeps the number free of culture-specific separators in the folder
            // name.
            var path = fileSystem.Path.Combine(deviceInfo.TemplatesDir, "download", lastModified.ToString(CultureInfo.InvariantCulture));
            var serviceName = service.ToString();

            if (true == await fileSystem.Directory.Exists(path))
            {
                await fileSystem.Directory.Delete(path, true);
            }

            args.Type = DownloadType.InDisk;
            args.SaveFileName = path;
            args.DownloadId = serviceName;
            var result = await downloadManager.Execute (args);

            if (!result.ResponseSuccess || lastModified <= 0)
            {
                return null;
            }

            var filePath = fileSystem.Path.Combine(config.ToString ().ToLower (), lastModified.ToString (CultureInfo.InvariantCulture));
            var destFolder = fileSystem.Path.Combine(deviceInfo.TemplatesDir, filePath);

            if (true == await fileSystem.Directory.Exists(destFolder))
            {
                await fileSystem.Directory.Delete(destFolder, true);
            }

            try
            {
                await zipHelper.ExtractZip(result.FullPath, destFolder, 0).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An unzip failure is sent as an error system message and reported to the caller
                // as null.
                IxvelioSystemMessage.Create (SystemMessageType.Error, ex).Send ();
                return null;
            }

            await fileSystem.File.Delete(result.FullPath).ConfigureAwait(false);
            return filePath;
        }

        /// <summary>
        /// Anything other than the menu or EPUB template maps to Newsstand; the EPUB watermark
        /// template is paired with EditionMenuRefresh.
        /// </summary>
        private ServiceType ServiceFromConfig(ConfigType config)
        {
            var serviceType = ServiceType.Newsstand;
            switch (config)
            {
                case ConfigType.MenuTemplate:
                    serviceType = ServiceType.EditionMenu;
                    break;
                case ConfigType.EpubWatermarkTemplate:
                    serviceType = ServiceType.EditionMenuRefresh;
                    break;
            }

            return serviceType;
        }

        /// <summary>
        /// Same pairing as ServiceFromConfig: any config other than the menu or EPUB template
        /// produces ShelfTemplateUpdated.
        /// </summary>
        private SystemMessageType SystemMessageFromConfig(ConfigType config)
        {
            var systemType = SystemMessageType.ShelfTemplateUpdated;
            switch (config)
            {
                case ConfigType.MenuTemplate:
                    systemType = SystemMessageType.MenuTemplateUpdated;
                    break;
                case ConfigType.EpubWatermarkTemplate :
                    systemType = SystemMessageType.MenuEpubTemplateUpdated;
                    break;
            }

            return systemType;
        }
    }
}
