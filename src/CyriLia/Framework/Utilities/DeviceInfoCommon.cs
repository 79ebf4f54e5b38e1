/*
 * Platform device-info classes build on this class and implement the abstract members. Orientation
 * changes are published in two calls, will-update then updated, each as an
 * IxvelioMessageInteraction carrying the orientation as its Data. The user agent and the memory
 * percentage are derived from platform values. The service-list and shelf addresses are found
 * through IUrlService by service type. The file system and config manager are resolved from the
 * container on each read, not held.
 */
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Utilities
{
    /// <summary>
    /// Device facts shared by the platforms: the preference keys the info screens read, the
    /// orientation state and messages, and the values built from the others. Each platform supplies
    /// the rest.
    /// </summary>
    public abstract class DeviceInfoCommon
    {
        /// <summary>
        /// These strings are the stored key names, so changing one breaks the match with whatever
        /// reads that value.
        /// </summary>
        public const string AppServiceKey = "app_service";
        public const string DeviceUdidKey = "device_udid";
        public const string ShelfVersionKey = "shelf_version";
        public const string CompilationHashsKey = "compilation_hashs";
        public const string FrameworkVersionKey = "framework_version";
        public const string ManualCommandKey = "manual_command";

        /// <summary>
        /// Free bytes below which the app has no room for its components (50 MB).
        /// </summary>
        protected const long DiskSpaceThreshold = 50L * 1024 * 1024;

        /// <summary>
        /// An orientation every screen is forced to, or Undefined to follow the device.
        /// </summary>
        public static InterfaceOrientation ForceOrientation { get; set; }

        protected string _rootDir;
        /// <summary>
        /// Starts with both flags combined, so portrait and landscape are both allowed until the
        /// setter narrows the set.
        /// </summary>
        protected InterfaceOrientation orientationSupported = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;

        /// <summary>
        /// Resolved on every read, so the service only has to be registered by first use, not when
        /// this object is built.
        /// </summary>
        protected IRDPFileSystem FileSystem => Mvx.IoCProvider.Resolve<IRDPFileSystem>();

        protected IConfigManager ConfigManager => Mvx.IoCProvider.Resolve<IConfigManager>();

        public abstract ICoreSize GetScreenSize();
        public abstract float TotalMemory { get; }
        public abstract float UsageMemory { get; }
        /// <summary>
        /// Usage 1.5 with total 6 gives 1.5 * 100 / 6 = 25. A total of zero or below returns 0
        /// instead of dividing.
        /// </summary>
        public virtual float MemoryPorcUsage => TotalMemory > 0 ? UsageMemory * 100 / TotalMemory : 0;
        public abstract bool LowMemory { get; }
        public abstract string DefaultAssetPath { get; }
        /// <summary>
        /// By default the name is the model; a platform may override it.
        /// </summary>
        public virtual Task<string> DeviceName() => DeviceModel();

        public virtual async Task<string> UserAgent()
        {
            // Shape is type/version (model): a device type T with version 10 and model M gives
            // "T/10 (M)". The two awaits run one after the other.
            return $"{DeviceType}/{await DeviceVersion().ConfigureAwait(false)} ({await DeviceModel().ConfigureAwait(false)})";
        }

        public abstract Task<string> DeviceModel();
        public abstract string Udid { get; }
        public abstract string DeviceUdid { get; }
        public abstract string OldDeviceUdid { get; }
        public abstract Task<string> DeviceVersion();
        public abstract DeviceType DeviceType { get; }
        public abstract string RootDir { get; }
        public abstract string SystemDir { get; }
        public abstract string CacheDir { get; }
        public abstract string TemplatesDir { get; }
        public abstract string RichPacksDir { get; }
        public abstract string GetEditionDir(int editionId);
        public abstract Task<string> ReadAsset(string assetName);
        public abstract Task<string> ExistsAsset(string pathName, bool absolute = false);
        public abstract string GetSystemProxy();
        public abstract Task RemoveAllCookies();
        public abstract InterfaceOrientation InterfaceOrientation { get; }

        public virtual InterfaceOrientation OrientationSupported
        {
            get => orientationSupported;
            set => orientationSupported = value;
        }

        public virtual void DeviceOrientationWillUpdate(InterfaceOrientation orientation)
        {
            // Only subscribers of IxvelioMessageInteraction receive this, with the new orientation
            // as Data.
            IxvelioMessageInteraction.Send(IXVELIOMessageType.WillUpdateInterfaceOrientation, orientation);
        }

        public virtual void DeviceOrientationUpdated(InterfaceOrientation orientation)
        {
            // The second step of the pair, sent once the new orientation has been applied.
            IxvelioMessageInteraction.Send(IXVELIOMessageType.DidUpdatedInterfaceOrientation, orientation);
        }

        public abstract void OpenExternalUrl(string url, bool useModal = true);
        public abstract int AdjustDpi(int px);
        public abstract float AdjustDpi(float px);
        public abstract float ScreenDensity { get; }
        public abstract long TotalDisk { get; }
        public abstract long UsageDisk { get; }
        public abstract long FreeDisk { get; }
        public abstract bool SuficientAppSpace();
        public bool AppInBackground { get; set; }
        public virtual bool AccessibilityEnabled => false;
        public abstract Task<string> ManualCommand { get; }

        /// <summary>
        /// Stores the values the info screens show.
        /// </summary>
        public abstract Task UpdateNativeAppSettings();

        /// <summary>
        /// The address the service list is read from.
        /// </summary>
        protected async Task<string> ApplicationConfigUri()
        {
            // Null when IUrlService knows no GetList service; otherwise the service's own Url call
            // supplies the address.
            var service = await Mvx.IoCProvider.Resolve<IUrlService>().ServiceInfo(ServiceType.GetList).ConfigureAwait(false);
            return service == null ? null : await service.Url().ConfigureAwait(false);
        }

        /// <summary>
        /// The address the shelf template is read from.
        /// </summary>
        protected async Task<string> ShelfUri()
        {
            // Same lookup for the Newsstand service, and also null when that service is unknown.
            var service = await Mvx.IoCProvider.Resolve<IUrlService>().ServiceInfo(ServiceType.Newsstand).ConfigureAwait(false);
            return service == null ? null : await service.Url().ConfigureAwait(false);
        }
    }
}
