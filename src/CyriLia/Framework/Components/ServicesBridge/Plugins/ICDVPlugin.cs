/*
 * A disposable plugin that answers a callback identifier with a CDVResponseStatus, optionally with
 * a string message; keepCallback defaults to false.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge.Models;

namespace CyriLia.Framework.Components.ServicesBridge.Plugins
{
    public interface ICDVPlugin : IDisposable
    {
        void Initialize();

        void ResponseWithStatus(CDVResponseStatus status, string callbackIdentifier, bool keepCallback = false);

        void ResponseWithStatusAsString(CDVResponseStatus status, string callbackIdentifier, string message, bool keepCallback = false);
    }
}
