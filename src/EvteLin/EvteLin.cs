/*
 * Keeps a process-wide flag that switches interaction tracking on or off, read from this module's
 * entry in the loaded configuration. The constructor subscribes to system messages and then runs a
 * first load. Each configuration-updated or sync-finished message triggers another load. Loads
 * pass through a one-slot semaphore, so they run one after another. Errors while reading the entry
 * are sent back out as internal-error system messages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace EvteLin
{
    /// <summary>
    /// Marker attribute with two flags and no behaviour of its own here; the history service
    /// applies it with AllMembers set.
    /// </summary>
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
    [CyriLia.Framework.IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(EvteLin))]
    public class EvteLin
    {
        public static bool InsertSkipSnowplowParameter = true;
        /// <summary>
        /// Static so the tracking handlers can check it without a reference to this instance; it
        /// stays false until a configuration load sets it, and InteractionHistoryService ignores
        /// every message while it is false.
        /// </summary>
        public static bool LibraryTrackEnabled = false;
        /// <summary>
        /// One-slot semaphore that serialises UpdateConfig calls, which can overlap when several
        /// configuration messages arrive close together.
        /// </summary>
        private SemaphoreSlim semaphore;
        private IRDPSystemMessage systemMessage;
        private IConfigManager configManager;
        private IRepository repository;

        public EvteLin(IRDPSystemMessage systemMessage, IConfigManager configManager, IRepository repository)
        {
            this.systemMessage = systemMessage;
            this.configManager = configManager;
            this.repository = repository;
            semaphore = new SemaphoreSlim(1);
            // Subscribing before the first load means a configuration message sent while that load
            // runs still queues another reload behind the semaphore.
            Registers();
            UpdateConfig();
        }

        private void Registers()
        {
            systemMessage.NewMessage += SystemMessage_NewMessage;
            systemMessage.Subscribe();

        }

        private void SystemMessage_NewMessage(object obj)
        {
            if (!(obj is IRDPSystemMessage msg)) return;

            switch (msg.Type)
            {
                case SystemMessageType.ConfigurationsUpdated:
                case SystemMessageType.SYNC_CONFIG_FINISHED:
                    UpdateConfig();
                    break;
            }
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it, so the constructor and the
        /// message handler return before the flag is updated.
        /// </summary>
        private async void UpdateConfig()
        {
            await semaphore.WaitAsync();
            List<dynamic> libObject = await configManager.LoadConfig();
            if (libObject != null)
            {
                try
                {
                    // Takes the first module whose name is exactly "EvteLin"; a null entry is
                    // skipped rather than throwing.
                    var obj = libObject != null ? libObject.Find(o => o != null && o.name.ToString() == "EvteLin") : null;
                    // Convert.ToBoolean of null gives false, so a missing module entry or a
                    // missing enabled field turns tracking off.
                    LibraryTrackEnabled = Convert.ToBoolean(obj != null ? obj.config?.enabled : null);
                }
                catch (Exception e)
                {
                    // Reuses the injected message object to report the failure, overwriting its
                    // Type and Data before Send.
                    systemMessage.Type = SystemMessageType.InternalError;
                    systemMessage.Data = e;
                    systemMessage.Send();
                }
            }

            // Reached only if nothing above throws outside the try; an exception from LoadConfig
            // would leave the semaphore held and block every later update.
            semaphore.Release();
        }
    }
}
