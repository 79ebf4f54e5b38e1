/*
 * Loads the event hub connection settings from the module configuration and keeps them current:
 * the constructor subscribes to system messages and starts a first load, and each
 * ConfigurationsUpdated or HostUpdate message starts another. A load runs under a one-slot
 * semaphore, parses the module's settings into an EventHubConf and applies it only if it carries
 * all four connection fields. A null configuration is retried every 20 seconds. Because loading is
 * async void, the constructor returns before any conf exists, so EventHubConf stays null until a
 * valid load finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorvaNex.Factories;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using System.Collections.Generic;

namespace NorvaNex
{
    public class EventHubSync : IEventHubSync
    {
        public EventHubSync(IRDPSystemMessage systemMessage, IConfigManager configManager, IRepository repository, INetworkReachabilty networkReachabilty,
                IInstanceService instanceService, IDownloadManager downloadManager, IEventFactory eventFactory)
        {
            SystemMessage = systemMessage;
            ConfigManager = configManager;
            Repository = repository;
            NetworkReachabilty = networkReachabilty;
            InstanceService = instanceService;
            DownloadManager = downloadManager;
            EventFactory = eventFactory;

            Semaphore = new SemaphoreSlim(1);

            Registers();
            // Not awaited: the load runs until its first await and the constructor then returns,
            // so callers cannot wait for the first conf.
            UpdateConfig();
        }

        private void Registers()
        {
            SystemMessage.NewMessage += SystemMessage_NewMessage;
            SystemMessage.Subscribe();
        }

        private void SystemMessage_NewMessage(object obj)
        {
            // Other message types are ignored, including the Error messages this class itself
            // sends when parsing fails.
            if (!(obj is IRDPSystemMessage sysmsg))
                return;

            switch (sysmsg.Type)
            {
                case SystemMessageType.ConfigurationsUpdated:
                case SystemMessageType.HostUpdate:
                    UpdateConfig();
                    break;
            }
        }

        /// <summary>
        /// Reads the module config and builds the conf from the "config" object of the module
        /// named "NorvaNex".
        /// </summary>
        private async void UpdateConfig()
        {
            try
            {
                // Overlapping loads queue here, so two updates arriving together apply their confs
                // one after the other.
                await Semaphore.WaitAsync();
                var value = await ConfigManager.LoadConfig();
                // If parsing fails, eventHubConf stays null, the error is broadcast, and the
                // previously applied conf is kept.
                EventHubConf eventHubConf = null;
                if (value != null)
                {
                    try
                    {
                        // If "config" is not a JSON container the cast yields null, and the
                        // EventHubConf constructor then fails on the null dictionary and lands in
                        // the general catch below.
                        Dictionary<string, string> config = (value
                                                            .Find(m => m["name"].ToString() == "NorvaNex")["config"] as Newtonsoft.Json.Linq.JContainer)?.ToObject<Dictionary<string, string>>();
                        eventHubConf = new EventHubConf(config);
                    }
                    catch (KeyNotFoundException ex)
                    {
                        // Errors go out as system messages, which EventHubInteractions records as
                        // exception events once TrackException is on.
                        IRDPSystemMessage sysmsg = EventHubInteractions.InstanceService.Resolve<IRDPSystemMessage>();
                        sysmsg.Type = SystemMessageType.Error;
                        sysmsg.Data = ex;
                        sysmsg.Send();
                    }
                    catch (Exception e)
                    {
                        IRDPSystemMessage sysmsg = EventHubInteractions.InstanceService.Resolve<IRDPSystemMessage>();
                        sysmsg.Type = SystemMessageType.Error;
                        sysmsg.Data = e;
                        sysmsg.Send();
                    }
                }
                else
                {
                    // The retry is not awaited: it waits on the semaphore still held here and goes
                    // ahead once the release below runs.
                    await Task.Delay(TimeSpan.FromSeconds(20));
                    UpdateConfig();
                }
                
                Semaphore.Release();
                // Only a conf with all four connection fields is applied, and it is pushed to the
                // factory and to EventHubService together so all three stay in step.
                if (eventHubConf != null &&  eventHubConf.IsValidValues() == true)
                {
                    // The same instance is held by reference in all three places.
                    EventHubConf = EventFactory.EventHubConf = EventHubService.EventHubConf = eventHubConf;
                }
            }
            catch (Exception) { }
        }

        private SemaphoreSlim Semaphore { get; }

        /// <summary>
        /// Null until the first valid conf is applied; EventHubInteractions reads it to decide
        /// whether to record exceptions.
        /// </summary>
        public EventHubConf EventHubConf { get; private set; }

        private IRDPSystemMessage SystemMessage { get; }
        private IConfigManager ConfigManager { get; }
        private IRepository Repository { get; }
        private INetworkReachabilty NetworkReachabilty { get; }
        private IInstanceService InstanceService { get; }
        private IDownloadManager DownloadManager { get; }
        private IEventFactory EventFactory { get; }
    }
}
