/*
 * A view hosting plugins. RegisterServices takes them keyed by string, and GetService looks one
 * up. Pages come from LoadUrl or LoadData, and scripts run through ExecuteScript. StartLoad and
 * EndLoad are assignable callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Components.ServicesBridge.Views
{
    public interface ICDVView : IDisposable
    {
        Action StartLoad { get; set; }

        Action EndLoad { get; set; }

        void RegisterServices(Dictionary<string, ICDVPlugin> plugins);

        void LoadUrl(string url);

        void LoadData(string html, string baseDirectory = null);

        Task<string> ExecuteScript(string script);

        ICDVPlugin GetService(string service);

        Task ResetData();
    }
}
