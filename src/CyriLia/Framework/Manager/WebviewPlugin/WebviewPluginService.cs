/*
 * Keeps a name-to-type table of default webview plugins and, when a view's services are
 * registered, hands the view the caller's plugins plus a new instance of each default whose name
 * the caller did not supply. Defaults are stored as types, so each RegisterServices call builds
 * fresh instances, first through the MvvmCross IoC container and otherwise through a parameterless
 * constructor.
 */
using MvvmCross;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Manager.WebviewPluginService;
using System;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.WebviewPlugin
{
    [LazySingletonIoC(SpecificType = typeof(IWebviewPluginService))]
    public class WebviewPluginService : IWebviewPluginService
    {
        private Dictionary<string, Type> DefaultPlugins { get; set; } = new Dictionary<string, Type>();

        public void RegisterDefault(string name, ICDVPlugin plugin)
        {
            RegisterDefault(name, plugin.GetType());
            // Only the type is kept, so the sample instance is disposed once its type is recorded.
            plugin?.Dispose();
        }

        public void RegisterDefault(string name, Type type)
        {
            // The first registration of a name wins; later ones are ignored instead of throwing.
            if (!DefaultPlugins.ContainsKey(name))
            {
                DefaultPlugins.Add(name, type);
            }
        }

        public void RegisterServices(ICDVView webView, Dictionary<string, ICDVPlugin> plugins, bool withDefaults = false)
        {
            if (webView == null)
            {
                return;
            }

            // Copying lets defaults be added without changing the caller's dictionary.
            var copy = new Dictionary<string, ICDVPlugin>();
            foreach (var key in plugins.Keys)
            {
                copy.Add(key, plugins[key]);
            }

            foreach (var key in DefaultPlugins.Keys)
            {
                // Caller plugins override same-named defaults, e.g. caller {a} with defaults {a,
                // b} yields the caller's a plus a new b.
                if (!copy.ContainsKey(key))
                {
                    ICDVPlugin plugin = null;
                    if (Mvx.IoCProvider.CanResolve(DefaultPlugins[key]))
                    {
                        plugin = Mvx.IoCProvider.Resolve(DefaultPlugins[key]) as ICDVPlugin;
                    }
                    if (plugin == null)
                    {
                        plugin = Activator.CreateInstance(DefaultPlugins[key]) as ICDVPlugin;
                    }
                    // A type that does not produce an ICDVPlugin is left out.
                    if (plugin != null)
                    {
                        copy.Add(key, plugin);
                    }
                }
            }

            webView.RegisterServices(copy);
        }
    }
}
