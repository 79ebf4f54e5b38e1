/*
 * Declares message handling in two layers. IGlobalMessageServices adds Subscribe, Unsubscribe and
 * SendMessage command handlers. IGlobalMessagePluginCommon fixes TCommand to ICDVCommand and adds
 * ProcessMessage, which takes a raw channel string and message string.
 */
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Components.ServicesBridge.Models;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IGlobalMessagePluginCommon :
        IBaseCordovaPlugin,
        IDisposable,
        IGlobalMessageServices<ICDVCommand>,
        IGlobalMessagePlugin
    {
        void ProcessMessage(string channel, string message);
    }

    public interface IGlobalMessageServices<in TCommand> : IGlobalMessagePlugin, ICDVPlugin, IDisposable
    {
        void Subscribe(TCommand command);

        void Unsubscribe(TCommand command);

        void SendMessage(TCommand command);
    }
}
