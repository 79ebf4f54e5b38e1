/*
 * Exposes client configuration to the JavaScript side through bridge commands, each answered on
 * the command's callback id. The constructor stores the config manager and builds the list of
 * types that SetConfig may write. SetConfig and GetConfig turn a type name from the command into a
 * ConfigType and then save or read through the manager. ChangeSubDomain writes SubDomainResource
 * directly. Failures come back as ERROR or JSON_EXCEPTION instead of being thrown.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IApplicationPluginCommon))]
    public class ApplicationPluginCommon : BaseCordovaPlugin, IApplicationPluginCommon
    {
        private IConfigManager ConfigManager { get; set; }

        /// <summary>
        /// Only SetConfig checks this list; GetConfig reads any type that parses, and
        /// ChangeSubDomain writes without checking it.
        /// </summary>
        private List<ConfigType> ConfigurableList { get; set; }

        public ApplicationPluginCommon(IConfigManager configManager)
        {
            this.ConfigManager = configManager;

            // Built in the constructor, so the list is filled before any command can arrive.
            this.SetupConfigurableList();
        }

        private void SetupConfigurableList()
        {
            this.ConfigurableList = new List<ConfigType>
            {
                ConfigType.PublicationsOrder,
                ConfigType.PublicationsOwnersOrder,
                ConfigType.PublicationsOwnersFilter,
                ConfigType.SubDomainResource
            };
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Changes the client ixvelioJS sub domain.  (Related to js code)
        /// </summary>
        /// <param name="command">Sub domain</param>
        public async void ChangeSubDomain(ICDVCommand command)
        {
            try
            {
                // A command with no arguments throws here, and the catch reports it as
                // JSON_EXCEPTION.
                var subDomain = command.Arguments[0];

                await this.ConfigManager.SaveConfig(ConfigType.SubDomainResource, subDomain);

                this.ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception)
            {
                this.ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Sets the client configuration.
        /// </summary>
        /// <param name="command">(configType,Value) Your config</param>
        public async void SetConfig(ICDVCommand command)
        {
            try
            {
                var configTypeKey = command.Arguments[0];
                var configValue = command.Arguments[1];

                // Parsing ignores case, so "publicationsorder" gives PublicationsOrder. An unknown
                // name throws, and the catch reports JSON_EXCEPTION.
                var configType = (ConfigType)Enum.Parse(typeof(ConfigType), configTypeKey, true);

                // A name that parses but is not in the list, for example a type other than the
                // four listed, is answered with ERROR and nothing is saved.
                if (this.ConfigurableList.Contains(configType))
                {
                    await this.ConfigManager.SaveConfig(configType, configValue);
                    this.ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
                    // Without this return, the ERROR response below would also be sent after OK.
                    return;
                }

                this.ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
            catch (Exception)
            {
                this.ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Gets the client configuration.
        /// </summary>
        /// <param name="command">Configuration parameter you want to get</param>
        public async void GetConfig(ICDVCommand command)
        {
            try
            {
                var configTypeKey = command.Arguments[0];

                var configType = (ConfigType)Enum.Parse(typeof(ConfigType), configTypeKey, true);

                // This check is not limited to ConfigurableList; any parsed type is read.
                IConfigModel config = await this.ConfigManager.GetConfig(configType);

                if (config != null)
                {
                    var value = config.Value;
                    // A stored value that is not a string becomes null through the as cast.
                    this.ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, value as string);
                    return;
                }

                // A missing config is reported as success, with the literal text "null" as its
                // value.
                this.ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "null");
            }
            catch (Exception)
            {
                this.ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }
    }
}
