/*
 * Answers bridge commands from the annotation web page through Plugin, reading and writing the
 * shared Model. PreviewPage, GetContent and PageScale reply at once with a string, and SetContent
 * stores the SVG and asks the model to sync. Close hides the model or clears its content.
 * ShowTools and the network handler reply later to callback ids that RegisterToolsHandler and
 * RegisterConnectionStatus saved. The connection callback is kept open and gets "True" or "False"
 * on each status change. Model and Plugin must be set before commands arrive, and Dispose unhooks
 * the network event.
 */
using System;
using Java.IO;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;
using CyriLia.Framework;

namespace NorvaNex
{
    public class RichAnnotationPluginCommon : IRichAnnotationPluginServices<ICDVCommand>, IDisposable
    {
        public INetworkReachabilty network;
        public IRichAnnotationModel Model { get; set; }
        public CyriLia.Framework.Components.ServicesBridge.Plugins.ICDVPlugin Plugin { get; set; }

        public string Base64PagePreview { get; set; }

        public string PreviewPath { get; set; }

        private bool updated;
        /// <summary>
        /// Saved callback ids; while they are empty, ShowTools and status changes send nothing.
        /// </summary>
        private string toolsCallback;
        private string connectionStatusHandler;

        public RichAnnotationPluginCommon()
        {
            network = RichAnnotationService.InstanceService.Resolve<INetworkReachabilty>();
            // Stays subscribed until Dispose removes the handler.
            network.StatusChanged += Network_StatusChanged;
        }

        public void Dispose()
        {
            network.StatusChanged -= Network_StatusChanged;
            Model = null;
            Plugin = null;
        }

        public void PreviewPage(ICDVCommand command)
        {
            var path = PreviewPath;
            // PreviewPath wins; otherwise the base64 PNG is sent as a data URI, and if both are
            // empty the empty path is sent.
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(Base64PagePreview))
            {
                path = "data:image/png;base64," + Base64PagePreview;
            }
            Plugin.ResponseWithStatusAsString(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, command.CallbackIdentifier, path);
        }

        public void GetContent(ICDVCommand command)
        {
            // Null content is sent as an empty string.
            var content = Model.SvgContent ?? "";
            Plugin.ResponseWithStatusAsString(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, command.CallbackIdentifier, content);
        }

        public async void SetContent(ICDVCommand command)
        {
            // With no arguments it returns without sending any reply.
            if (command.Arguments.Count == 0)
            {
                return;
            }

            IAnnotationService annotationService = RichAnnotationService.InstanceService.Resolve<IAnnotationService>();

            var content = command.Arguments[0];
            Model.SvgContent = content;

            // The content is stored first, so the sync the model registers covers the new SVG.
            Model.RegisterSync();
            updated = true;

            Plugin.ResponseWithStatus(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public void PageScale(ICDVCommand command)
        {
            var instace = RichAnnotationService.InstanceService.Resolve<IGlobalInstances>();
            var contentViewer = instace.Get<CyriLia.Framework.Components.Reader.IIxvelioContentViewer>();
            float currentScalePage = 1;

            if (contentViewer != null)
            {
                // The reply is the inverse of the viewer's scale, so a ContentScale of 2 gives
                // 0.5; it is 1 when no viewer is found.
                currentScalePage = 1 / contentViewer.ContentScale;
            }
            // ToString uses the current culture, so a decimal comma such as "0,5" is turned into
            // "0.5" for the page.
            var content = currentScalePage.ToString().Replace(",", ".");
            Plugin.ResponseWithStatusAsString(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, command.CallbackIdentifier, content);
        }

        public async void Close(ICDVCommand command)
        {
            // Only a visible model is changed: empty content is set to null and the model stays
            // visible, while any other content hides it.
            if (Model != null && Model.Visible == true)
            {
                if (string.IsNullOrEmpty(Model.SvgContent))
                {
                    Model.SvgContent = null;
                }
                else if (Model.Visible == true)
                {
                    Model.Visible = false;
                }
            }
        }

        public void ShowTools()
        {
            if (string.IsNullOrEmpty(toolsCallback))
            {
                return;
            }
            Plugin.ResponseWithStatus(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, toolsCallback, true);
        }
        public void RegisterToolsHandler(ICDVCommand command)
        {
            toolsCallback = command.CallbackIdentifier;

        }

        public void RegisterConnectionStatus(ICDVCommand command)
        {
            // The current status is sent right away, so the page need not wait for the first
            // change.
            connectionStatusHandler = command.CallbackIdentifier;
            // Atira a msg na primeira
            Network_StatusChanged(network.HasInternet());
        }

        private void Network_StatusChanged(bool hasInternet)
        {
            if (string.IsNullOrEmpty(connectionStatusHandler))
            {
                return;
            }

            // A bool becomes "True" or "False", and keepCallback leaves the callback open for
            // later changes.
            var content = hasInternet.ToString();
            Plugin.ResponseWithStatusAsString(CyriLia.Framework.Components.ServicesBridge.Models.CDVResponseStatus.OK, connectionStatusHandler, content, keepCallback: true);
        }
    }
}
