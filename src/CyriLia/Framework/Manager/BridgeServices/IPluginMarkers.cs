using System;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// Marker contracts of the Cordova plugins, one a web-view service key; the adapters in Plugins register under them.
    /// </summary>
    public interface IApplicationPlugin : ICDVPlugin, IDisposable { }

    public interface ICustomListsPlugin : ICDVPlugin, IDisposable { }

    public interface IEditionPlugin : ICDVPlugin, IDisposable { }

    public interface IEpubPlugin : ICDVPlugin, IDisposable { }

    public interface IGlobalMessagePlugin : ICDVPlugin, IDisposable { }

    public interface ILearningPlugin : ICDVPlugin, IDisposable { }

    public interface INavigationAccessPlugin : ICDVPlugin, IDisposable { }

    public interface IPaywallPlugin : ICDVPlugin, IDisposable { }

    public interface IPurchasePlugin : ICDVPlugin, IDisposable { }

    public interface IReaderPlugin : ICDVPlugin, IDisposable { }

    public interface IStoragePlugin : ICDVPlugin, IDisposable { }

    public interface IUtilPlugin : ICDVPlugin, IDisposable { }

    /// <summary>
    /// The navigation gate has no command of its own: the host asks it through INavigationAccessPluginCommon.
    /// </summary>
    public interface INavigationAccessPluginServices<in TCommand> : INavigationAccessPlugin, ICDVPlugin, IDisposable { }
}
