/*
 * Keeps the active user's per-edition reading history (page index and page content progress) in
 * step between the local repository and a remote service, as a task with a 45-second interval that
 * requires login and internet. Initialize starts a registration loop that waits for the reading
 * history service entry before registering with the task service. Execute first merges remote
 * history into local rows when the base class reports remote content modified, then synchronizes
 * the editions those rows reference. It then pushes local rows: rows without a server id are
 * POSTed and rows whose LastUpdate differs from LastSync are PUT. Each HTTP call turns the
 * download manager's callback into an awaitable TaskCompletionSource, so pushes run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(HistoryReadingSyncTask))]
    public sealed class HistoryReadingSyncTask : BaseSyncTask, ITask, IIxvelioSingletonModule
    {
        #region SINGLETON
        private ITaskService TaskService { get; set; }
        #endregion

        public string Name { get; set; } = "History Reading Sync";
        public TimeSpan Interval { get; set; } = new TimeSpan(0, 0, 45);
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements> { TaskRequirements.LoggedIn, TaskRequirements.Internet };

        public HistoryReadingSyncTask(IUrlService urlService, IDownloadManager downloadManager, IAuthService authService, IRepository repository, IEditionService editionService, ITaskService taskService) : base(urlService, downloadManager, authService, repository, editionService)
        {
            TaskService = taskService;
        }

        /// <summary>
        /// Returns as soon as RegisterTask has started; because RegisterTask is async void and not
        /// awaited, registration continues in the background.
        /// </summary>
        public async Task Initialize()
        {
            RegisterTask();
        }

        /// <summary>
        /// Once the reading history service info is available, registers this instance with the
        /// ITaskService resolved from the container. Otherwise it waits five seconds, increments
        /// registerAttempts and calls itself again; once the counter passes 5 it stops, leaving the
        /// task unregistered.
        /// </summary>
        private async void RegisterTask()
        {
            if (await UrlService.ServiceInfo(ServiceType.ReadingHistory) != null)
            {
                await Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
            }
            else if (registerAttempts <= 5)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                registerAttempts++;
                RegisterTask();
            }
        }

        /// <summary>
        /// Tells the base class to work against the reading history service entry.
        /// </summary>
        protected override async Task<IUrlServiceModel> GetService()
        {
            return await UrlService.ServiceInfo(ServiceType.ReadingHistory).ConfigureAwait(false);
        }

        /// <summary>
        /// Merges downloaded records into local rows for the active credential level, matching by
        /// EditionFk. All writes are collected first and applied in one transaction, and the method
        /// returns true.
        /// </summary>
        async Task<bool> SyncLocalHistoryReading(List<IEditionHistoryReading> remoteModels)
        {
            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);

            var toInsert = new List<IEditionHistoryReading>();
            var toUpdate = new List<IEditionHistoryReading>();

            foreach (var remoteModel in remoteModels)
            {
                var localModels = await Repository.Execute<EditionHistoryReading>(m => m.CredentialLevelFk == activeLevel.Id && m.EditionFk == remoteModel.EditionFk);

                // More than one local row for an edition is resolved by deleting all of them and
                // treating the edition as absent, so the remote record replaces them.
                if (localModels != null && localModels.Count > 1)
                {
                    foreach (var duplicate in localModels)
                        await duplicate.Delete();

                    localModels.Clear();
                }

                if (localModels == null || localModels.Count == 0)
                {
                    // Setting LastSync equal to LastUpdate keeps the new row out of
                    // PendingUpdateSync, so it is not pushed straight back.
                    remoteModel.LastSync = remoteModel.LastUpdate;
                    remoteModel.CredentialLevelFk = activeLevel.Id;
                    // The key is replaced with the id of the edition the remote model resolves to.
                    remoteModel.EditionFk = (await remoteModel.Edition()).Id;
                    toInsert.Add(remoteModel);
                    continue;
                }

                var localModel = localModels.First();

                // Only a strictly newer remote record wins. If the local row is the same age or
                // newer, it is left alone, and any local edit with LastUpdate different from
                // LastSync is still uploaded later by PendingUpdateSync.
                if (remoteModel.LastUpdate > localModel.LastUpdate)
                {
                    await localModel.MergeModel(remoteModel);

                    localModel.LastUpdate = localModel.LastSync = remoteModel.LastUpdate;
                    toUpdate.Add(localModel);
                }
            }

            // Inserts run before updates inside a single transaction.
            await Repository.InTransaction(transId =>
            {
                foreach (var history in toInsert)
                    history.Insert(transId);

                foreach (var history in toUpdate)
                    history.Update(transId);
            }).ConfigureAwait(false);

            return true;
        }

        public async Task SyncLocalEditions(List<IEditionModel> remoteEditions)
        {
            await EditionService.SynchronizeEditions(remoteEditions, false);
        }

        /// <summary>
        /// A ServerId of 0 marks a row that was never created on the server.
        /// </summary>
        async Task<IList<EditionHistoryReading>> PendingCreateSync()
        {
            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            return new List<EditionHistoryReading>(await Repository.Execute<EditionHistoryReading>(r => r.ServerId == 0 && r.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false));
        }

        /// <summary>
        /// Rows already known to the server whose local change time differs from the last synced
        /// time.
        /// </summary>
        async Task<IList<EditionHistoryReading>> PendingUpdateSync()
        {
            var activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            return new List<EditionHistoryReading>(await Repository.Execute<EditionHistoryReading>(r => r.LastUpdate != r.LastSync && r.ServerId != 0 && r.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false));
        }

        /// <summary>
        /// POSTs a new row. On failure it completes with false, and on 404 it also deletes the
        /// local row after completing. On success the server's record is merged into the row and
        /// both timestamps are set to the server's LastUpdate, so the row leaves both pending
        /// lists.
        /// </summary>
        async Task<bool> CreateRemoteHistory(EditionHistoryReading history)
        {
            var result = new TaskCompletionSource<bool>();

            Action<IDownloadResult> callback = async info =>
            {
                if (!info.ResponseSuccess)
                {
                    result.SetResult(false);

                    if (info.Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        await history.Delete();
                    }

                    return;
                }

                var remoteHistory = await HistoryReadingParser.Parse(info.Response.Content);

                if (remoteHistory == null)
                {
                    result.SetResult(false);
                    return;
                }

                await history.MergeModel(remoteHistory);
                    
                // Equal timestamps mean PendingUpdateSync no longer selects this row.
                history.LastSync = history.LastUpdate = remoteHistory.LastUpdate;
                await history.Update();

                result.SetResult(true);
            };

            var args = await DefaultAuthArgs(history);
            args.Url = await Host() + "/users/history_readings.json";
            args.Callback = callback;
            args.Method = DownloadMethod.POST;

            AddParameters(args, history);

            DownloadManager.Request(args);

            return await result.Task;
        }

        /// <summary>
        /// PUTs the row to its ServerId. Unlike the create path, a successful response only updates
        /// the timestamps; the row's other fields are not merged from the server.
        /// </summary>
        async Task<bool> UpdateRemoteHistory(EditionHistoryReading history)
        {
            var result = new TaskCompletionSource<bool>();

            Action<IDownloadResult> callback = async info =>
            {
                if (!info.ResponseSuccess)
                {
                    result.SetResult(false);

                    if (info.Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        await history.Delete();
                    }

                    return;
                }
                    
                var remoteHistory = await HistoryReadingParser.Parse(info.Response.Content);

                if (remoteHistory == null)
                {
                    result.SetResult(false);
                    return;
                }

                history.LastSync = history.LastUpdate = remoteHistory.LastUpdate;
                await history.Update();

                result.SetResult(true);
            };

            var args = await DefaultAuthArgs(history);
            args.Url = await Host() + string.Format("/users/history_readings/{0}.json", history.ServerId);
            args.Callback = callback;
            args.Method = DownloadMethod.PUT;

            AddParameters(args, history);

            DownloadManager.Request(args);

            return await result.Task;
        }

        /// <summary>
        /// Sends DELETE for a server id. A success deletes the matching local row and completes
        /// with true; a 404 deletes it too but completes with false.
        /// </summary>
        async Task<bool> DeleteRemoteHistory(int serverId)
        {
            var result = new TaskCompletionSource<bool>();

            Action<IDownloadResult> callback = async info =>
            {
                if (!info.ResponseSuccess)
                {
                    if (info.Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        var history = await Repository.QueryFirst<EditionHistoryReading>(m => m.ServerId == serverId).ConfigureAwait(false);

                        history?.Delete();
                    }

                    result.SetResult(false);
                    return;
                }

                var deprecatedModel = await Repository.QueryFirst<EditionHistoryReading>(m => m.ServerId == serverId).ConfigureAwait(false);

                deprecatedModel?.Delete();

                result.SetResult(true);
            };

            var args = await DefaultAuthArgs();
            args.Url = await Host() + string.Format("/users/history_readings/{0}.json", serverId);
            args.Callback = callback;
            args.Method = DownloadMethod.DELETE;

            DownloadManager.Request(args);

            return await result.Task;
        }

        /// <summary>
        /// POST and PUT both send the same three fields as query-string parameters.
        /// </summary>
        void AddParameters(IDownloadArgs args, EditionHistoryReading history)
        {
            args.AddParameter("history_reading[publication_id]", history.EditionFk, ParameterType.QueryString);
            args.AddParameter("history_reading[page_content_progress]", history.PageContentProgress, ParameterType.QueryString);
            args.AddParameter("history_reading[page_index]", history.PageIndex, ParameterType.QueryString);
        }

        /// <summary>
        /// For a given row, the token comes from the credential level that owns the row, which may
        /// differ from the active one; without a row, the active level is used.
        /// </summary>
        private async Task<IDownloadArgs> DefaultAuthArgs(IEditionHistoryReading history = null)
        {
            ICredentialLevelModel activeLevel = null;

            if (history != null)
            {
                activeLevel = await Repository.QueryFirst<CredentialLevelModel>(m => m.Id == history.CredentialLevelFk).ConfigureAwait(false);
            }
            else
            {
                activeLevel = await AuthService.ActiveLevel().ConfigureAwait(false);
            }

            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Type = DownloadType.InMemory;
            args.TimeOut = 10;

            var token = activeLevel.TokenType + " " + activeLevel.Token;
            // Removes a space after an equals sign: a TokenType of "Token token=" and a Token of
            // "abc" give "Token token= abc", which becomes "Token token=abc".
            token = token.Replace("= ", "=");
            args.AddParameter("Authorization", token, ParameterType.Header);

            return args;
        }

        public DateTime LastActivity { get; set; }


        /// <summary>
        /// Pull runs only when the base class reports remote changes. Push runs on every call, so
        /// local edits are uploaded even when nothing new was downloaded.
        /// </summary>
        public async Task<bool> Execute()
        {
            if (await RemoteContentModified())
            {
                var remoteContent = await RetrieveRemoteContent().ConfigureAwait(false);

                // Null aborts the whole run before the push phase, while an empty string only
                // skips merging.
                if (remoteContent == null)
                    return false;

                if (!string.IsNullOrEmpty(remoteContent))
                {
                    var result = await HistoryReadingParser.ParseList(remoteContent).ConfigureAwait(false);

                    var remoteEditions = new List<IEditionModel>();
                    // Each record's edition is resolved here, before SyncLocalHistoryReading,
                    // which passes over the same models.
                    foreach (var m in result)
                    {
                        remoteEditions.Add(await m.Edition());
                    }


                    await SyncLocalHistoryReading(result);
                    await SyncLocalEditions(remoteEditions);
                }
            }

            // Results are ignored: a failed create keeps ServerId 0, and a failed update keeps
            // differing timestamps, so those rows are retried on the next run.
            var createUpdate = await PendingCreateSync().ConfigureAwait(false);
            foreach (var history in createUpdate)
            {
                await CreateRemoteHistory(history).ConfigureAwait(false);
            }

            var editUpdate = await PendingUpdateSync().ConfigureAwait(false);
            foreach (var history in editUpdate)
            {
                await UpdateRemoteHistory(history).ConfigureAwait(false);
            }

            // The run reports true once the push phase finishes, regardless of individual push
            // results.
            return await Task.FromResult(true);
        }
    }
}
