/*
 * Base class for push-notification registration: it subscribes to system messages and
 * authentication events, loads its connection and hub settings from the config manager, and
 * registers the current device token with tags describing the app, device and user. A new token, a
 * login, a logout, or a new level from the auth service each leads to Register with the current
 * token. Subclasses supply the actual service calls through the abstract Register and
 * UpdateConfiguration. Registration waits on Initialized and does nothing until a true result is
 * set there.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Push;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Threading;
using System.Threading.Tasks;

namespace DrabeRa
{
    public abstract class NotificationHub : ICorePush
    {
        /// <summary>
        /// Backing field for Token; it is read back through Token when SendToken fires.
        /// </summary>
        object internalToken;
        object message;
        /// <summary>
        /// Incremented on every Register call, so a delayed retry can tell whether a newer
        /// registration has started since.
        /// </summary>
        int registrationVersion;

        readonly IAuthService authService;
        readonly IDeviceInfo deviceInfo;
        readonly IConfigManager configManager;
        readonly IRDPSystemMessage systemMessage;

        public object Token
        {
            get { return this.internalToken; }
            // Every assignment, including null, starts a registration with the active level;
            // Register then ignores a null token.
            set
            {
                this.internalToken = value;
                this.SendToken();
            }
        }
        public object Message
        {
            get { return this.message; }
            set { this.message = value; }
        }
        public string Connection { get; private set; }
        public string Hub { get; private set; }

        /// <summary>
        /// Register awaits this task, so registrations queue up until a result is set; a false
        /// result makes them return without registering.
        /// </summary>
        public TaskCompletionSource<bool> Initialized { get; set; }
        /// <summary>
        /// Starts with one slot, so only one Register call at a time gathers tag values.
        /// </summary>
        public SemaphoreSlim Semaphore { get; set; }

        protected NotificationHub(
            IAuthService authService,
            IRDPSystemMessage systemMessage,
            IConfigManager configManager,
            IDeviceInfo deviceInfo)
        {
            // default not initialized
            this.Initialized = new TaskCompletionSource<bool>();
            this.Semaphore = new SemaphoreSlim(1);

            this.authService = authService;
            this.systemMessage = systemMessage;
            this.configManager = configManager;
            this.deviceInfo = deviceInfo;

            // setup
            this.SetupDelegates();

            // check state
            this.UpdateHubConfig();
        }

        void SetupDelegates()
        {
            this.systemMessage.NewMessage += this.NewMessage;
            this.systemMessage.Subscribe();

            this.authService.AuthenticationSuccess += AuthServiceOnAuthenticationSucess;
            this.authService.AuthenticationLogout += AuthServiceOnAuthenticationLogout;
        }

        void NewMessage(object o)
        {
            var message = o as IRDPSystemMessage;
            if (message == null)
                return;
            // Update-availability and configuration-update messages reload the hub configuration.
            if (message.Type == SystemMessageType.Update_Availability || message.Type == SystemMessageType.ConfigurationsUpdated)
                this.UpdateHubConfig();
        }

        async void SendToken()
        {
            var level = await this.authService.ActiveLevel();

            this.Register(this.Token, level);
        }

        /// <summary>
        /// Request the configuration information from the module manager to 
        /// check for a new configuration.
        /// </summary>
        async void UpdateHubConfig()
        {
            var moduleInformation = await this.configManager.LoadConfig();
            if (moduleInformation == null)
            {
                return;
            }

            // Looks up the entry whose "name" is "DrabeRa"; a missing match becomes an empty
            // dictionary, so the Count check below ends the update.
            Dictionary<string, object> info = moduleInformation.Find(m => m["name"].ToString() == "DrabeRa")?.ToObject<Dictionary<string, object>>() ?? new Dictionary<string, object>();
            if (info == null || info.Count == 0)
            {
                // no information for us
                return;
            }

            // Converts every value to text; a null value stays null.
            var dic = new Dictionary<string, string>();
            foreach (var i in info)
            {
                dic[i.Key] = i.Value?.ToString();
            }

            await this.ProcessModuleInformation(dic);
            // Runs after ProcessModuleInformation so the subclass receives the freshly set
            // Connection and Hub.
            await this.UpdateConfiguration(this.Connection, this.Hub);
        }

        public virtual Task ProcessModuleInformation(Dictionary<string, string> moduleConfigs)
        {
            // The null-conditional only covers a null dictionary; a dictionary without the
            // "connection" or "hub" key throws KeyNotFoundException.
            this.Connection = moduleConfigs?["connection"];
            this.Hub = moduleConfigs?["hub"];

            return Task.FromResult(0);
        }

        void AuthServiceOnAuthenticationLogout()
        {
            // Re-registers without a level, so the tags carry userId:undefined.
            this.Register(this.Token, (ICredentialLevelModel)null);
        }

        void AuthServiceOnAuthenticationSucess(ICredentialLevelModel currentLevel)
        {
            this.Register(this.Token, currentLevel);
        }

        /// <summary>
        /// Registers the specified token.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="level">The level.</param>
        public async void Register(object token, ICredentialLevelModel level)
        {
            // Example: call A takes version 1, and call B takes version 2 before A's retry delay
            // ends; A then sees 2 and stops, leaving B's registration in charge.
            var version = Interlocked.Increment(ref this.registrationVersion);
            var isInitialized = await Initialized.Task;
            if (token == null || !isInitialized)
                return;

            // Held only while tags are built; released in finally, including on the early return
            // from the catch.
            await this.Semaphore.WaitAsync();

            List<string> tags;
            try
            {
            tags = new List<string>
            {
                // app info
                $"appName:{this.ToValidContent(await this.configManager.GetValue<string>(ConfigType.App_Name, true))}",
                $"appId:{this.ToValidContent(await this.configManager.GetValue<string>(ConfigType.App_ID, true))}",
                $"appVersion:{await this.configManager.GetValue<string>(ConfigType.App_Version, true)}",

                // device info
                $"deviceUdid:{this.deviceInfo.Udid}",
                $"deviceModel:{this.ToValidContent(await this.deviceInfo.DeviceModel())}",
                $"deviceType:{this.ToValidContent(this.deviceInfo.DeviceType.ToString())}"
            };

            // user account info
            var uid = level?.UserId ?? "undefined";
            tags.Add($"userId:{uid}");

            }
            catch (Exception)
            {
                // If any value lookup or ToValidContent fails, for example on a null string, no
                // registration or retry happens for this call.
                return;
            }
            finally
            {
                this.Semaphore.Release();
            }

            var result = false;

            try
            {
                result = await this.Register(token, tags);
            }
            catch (Exception){} // register on service

            if (!result)
            {
                // try after 10s again
                await Task.Delay(TimeSpan.FromSeconds(10));
                if (version != Volatile.Read(ref this.registrationVersion))
                    return;
                // Not awaited: the latest failed attempt retries every 10 seconds with the same
                // token and level until the abstract Register returns true.
                this.Register(token, level);
            }
        }

        /// <summary>
        /// Replaces each of the listed separator and symbol characters with an underscore, so "My
        /// App-1" becomes "My_App_1"; a null input throws.
        /// </summary>
        string ToValidContent(string str)
        {
            // replace bad characters according to notification hub doc:
            // https://azure.microsoft.com/en-us/documentation/articles/notification-hubs-routing-tag-expressions

            str = str.Replace(",", "_")
                .Replace(" ", "_")
                .Replace(";", "_")
                .Replace("-", "_")
                .Replace("=", "_")
                .Replace("+", "_")
                .Replace("#", "_")
                .Replace("$", "_")
                .Replace("%", "_")
                .Replace("|", "_")
                .Replace("(", "_")
                .Replace(")", "_");

            return str;
        }

        /// <summary>
        /// Performs the service registration; returning false or throwing makes the caller retry
        /// after 10 seconds.
        /// </summary>
        public abstract Task<bool> Register(object token, List<string> tags);

        /// <summary>
        /// Called after each successful config load with the connection and hub values read from
        /// the module entry.
        /// </summary>
        protected abstract Task UpdateConfiguration(string connection, string hub);
    }
}
