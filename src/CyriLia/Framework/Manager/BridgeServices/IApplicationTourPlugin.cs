/*
 * Splits the tour plugin in two. IApplicationTourPlugin holds the Completed and SetupAuthorized
 * callbacks and an integer progress update. IApplicationTourServices adds void handlers that each
 * take a TCommand.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IApplicationTourPlugin : ICDVPlugin, IDisposable
    {
        Action Completed { get; set; }

        Action<bool> SetupAuthorized { get; set; }

        void UpdateSetupProgress(int progress); 
    }

    public interface IApplicationTourServices<in TCommand> : IApplicationTourPlugin, ICDVPlugin, IDisposable
    {
        void ListenAppSetupProgress(TCommand command);

        void TourCompleted(TCommand command);

        void AuthorizeSetup(TCommand command);
    }
}
