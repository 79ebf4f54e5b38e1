/*
 * Android singleton registration of the library API service, which passes its injected platform
 * services straight to LibraryApiService and supplies the Cordova plugins that service exposes.
 */
using System.Collections.Generic;
using CyriLia.Framework;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Manager.WebviewPluginService;
using CyriLia.Framework.Net;
using CyriLia.Framework.IO;
using CyriLia.Framework.Components.ServicesBridge.Models;
using Library.Api.Service;
using Manager.Api.Service;
using Library.Api.Plugin;
using Library.Api.Util;
using Newtonsoft.Json;

namespace Library.Api.Android.Services
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(LibraryService))]
    public class LibraryService : LibraryApiService
    {
        public LibraryService(IInstanceService instanceService, IDownloadManager downloadManager, IStorageServices storageService, IWebviewPluginService webviewPluginService, IUrlService urlService, ICacheFileNameBuilder cacheFileName, INetworkReachabilty networkReachabilty) : base(instanceService, downloadManager, storageService, webviewPluginService, urlService, cacheFileName, networkReachabilty)
        {
        }

        /// <summary>
        /// Builds a new dictionary on each call holding one entry, a freshly constructed
        /// LibraryCordovaPlugin keyed by its PluginName, so each call yields a distinct plugin with
        /// its own LibraryPluginCommon and service list.
        /// </summary>
        public override Dictionary<string, ICDVPlugin> Plugins()
        {

            var plugins = new Dictionary<string, ICDVPlugin>();
            plugins.Add(Plugin.LibraryCordovaPlugin.PluginName, new Plugin.LibraryCordovaPlugin());


            return plugins;
        }
    }
}
