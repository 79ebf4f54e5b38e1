/*
 * IModalPlugin exposes a settable CloseModal action. IModalPluginServices adds a single Close
 * handler that takes a TCommand.
 */
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IModalPlugin : ICDVPlugin, IDisposable
    {
        System.Action CloseModal { get; set; }


    }
    public interface IModalPluginServices<in TCommand> : IModalPlugin, ICDVPlugin, IDisposable
    {
        void Close(TCommand command);
    }
}
