/*
 * Keeps the stored service list and config values in step with a remote configuration document. A
 * check request to the GetList service reads a Last-Modified time as a token. When that token
 * differs from the stored _ServiceHash, the document is downloaded to the cache directory and
 * passed through the crypto service if flagged secure. It is then parsed by IConfigParser, its
 * configs and URL services are written through ConfigManager and UrlService, and only then are
 * _ServiceHash and _ServiceList saved. Network waits and failed steps are retried after a delay
 * instead of surfacing errors, and ScheduleUpdate repeats the check on a timer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Config
{
    [LazySingletonIoC]
    public class ConfigRemoteService : IConfigRemoteService
    {
        public event ConfigRemoteMessage MessageHandler;

        /// <summary>
        /// Edition id passed to ReencryptSunflowerContent when a downloaded file is flagged secure.
        /// </summary>
        private static int FixedConfigToEditionId;

        private IConfigManager ConfigManager { get; set; }

        private IUrlService UrlService { get; set; }

        private IDownloadManager DownloadManager { get; set; }

        private INetworkReachabilty NetworkReachabilty { get; set; }

        private IDeviceInfo DeviceInfo { get; set; }

        private IRDPFileSystem FileSystem { get; set; }

        private ICryptoService CryptoService { get; set; }

        private IRepository Repository { get; set; }

        /// <summary>
        /// Set once a remote check has completed, so later ScheduleUpdate rounds wait before
        /// checking.
        /// </summary>
        private bool configUpdated;

        /// <summary>
        /// Token of the most recent UpdateConfigs start. ScheduleUpdate compares it to skip its
        /// round when another update began during its wait.
        /// </summary>
        private int sessionUpdate;

        public ConfigRemoteService(IConfigManager configManager, IDownloadManager downloadManager, IUrlService urlService, INetworkReachabilty networkReachabilty, IDeviceInfo deviceInfo, IRDPFileSystem fileSystem, ICryptoService cryptoService, IRepository repository)
        {
            this.ConfigManager = configManager;
            this.UrlService = urlService;
            this.DownloadManager = downloadManager;
            this.NetworkReachabilty = networkReachabilty;
            this.DeviceInfo = deviceInfo;
            this.FileSystem = fileSystem;
            this.CryptoService = cryptoService;
            this.Repository = repository;
        }

        public async Task<bool> IsReady()
        {
            var json = await ConfigManager.GetValue<string>(ConfigType._ServiceList);

            if (string.IsNullOrEmpty(json))
            {
                // When nothing is stored yet, the embedded services.json is applied with the
                // current file time as its hash, then the check repeats so the newly saved list is
                // read back. A missing resource gives false. Embedded content that fails to parse
                // falls back to a network check inside UpdateConfigs.
                var stream = AssembliesUtility.Resource("services.json");

                if (stream != null)
                {
                    using (var sr = new StreamReader(stream))
                    {
                        var content = await sr.ReadToEndAsync();
                        await UpdateConfigs(content, DateTime.Now.ToFileTime());
                        return await IsReady();
                    }
                }
            }

            return !string.IsNullOrEmpty(json);
        }

        public async Task Prepare()
        {
            await UpdateConfigs();
        }

        public async void ScheduleUpdate()
        {
            // The session is captured before any wait, so a newer UpdateConfigs started meanwhile
            // is detected below.
            var session = sessionUpdate;
            var connection = NetworkReachabilty.HasInternet();

            // The first call while online updates at once. After an update, or while offline, it
            // first waits Schedule seconds, or 180 when that reads as 0.
            if (configUpdated || !connection)
            {
                var scheduleUpdate = await ConfigManager.GetValue<int>(ConfigType.Schedule);

                if (scheduleUpdate == 0)
                    scheduleUpdate = 180;

                await Task.Delay(TimeSpan.FromSeconds(scheduleUpdate));
            }

            if (connection && session == sessionUpdate)
            {
                await UpdateConfigs();
            }

            // Starts the next round, so rounds repeat indefinitely.
            ScheduleUpdate();
        }

        public async Task Erase()
        {
            await ConfigManager.Erase();
        }
        
        private async Task UpdateConfigs()
        {
            // Marks a new update session; any ScheduleUpdate that captured the old value skips its
            // own update.
            sessionUpdate = DateTime.Now.GetHashCode();

            // While offline, this checks again every 10 seconds until a connection exists.
            if (!NetworkReachabilty.HasInternet())
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                await UpdateConfigs();
                return;
            }

            var lastModified = await ConfigUpdated();
            // Set even when nothing changed, so scheduled rounds switch to waiting.
            configUpdated = true;

            // Zero means the remote token matches the stored hash or no usable token was found, so
            // nothing is downloaded.
            if (lastModified <= 0)
                return;

            var content = await DownloadDynamicTemplate();

            await UpdateConfigs(content, lastModified).ConfigureAwait(false);
        }

        private async Task UpdateConfigs(string json, double lastModified)
        {
            var resolved = await ResolveConfig(json);

            // The hash is saved only after the document resolved. A failed parse therefore leaves
            // the old hash, and the next check downloads again.
            if (resolved)
            {
                await ConfigManager.SaveConfig(ConfigType._ServiceHash, lastModified.ToString());
                await ConfigManager.SaveConfig(ConfigType._ServiceList, json);
                IxvelioSystemMessage.Create(SystemMessageType.ConfigurationsUpdated, json).Send();
            }
            else 
            {
                // A document that fails to parse starts a full fresh check after 10 seconds.
                await Task.Delay(TimeSpan.FromSeconds(10));
                await UpdateConfigs();
            }
        }

        private async Task<bool> ResolveConfig(string content)
        {
            var configParser = Mvx.IoCProvider.Resolve<IConfigParser>();

            if (!await configParser.Resolve(content))
                return false;

            // A failing config or service write is reported and skipped so the rest still apply;
            // only a parse failure makes this method return false.
            foreach (var config in configParser.ConfigModels)
            {
                try
                {
                    await ConfigManager.UpdateConfig(config);
                }
                catch (Exception e)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                }
            }

            foreach (var model in configParser.ServiceModels)
            {
                try
                {
                    await UrlService.Update(model);
                }
                catch (Exception e)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                }
            }

            return true;
        }

        private async Task<double> ConfigUpdated()
        {
            // Retries every 2 seconds until the GetList service is known, and every 10 seconds
            // while the check request fails.
            var url = await UrlService.ServiceInfo(ServiceType.GetList);

            if (url == null)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
                return await ConfigUpdated();
            }

            var result = await DownloadManager.RequestServiceInfo(url);

            if (result == null || !result.ResponseSuccess)
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                return await ConfigUpdated();
            }

            var current = await ConfigManager.GetValue<string>(ConfigType._ServiceHash).ConfigureAwait(false);
            var newToken = ExtractTokenFromRequest(result?.Response);
            var lastModified = 0d;

            // The stored hash counts as current when it starts with the token's invariant text.
            // For example, stored "63840000000000" and token 63840000000000 give 0, so nothing is
            // downloaded. Any other token, or an empty hash, is returned as the new last-modified
            // value.
            if (newToken > 0)
            {
                if (string.IsNullOrEmpty(current) || current.IndexOf(newToken.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal) != 0)
                {
                    lastModified = newToken;
                }
            }

            return lastModified;
        }

        private double ExtractTokenFromRequest(IDownloadResponse response)
        {
            if (response == null)
                return 0;

            // The Last-Modified header is parsed first; if it is absent or unparsable, the
            // response's LastModified is used. The result is in milliseconds since
            // DateTime.MinValue, so a date one day after MinValue gives 86,400,000 and a MinValue
            // date gives 0, which means nothing to download.
            var date = DateTime.MinValue;

            if (response?.Headers?.ContainsKey("Last-Modified") == true)
            {
                var last = response.Headers["Last-Modified"];

                if (DateTime.TryParse(last, out DateTime t))
                {
                    date = t;
                }
            }

            if (date == DateTime.MinValue)
            {
                date = response.LastModified;
            }

            var ticks = date - DateTime.MinValue;

            return ticks.TotalMilliseconds;
        }

        private async Task<string> DownloadDynamicTemplate()
        {
            var downloadManager = Mvx.IoCProvider.Resolve<IDownloadManager>();

            var urlModel = await UrlService.ServiceInfo(ServiceType.GetList);

            if (urlModel == null)
            {
                throw new Exception("Url de configuração da aplicação inexistente");
            }

            // The download manager reports through a callback, and this TaskCompletionSource turns
            // that callback into an awaitable result.
            var customTask = new TaskCompletionSource<string>();
            var args = await UrlService.Convert(urlModel);
            var fileName = Path.GetFileName(args.Url);
            // The file-time prefix ties the cache file name to the time of this request.
            var fullFilePath = FileSystem.Path.Combine(DeviceInfo.CacheDir, DateTime.Now.ToFileTime() + "_" + fileName);

            args.Type = DownloadType.InDisk;
            args.SaveFileName = fullFilePath;
            args.Callback += async result =>
            {
                var content = await ResolveResult(result);
                customTask.TrySetResult(content);
            };

            downloadManager.Request(args);

            var value = await customTask.Task;

            // Empty content, including a failed download, repeats the whole download after 10
            // seconds.
            if (string.IsNullOrEmpty(value))
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                return await DownloadDynamicTemplate();
            }

            return value;
        }

        private async Task<string> ResolveResult(IDownloadResult result)
        {
            // A null result gives a null path and null content.
            var path = result?.FullPath;
            string content = null;

            if (result?.ResponseSuccess ?? false)
            {
                try
                {
                    // A file the crypto service flags as secure goes through
                    // ReencryptSunflowerContent before it is read below.
                    if (await this.CryptoService.IsSecureFile(path).ConfigureAwait(false))
                    {
                        await this.CryptoService.ReencryptSunflowerContent(path, FixedConfigToEditionId).ConfigureAwait(false);
                    }

                    using (var stream = await FileSystem.File.OpenRead(path).ConfigureAwait(false))
                    using (var reader = new StreamReader(stream))
                    {
                        content = await reader.ReadToEndAsync().ConfigureAwait(false);
                    }

                    // The temporary file is deleted after reading. If the delete fails, the
                    // failure is reported, but the content already read is still returned.
                    await FileSystem.File.Delete(path).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Any earlier failure leaves content null, which makes DownloadDynamicTemplate
                    // retry.
                    IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                }
            }

            return content;
        }
    }
}
