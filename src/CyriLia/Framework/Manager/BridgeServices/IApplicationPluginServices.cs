/*
 * Declares three application command handlers. Because TCommand is contravariant, services written
 * for a base command type also accept derived commands.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IApplicationPluginServices<in TCommand> : IApplicationPlugin, ICDVPlugin, IDisposable
    {
        void ChangeSubDomain(TCommand command);

        void SetConfig(TCommand command);

        void GetConfig(TCommand command);
    }
}
