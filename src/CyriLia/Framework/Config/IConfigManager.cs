using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Config
{
    /// <summary>
    /// Raised with the manager and the config model that changed.
    /// </summary>
    public delegate void ConfigHandler(IConfigManager manager, IConfigModel model);

    public interface IConfigManager
    {
        event ConfigHandler ConfigUpdated;

        Task<IConfigModel> GetConfig(ConfigType type);
        /// <summary>
        /// defaultValue is an object, so the caller must supply a value compatible with the key.
        /// </summary>
        Task<IConfigModel> GetConfig(ConfigType type, Object defaultValue);

        /// <summary>
        /// SaveConfig and InsertConfig both take a string value and return the resulting model.
        /// </summary>
        Task<IConfigModel> SaveConfig(ConfigType type, String value);

        Task UpdateConfig(IConfigModel model);

        Task<IConfigModel> InsertConfig(ConfigType type, String value);

        /// <summary>
        /// With useAppSettingsDefault true, the app settings default is used when no value is
        /// stored. T must match the stored type.
        /// </summary>
        Task<T> GetValue<T> (ConfigType type, Boolean useAppSettingsDefault = true);

        /// <summary>
        /// Erases the stored configuration.
        /// </summary>
        Task Erase();

        /// <summary>
        /// The plugin (module) config as stored: a JSON array with one object per module, each
        /// named by "name"; null or empty when none has been received.
        /// </summary>
        Task<string> GetPluginConfigContent();

        /// <summary>
        /// The module config parsed: one JSON object per module ({name, version, config,
        /// customContent, …}), read by name; null when none is stored or it is not a JSON array.
        /// </summary>
        Task<List<dynamic>> LoadConfig();
    }
}
