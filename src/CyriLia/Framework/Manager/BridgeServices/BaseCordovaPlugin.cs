using System;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// Base of every *PluginCommon: it holds the Cordova plugin that owns it and the web view, and
    /// answers the page through that plugin. Disposing it disposes the plugin still attached.
    /// </summary>
    public abstract class BaseCordovaPlugin : IBaseCordovaPlugin
    {
        private bool disposed;

        public ICDVPlugin plugin { get; set; }

        public ICDVView view { get; set; }

        public void Initialize()
        {
        }

        public void ResponseWithStatus(CDVResponseStatus status, string callbackIdentifier, bool keepCallback = false)
        {
            plugin?.ResponseWithStatus(status, callbackIdentifier, keepCallback);
        }

        public void ResponseWithStatusAsString(CDVResponseStatus status, string callbackIdentifier, string message, bool keepCallback = false)
        {
            plugin?.ResponseWithStatusAsString(status, callbackIdentifier, message, keepCallback);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            var owner = plugin;
            plugin = null;
            view = null;
            owner?.Dispose();
        }
    }
}
