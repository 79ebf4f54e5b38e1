/*
 * Declares fourteen contracts with no members of their own, each joining IBaseCordovaPlugin,
 * IDisposable, a command-service interface closed over ICDVCommand, and a plugin marker. A single
 * object therefore both runs a plugin's commands and holds the plugin and view it answers through.
 * A class takes one of these contracts through an IoC attribute, as LearningPluginCommon does with
 * InstanceIoC and SpecificType.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// The shared implementations behind the Cordova plugin adapters: each is a plugin's command set
    /// plus the IBaseCordovaPlugin link to the adapter that owns it, as IGlobalMessagePluginCommon.
    /// </summary>
    public interface IApplicationPluginCommon : IBaseCordovaPlugin, IDisposable, IApplicationPluginServices<ICDVCommand>, IApplicationPlugin { }

    public interface IApplicationTourCommon : IBaseCordovaPlugin, IDisposable, IApplicationTourServices<ICDVCommand>, IApplicationTourPlugin { }

    public interface ICustomListsPluginCommon : IBaseCordovaPlugin, IDisposable, ICustomListsPluginServices<ICDVCommand>, ICustomListsPlugin { }

    public interface IEditionPluginCommon : IBaseCordovaPlugin, IDisposable, IEditionPluginServices<ICDVCommand>, IEditionPlugin { }

    public interface IEpubPluginCommon : IBaseCordovaPlugin, IDisposable, IEpubPluginService<ICDVCommand>, IEpubPlugin { }

    public interface ILearningPlayerPluginCommon : IBaseCordovaPlugin, IDisposable, ILearningPlayerPluginService<ICDVCommand>, ILearningPlayerPlugin { }

    /// <summary>
    /// LearningPluginCommon registers under this contract with InstanceIoC, so each resolve builds
    /// a new instance with its own handler callback ids. Its Dispose unhooks the learning and
    /// content events before BaseCordovaPlugin disposes the attached plugin.
    /// </summary>
    public interface ILearningPluginCommon : IBaseCordovaPlugin, IDisposable, ILearningPluginService<ICDVCommand>, ILearningPlugin { }

    public interface IModalPluginCommon : IBaseCordovaPlugin, IDisposable, IModalPluginServices<ICDVCommand>, IModalPlugin { }

    public interface IPaywallPluginCommon : IBaseCordovaPlugin, IDisposable, IPaywallPluginServices<ICDVCommand>, IPaywallPlugin { }

    /// <summary>
    /// This name ends in ServiceCommon rather than PluginCommon, as does
    /// IReaderPluginServiceCommon, so lookups must use these names exactly as written.
    /// </summary>
    public interface IPurchasePluginServiceCommon : IBaseCordovaPlugin, IDisposable, IPurchasePluginServices<ICDVCommand>, IPurchasePlugin { }

    public interface IReaderPluginServiceCommon : IBaseCordovaPlugin, IDisposable, IReaderPluginService<ICDVCommand>, IReaderPlugin { }

    public interface IShelfPluginCommon : IBaseCordovaPlugin, IDisposable, IShelfPluginServices<ICDVCommand>, IShelfPlugin { }

    public interface IStoragePluginCommon : IBaseCordovaPlugin, IDisposable, IStoragePluginServices<ICDVCommand>, IStoragePlugin { }

    public interface IUtilPluginCommon : IBaseCordovaPlugin, IDisposable, IUtilPluginServices<ICDVCommand>, IUtilPlugin { }
}
