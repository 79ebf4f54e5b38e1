/*
 * Turns a JSON document with optional "services" and "configs" arrays into URL service models and
 * config models. Wrapper classes bound by Json.NET forward each JSON property into a model they
 * create in their constructor, so deserializing the wrappers fills the models directly.
 * EnumSerializer keeps an enum name with no matching member from failing the whole document.
 * Resolve then copies the filled models into ConfigModels and ServiceModels for a caller to store.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using SQLite;

namespace CyriLia.Framework.Config
{
    [InstanceIoC]
    public class ConfigParser : IConfigParser
    {
        /// <summary>
        /// Appended to by every Resolve call and never cleared, so one instance used for two
        /// documents holds the models of both.
        /// </summary>
        public List<IConfigModel> ConfigModels { get; private set; }

        public List<IUrlServiceModel> ServiceModels { get; private set; }

        public DateTime LastUpdate { get; private set; }

        public string AppToken { get; private set; }

        public ConfigParser()
        {
            this.ConfigModels = new List<IConfigModel>();
            this.ServiceModels = new List<IUrlServiceModel>();
        }

        public async Task<bool> Resolve(string json)
        {
            var status = true;

            try
            {
                // A JSON body of null gives a null configs object, and the next line then throws,
                // which ends as a failed resolve.
                var configs = JsonConvert.DeserializeObject<ConfigDeserializer>(json);

                //parser of services
                if (configs.Services != null)
                {
                    foreach (var item in configs.Services)
                    {
                        // Each parameter is attached to its service before the service is listed.
                        // A service with no "parameters" array has null Params, and the whole
                        // resolve then fails.
                        foreach (var param in item.Params)
                        {
                            await item.Model.AddParameter(param.Model);
                        }

                        this.ServiceModels.Add(item.Model);
                    }
                }

                //parser of configs
                if (configs.Configs != null)
                {
                    foreach (var item in configs.Configs)
                    {
                        this.ConfigModels.Add(item.Model);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is reported as a crash and turns into false. Models added before the
                // failure stay in the lists.
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.Crash;
                message.Data = e;
                message.Send();
                status = false;
            }

            return status;
        }
    }

    public class ServiceDeserializer
    {
        public UrlServiceModel Model { get; set; }

        public ServiceDeserializer()
        {
            this.Model = new UrlServiceModel();
        }

        [JsonProperty("name")]
        [SQLite.Ignore]
        [JsonConverter(typeof(EnumSerializer))]
        public ServiceType Name { get => this.Model.ServiceType; set => this.Model.ServiceType = value; }

        [JsonProperty("url")]
        [SQLite.Ignore]
        public string Uri { get => this.Model.InternalUrl; set => this.Model.InternalUrl = value; }

        [JsonProperty("method")]
        [SQLite.Ignore]
        [JsonConverter(typeof(EnumSerializer))]
        public DownloadMethod DownloadMethod { get => this.Model.HttpMethod; set => this.Model.HttpMethod = value; }

        [JsonProperty("parameters")]
        [SQLite.Ignore]
        public List<ParameterSerializer> Params { get; set; }
    }

    public class EnumSerializer : StringEnumConverter
    {
        /// <summary>
        /// An enum name with no matching member is reported and mapped to the enum's default (zero)
        /// value instead of throwing, so one bad entry does not abort the document.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (Exception e)
            {
                var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                message.Type = SystemMessageType.Crash;
                message.Data = e;
                message.Send();
                return Activator.CreateInstance(objectType);
            }
        }
    }

    public class ConfigDeserialier
    {
        public IConfigModel Model { get; set; }

        public ConfigDeserialier()
        {
            this.Model = new ConfigModel();
        }

        [JsonProperty("name")]
        [SQLite.Ignore]
        [JsonConverter(typeof(EnumSerializer))]
        public ConfigType Type { get => this.Model.ConfigType; set => this.Model.ConfigType = value; }

        [JsonProperty("value")]
        [SQLite.Ignore]
        public string Value { get => this.Model.Value; set => this.Model.Value = value; }
    }

    public class ParameterSerializer
    {
        public UrlParameterModel Model { get; set; }

        public ParameterSerializer()
        {
            // Parameters read from JSON are marked Dynamic.
            this.Model = new UrlParameterModel { Dynamic = true };
        }

        [JsonProperty("key")]
        [SQLite.Ignore]
        public string JsonKey { get => this.Model.Key; set => this.Model.Key = value; }

        /// <summary>
        /// Deserialization writes through Model.Value, while reading comes from
        /// Model.InternalValue.
        /// </summary>
        [JsonProperty("value")]
        [SQLite.Ignore]
        public string JsonValue { get => this.Model.InternalValue; set => this.Model.Value = value; }

        [JsonProperty("type")]
        [SQLite.Ignore]
        public string JsonType { get => this.Model.InternalType; set => this.Model.InternalType = value; }
    }

    /// <summary>
    /// Root of the document. An absent array stays null, and Resolve skips it.
    /// </summary>
    public class ConfigDeserializer
    {
        [JsonProperty("services")]
        public List<ServiceDeserializer> Services { get; set; }

        [JsonProperty("configs")]
        public List<ConfigDeserialier> Configs { get; set; }
    }
}
