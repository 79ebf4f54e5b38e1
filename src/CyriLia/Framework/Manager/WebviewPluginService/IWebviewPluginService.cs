/*
 * Holds default webview plugins, registered by name either as instances or as types. It attaches a
 * plugin map keyed by name to a view, and withDefaults is false unless it is passed.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;

namespace CyriLia.Framework.Manager.WebviewPluginService
{
    public interface IWebviewPluginService
    {
        void RegisterDefault(string name, ICDVPlugin plugin);
        void RegisterDefault(string name, Type type);
        void RegisterServices(ICDVView webView, Dictionary<string, ICDVPlugin> plugins, bool withDefaults = false);
    }
}
