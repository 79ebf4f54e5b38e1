/*
 * Reads the plugin configuration and hands its license details to a subclass's Initialize. The
 * constructor subscribes to system messages and then starts a first load. Later configuration
 * messages start the load again. A one-slot semaphore makes each load wait for the one before it,
 * so Initialize calls do not overlap.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;

namespace ZenvaLix.Portable
{
    public abstract class RadaeeConfigureCommon : IRadaeeConfigure
    {
        private IRDPSystemMessage systemMessage;
        private IConfigManager configManager;
        /// <summary>
        /// A count of 1 lets only one UpdateConfig body run at a time.
        /// </summary>
        private SemaphoreSlim semaphore;


        public abstract void Initialize(string companyLicense, string companyName, string companyEmail);

        public bool LicenseEnterprise { get; set; }

        public RadaeeConfigureCommon(IRDPSystemMessage systemMessage, IConfigManager configManager)
        {
            this.systemMessage = systemMessage;
            this.configManager = configManager;

            semaphore = new SemaphoreSlim(1);

            RegisterDelegate();
            UpdateConfig();
        }

        private void RegisterDelegate()
        {
            systemMessage.NewMessage += SystemMessage_NewMessage;
            systemMessage.Subscribe();
        }

        /// <summary>
        /// Only the two configuration message types start a reload, and any other type is ignored.
        /// </summary>
        private void SystemMessage_NewMessage(object obj)
        {
            var systemMessage = obj as IRDPSystemMessage;
            if (systemMessage == null) return;
            switch (systemMessage.Type)
            {
                case SystemMessageType.ConfigurationsUpdated:
                case SystemMessageType.CONFIG:
                    UpdateConfig();
                    break;
            }
        }

        /// <summary>
        /// Because this is async void, the constructor does not wait for it, so Initialize may run
        /// after construction has returned.
        /// </summary>
        private async void UpdateConfig()
        {
            await semaphore.WaitAsync();
            try
            {
                var configContent = await configManager.GetPluginConfigContent();

                // Empty content returns early, so Initialize is not called again.
                if (string.IsNullOrWhiteSpace(configContent)) return;


                var listValue = JsonConvert.DeserializeObject(configContent);

                var jsonList = (Newtonsoft.Json.Linq.JArray)listValue;

                if (jsonList == null || jsonList.Count == 0) return;

                var items = jsonList.ToObject<System.Collections.Generic.Dictionary<string, object>[]>();

                // Selects the entry whose "name" is "ZenvaLix" and takes its values in dictionary
                // enumeration order.
                var objValue = Array.Find(items, m => m["name"].ToString() == "ZenvaLix").Values;


                // Values at positions 3, 1 and 2 become the license, the company name and the
                // email.
                Initialize(objValue.ElementAtOrDefault(3)?.ToString(), objValue.ElementAtOrDefault(1)?.ToString(), objValue.ElementAt(2)?.ToString());

            }
            catch (Exception)
            {

            }
            finally
            {
                // Releasing in finally frees the slot after an early return or an exception, so
                // later loads can still run.
                semaphore.Release();
            }
        }
    }
}
