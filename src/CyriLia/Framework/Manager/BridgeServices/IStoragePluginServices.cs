/*
 * Declares three storage handlers, InsertValue, UpdateOrInsertValue and GetValue. Each takes a
 * TCommand and returns void.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IStoragePluginServices<in TCommand> : IStoragePlugin, ICDVPlugin, IDisposable
    {
        void InsertValue(TCommand command);

        void UpdateOrInsertValue(TCommand command);

        void GetValue(TCommand command);
    }
}
