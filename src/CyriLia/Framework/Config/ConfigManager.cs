/*
 * Reads and writes typed configuration values kept as repository rows, one row per ConfigType.
 * Reads go through GetRepositoryConfigModel, which serves a semaphore-guarded in-memory cache and
 * falls back to a repository query. The public getters then drop any row whose IsValid check
 * fails, deleting it from storage and cache, so callers see null and fall back to a default.
 * Writes go through SaveConfig, which inserts or updates the row, evicts the cached copy so the
 * next read queries again, and raises ConfigUpdated. Most public entry points treat
 * ConfigType.Reader as ConfigType.EBookReader.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Model;
using SQLite;
using System.Threading;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyriLia.Framework.Config
{
    [LazySingletonIoC]
    public class ConfigManager : IConfigManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigManager));

        /// <summary>
        /// Holds only rows that were actually found, so a type with no stored row is queried from
        /// the repository on every read.
        /// </summary>
        private readonly Dictionary<ConfigType, ConfigModel> cache;
        /// <summary>
        /// Single-slot semaphore that serializes cache lookups, inserts and evictions, together
        /// with the repository query in GetRepositoryConfigModel.
        /// </summary>
        private readonly SemaphoreSlim semaphore;
        private readonly IRepository repository;

        public event ConfigHandler ConfigUpdated;

        public ConfigManager(IRepository repository)
        {
            this.repository = repository;
            this.cache = new Dictionary<ConfigType, ConfigModel>();
            this.semaphore = new SemaphoreSlim(1);
        }

        public Task<IConfigModel> GetConfig(ConfigType type)
        {
            return this.GetConfig(type, true);
        }

        public async Task<T> GetValue<T>(ConfigType type, bool useAppSettingsDefault = true)
        {
            // Reader and EBookReader share one stored row, so the alias is mapped before the
            // lookup.
            if (type == ConfigType.Reader)
                type = ConfigType.EBookReader;

            var model = await this.GetConfig(type, true).ConfigureAwait(false);

            // With no valid row, the AppSettings default is used, or default(T) when
            // useAppSettingsDefault is false.
            if (model == null)
                return useAppSettingsDefault ? AppSettings.Get<T>(type) : default(T);

            // Stored values are strings and are converted by target type: "true" gives true for
            // bool, "42" gives 42 for int, and an enum member's name parses to that member. Any
            // other T falls through to default(T). A failed conversion, such as "abc" for int,
            // reports a crash and returns default(T), not the AppSettings default.
            try
            {
                if (typeof(T) == typeof(bool))
                    return (T)(object)Convert.ToBoolean(model.Value);

                if (typeof(T) == typeof(int))
                    return (T)(object)Convert.ToInt32(model.Value);

                if (typeof(T) == typeof(string))
                    return (T)(object)model.Value;

                if (typeof(T).IsEnum)
                {
                    // A name that does not parse leaves the enum's default (zero) value, after a
                    // crash report.
                    var value = default(T);

                    try
                    {
                        value = (T)Enum.Parse(typeof(T), model.Value);
                    }
                    catch (Exception e)
                    {
                        IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                    }

                    return value;
                }
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
            }

            return default(T);
        }

        public async Task<IConfigModel> GetConfig(ConfigType type, object defaultValue)
        {
            if (type == ConfigType.Reader)
                type = ConfigType.EBookReader;

            // A valid stored row wins over defaultValue.
            var configModel = await GetConfig(type, true).ConfigureAwait(false);

            if (configModel != null)
                return configModel;

            // The fallback model is built from defaultValue via Convert.ToString. It is signed but
            // neither inserted nor cached, so every call without a stored row builds a new one.
            configModel = new ConfigModel
            {
                ConfigType = type,
                Value = Convert.ToString(defaultValue)
            };
            configModel.Signature = configModel.ComputeSignature();

            return configModel;
        }

        private async Task<IConfigModel> GetRepositoryConfigModel(ConfigType type)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);

            ConfigModel configModel;
            try
            {
                // Only a cache hit skips the query, and a null query result is not cached.
                if (!cache.TryGetValue(type, out configModel))
                {
                    configModel = await repository.QueryFirst<ConfigModel>(model => model.ConfigType == type).ConfigureAwait(false);

                    if (configModel != null)
                        cache.Add(type, configModel);
                }
            }
            finally
            {
                // The semaphore is released even if QueryFirst throws.
                semaphore.Release();
            }

            return configModel;
        }

        private async Task<IConfigModel> GetConfig(ConfigType type, bool checkConfigHash)
        {
            try
            {
                var result = await GetRepositoryConfigModel(type).ConfigureAwait(false);

                if (!checkConfigHash)
                    return result;

                if (result == null)
                    return null;

                if (result.IsValid())
                    return result;

                // A row failing IsValid is removed from storage and then evicted from the cache.
                // The next read queries again, and callers get null instead of the rejected value.
                await result.Delete().ConfigureAwait(false);

                await semaphore.WaitAsync().ConfigureAwait(false);

                if (cache.ContainsKey(result.ConfigType))
                    cache.Remove(result.ConfigType);

                semaphore.Release();
                return null;
            }
            catch (Exception e)
            {
                // Any failure, from the query or from the delete, is reported and logged and
                // yields null, the same as a missing row.
                IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                Log.Error(e);
                return null;
            }
        }

        public async Task<IConfigModel> SaveConfig(ConfigType type, string value)
        {
            if (type == ConfigType.Reader)
                type = ConfigType.EBookReader;

            // This may return the cached instance, whose fields are then changed in place before
            // being written.
            var config = await GetRepositoryConfigModel(type);
            var insert = false;

            if (config == null)
            {
                config = new ConfigModel();
                insert = true;
            }

            config.Value = value;
            config.ConfigType = type;

            // A new row is inserted and an existing one updated; in both cases Value and
            // ConfigType are set first.
            if (insert)
                await config.Insert();
            else
                await config.Update();

            // The cached entry is evicted after the write, so the next read fetches the stored row
            // again.
            await semaphore.WaitAsync().ConfigureAwait(false);

            if (cache.ContainsKey(type))
                cache.Remove(type);

            semaphore.Release();

            // Listeners are notified only after the row is written, and they receive the saved
            // model.
            ConfigUpdated?.Invoke(this, config);

            return config;
        }

        public Task UpdateConfig(IConfigModel model)
        {
            // Routes through SaveConfig so that the Reader alias, cache eviction and ConfigUpdated
            // all apply.
            return SaveConfig(model.ConfigType, model.Value);
        }

        public async Task<IConfigModel> InsertConfig(ConfigType type, string value)
        {
            if (type == ConfigType.Reader)
                type = ConfigType.EBookReader;

            // Write-once: an existing row is returned unchanged and value is ignored. Only a
            // missing type is saved, which also raises ConfigUpdated.
            var model = await GetRepositoryConfigModel(type).ConfigureAwait(false);

            if (model != null)
                return model;

            model = await SaveConfig(type, value).ConfigureAwait(false);

            return model;
        }

        public async Task Erase()
        {
            // The cache is cleared first, then every stored config row is deleted inside one
            // repository transaction.
            cache.Clear();
            var models = await repository.GetAll<ConfigModel>();
            await repository.InTransaction(i =>
            {
                foreach (var configModel in models)
                {
                    configModel.Delete(i);
                }
            });
        }

        /// <summary>
        /// The modules' settings all come in one config value, the module list, a JSON array of
        /// {name, …} entries (e.g. NorvaNex, EvteLin, IXVELIOMobileCenter, DrabeRa, ZenvaLix).
        /// </summary>
        public Task<string> GetPluginConfigContent()
        {
            return GetValue<string>(ConfigType.Onsignal_Module_Config, true);
        }

        /// <summary>
        /// The module list parsed into one JSON object per module. An empty value gives null; a
        /// value that is not a JSON array reports a crash and gives null.
        /// </summary>
        public async Task<List<dynamic>> LoadConfig()
        {
            var content = await GetPluginConfigContent().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(content))
                return null;

            try
            {
                // The ?. covers content that is the JSON literal null, which deserializes to a
                // null array and so gives a null list.
                return JsonConvert.DeserializeObject<JArray>(content)?.ToObject<List<dynamic>>();
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
                return null;
            }
        }
    }
}
