/*
 * Stores service endpoint definitions in the repository, keyed by ServiceType, and turns them into
 * download arguments. Insert and the two Update overloads replace every stored row for a service
 * type with a new one plus its parameters. ServiceInfo reads the first row back, and Convert
 * builds arguments from it. ProcessDynamicUrl replaces colon-prefixed placeholders in a URL
 * through DynamicValue, which looks a key up in config, then in the device info's properties, then
 * in MapSettings.
 */
#region

using ILog = CyriLia.Framework.Log.ILog;
using LogManager = CyriLia.Framework.Log.LogManager;

#region

using MvvmCross;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

#endregion

#endregion

namespace CyriLia.Framework.Net
{
    /// <summary>
    ///     update url controller.
    /// </summary>
    [LazySingletonIoC]
    public class UrlService : IUrlService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof ( UrlService ));

        private readonly IParameterBuilder parameterBuilder;
        private readonly IRepository repository;
        private readonly IDeviceInfo device;
        private readonly IConfigManager configManager;
        private readonly IDownloadManager downloadManager;

        public UrlService ( IParameterBuilder parameterBuilder, IRepository repository, IDeviceInfo device, IConfigManager configManager, IDownloadManager downloadManager)
        {
            this.parameterBuilder = parameterBuilder;
            this.repository = repository;
            this.device = device;
            this.configManager = configManager;
            this.downloadManager = downloadManager;
        }

        /// <summary>
        ///     Creates the parameters.
        /// </summary>
        /// <returns>The parameters.</returns>
        public Task<IParameterBuilder> CreateBaseParams ()
        {
            // Each call returns New() from the injected builder, so each caller starts from its
            // own parameter list.
            return Task.FromResult(parameterBuilder.New());
        }

        public async Task Insert ( ServiceType service, string url, DownloadMethod method, Dictionary<string, string> staticParameters = null,
            Dictionary<string, string> dynamicParameters = null )
        {
            // Leaves an existing definition alone; only a service type with no stored row gets
            // written.
            var exists = await repository.Execute<UrlServiceModel>( model => model.ServiceType == service );
            if ( exists.Count > 0 )
                return;

            await Update(service, url, method, staticParameters, dynamicParameters).ConfigureAwait(false);
        }

        /// <summary>
        ///     Update the specified service.
        /// </summary>
        /// <param name="service">Service.</param>
        public async Task Update ( ServiceType service, string url, DownloadMethod method, Dictionary<string, string> staticParameters = null,
            Dictionary<string, string> dynamicParameters = null)
        {
            // Old rows for this service type are deleted in their own transaction, and the new
            // model's insert afterwards is not part of that transaction.
            var models = await repository.Execute<UrlServiceModel>( model => model.ServiceType == service );
            await repository.InTransaction(transaction =>
            {
                foreach ( var model in models )
                    model.Delete(transaction);
            });
            
            var parameters = new List<IUrlParameterModel>();

            var serviceModel = new UrlServiceModel {HttpMethod = method, ServiceType = service};
            serviceModel.Url(url);
            
            //Adding static params
            if(staticParameters != null)
                foreach ( string key in staticParameters.Keys )
                {
                    var value = staticParameters[key];
                    // Static entries store the literal value and are skipped when null. Dynamic
                    // entries below are flagged Dynamic and keep their text in InternalValue
                    // instead.
                    if ( value != null )
                    {
                        var parameter = new UrlParameterModel {Key = key, Value = value};
                        parameters.Add(parameter);
                    }
                }
            
            //Adding dynamic params
            if(dynamicParameters != null)
                foreach (var key in dynamicParameters.Keys)
                {
                    var value = dynamicParameters[key];
                    var parameter = new UrlParameterModel { Key = key, Dynamic = true, InternalValue = value.ToString() };
                    parameters.Add(parameter);
                }
    
            await serviceModel.AddParameters(parameters);
            await serviceModel.Insert();
        }

        public async Task Update(IUrlServiceModel service)
        {
            var models = await repository.Execute<UrlServiceModel>( model => model.ServiceType == service.ServiceType );
            await repository.InTransaction(transaction =>
            {
                foreach (var model in models)
                    model.Delete(transaction);

                // Deleting the old rows and inserting the new service share one transaction. The
                // parameters follow in a second transaction, after the insert, and each is pointed
                // at the service's Id before its own insert.
                service.Insert(transaction);
            });
            
            var paramenters = await service.Parameters().ConfigureAwait(false);
            await repository.InTransaction(transaction =>
            {
                foreach(var parameter in paramenters)
                {
                    parameter.ServiceId = service.Id;
                    parameter.Insert(transaction);
                }
            });
        }

        public async Task<IUrlServiceModel> ServiceInfo ( ServiceType service )
        {
            return await repository.QueryFirst<UrlServiceModel>( model => model.ServiceType == service )
                .ConfigureAwait(false);
        }

        public async Task<IDownloadArgs> Convert ( IUrlServiceModel service )
        {
            if ( service == null )
                return null;

            // Parameters extracted from the stored URL are kept aside, the URL is stripped with
            // UrlWithoutQuery and written back onto the service model. The extracted parameters
            // are added to the arguments after the stored ones.
            var url = await service.Url();

            //Processa getters no url, caso ainda tenha;
            List<IDownloadParameter> listParams = new List<IDownloadParameter>( url.ExtractParameters());

            url = url.UrlWithoutQuery();
            service.Url(url);

            //Creates a new download instance from the service.
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Method = service.HttpMethod;
            args.Url = url;

            //Set the parameters.
            var parameters = await service.Parameters();
            foreach ( var parameter in parameters )
            {
                var value = await parameter.GetValue();
                args.AddParameter(parameter.Key, value, parameter.Type);
            }

            listParams.ForEach(p => args.AddParameter(p));
            return args;
        }

        /// <summary>
        /// Runs on the thread pool. The first pass allows dots in names and the second does not, so
        /// an unresolved dotted placeholder is tried again by its leading segment: ":a.b" is first
        /// looked up as key "a.b", then ":a" as key "a".
        /// </summary>
        public async Task<string> ProcessDynamicUrl(string url)
        {
            return await Task.Run(async () =>
            {
                var pattern = @"(\:[a-z._A-Z]+\d*)+";
                url = await ApplyRegex(pattern, url);

                pattern = @"(\:[a-z_A-Z]+\d*)+";
                url = await ApplyRegex(pattern, url);

                return url;
            }).ConfigureAwait(false);
        }


        private async Task<string> ApplyRegex(string regex, string content)
        {
            var regexContext = new Regex(regex, RegexOptions.IgnoreCase);
            var newContent = content;
            // Matches come from the text as it was when Match was called, while replacements go
            // into newContent. Every group is visited, including group 0, so ":x:y" is tried as
            // key "xy" and also as "x" and "y" from group 1's captures.
            for (var m = regexContext.Match(newContent); m.Success; m = m.NextMatch())
                for (int i = 0; i < m.Groups.Count; i++)
                {
                    var group = m.Groups[i];
                    foreach (Capture capture in group.Captures)
                        if (!string.IsNullOrEmpty(capture.Value))
                        {
                            var key = capture.ToString().Replace(":", "");
                            try
                            {
                                var newValue = await DynamicValue(key).ConfigureAwait(false);
                                // A null lookup leaves the placeholder in place for a later pass
                                // or for the caller.
                                if (newValue != null)
                                    newContent = newContent.Replace(capture.Value, newValue);
                            }
                            catch (Exception e)
                            {
                                // A failing lookup is logged with the URL and key attached to the
                                // exception data, and leaves that placeholder unchanged while the
                                // loop goes on.
                                log.DebugFormat("Falha ao converter url: {0}", content);
                                e.Data["Url"] = content;
                                e.Data["key"] = key;
                                log.Error(e);
                            }
                        }
                }

            return newContent;
        }

        /// <summary>
        ///     Convert the specified key into a string value.
        /// </summary>
        /// <param name="key">Key.</param>
        public async Task<string> DynamicValue(string key)
        {
            // Starting at empty lets a key that is not a ConfigType still reach the device lookup.
            var result = string.Empty;
            ConfigType type;
            try
            {
                // Keys that are not ConfigType names (case ignored) become Undefined and skip the
                // config lookup.
                type = ParseEnum<ConfigType>(key);
            }
            catch (Exception)
            {
                type = ConfigType.Undefined;
            }

            if (type != ConfigType.Undefined)
                result = await configManager.GetValue<string>(type, true).ConfigureAwait(false);

            // Only an empty string triggers the device lookup; a null from config skips it and
            // goes straight to MapSettings. GetProperty matches the key case-sensitively against a
            // public property of the device info's runtime type.
            if (result?.Equals(string.Empty) == true)
            {
                var prop = device.GetType().GetProperty(key);
                if (prop != null)
                    result = prop.GetValue(device).ToString();
            }

            // MapSettings is the last source, used when both earlier lookups gave null or empty.
            if(string.IsNullOrEmpty(result))
            {
                result = await MapSettings.Get(key);
            }


            return result;
        }

        private T ParseEnum<T> ( string value )
        {
            return (T) Enum.Parse(typeof(T), value, true);
        }
    }
}
