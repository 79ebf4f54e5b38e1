/*
 * Keeps a queue of outgoing requests in the repository and sends them one at a time. Send stores
 * the download arguments as a PublishModel row, with parameters serialized to JSON, and starts a
 * send at once. SendingPendingRequest takes the oldest unsynced row, rebuilds in-memory download
 * arguments from it and executes them. A success marks the row synced and moves to the next row
 * after one second; a failure or a missing connection falls back to a five-minute retry timer.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.iOS.Linked.Model;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using Newtonsoft.Json;

#endregion

namespace CyriLia.Framework.Net
{
    /// <summary>
    ///     Queues requests and sends them when a connection is available.
    /// </summary>
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IPublishService))]
    public class PublishService : IPublishService
    {
        /// <summary>
        /// Held for the whole query, send and update cycle, so overlapping calls to
        /// SendingPendingRequest handle rows one after the other.
        /// </summary>
        private static SemaphoreSlim connectionLock;
        private readonly IContentAccessService contentAccessService;
        private readonly IDownloadManager downloadManager;
        private readonly INetworkReachabilty networkReachabilty;
        private readonly IRepository repository;
        /// <summary>
        /// Identifies the most recent StartTimer call. An earlier timer that is still waiting sees
        /// a different value when it wakes and exits. Send sets it to -1 to cancel waiting timers
        /// before it sends directly.
        /// </summary>
        private int token;

        public PublishService(INetworkReachabilty networkReachabilty,
            IContentAccessService contentAccessService,
            IDownloadManager downloadManager, IRepository repository)
        {
            this.networkReachabilty = networkReachabilty;
            this.contentAccessService = contentAccessService;
            this.downloadManager = downloadManager;
            this.repository = repository;
            connectionLock = new SemaphoreSlim(1);
            StartTimer();
            ResetFail();
        }

        /// <summary>
        /// Runs once, from the constructor. Unsynced rows that failed three or more times get
        /// FailCount reset to 0 in one transaction, so rows that reached the limit of 10 become
        /// eligible to send again.
        /// </summary>
        private async void ResetFail()
        {
            var rep = Mvx.IoCProvider.Resolve<IRepository>();
            var list = await (await rep.Query<PublishModel>(m => m.LastSync == null && m.FailCount >= 3)).AsList();
            if (!executingRequests)
                await rep.InTransaction(transactionId =>
                {
                    foreach (var m in list)
                    {
                        m.FailCount = 0;
                        m.Update(transactionId);
                    }
                });
            await Task.Delay(TimeSpan.FromMinutes(20));
        }

        private bool executingRequests { get; set; }

        private async void StartTimer()
        {
            var currentToken = DateTime.Now.GetHashCode();
            token = currentToken;
            await Task.Delay(TimeSpan.FromMinutes(5));
            if (currentToken != token || executingRequests)
                return;
            SendingPendingRequest();
        }

        /// <summary>
        ///     Sends request in queue response.
        /// </summary>
        private async void SendingPendingRequest()
        {
            if (!networkReachabilty.HasInternet())
            {
                StartTimer();
                return;
            }

            await connectionLock.WaitAsync();

            var status = false;

            try
            {
                // Only rows never synced and with fewer than 10 failures qualify. The oldest by
                // Created is taken, one row per pass.
                var list = await (await repository.Query<PublishModel>(m => m.LastSync == null && m.FailCount < 10))
                    .OrderBy(m => m.Created)
                    .Take(1)
                    .AsList();

                var model = list.FirstOrDefault();
                if (model != null)
                {
                    var args = Convert(model);
                    if ((await downloadManager.Execute(args)).ResponseSuccess)
                    {
                        model.LastSync = DateTime.Now.ToLongDateString();
                        await model.Update();
                        status = true;
                    }
                    else
                    {
                        // A failure only counts against the row while the device still reports a
                        // connection, so requests that failed because the device went offline are
                        // retried without using up attempts.
                        if (networkReachabilty.HasInternet())
                        {
                            model.FailCount++;
                            await model.Update();
                        }
                    }
                }
            }
            finally
            {
                connectionLock.Release();
            }

            // Runs after the lock is released, so the next pass can acquire it. After a success
            // the queue keeps draining with a one-second pause; otherwise polling resumes on the
            // timer.
            if (status)
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                SendingPendingRequest();
            }
            else
                StartTimer();
        }

        /// <summary>
        ///     Will send case not exists in the queue already.
        /// </summary>
        /// <param name="args">Arguments.</param>
        /// <param name="group"></param>
        public async void Send ( IDownloadArgs args, string group )
        {
            if ( args == null )
                return;

            // The content access service prepares the request before conversion, so whatever it
            // sets on the arguments is what gets stored.
            await contentAccessService.PrepareRequest(args);

            var model = await Convert(args);
            model.Group = group;
            Send(model);
        }

        public async void Send ( IPublishModel model )
        {
            await model.Insert();
            token = -1;
            SendingPendingRequest();
        }

        /// <summary>
        /// Each parameter is stored under its name as a two-entry map of type name and value text;
        /// for example, id = 5 as GetOrPost becomes
        /// {"id":{"ParameterType":"GetOrPost","ParameterValue":"5"}}. Dictionary.Add throws on a
        /// repeated parameter name.
        /// </summary>
        private Task<IPublishModel> Convert ( IDownloadArgs args )
        {
            var result = Mvx.IoCProvider.Resolve<IPublishModel>();
            var parameters = new Dictionary<string, object>();

            result.Url = args.Url;
            result.Method = args.Method;
            const string ParameterTypeKey = "ParameterType";
            const string ParameterValueKey = "ParameterValue";
            foreach (var p in args.Parameters)
            {
                Dictionary<string, string> parameterEntry =
                    new Dictionary<string, string> {[ParameterTypeKey] = p.Type.ToString(), [ParameterValueKey] = p.Value?.ToString()};
                parameters.Add(p.Name, parameterEntry);
            }

            var parameterString = JsonConvert.SerializeObject(parameters);
            result.Parameters = parameterString;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Each stored value is read back as JSON text and parsed into its type and value. An
        /// unknown type name or any other shape ends up in the catch below.
        /// </summary>
        private IDownloadArgs Convert( IPublishModel model)
        {
            var result = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            result.Url = model.Url;
            result.Method = model.Method;
            result.Type = DownloadType.InMemory;
            const string ParameterTypeKey = "ParameterType";
            const string ParameterValueKey = "ParameterValue";
            var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(model.Parameters);
            if ( parameters != null )
            {
                foreach ( var p in parameters.Keys )
                {
                    //Fix parameters with dictionary value to not brake the app.
                    var val = parameters[p].ToString();
                    try
                    {
                        var parameterEntry = JsonConvert.DeserializeObject<Dictionary<string, string>>(val);
                        var type = Enum.Parse(typeof(ParameterType), parameterEntry[ParameterTypeKey]);
                        result.AddParameter(p, parameterEntry[ParameterValueKey], (ParameterType) type);
                    }
                    catch ( Exception )
                    {
                        // Values that are not in the type-and-value form are kept as their raw
                        // text and sent as plain GetOrPost.
                        result.AddParameter(p, val, ParameterType.GetOrPost);
                    }
                }
            }

            return result;
        }
    }
}
