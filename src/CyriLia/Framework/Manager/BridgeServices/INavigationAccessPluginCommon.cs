/*
 * Fixes the navigation-access services to ICDVCommand and adds two synchronous checks,
 * AuthorizeContent and AuthorizeLink. Each returns a bool for a URL string.
 */
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Models;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface INavigationAccessPluginCommon :
        IBaseCordovaPlugin,
        IDisposable,
        INavigationAccessPluginServices<ICDVCommand>,
        INavigationAccessPlugin
    {
        bool AuthorizeContent(string url);

        bool AuthorizeLink(string url);
    }
}
