/*
 * Base class for the library API module. Its constructor stores the injected services in static
 * properties, and the service classes read those properties, for example to resolve dependencies
 * through InstanceService. An instance must therefore be built before those services are used.
 * Initialize registers the plugins a subclass supplies. ResolveService fetches a service response,
 * reading from and writing to storage under the request's HashToken and downloading when the cache
 * is empty or a refresh is asked for.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Library.Api.Util;
using CyriLia.Framework;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Manager.WebviewPluginService;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace Library.Api.Service
{
    public abstract class LibraryApiService : IIxvelioSingletonModule
    {
        /// <summary>
        /// Subclasses supply this map, and Initialize registers each plugin under its key as a
        /// default.
        /// </summary>
        public abstract Dictionary<string, ICDVPlugin> Plugins();
        public static IInstanceService InstanceService { get; private set; }
        public static IDownloadManager DownloadManager { get; private set; }
        public static IStorageServices StorageService { get; private set; }
        public static IWebviewPluginService PluginService { get; private set; }
        public static ICacheFileNameBuilder CacheFileName { get; private set; }
        public static INetworkReachabilty NetworkReachabilty { get; private set; }
        public static IUrlService UrlService { get; private set; }

        protected LibraryApiService(IInstanceService instanceService, IDownloadManager downloadManager,
            IStorageServices storageService, IWebviewPluginService pluginService, IUrlService urlService,
            ICacheFileNameBuilder cacheFileName, INetworkReachabilty networkReachabilty)
        {
            // These are static, so the most recently constructed instance sets them for all
            // readers.
            InstanceService = instanceService;
            DownloadManager = downloadManager;
            StorageService = storageService;
            PluginService = pluginService;
            UrlService = urlService;
            CacheFileName = cacheFileName;
            NetworkReachabilty = networkReachabilty;
        }

        public Task Initialize()
        {
            foreach (var p in Plugins())
            {
                PluginService.RegisterDefault(p.Key, p.Value);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// With a cached value and no refresh requested, the cached value is returned without any
        /// network access. Otherwise the method downloads when online, and when offline it returns
        /// the cached value or throws when there is none.
        /// </summary>
        public static async Task<string> ResolveService(ServiceApiAttribute serviceInfo)
        {
            string result = null;
            var hashToken = serviceInfo.HashToken;
            
            // IgnoreCache skips both the read here and the write after a successful download.
            if (!serviceInfo.IgnoreCache)
            {
                result = await StorageService.GetValue(hashToken);
            }

            if (serviceInfo.UpdateCacheIfPossible || string.IsNullOrEmpty(result))
            {
                if (NetworkReachabilty.HasInternet())
                {
                    // The download is forced in-memory so that its content is available as a
                    // string response.
                    serviceInfo.Type = DownloadType.InMemory;
                    var download = await DownloadManager.Execute(serviceInfo);

                    if (!download.ResponseSuccess)
                    {
                        // When a refresh fails but a cached value exists, the stale value is
                        // returned instead of an error.
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }

                        // With no response at all, the code is default(HttpStatusCode), which is
                        // 0, and the exception carries 0.
                        var errorCode = download.Response?.StatusCode ?? default(HttpStatusCode);
                        throw new CustomException(download.Response?.Content, $"request error: {errorCode}",
                            (int)errorCode);
                    }

                    result = download.Response.Content;

                    if (!serviceInfo.IgnoreCache)
                    {
                        await StorageService.InsertValue(new Dictionary<string, string>
                        {
                            {hashToken, result}
                        }, true);
                    }
                }else if(string.IsNullOrEmpty(result))
                {
                    // This is reached only when offline with nothing cached. An offline refresh
                    // that does have a cached value returns that value.
                    throw new CustomException("", "no cache and internet", 604);
                }
            }

            return result;
        }
    }
}
