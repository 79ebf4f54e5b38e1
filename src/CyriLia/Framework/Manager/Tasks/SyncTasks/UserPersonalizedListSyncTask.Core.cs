/*
 * Keeps locally stored user personalized lists in step with a remote list library service. It runs
 * as a periodic task and can also be triggered by list messages. Execute lets only one run proceed
 * at a time: the run pulls remote lists when remote content has changed and reconciles the local
 * rows, then pushes local creates, updates and deletes. Each push builds authenticated request
 * args, hands them to the download manager and waits on a TaskCompletionSource that the response
 * callback completes. Sync state comes from ServerId (0 means not yet on the server), the Deleted
 * flag, and whether LastUpdate differs from LastSync.
 */
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.UserPersonalizedList;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(UserPersonalizedListSyncTask))]
    public sealed class UserPersonalizedListSyncTask : BaseSyncTask, ITask, IIxvelioSingletonModule
    {
        /// <summary>
        /// Set while ForceSync is waiting or running, so a second message-triggered sync is dropped
        /// instead of queued; it is cleared in the finally block.
        /// </summary>
        private bool syncing = false;
        private IUserPersonalizedListService PersonalListService { get; set; }
        private ITaskService TaskService { get; set; }
        private IRDPMessageModel ModelMessage { get; set; }
        public string Name { get; set; } = "User Personal List Sync";
        /// <summary>
        /// One minute between runs, built as hours, minutes, seconds = 0, 1, 0.
        /// </summary>
        public TimeSpan Interval { get; set; } = new TimeSpan(0, 1, 0);
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>() { TaskRequirements.LoggedIn, TaskRequirements.Internet };
        /// <summary>
        /// An initial count of 1 makes Execute mutually exclusive, so timer runs and forced runs
        /// wait for each other instead of overlapping.
        /// </summary>
        private SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1);

        public UserPersonalizedListSyncTask(Net.IUrlService urlService, Net.IDownloadManager downloadManager, IAuthService authService, IRepository repository, IEditionService editionService, IUserPersonalizedListService personalListService, IRDPMessageModel modelMessage, ITaskService taskService) : base(urlService, downloadManager, authService, repository, editionService)
        {
            this.PersonalListService = personalListService;
            this.ModelMessage = modelMessage;
            this.TaskService = taskService;
        }

        /// <summary>
        /// Starts registration without awaiting it, so Initialize returns before the task is
        /// registered or the observer is attached.
        /// </summary>
        public async Task Initialize()
        {
            RegisterTask();
        }

        /// <summary>
        /// Registers only after the UserListLibrary service info resolves; otherwise it retries
        /// every 5 seconds while registerAttempts is at most 5. If the counter starts at 0, values
        /// 0 through 5 each allow a retry, so six retries happen before it stops without
        /// registering.
        /// </summary>
        private async void RegisterTask()
        {
            var info = await this.UrlService.ServiceInfo(Net.ServiceType.UserListLibrary);
            if (info != null)
            {
                // The message observer is attached only after a successful registration, so a task
                // that never registers never reacts to list messages.
                await Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
                RegisterObserver();
            }
            else if (this.registerAttempts <= 5)
            {
                await Task.Delay(TimeSpan.FromSeconds(5));
                registerAttempts += 1;
                RegisterTask();
            }
        }

        private void RegisterObserver()
        {
            // The handler is attached before Subscribe, so messages delivered once the
            // subscription starts reach it.
            this.ModelMessage.NewMessage += this.SystemMessage_NewMessage;
            this.ModelMessage.Subscribe();
        }

        private void SystemMessage_NewMessage(object obj)
        {
            var data = (obj as IRDPMessageModel);
            // Null payloads and messages whose model is not a personalized list are ignored, and
            // only list changes force a sync.
            if (!(data?.Model is IUserPersonalizedListModel))
            {
                return;
            }

            this.ForceSync();
        }

        /// <summary>
        /// Fire-and-forget. Messages arriving during the 5 second delay or the run hit the syncing
        /// check and are dropped, so a burst of list changes yields a single run. Exceptions from
        /// Execute are swallowed here.
        /// </summary>
        private async void ForceSync()
        {
            if (this.syncing)
            {
                return;
            }
            this.syncing = true;
            try
            {
            await Task.Delay(TimeSpan.FromSeconds(5));
            await this.Execute();
            }
            catch (Exception)
            {
                // The next timer pass retries the sync.
            }
            finally
            {
                this.syncing = false;
            }
        }

        private async Task<IList<IUserPersonalizedListModel>> PendingCreateSync()
        {
            // ServerId 0 marks a list never created on the server, and lists already deleted
            // locally are excluded so they are not uploaded.
            return new List<IUserPersonalizedListModel>(await this.Repository.Execute<UserPersonalizedListModel>(r => r.ServerId == 0 && !r.Deleted).ConfigureAwait(false));
        }

        private async Task<IList<IUserPersonalizedListModel>> PendingUpdateSync()
        {
            // A list has local edits to push when its LastUpdate is later than LastSync and it
            // already has a server id.
            return new List<IUserPersonalizedListModel>(await this.Repository.Execute<UserPersonalizedListModel>(r => r.LastUpdate > r.LastSync && r.ServerId != 0).ConfigureAwait(false));
        }

        private async Task<IList<IUserPersonalizedListModel>> PendingDeleteSync()
        {
            // Lists deleted locally that were never uploaded (ServerId 0) are not selected, so no
            // remote delete is attempted for them here.
            return new List<IUserPersonalizedListModel>(await this.Repository.Execute<UserPersonalizedListModel>(r => r.Deleted && r.ServerId != 0).ConfigureAwait(false));
        }

        /// <summary>
        /// Reconciles remote lists into local rows for the active credential level only. Rows with
        /// unpushed local changes (LastUpdate != LastSync) are neither updated nor deleted, so a
        /// pending push is not overwritten. For example, with remote ids {4, 7} and local rows 4
        /// (synced), 9 (synced) and 7 (edited), row 9 is deleted, row 4 is updated, row 7 is left
        /// alone and nothing is created.
        /// </summary>
        private async Task SyncLocalUserLists(List<UserPersonalizedListModel> remoteUserList)
        {
            var activeLevel = await this.AuthService.ActiveLevel().ConfigureAwait(false);
            List<int> remoteIds = new List<int>();
            remoteUserList.ForEach(m => remoteIds.Add(m.ServerId));
            List<UserPersonalizedListModel> itemsForCreate = new List<UserPersonalizedListModel>();
            List<UserPersonalizedListModel> itemsForUpdate = new List<UserPersonalizedListModel>();
            List<UserPersonalizedListModel> itemsForDelete = new List<UserPersonalizedListModel>();
            var cachedModels = await Repository.Execute<UserPersonalizedListModel>(m => m.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false);
            if (cachedModels != null && cachedModels.Count > 0)
            {
                // Delete candidates are synced rows with a server id that the server no longer
                // returns.
                List<UserPersonalizedListModel> list = cachedModels.FindAll(m => m.ServerId != 0 && m.LastSync == m.LastUpdate && !remoteIds.Contains(m.ServerId));
                itemsForDelete.AddRange(list);
                List<UserPersonalizedListModel> list2 = cachedModels.FindAll(m => remoteIds.Contains(m.ServerId) && m.LastSync == m.LastUpdate);
                itemsForUpdate.AddRange(list2);
                // Create candidates are remote lists with no local row of the same ServerId,
                // edited or not.
                List<UserPersonalizedListModel> list3 = remoteUserList.FindAll(m => cachedModels.Find((UserPersonalizedListModel lm) => lm.ServerId == m.ServerId) == null);
                itemsForCreate.AddRange(list3);
            }
            else
            {
                // With no cached rows, every remote list is created locally.
                itemsForCreate.AddRange(remoteUserList);
            }
            foreach (UserPersonalizedListModel item in itemsForCreate)
            {
                List<IEditionModel> editions = await item.Editions();
                List<int> editionIds = editions.Select(e => e.Id).ToList();
                // The remote editions are synchronized before the list is created, and both
                // timestamps are set equal so the new row is not treated as a pending local update
                // on the next pass.
                await EditionService.SynchronizeEditions(new List<IEditionModel>(editions), false).ConfigureAwait(false);
                item.LastUpdate = item.LastSync = DateTime.Now;
                await PersonalListService.CreateUserList(editionIds, item.Name, item);
            }
            foreach (UserPersonalizedListModel item in itemsForUpdate)
            {
                // This lookup always finds a match because update candidates were chosen by
                // membership in remoteIds.
                UserPersonalizedListModel remote = remoteUserList.Find((UserPersonalizedListModel r) => r.ServerId == item.ServerId);
                List<IEditionModel> editions = await remote.Editions();
                List<int> editionIds = editions.Select(e => e.Id).ToList();
                // The remote editions are read before MergeModel, so the replacement uses the
                // server's membership even if the merge changes item.
                await item.MergeModel(remote);
                await EditionService.SynchronizeEditions(new List<IEditionModel>(editions), false).ConfigureAwait(false);
                await PersonalListService.ReplaceEditions(item, editionIds);
            }
            foreach (UserPersonalizedListModel item in itemsForDelete)
            {
                // The list service delete runs first, then the model removes its own row.
                await PersonalListService.DeleteUserList(item);
                await item.Delete();
            }
        }

        /// <summary>
        /// POSTs a new list. On success it stores the returned server id and marks the list and all
        /// its edition relations as synced, the relations in one transaction, so they are not
        /// pushed again as updates. A 404 deletes the local list. Any exception in the callback
        /// completes with false; TrySetResult is used because a result may already be set.
        /// </summary>
        private async Task<bool> CreateRemoteList(IUserPersonalizedListModel userListModel)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Action<Net.IDownloadResult> callback = async (Net.IDownloadResult info) =>
            {
                try
                {
                var response = info.Response;
                if (!info.ResponseSuccess)
                {
                    if (info.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await userListModel.Delete();
                    }
                    result.SetResult(false);
                    return;
                }
                var data = JsonConvert.DeserializeObject<WrapperLibraryUserPersonalizedList>(response.Content);
                if (data != null)
                {
                    userListModel.ServerId = data.Id;
                    userListModel.LastSync = userListModel.LastUpdate = DateTime.Now;
                    var updated = await userListModel.Update().ConfigureAwait(false);
                    if (updated)
                    {   //Synchronize relations for current lists;
                        var relations = await this.Repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == userListModel.Id).ConfigureAwait(false);
                        await this.Repository.InTransaction((int transId) =>
                        {
                            foreach (UserPersonalizedListRelationshipEdition relation in relations)
                            {
                                relation.LastSync = relation.LastUpdate = DateTime.Now;
                                relation.Update(transId);
                            }
                        }).ConfigureAwait(false);
                    }
                    result.SetResult(updated);

                }
                else
                {
                    result.SetResult(false);
                }
                }
                catch (Exception)
                {
                    result.TrySetResult(false);
                }
            };
            // Request auth comes from the list's own credential level, not necessarily the active
            // one.
            Net.IDownloadArgs args = await DefaultAuthArgs(userListModel);
            string host = await Host();
            args.Url = $"{host}/users/custom_lists.json";
            args.Callback = callback;
            args.Method = Net.DownloadMethod.POST;
            //Custom list parameters
            args.AddParameter("custom_list[name]", userListModel.Name);
            // Edition ids are sent as one JSON array string, for example [12,30], and the
            // parameter is omitted when the list has no editions.
            List<int> editionIds = await this.PersonalListService.GetEditionIds(userListModel).ConfigureAwait(false);
            if (editionIds != null && editionIds.Count > 0)
            {
                var editionsIdJson = JsonConvert.SerializeObject(editionIds);
                args.AddParameter("custom_list[publication_ids]", editionsIdJson);
            }
            this.DownloadManager.Request(args);
            // Completes only when the download manager invokes the callback.
            return await result.Task;
        }

        /// <summary>
        /// PUTs the list name together with one publication id for a changed relation; on success
        /// it stamps the relation's LastSync and saves it. A 404 deletes the whole local list and
        /// the call reports false.
        /// </summary>
        private async Task<bool> UpdateRemoteEditionList(IUserPersonalizedListModel userListModel, UserPersonalizedListRelationshipEdition relation)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Action<Net.IDownloadResult> callback = async (Net.IDownloadResult info) =>
            {
                var response = info.Response;
                if (info.ResponseSuccess)
                {
                    relation.LastSync = DateTime.Now;
                    await relation.Update().ConfigureAwait(false);
                    result.SetResult(true);
                }
                else
                {
                    if (info.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await userListModel.Delete();
                    }
                    result.SetResult(false);
                }
            };
            //Depend of authentication
            Net.IDownloadArgs args = await DefaultAuthArgs(userListModel);
            string host = await Host();
            args.Url = $"{host}/users/custom_lists/{userListModel.ServerId}.json";
            args.Callback = callback;
            args.Method = Net.DownloadMethod.PUT;
            args.AddParameter("custom_list[name]", userListModel.Name);
            args.AddParameter("custom_list[publication_id]", relation.EditionFk);
            this.DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// PUTs only the list name. A 404 deletes the local list and still reports true, while
        /// other failures report false and leave the timestamps unchanged.
        /// </summary>
        private async Task<bool> UpdateRemoteListName(IUserPersonalizedListModel userListModel)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Action<Net.IDownloadResult> callback = async (Net.IDownloadResult info) =>
            {
                var response = info.Response;
                if (info.ResponseSuccess)
                {
                    userListModel.LastUpdate = userListModel.LastSync = DateTime.Now;
                    await userListModel.Update();
                    result.SetResult(true);
                }
                else
                {
                    if (info.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await userListModel.Delete();
                        result.SetResult(true);
                        return;
                    }
                    result.SetResult(false);
                }
            };
            //Depend of authentication
            Net.IDownloadArgs args = await DefaultAuthArgs(userListModel);
            string host = await Host();
            args.Url = $"{host}/users/custom_lists/{userListModel.ServerId}.json";
            args.Callback = callback;
            args.Method = Net.DownloadMethod.PUT;
            args.AddParameter("custom_list[name]", userListModel.Name);
            this.DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// DELETEs one publication from the remote list; on success the local relation row is
        /// deleted. A 404 deletes the local list and reports false.
        /// </summary>
        private async Task<bool> DeleteRemoteEditionList(IUserPersonalizedListModel userListModel, UserPersonalizedListRelationshipEdition relation)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Action<Net.IDownloadResult> callback = async (Net.IDownloadResult info) =>
            {
                var response = info.Response;
                if (info.ResponseSuccess)
                {
                    await relation.Delete().ConfigureAwait(false);
                    result.SetResult(true);
                }
                else
                {
                    if (info.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await userListModel.Delete();
                    }
                    result.SetResult(false);
                }
            };
            //Depend of authentication
            Net.IDownloadArgs args = await DefaultAuthArgs(userListModel);
            string host = await Host();
            args.Url = $"{host}/users/custom_lists/{userListModel.ServerId}/publications/{relation.EditionFk}.json";
            args.Callback = callback;
            args.Method = Net.DownloadMethod.DELETE;
            this.DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// On success it reports the result of the local delete. On failure the local row is still
        /// removed when it has no server id or the server answered 404, but the call reports false.
        /// </summary>
        private async Task<bool> DeleteRemoteList(IUserPersonalizedListModel userListModel)
        {
            //Api Method DELETE
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            Action<Net.IDownloadResult> callback = async (Net.IDownloadResult info) =>
            {
                if (info.ResponseSuccess)
                {
                    var deleted = await userListModel.Delete().ConfigureAwait(false);
                    result.SetResult(deleted);
                }
                else
                {
                    if (userListModel.ServerId == 0)
                    {
                        await userListModel.Delete().ConfigureAwait(false);
                    }
                    if (info.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await userListModel.Delete();
                    }
                    result.SetResult(false);
                }
            };
            //Depend of authentication
            Net.IDownloadArgs args = await DefaultAuthArgs(userListModel);
            string host = await Host();
            args.Url = $"{host}/users/custom_lists/{userListModel.ServerId}.json";
            args.Callback = callback;
            args.Method = Net.DownloadMethod.DELETE;
           
            this.DownloadManager.Request(args);
            return await result.Task;
        }

        /// <summary>
        /// Uses the credential level that owns the given list, or the active level when no list is
        /// passed, so queued lists authenticate as their owner. The header is TokenType, a space,
        /// then Token. Replace removes a space that directly follows '=': TokenType "x=" with Token
        /// "abc" gives "x= abc", which becomes "x=abc".
        /// </summary>
        private async Task<Net.IDownloadArgs> DefaultAuthArgs(IUserPersonalizedListModel userListModel = null)
        {
            ICredentialLevelModel activeLevel = null;
            if (userListModel != null)
            {
                activeLevel = await this.Repository.QueryFirst<CredentialLevelModel>(m => m.Id == userListModel.CredentialLevelFk).ConfigureAwait(false);
            }
            else
            {
                activeLevel = await this.AuthService.ActiveLevel().ConfigureAwait(false);
            }
            Net.IDownloadArgs args = Mvx.IoCProvider.Resolve<Net.IDownloadArgs>();
            args.Type = Net.DownloadType.InMemory;
            // Requests are held in memory with a timeout value of 10.
            args.TimeOut = 10;
            //Custom list authentication parameter
            string auth = activeLevel.TokenType + " " + activeLevel.Token;
            auth = auth.Replace("= ", "=");
            args.AddParameter("Authorization", auth, Net.ParameterType.Header);
            return args;
        }

        protected override async Task<IUrlServiceModel> GetService()
        {
            // Points the base sync logic at the user list library service entry.
            return await this.UrlService.ServiceInfo(Net.ServiceType.UserListLibrary);
        }

        public DateTime LastActivity { get; set; }

        /// <summary>
        /// Release sits in finally so a failing run does not leave the semaphore held and block
        /// every later run; exceptions still reach the caller.
        /// </summary>
        public async Task<bool> Execute()
        {
            await this.SemaphoreSlim.WaitAsync();
            bool status = false;
            try
            {
                status = await this.InternalExecute();
            }
            finally
            {
                this.SemaphoreSlim.Release();
            }
            return status;
        }

        /// <summary>
        /// Pulls before it pushes: remote state is merged first, then local creates, updates and
        /// deletes are sent in that order.
        /// </summary>
        private async Task<bool> InternalExecute()
        {
            if (await this.RemoteContentModified().ConfigureAwait(false))
            {
                string content = await this.RetrieveRemoteContent().ConfigureAwait(false);
                // Empty remote content clears the stored etag and ends the run with false,
                // skipping all pushes.
                if (string.IsNullOrEmpty(content))
                {
                    this.LastRemoteSyncEtag = "";
                    return false;
                }
                List<UserPersonalizedListModel> lists = await UserPersonalizedListParser.ParseList(content).ConfigureAwait(false);
                await this.SyncLocalUserLists(lists);
            }
            // Creates run sequentially, each waiting for its callback. A list created here gets
            // equal timestamps, so the update query below does not select it.
            IList<IUserPersonalizedListModel> pendingCreate = await this.PendingCreateSync().ConfigureAwait(false);
            foreach (IUserPersonalizedListModel item in pendingCreate)
            {
                await this.CreateRemoteList(item).ConfigureAwait(false);
            }
            IList<IUserPersonalizedListModel> updateRemote = await this.PendingUpdateSync().ConfigureAwait(false);
            foreach (IUserPersonalizedListModel model in updateRemote)
            {
                // Changed, non-deleted relations are pushed one PUT at a time.
                List<UserPersonalizedListRelationshipEdition> relationsToCreate = await this.Repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id && m.LastUpdate != m.LastSync && m.Deleted == false).ConfigureAwait(false);
                foreach (UserPersonalizedListRelationshipEdition relation in relationsToCreate)
                {
                    await this.UpdateRemoteEditionList(model, relation).ConfigureAwait(false);
                }
                // Relations deleted locally but not yet synced are removed remotely one DELETE at
                // a time.
                List<UserPersonalizedListRelationshipEdition> relationsToDelete = await this.Repository.Execute<UserPersonalizedListRelationshipEdition>(m => m.UserPersonalizedListFk == model.Id && m.Deleted && m.LastUpdate != m.LastSync).ConfigureAwait(false);
                foreach (UserPersonalizedListRelationshipEdition deleteRelation in relationsToDelete)
                {
                    await this.DeleteRemoteEditionList(model, deleteRelation).ConfigureAwait(false);
                }
                // With no relation changes only the name is pushed. Otherwise the list is marked
                // synced locally, and the name has already gone out with any relation PUTs.
                if (relationsToCreate.Count == 0 && relationsToDelete.Count == 0)
                {
                    await this.UpdateRemoteListName(model);
                }
                else
                {
                    model.LastUpdate = model.LastSync = DateTime.Now;
                    await model.Update();
                }
            }
            // Writes each model from the update set again inside a single transaction.
            await this.Repository.InTransaction((int transId) =>
            {
                foreach (IUserPersonalizedListModel updated in updateRemote)
                {
                    updated.Update(transId);
                }
            }).ConfigureAwait(false);
            // Remote deletes run last, after the update pass, using a fresh query.
            IList<IUserPersonalizedListModel> pendingDelete = await this.PendingDeleteSync().ConfigureAwait(false);
            foreach (IUserPersonalizedListModel item in pendingDelete)
            {
                await this.DeleteRemoteList(item).ConfigureAwait(false);
            }
            // Reports true whatever the outcome of individual requests; only empty remote content
            // makes a run return false.
            return true;
        }
    }
}
