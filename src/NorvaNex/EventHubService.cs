/*
 * Runs as a scheduled task named "EventHubSync" every minute, with internet listed as its
 * requirement. It sends stored EventModel records that are not yet sent to an event hub REST
 * endpoint. Initialize must be called to register the task. The shared static EventHubConf must
 * also be set, because until then Execute returns false and sends nothing. Construction starts a
 * background purge of old sent records. Each run loads a batch of unsent records and posts them
 * one at a time. A record is marked sent with a timestamp on success, and on failure it is left
 * unsent and a warning system message is broadcast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using NorvaNex.Models;
using NorvaNex.Utils;

namespace NorvaNex
{
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(EventHubService))]
    public class EventHubService : ITask, IIxvelioSingletonModule
    {
        IRepository Repository { get; }

        INetworkReachabilty NetworkReachabilty { get; }

        IDownloadManager DownloadManager { get; }

        ITaskService TaskService { get; }

        /// <summary>
        /// Static, so it is shared by every instance; while it is null, both Execute and
        /// SendEventhub do nothing.
        /// </summary>
        public static EventHubConf EventHubConf { get; set; }

        public EventHubService(IRepository repository, 
            INetworkReachabilty networkReachabilty,
            IDownloadManager downloadManager,
            ITaskService taskService)
        {
            Repository = repository;
            NetworkReachabilty = networkReachabilty;
            DownloadManager = downloadManager;
            TaskService = taskService;

            // The purge is async void and runs in the background, so the constructor does not wait
            // for it.
            RemoveOldItens();

            Name = "EventHubSync";
            Requirements = new List<TaskRequirements> { TaskRequirements.Internet };
            Interval = TimeSpan.FromMinutes(1);
        }

        public async Task Initialize()
        {
            await TaskService.Register(this);
        }

        async void RemoveOldItens()
        {
            // Any exception from the query or the delete is discarded, so a failed purge never
            // reaches the constructor.
            try
            {
            // Times are epoch milliseconds, so the cutoff is now minus 15 × 86,400,000 =
            // 1,296,000,000 ms.
            var cutoff = EpochTimeUtil.GetNowEpochUtc() - TimeSpan.FromDays(15).TotalMilliseconds;
            // The query selects sent records older than the cutoff, plus sent records that have no
            // SendedAt at all.
            var query = await this.Repository.Query<EventModel>(m => m.Sended == true && (m.SendedAt <= cutoff || m.SendedAt == null)).ConfigureAwait(false);
            // At most 1000 records are deleted per purge, all inside one transaction.
            query = query.Take(1000);
            var result = await query.AsList().ConfigureAwait(false);
            await this.Repository.InTransaction(_transaction =>
                result.ForEach(i => this.Repository.Delete(i, _transaction))
            ).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        async Task<List<EventModel>> RequestLastEvent()
        {
            // Take(100) comes before OrderBy, so up to 100 unsent records are fetched and then
            // sorted by Id within that batch.
            var query = await (await Repository.Query<EventModel>(e => e.Sended == false).ConfigureAwait(false))
                                               .Take(100)
                                               .OrderBy(m => m.Id)
                                               .AsList().ConfigureAwait(false);
            return query;
        }

        async Task<EventModel> SendEventhub(EventModel hubLog)
        {
            // Returning null leaves the record unsent, so the next run picks it up again.
            if (EventHubConf == null || !NetworkReachabilty.HasInternet() || hubLog == null)
                return null;

            var endpoint = await EventHubInteractions.InstanceService.Resolve<IUrlService>().ProcessDynamicUrl(EventHubConf.Endpoint);
            // With endpoint E and hub path P, the target becomes
            // "E/P/messages?timeout=60&api-version=2014-01".
            var TargetUri = $"{endpoint}/{EventHubConf.HubPath}/messages?timeout=60&api-version=2014-01";

            var args = EventHubInteractions.InstanceService.Resolve<IDownloadArgs>();
            // The token is built anew on every send from the namespace, SAS name and key.
            var sasToken = SasUtil.SasToken(EventHubConf.Namespace, EventHubConf.SASName, EventHubConf.SASKey);
            args.Method = DownloadMethod.POSTJSON;
            args.Type = DownloadType.InMemory;
            args.Url = TargetUri;
            args.AddParameter("Authorization", sasToken, ParameterType.Header);
            args.AddParameter("Content-Type", "application/json", ParameterType.Header);

            // Envelope holds JSON text, and each of its top-level keys becomes one body parameter.
            var envelope = JsonConvert.DeserializeObject<Dictionary<string, object>>(hubLog.Envelope);
            foreach (var key in envelope.Keys)
            {
                // Metadata gets collector_tstamp set to the send time; if the metadata is not a
                // JContainer, the key is dropped from the body.
                if (key == "metadata")
                {
                    var container = envelope[key] as JContainer;
                    if (container != null)
                    {
                        container["collector_tstamp"] = EpochTimeUtil.GetNowEpochUtc();
                        args.AddParameter(key, container, ParameterType.GetOrPost);
                    }
                    continue;
                }
                args.AddParameter(key, envelope[key], ParameterType.GetOrPost);
            }

            var response = await DownloadManager.Execute(args);
            if (response.ResponseSuccess)
            {
                // SendedAt is what the 15-day purge measures against.
                hubLog.SendedAt = EpochTimeUtil.GetNowEpochUtc();
                hubLog.Sended = true;
                await Repository.Update(hubLog).ConfigureAwait(false);

                return hubLog;
            }

            // The record is not updated here, so it stays unsent and is retried on later runs.
            var message = EventHubInteractions.InstanceService.Resolve<IRDPSystemMessage>();
            message.Type = SystemMessageType.Warning;
            message.Data = new Exception(
                                String.Format("EventHub Error: {0}\nContent: {1}",
                                              response?.Response?.StatusCode, response?.Response?.ErrorMessage));
            message.Send();

            return null;
        }

        #region ITask Members

        public string Name { get; set; }

        public DateTime LastActivity { get; set; }

        public TimeSpan Interval { get; set; }

        public List<TaskRequirements> Requirements { get; set; }

        /// <summary>
        /// Returns false only when there is no configuration, and true otherwise, even if every
        /// send fails.
        /// </summary>
        public async Task<bool> Execute()
        {
            if (EventHubConf == null)
                return false;

            var logs = await RequestLastEvent().ConfigureAwait(false);
            foreach (var log in logs)
            {
                // Sends run one after another, and each send's exceptions are swallowed so that
                // one bad record does not stop the rest of the batch.
                try { await SendEventhub(log).ConfigureAwait(false); }catch(Exception){}
            }
            return true;
        }
        #endregion
    }
}
