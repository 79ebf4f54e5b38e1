/*
 * Reports application errors and last-session crashes to App Center Crashes and Analytics, using
 * settings from a platform config entry. The constructor subscribes to system messages and starts
 * loading config. Error messages are reported with device, user and user-agent properties.
 * Configuration messages reload the config. Each load looks up the entry named
 * "IXVELIOMobileCenter", builds a user-agent string from its version and starts App Center with
 * its AppCenterAppId, and App Center is started only once.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using CyriLia.Framework;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXVELIOMobileCenter
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IMobileCenterConfigure))]
    public class MobileCenterConfigure : IMobileCenterConfigure
    {
        IRDPSystemMessage systemMessage;
        IConfigManager configManager;
        IDeviceInfo deviceInfo;
        IAuthService authService;
        IInstanceService instanceService;
        SemaphoreSlim semaphore;
        /// <summary>
        /// Set by UpdateConfig; it stays null when no four-part version is seen, and SendException
        /// then sends "undefined".
        /// </summary>
        string userAgent;

        public MobileCenterConfigure(IRDPSystemMessage systemMessage, IConfigManager configManager,
                        IDeviceInfo deviceInfo, IAuthService authService,
                        IInstanceService instanceService)
        {
            this.systemMessage = systemMessage;
            this.configManager = configManager;
            this.deviceInfo = deviceInfo;
            this.authService = authService;
            this.instanceService = instanceService;
            this.semaphore = new SemaphoreSlim(1);
            // Subscribing before the first load means later ConfigurationsUpdated or
            // PLATFORM_CONFIG messages trigger a reload.
            this.RegisterDelegate();
            this.UpdateConfig();

        }

        private void RegisterDelegate()
        {
            this.systemMessage.NewMessage += SystemMessage_NewMessage;
            this.systemMessage.Subscribe();
        }

        private void SystemMessage_NewMessage(object obj)
        {
            // Only IRDPSystemMessage payloads are handled; other objects and message types are
            // ignored.
            if (obj is IRDPSystemMessage)
            {
                IRDPSystemMessage message = (IRDPSystemMessage)obj;
                switch (message.Type)
                {
                    case SystemMessageType.Error:
                        this.RegisterError(message);
                        break;
                    case SystemMessageType.ConfigurationsUpdated:
                    case SystemMessageType.PLATFORM_CONFIG:
                        this.UpdateConfig();
                        break;
                    default:
                        break;
                }              
            } 
        }

        /// <summary>
        /// async void: exceptions after the first await are not observable by the caller; a
        /// missing "IXVELIOMobileCenter" entry leaves reporting unconfigured.
        /// </summary>
        private async void UpdateConfig()
        {
            string appCenterAppId = string.Empty;

            var config = await configManager.LoadConfig();
            if (config != null)
            {
                // dynamic lets customContent.AppCenterAppId be read below without a typed model.
                dynamic appCenterConfg = config.FirstOrDefault(m => m["name"].ToString() == "IXVELIOMobileCenter");
                if (appCenterConfg == null)
                {
                    this.semaphore.Release();
                    return;
                }
                string version = config.FirstOrDefault(m => m["name"].ToString() == "IXVELIOMobileCenter")["version"].ToString();
                string[] versionArray = version.Split('.');
                if (versionArray.Length > 3)
                {
                    string pluginVersion = versionArray[3];
                    this.userAgent = String.Format("v{0}/{1}", version, pluginVersion);
                }
                appCenterAppId = appCenterConfg.customContent.AppCenterAppId;
                // An empty id skips Initialize, leaving App Center unstarted.
                if (!string.IsNullOrEmpty(appCenterAppId))
                {
                    await Initialize(appCenterAppId);
                    this.userAgent = userAgent + "/Debuggable";
                }
                this.semaphore.Release();
            }
            else
            {
                this.semaphore.Release();
               
            }

        }

        private void RegisterError(IRDPSystemMessage msg)
        {
            // Only messages whose Data is an Exception are reported; anything else is dropped
            // without notice.
            var e = msg.Data as Exception;
            if (e == null)
            {
                return;
            }

            this.SendException(e);
        }

        /// <summary>
        /// async void, so callers fire and forget; the empty catch swallows every failure,
        /// including one from ActiveLevel, so reporting never throws back into the message handler.
        /// </summary>
        private async void SendException(Exception e)
        {
            if (e == null)
            {
                return;
            }
            try
            {
                // The whole exception goes to TrackError, but StackTrace and Message come from the
                // innermost cause: a wrapper around an IOException reports the IOException's
                // message.
                var innermost = InnermostException(e);
                ICredentialLevelModel cred = await this.authService.ActiveLevel();
                Dictionary<string, string> properties =
                    new Dictionary<string, string>
                    {
                        { "DeviceUdid", this.deviceInfo.Udid },
                        { "UserId", cred?.UserId ?? "undefined" },
                        { "User-Agent", this.userAgent ?? "undefined" },
                        { "StackTrace", innermost.StackTrace },
                        { "Message", innermost.Message }
                    };
                Crashes.TrackError(e, properties);
                // Also logs an Analytics event named "Exception" with the same properties.
                Analytics.TrackEvent(typeof(Exception).Name, properties);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows InnerException links recursively: for A wrapping B wrapping C it returns C; null
        /// input returns null.
        /// </summary>
        private Exception InnermostException(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            if (exception.InnerException == null)
            {
                return exception;
            }

            return this.InnermostException(exception.InnerException);
        }

        public async Task Initialize(string key)
        {
            // App Center is started at most once; later calls, such as from a config reload,
            // return at once.
            if (AppCenter.Configured)
            {
                return;
            }

            try
            {
                AppCenter.Start(key, typeof(Analytics), typeof(Crashes));
                AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Error;

                // After starting, the previous session's crash is forwarded if there was one; a
                // null report passes null, and SendException then returns early.
                var report = await Crashes.GetLastSessionCrashReportAsync();

                this.SendException(report?.Exception);
            }
            catch (Exception)
            {
            }
        }
    }
}
