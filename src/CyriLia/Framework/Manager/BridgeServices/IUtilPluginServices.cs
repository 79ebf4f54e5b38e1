/*
 * Declares three utility handlers, an alert and two OAuth2 entry points. Each takes a TCommand.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IUtilPluginServices<in TCommand> : IUtilPlugin, ICDVPlugin, IDisposable
    {
        void Alert(TCommand command);

        void OAuth2(TCommand command);

        void OAuth2Login(TCommand command);
    }
}
