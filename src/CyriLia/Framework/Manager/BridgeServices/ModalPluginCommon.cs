/*
 * Lets the JavaScript side close a native modal. Close only invokes the CloseModal delegate
 * supplied by the host and sends no response. Dispose clears that delegate, so a Close arriving
 * afterwards does nothing.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IModalPluginCommon))]
    public class ModalPluginCommon : BaseCordovaPlugin, IModalPluginCommon
    {
        public Action CloseModal { get; set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.CloseModal = null;
        }

        /// <summary>
        /// Close the modal
        /// </summary>
        /// <param name="command">Command.</param>
        public void Close(ICDVCommand command)
        {
            this.CloseModal?.Invoke();
        }

        public void Initialize() { }
    }
}
