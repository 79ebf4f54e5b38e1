/*
 * Compile-time string constants shared across the app: file names, two device header names, the
 * keys used to pass arguments, and two page labels.
 */
namespace CyriLia.Framework.Config
{
    public class ConfigConstants
    {
        public const string LogConfig = "log4net.xml";
        
        public const string DatabaseFile = "ixvelioDatabase_v2.sqlite";

        public const string CordovaJsFile = "cordova.js";

        /// <summary>
        /// These two header names are kept apart, so a global device identifier and a per-device
        /// identifier can be sent side by side.
        /// </summary>
        public const string HeaderGlobalIdentifier = "UniqueGlobalDeviceIdentifier";
        public const string HeaderDeviceIdentifier = "UniqueDeviceIdentifier";

        /// <summary>
        /// Key names under which device, token, app id, app version and edition id are passed as
        /// arguments.
        /// </summary>
        public const string DeviceArgKey = "device";
        public const string AppTokenArgKey = "token";
        public const string AppIdArgKey = "appId";
        public const string AppVersionArgKey = "appVersion";
        public const string EditionIdArgKey = "editionId";

        public const string PageWaitingDownload = "Aguarde";
        public const string PageDownloading = "Baixando";

    }
}
