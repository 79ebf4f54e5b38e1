/*
 * Platform abstraction over device facts and services: screen size, memory and disk figures,
 * identifiers, app directories, assets, cookies, orientation, external URLs, density and app
 * state. Device name, user agent, model, version, asset reads, cookie removal and settings updates
 * are asynchronous; the rest are synchronous members.
 */
namespace CyriLia.Framework.Utilities
{
    using System.Threading.Tasks;

    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Utilities.Enum;

    public interface IDeviceInfo
    {
        ICoreSize GetScreenSize();
        float TotalMemory { get; }
        float UsageMemory { get; }
        float MemoryPorcUsage { get; }
        bool LowMemory { get; }
        string DefaultAssetPath { get; }
        Task<string> DeviceName();
        Task<string> UserAgent();
        Task<string> DeviceModel();

        /// <summary>
        /// Udid is the identifier without an Obsolete mark; DeviceUdid and OldDeviceUdid are marked
        /// Obsolete, so each use compiles with a warning.
        /// </summary>
        string Udid { get; }

        [System.Obsolete]
        string DeviceUdid { get; }

        [System.Obsolete]
        string OldDeviceUdid { get; }

        Task<string> DeviceVersion();
        Config.DeviceType DeviceType { get; }

        string RootDir { get; }

        string SystemDir { get; }

        string CacheDir { get; }

        string TemplatesDir { get; }

        string RichPacksDir { get; }
        string GetEditionDir(int editionId);

        Task<string> ReadAsset(string assetName);


        /// <summary>
        /// Indica se um Asset existe
        /// </summary>
        /// <returns>path eh relative(na assembly) ou absoluto ou nada</returns>
        Task<string> ExistsAsset(string pathName, bool absolute = false);

        string GetSystemProxy();

        Task RemoveAllCookies();

        InterfaceOrientation InterfaceOrientation { get; }

        /// <summary>
        /// InterfaceOrientation is a flags enum, so this settable value can hold Portrait and
        /// Landscape together, which is 3.
        /// </summary>
        InterfaceOrientation OrientationSupported { get; set; }

        void DeviceOrientationWillUpdate(InterfaceOrientation orientation);
        void DeviceOrientationUpdated(InterfaceOrientation orientation);

        void OpenExternalUrl(string url, bool useModal = true);

        /// <summary>
        /// Coverte px em dp
        /// </summary>
        /// <returns>The DPI.</returns>
        /// <param name="px">Px.</param>
        int AdjustDpi(int px);
        /// <summary>
        /// Overload resolution picks by argument type: AdjustDpi(5) calls the int form, and
        /// AdjustDpi(5f) calls this float one.
        /// </summary>
        float AdjustDpi(float px);
        float ScreenDensity { get; }

        long TotalDisk { get; }
        long UsageDisk { get; }
        long FreeDisk { get; }
        bool SuficientAppSpace();

        bool AppInBackground { get; set; }
        bool AccessibilityEnabled { get; }

        /// <summary>
        /// A property whose value is a Task&lt;string&gt;, so callers await what it returns rather
        /// than reading a string.
        /// </summary>
        Task<string> ManualCommand { get; }

        /// <summary>
        /// Stores what the info screens show (service and shelf addresses, device id, versions).
        /// </summary>
        Task UpdateNativeAppSettings();

        bool UseInternalDisk { get; set; }

        int MaxRenderSize { get; }
    }
}
