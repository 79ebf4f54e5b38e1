/*
 * Connects the app setup tour on the JavaScript side with native code. ListenAppSetupProgress
 * keeps the command and answers "0". UpdateSetupProgress then pushes later values on that same
 * callback id, using the same trailing flag. TourCompleted and AuthorizeSetup only forward to the
 * Completed and SetupAuthorized delegates that the host assigns.
 */
using System;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IApplicationTourCommon))]
    public class ApplicationTourPluginCommon : BaseCordovaPlugin, IApplicationTourCommon
    {
        /// <summary>
        /// Holds only the most recent listener; a new ListenAppSetupProgress call replaces it.
        /// </summary>
        private ICDVCommand listenSetupProgressCommand;

        public Action Completed { get; set; }

        public Action<bool> SetupAuthorized { get; set; }

        public void Initialize() { }

        /// <summary>
        /// Listens the app setup progress.
        /// </summary>
        /// <param name="command">Command.</param>
        public void ListenAppSetupProgress(ICDVCommand command)
        {
            this.listenSetupProgressCommand = command;

            this.ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "0", true);
        }

        /// <summary>
        /// Tours the completed.
        /// </summary>
        /// <param name="command">Command.</param>
        public void TourCompleted(ICDVCommand command)
        {
            // No response is sent back for this command.
            this.Completed?.Invoke();
        }

        /// <summary>
        /// Authorizes the setup installing clear data.
        /// </summary>
        /// <param name="command">Command.</param>
        public void AuthorizeSetup(ICDVCommand command)
        {
            try
            {
                // Convert.ToBoolean accepts "true" or "false" in any case. Other text throws
                // FormatException and is reported as JSON_EXCEPTION.
                var clear = Convert.ToBoolean(command.Arguments[0]);

                this.SetupAuthorized?.Invoke(clear);
                this.ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception)
            {
                this.ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Updates the setup progress.
        /// </summary>
        /// <param name="progress">Progress.</param>
        public void UpdateSetupProgress(int progress)
        {
            // Progress reported before any listener registers is dropped.
            if (this.listenSetupProgressCommand == null)
            {
                return;
            }

            // For example, a progress of 45 is sent as the string "45".
            this.ResponseWithStatusAsString(CDVResponseStatus.OK, this.listenSetupProgressCommand.CallbackIdentifier, progress.ToString(), true);
        }
    }
}
