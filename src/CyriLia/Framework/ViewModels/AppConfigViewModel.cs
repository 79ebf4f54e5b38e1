/*
 * StartModel runs a single startup sequence that ends by navigating to the first real view. It
 * first applies one-off migrations whose completion is recorded as marker keys in the
 * RICHITEM_INFO JSON config: an old-folder wipe and a re-encryption of secure files. It then loads
 * an optional custom setup and the custom modules, and PrepareRemoteConfig readies the remote and
 * template services, possibly pausing for a tour. The two TaskCompletionSource properties form a
 * handshake with whatever drives the tour: TourAuthorizedDownload is awaited but never completed
 * in this class, and the result of TourCompleded decides whether StartModel stops or goes on. If
 * it goes on, StartModel scales the download limits, registers the default plugin, updates the
 * native settings and navigates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Benchmark;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Customizations;
using CyriLia.Framework.Manager.Template;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Manager.WebviewPluginService;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utilities;
using UiMessages = IXVELIOMenuStandard.SharedUtilities.UiMessages;

namespace CyriLia.Framework.ViewModels
{
    /// <summary>
    /// Process initial view model, used to verify connection, in the and of
    /// proceess try to load template, or continue old template,
    /// Fire RemoteService Update and TemplateService Update
    /// </summary>
    public class AppConfigViewModel : IxvelioViewModel<object>
    {
        #region Config Keys
        /// <summary>
        /// Marker keys inside the RICHITEM_INFO dictionary; while a key is absent, its migration
        /// (RemoveOldFiles or RecryptContent) runs again at the next start.
        /// </summary>
        private const string Update001 = "###Update-001";
        private const string CryptoUpdate01 = "###CryptoUpdate01-001";
        #endregion

        private IConfigRemoteService RemoteServices { get; set; }
        private IConfigManager ConfigManager { get; set; }
        private ITemplateService TemplateServices { get; set; }
        private ICustomService CustomService { get; set; }
        private IRepository Repository { get; set; }
        private IAuthService AuthService { get; set; }
        private IDeviceInfo DeviceInfo { get; set; }
        private IRDPFileSystem FileSystem { get; set; }
        private IUrlService UrlService { get; set; }
        private INetworkReachabilty NetworkReachabilty { get; set; }
        private ICryptoService CryptoService { get; set; }

        /// <summary>
        /// Model loaded control
        /// </summary>
        public bool modelLoaded;
        /// <summary>
        /// Current View status disc
        /// </summary>
        
        private string statusDescription;
        /// <summary>
        /// Bound status text; each phase of StartModel and PrepareRemoteConfig replaces it with a
        /// UiMessages string.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                return statusDescription;
            }
            set
            {
                SetProperty(ref statusDescription, value);
            }
        }

        /// <summary>
        /// Path of the tour page shown while the setup runs
        /// </summary>
        private string webTour;
        /// <summary>
        /// Set only when PrepareRemoteConfig finds an existing tour file, before it waits on
        /// TourAuthorizedDownload.
        /// </summary>
        public string WebTour
        {
            get
            {
                return webTour;
            }
            set
            {
                SetProperty(ref webTour, value);
            }
        }

        /// <summary>
        /// Progress setup status percent
        /// </summary>
        private int setupProgress;
        /// <summary>
        /// Fed by the progress callback passed to TemplateServices.Prepare, so its range is
        /// whatever that service reports.
        /// </summary>
        public int SetupProgress
        {
            get
            {
                return setupProgress;
            }
            set
            {
                SetProperty(ref setupProgress, value);
            }
        }

        /// <summary>
        /// Progress status activity indicator
        /// </summary>
        /// 
        private bool _isBusy;
        /// <summary>
        /// Within this class it is only ever set to false, on the low-disk-space path.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                SetProperty(ref _isBusy, value);
            }
        }


        /// <summary>
        /// AppConfigViewController Checking It
        /// </summary>
        public TaskCompletionSource<bool> TourAuthorizedDownload { get; private set; }
        /// <summary>
        /// One-shot result that StartModel waits on: true continues startup, false ends it.
        /// PrepareRemoteConfig sets it to true when the first-time page is disabled, when no tour
        /// exists, or when templates are already ready, and to false when download is refused. When
        /// a tour is shown and download is authorized, it is not set here, so StartModel waits
        /// until it is completed from outside. A second SetResult would throw, which is one reason
        /// startup may run only once per instance.
        /// </summary>
        public TaskCompletionSource<bool> TourCompleded { get; private set; }


        
        /// <summary>
        /// Both TaskCompletionSources are created here, so they exist before StartModel starts and
        /// can be awaited or completed from the start.
        /// </summary>
        public AppConfigViewModel(
            IConfigRemoteService RemoteServices,
            ITemplateService TemplateServices,
            ICustomService CustomService,
            IRepository Repository,
            IConfigManager ConfigManager,
            IAuthService authService,
            IDeviceInfo deviceInfo,
            IRDPFileSystem fileSystem,
            IUrlService urlService,
            INetworkReachabilty networkReachabilty,
            ICryptoService cryptoService
        ) : base()
        {
            this.RemoteServices = RemoteServices;
            this.TemplateServices = TemplateServices;
            this.CustomService = CustomService;
            this.Repository = Repository;
            this.ConfigManager = ConfigManager;
            this.AuthService = authService;
            this.FileSystem = fileSystem;
            this.UrlService = urlService;
            this.NetworkReachabilty = networkReachabilty;
            this.CryptoService = cryptoService;
            DeviceInfo = deviceInfo;

            TourCompleded = new TaskCompletionSource<bool>();
            TourAuthorizedDownload = new TaskCompletionSource<bool>();
        }



        /// <summary>
        /// Being async void, this cannot be awaited by its caller; modelLoaded turning true is the
        /// only sign that every step, including navigation, has finished.
        /// </summary>
        public async void StartModel()
        {
            // Makes repeated calls return at once, since the one-shot task sources and migrations
            // must not run twice.
            if (modelInitialized == true) return;
            modelInitialized = true;

            #region Init Process
            StatusDescription = UiMessages.AppConfigInitMessage;
            // Both migrations read and rewrite RICHITEM_INFO, so they run one after the other; run
            // concurrently, one could overwrite the other's marker.
            await RemoveOldFiles();
            await RecryptContent();
            // The custom setup's hooks are called in a fixed order: ApplicationLoading, then
            // ModulesInitialized after the modules are prepared, then ApplicationInitialized after
            // the remote config.
            var custom = LoadCustomSetup();
            if (custom != null)
                await custom.ApplicationLoading();

            CustomService.LoadAllModules();
            await CustomService.PrepareModules();
            if (custom != null)
                await custom.ModulesInitialized();
            #endregion

            #region Check Existing Configs / Get Updates
            await PrepareRemoteConfig();
            if (custom != null)
                await custom.ApplicationInitialized();

            // Startup stops here until TourCompleded is set; false returns without loading a view,
            // leaving modelLoaded false.
            if (!await TourCompleded.Task)
            {
                return;
            }
            #endregion

            await UpdateDownloadLimit();
            await RegisterDefaultPlugins();
            await DeviceInfo.UpdateNativeAppSettings();

            // Navigation comes last, so the next view starts with the scaled limits, the plugins
            // and the native settings already in place.
            await LoadCorrectView();
            modelLoaded = true;
        }

        /// <summary>
        /// Default model initialized control
        /// </summary>
        bool modelInitialized = false;

        /// <summary>
        /// With FIRST_TIME_PAGE_DISABLED true, it returns at once and also skips both
        /// ScheduleUpdate calls at the end. Otherwise it applies any manual command, prepares the
        /// remote service, and prepares the templates if needed, possibly gated by the tour.
        /// </summary>
        async Task PrepareRemoteConfig()
        {
            bool disableFirstAcess = await this.ConfigManager.GetValue<bool>(ConfigType.FIRST_TIME_PAGE_DISABLED, true);
            if (disableFirstAcess)
            {
                TourCompleded.SetResult(true);
                return;
            }

            await VerifyUserConfig();
            // The no-connection alert is shown without waiting for the user, and Prepare is still
            // attempted right after.
            if (!await this.RemoteServices.IsReady())
            {
                if (!NetworkReachabilty.HasInternet())
                {
                    var alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
                    alert.Title = UiMessages.AppConfigAlertNoConnectionTitle;
                    alert.Message = UiMessages.AppConfigAlertNoConnectionMessage;
                    alert.PositiveLabel = UiMessages.AppConfigAlertNoConnectionOption;
                    alert.Show();
                }

                await this.RemoteServices.Prepare();
            }


            if (!await this.TemplateServices.IsReady())
            {
                string tourSource = await TourPath();
                // With no tour to show, the flow counts as completed immediately, but the
                // templates are still prepared below.
                if (string.IsNullOrEmpty(tourSource) || !await this.FileSystem.File.Exists(tourSource))
                {
                    StatusDescription = UiMessages.AppConfigTemplateInitialize;
                    TourCompleded.SetResult(true);
                }
                else
                {
                    WebTour = tourSource;
                    // Waits for the download decision; a refusal completes TourCompleded with
                    // false and returns before Prepare and ScheduleUpdate.
                    if (await TourAuthorizedDownload.Task == false)
                    {
                        TourCompleded.SetResult(false);
                        return;
                    }
                }

                if (DeviceInfo.SuficientAppSpace())
                {
                    await this.TemplateServices.Prepare((obj) => SetupProgress = obj);
                    StatusDescription = UiMessages.AppConfigReady;
                    // The one-second pause keeps the ready message visible before control returns.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
                else
                {
                    IsBusy = false;
                    StatusDescription = UiMessages.LowDiskSpaceForComponentsMessage;
                    // Holds the method here for ten days, keeping the low-space message on screen;
                    // neither ScheduleUpdate call is reached during that time.
                    await Task.Delay(TimeSpan.FromDays(10));
                }
            }
            else
            {
                TourCompleded.SetResult(true);
            }

            RemoteServices.ScheduleUpdate();
            TemplateServices.ScheduleUpdate();
        }

        /// <summary>
        /// Applies one manual command of the form "name|value". Any name that Enum.TryParse accepts
        /// as a ServiceType moves that service's address. Otherwise, a matching ConfigType saves
        /// the value as config. An empty command does nothing.
        /// </summary>
        async Task VerifyUserConfig()
        {
            var cmd = await DeviceInfo.ManualCommand;
            if (string.IsNullOrEmpty(cmd)) return;
            try
            {
                // A command with no '|' makes cmdDescription[1] throw; the exception is caught
                // below and reported as a system message.
                string[] cmdDescription = cmd.Split('|');
                ServiceType type;
                // Enum.TryParse also accepts any integer string, so a numeric first part is always
                // taken as a ServiceType, and config entries have to be given by name.
                if (Enum.TryParse(cmdDescription[0], out type))
                {
                    // The service keeps the method it was stored with; only its address moves.
                    var stored = await UrlService.ServiceInfo(type);
                    await UrlService.Update(type, cmdDescription[1], stored?.HttpMethod ?? DownloadMethod.GET, null, null);
                }
                else
                {
                    ConfigType configType;
                    if (Enum.TryParse(cmdDescription[0], out configType))
                    {
                        await ConfigManager.SaveConfig(configType, cmdDescription[1]);
                    }
                }
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.CORE_MESSAGE_EXCEPTION, e).Send();
            }
        }

        /// <summary>
        /// Prefers the URL of the WELCOME service. If that is missing or empty, it extracts the
        /// embedded tour.zip into a new folder under SystemDir, named by the current file time so
        /// each call gets a fresh folder, and returns the path of index.html found there. It may
        /// return null.
        /// </summary>
        async Task<string> TourPath()
        {
            string path = null;

            var serviceModel = await this.UrlService.ServiceInfo(ServiceType.WELCOME);
            if (serviceModel != null)
            {
                path = await serviceModel.Url();
            }
            
            if (string.IsNullOrEmpty(path))
            {
                var tourSource = AssembliesUtility.Resource("tour.zip");

                // A resource of length 10 or less is treated as absent.
                if (tourSource != null && tourSource.Length > 10)
                {
                    var zip = Mvx.IoCProvider.Resolve<IZipHelper>();
                    var destiny = Path.Combine(DeviceInfo.SystemDir, DateTime.Now.ToFileTime().ToString());
                    await zip.ExtractZip(tourSource, destiny, 0);
                    path = await FileUtilities.FinderInPath(FileSystem, "index.html", destiny);
                }
            }

            return path;
        }

        /// <summary>
        /// Load one setup, installed into custom assembly
        /// </summary>
        /// <returns></returns>
        ICustomSetup LoadCustomSetup()
        {
            // Activator.CreateInstance needs a public parameterless constructor; the 'as' cast
            // yields null if an override of FindCustomSetupClass returns a type that is not an
            // ICustomSetup.
            var customSetupClass = FindCustomSetupClass();
            if (customSetupClass == null)
            {
                return null;
            }

            return (Activator.CreateInstance(customSetupClass) as ICustomSetup);
        }

        /// <summary>
        /// Find one setup, installed into custom assembly
        /// </summary>
        /// <returns></returns>
        protected virtual Type FindCustomSetupClass()
        {
            // Scans every assembly loaded in the AppDomain and takes the first concrete
            // ICustomSetup class in enumeration order, so if several exist only one is used.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            return (from assembly in assemblies
                    from type in assembly.ExceptionSafeGetTypes()
                    where typeof(ICustomSetup).IsAssignableFrom(type)
                    where type.IsClass
                    where !type.IsAbstract
                    select type).FirstOrDefault();
        }

        /// <summary>
        /// One-time wipe of the rich-pack, cache and template folders. A JSON "null" gives an empty
        /// dictionary via the ?? below. Malformed JSON is reported and replaced by an empty
        /// dictionary, so the wipe runs and the rewritten config holds only the new marker.
        /// </summary>
        async Task RemoveOldFiles()
        {
            var config = await ConfigManager.GetValue<string>(ConfigType.RICHITEM_INFO, true) ?? "{}";
            Dictionary<string, object> info;
            try
            {
                info = JsonConvert.DeserializeObject<Dictionary<string, object>>(config);
                info = info ?? new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.CORE_MESSAGE_EXCEPTION;
                message.Data = e;
                message.Send();
                info = new Dictionary<string, object>();
            }


            if (info.ContainsKey(Update001))
            {
                return;
            }
            else
            {
                await RemoveFolder(DeviceInfo.RichPacksDir);
                await RemoveFolder(DeviceInfo.CacheDir);
                await RemoveFolder(DeviceInfo.TemplatesDir);
            }

            // Add cannot hit a duplicate here, since the key was just found absent; only the key's
            // presence is checked later, and the timestamp value is not.
            info.Add(Update001, DateTime.Now);
            config = JsonConvert.SerializeObject(info);
            await ConfigManager.SaveConfig(ConfigType.RICHITEM_INFO, config);
        }

        /// <summary>
        /// Deletes recursively, and only if the folder exists, so a missing folder is not an error.
        /// </summary>
        private async Task RemoveFolder(string path)
        {
            if (await FileSystem.Directory.Exists(path))
            {
                await FileSystem.Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Re-encrypts secure files under RichPacksDir from the old per-login keys to the current
        /// device keys. The marker is saved even when no credentials are stored, so this never runs
        /// again after a later login.
        /// </summary>
        async Task RecryptContent()
        {
            var config = await ConfigManager.GetValue<string>(ConfigType.RICHITEM_INFO, true) ?? "{}";
            Dictionary<string, object> info;
            try
            {
                info = JsonConvert.DeserializeObject<Dictionary<string, object>>(config);
                info = info ?? new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.CORE_MESSAGE_EXCEPTION;
                message.Data = e;
                message.Send();
                info = new Dictionary<string, object>();
            }

            if (info.ContainsKey(CryptoUpdate01))
            {
                return;
            }
            else
            {
                var credential = await Repository.GetAll<CredentialModel>().ConfigureAwait(false);

                if (credential.Count > 0)
                {
                    StatusDescription = UiMessages.AppConfigUpdateEditionStructure;
                    await ExploreFolder(DeviceInfo.RichPacksDir, credential).ConfigureAwait(false);
                }
            }

            info.Add(CryptoUpdate01, DateTime.Now);
            config = JsonConvert.SerializeObject(info);
            await ConfigManager.SaveConfig(ConfigType.RICHITEM_INFO, config);
        }

        /// <summary>
        /// Depth-first walk that handles a folder's files before recursing into its subfolders;
        /// every file passing IsSecureFile is re-encrypted in place.
        /// </summary>
        async Task ExploreFolder(string folder, List<CredentialModel> credentials)
        {
            foreach (var file in await this.FileSystem.Directory.GetFiles(folder))
            {
                if (await CryptoService.IsSecureFile(file))
                    await RecryptFileWithNewKey(file, credentials);
            }

            foreach (var dir in await this.FileSystem.Directory.GetDirectories(folder))
            {
                await ExploreFolder(dir, credentials);
            }
        }

        private async Task RecryptFileWithNewKey(string file, List<CredentialModel> credentials)
        {
            var fs = new IxvelioFileSystem();
            var cs = CryptoService as Security.CryptoService;

            if (cs == null)
                return;

            // The file name is key material for both the old and the new key.
            var keyValue = Path.GetFileName(file);
            var tempName = file + ".temp";
            foreach (var credential in credentials)
            {
                bool pass = false;

                try
                {
                    using (var old = await fs.File.OpenRead(file))
                    using (var newFile = await fs.File.Create(tempName))
                    using (var secureOldStrem = new SecureStream(old, false, false))
                    {
                        // The key index stored in the file's header selects the AES key used to
                        // derive both keys.
                        var keyPos = secureOldStrem.Header.KeyIndex;
                        var aes = SecureKeys.CorrectKey(keyPos);
                        var oldKey = await cs.CreateOldContentUniqueDeviceKey(keyValue, aes, credential.Login);
                        var newKey = await cs.CreateContentUniqueDeviceKey(keyValue, aes);

                        await cs.ReencryptWithNewKey(cs.AesKeyFromString(oldKey),
                                                                cs.AesKeyFromString(newKey),
                                                                secureOldStrem,
                                                                newFile);
                    }

                    // Set only after the using block has disposed all three streams, so the
                    // original and temp files are closed before the delete and rename.
                    pass = true;
                }
                catch (Exception)
                {
                    await fs.File.Delete(tempName);
                }

                if (pass)
                {
                    await fs.File.Delete(file);
                    await fs.File.Rename(tempName, file).ConfigureAwait(false);
                    break;
                }
            }
        }

        /// <summary>
        /// Scales the stored download limits by the benchmark capacity as a percentage, rounding half
        /// up and never below 1. Example: capacity 50 with limit 5 gives 2.5+0.5 = 3; capacity 10
        /// with limit 3 gives 0.8 → 0 → 1.
        /// </summary>
        async Task UpdateDownloadLimit()
        {
            var service = Mvx.IoCProvider.Resolve<IBenchmarkService>();
            var capacityPercent = await service.ProcessCapacity();

            var maxDownloads = await this.ConfigManager.GetValue<int>(ConfigType.MAX_DOWNLOADS, true);
            var maxRichDownloads = await this.ConfigManager.GetValue<int>(ConfigType.MAX_RICH_DOWNLOADS, true);

            // Capacity above 100 is not capped, so limits can also grow: capacity 150 with limit 4
            // gives 6.5 → 6.
            var factor = capacityPercent / 100f;
            var tempDownloads = (int)((maxDownloads * factor) + 0.5f);
            var tempRich = (int)((maxRichDownloads * factor) + 0.5f);

            var download = Math.Max(1, tempDownloads);
            var rich = Math.Max(1, tempRich);


            // The scaled values are kept for this run only, so the stored limits stay as configured
            // and each start scales them afresh.
            AppSettings.Set(ConfigType.MAX_DOWNLOADS, download);
            AppSettings.Set(ConfigType.MAX_RICH_DOWNLOADS, rich);
        }

        /// <summary>
        /// Registration is synchronous; the returned completed task only lets StartModel await it
        /// alongside the other steps.
        /// </summary>
        Task RegisterDefaultPlugins()
        {
            var pluginService = Mvx.IoCProvider.Resolve<IWebviewPluginService>();
            pluginService.RegisterDefault("NavigationAccessPlugin", typeof(INavigationAccessPlugin));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A CustomInitShelf type takes precedence. It is opened with the assembly-qualified names
        /// of this view model and of the InitShelf view model, under requestViewModel and
        /// nextViewModel. Otherwise the InitShelf type is opened directly, and if neither exists no
        /// navigation happens.
        /// </summary>
        internal async Task LoadCorrectView()
        {
            var viewModelType = FindInitViewModel(typeof(InitShelfAttribute));
            var custom = FindInitViewModel(typeof(CustomInitShelfAttribute));

            var nav = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            if (custom != null)
            {
                Dictionary<String, String> param = new Dictionary<string, string>();
                param.Add("requestViewModel", this.GetType().AssemblyQualifiedName);
                param.Add("nextViewModel", viewModelType.AssemblyQualifiedName);
                await nav.Navigate(custom, param);
            }
            else if (viewModelType != null)
            {
                await nav.Navigate(viewModelType);
            }
        }

        /// <summary>
        /// Searches only IXVELIOAssemblies. An assembly whose exported types throw is skipped
        /// silently, and the first match in assembly order wins.
        /// </summary>
        private Type FindInitViewModel(Type att)
        {
            List<Type> providers = new List<Type>();
            foreach (Assembly assembly in AssembliesUtility.IXVELIOAssemblies)
            {
                try
                {
                    var temp = assembly.ExportedTypes.WithAttribute(att);
                    providers.AddRange(temp);
                }
                catch (Exception)
                {
                }
            }

            return providers.FirstOrDefault();
        }
    }
}
