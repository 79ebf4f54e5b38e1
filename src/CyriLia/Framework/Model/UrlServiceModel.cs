/*
 * A service endpoint record whose URL is kept encrypted in CryptoInternalUrl. The URL is expanded
 * through IUrlService each time it is read. It owns a list of URL parameters, loaded lazily and
 * inserted or deleted along with the record. Dependencies come from the MvvmCross IoC container,
 * and failures while resolving the URL are reported as error system messages rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Config;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
    public class UrlServiceModel : Repository.Model, IUrlServiceModel
    {
        /// <summary>
        /// Static, so every instance shares one config manager. Assigning through ConfigManager
        /// replaces it for all of them.
        /// </summary>
        private static IConfigManager _configManager;

        [PrimaryKey, AutoIncrement, MergeIgnore]
        public int Id { get; set; }

        public string CryptoInternalUrl { get; set; }

        [Ignore, JsonIgnore]
        public string InternalUrl
        {
            get { return GetCryptValue("CryptoInternalUrl"); }
            set { SetCryptValue("CryptoInternalUrl", value); }
        }

        public ServiceType ServiceType { get; set; }

        public DownloadMethod HttpMethod { get; set; }

        internal IConfigManager ConfigManager
        {
            get { return _configManager ?? (_configManager = Mvx.IoCProvider.Resolve<IConfigManager>()); }
            set { _configManager = value; }
        }

        /// <summary>
        /// An empty or null stored URL is returned as is. Otherwise the dynamic URL is processed.
        /// If processing throws, the exception gets the raw URL and ServiceType in its Data, is
        /// sent as an error message, and the method returns null.
        /// </summary>
        public async Task<string> Url()
        {
            if (!string.IsNullOrEmpty(InternalUrl))
            {
                var urlService = Mvx.IoCProvider.Resolve<IUrlService>();
                string url;
                try
                {
                    url = await urlService.ProcessDynamicUrl(InternalUrl).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    ex.Data["InternalUrl"] = InternalUrl;
                    ex.Data["Type"] = ServiceType;
                    var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                    message.Type = SystemMessageType.Error;
                    message.Data = ex;
                    message.Send();
                    url = null;
                }
                return url;
            }
            else
            {
                return InternalUrl;
            }
        }

        /// <summary>
        /// This stores the raw URL, which is encrypted by the InternalUrl setter. No processing
        /// happens here.
        /// </summary>
        public void Url(string newUrl)
        {
            InternalUrl = newUrl;
        }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<UrlParameterModel /*it doesn't support the interface*/> InternalParameters { get; set; }

        /// <summary>
        /// The empty list passed as default is meant to cover a record with no stored children.
        /// Once loaded, the same list instance is reused.
        /// </summary>
        private async Task<List<UrlParameterModel>> GetOrCreateInternalParameters()
        {
            if (InternalParameters == null)
                InternalParameters =
                    await
                        GetChildrenReference<List<UrlParameterModel>>(nameof(InternalParameters),
                            defaultObject: new List<UrlParameterModel>()).ConfigureAwait(false);

            return InternalParameters;
        }

        public async Task<List<IUrlParameterModel>> Parameters()
        {
            // The caller gets a new list, so adding to or removing from it does not change the
            // model; AddParameter and RemoveParameter act on the real list.
            return new List<IUrlParameterModel>(await GetOrCreateInternalParameters().ConfigureAwait(false));
        }

        public async Task AddParameter(IUrlParameterModel parameter)
        {
            var parameters = await GetOrCreateInternalParameters().ConfigureAwait(false);
            // Keys must be unique. A parameter whose key is already present is dropped silently,
            // so the first value added wins.
            if (parameters.Find(model => model.Key == parameter.Key) != null)
            {
                return;
            }

            // The cast throws for any IUrlParameterModel that is not a UrlParameterModel.
            parameters.Add((UrlParameterModel)parameter);
        }

        public async Task AddParameters(List<IUrlParameterModel> parametes)
        {
            // Parameters are added one at a time, so duplicate keys within the argument list are
            // also reduced to the first.
            foreach (var urlParameterModel in parametes)
            {
                await AddParameter(urlParameterModel);
            }
        }

        /// <summary>
        /// This removes the parameter by Id from the in-memory list and also deletes its row.
        /// </summary>
        public async Task RemoveParameter(UrlParameterModel model)
        {
            (await GetOrCreateInternalParameters().ConfigureAwait(false))
                .RemoveAll(parameterModel => parameterModel.Id == model.Id);

            await model.Delete().ConfigureAwait(false);
        }

        private T ParseEnum<T>(string value)
        {
            // The name match ignores case, so "get" and "GET" parse the same. An unknown name
            // throws.
            return (T)System.Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// This blocks on Url() and Parameters() through Result. The returned text holds only the
        /// processed URL: a null URL gives "Url: ".
        /// </summary>
        public override string ToString()
        {
            var url = Url().Result;
            var ret = string.Format("Url: {0}", url);

            var myParameters = Parameters().Result;
            myParameters.Sort((model, parameterModel) =>
            {
                var key = model.Key;
                var key1 = parameterModel.Key;

                if (string.IsNullOrEmpty(key))
                {
                    return 0;
                }
                if (string.IsNullOrEmpty(key1))
                {
                    return 1;
                }

                return string.Compare(key, key1, StringComparison.OrdinalIgnoreCase);
            });

            myParameters.ForEach(model =>
            {
            });
            return ret;
        }
    }
}
