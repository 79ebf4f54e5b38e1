using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Tasks
{
    /// <summary>
    /// Two-way sync of one model type with one server, set up from outside (the 004 set-ups): each
    /// run sends the local deletions, creations and updates picked by the Expression filters through
    /// the request builders, then reads the server list and applies it locally. The wrapper maps a
    /// server record to and from the model. Conflicts: a record with local changes not yet sent
    /// (picked by the filters, or changed after its last sync, such as one still being edited)
    /// keeps them; any other record takes the server's values, and one the server no longer lists
    /// is removed, as is one whose update the server answers with 404.
    /// </summary>
    public class GenericTaskSync<T, TWrapper> : IGenericTaskSync<T, TWrapper> where T : ISyncModel where TWrapper : IWrapperModel<T>
    {
        private readonly SemaphoreSlim running = new SemaphoreSlim(1);
        private Type modelType;

        // Fields the server leaves out or sends in a form a wrapper cannot take are skipped.
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Error = (sender, args) => args.ErrorContext.Handled = true
        };

        public string Name { get; set; } = "Sync " + typeof(T).Name + " " + typeof(TWrapper).Name;
        public DateTime LastActivity { get; set; }
        public TimeSpan Interval { get; set; } = TimeSpan.FromMinutes(5);
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>
        {
            TaskRequirements.Internet,
            TaskRequirements.LoggedIn
        };

        public Func<List<TWrapper>, Task<bool>> WrapperPreInsert { get; set; }
        public Func<IDownloadArgs, T, Task<bool>> CreateRequest { get; set; }
        public Func<IDownloadArgs, T, Task<bool>> DeleteRequest { get; set; }
        public Func<IDownloadArgs, T, Task<bool>> UpdateRequest { get; set; }
        public Func<IDownloadArgs, Task<bool>> ReadRequest { get; set; }
        public Func<Task<bool>> ReadyRequest { get; set; }

        /// <summary>
        /// Defaults for a set-up that leaves a filter unset: every record; changed records the
        /// server knows; records it does not know yet; deletions not sent yet.
        /// </summary>
        public Expression<Func<T, bool>> ExpressionAllData { get; set; } = r => true;
        public Expression<Func<T, bool>> ExpressionUpdateData { get; set; } = r => r.ServerId != 0 && !r.Deleted && r.LastUpdate > r.LastSync;
        public Expression<Func<T, bool>> ExpressionDeleteData { get; set; } = r => r.Deleted && r.LastUpdate > r.LastSync;
        public Expression<Func<T, bool>> ExpressionCreateData { get; set; } = r => r.ServerId == 0 && !r.Deleted;

        private IRepository Repository => Mvx.IoCProvider.Resolve<IRepository>();
        private IDownloadManager DownloadManager => Mvx.IoCProvider.Resolve<IDownloadManager>();
        private IAuthService AuthService => Mvx.IoCProvider.Resolve<IAuthService>();

        /// <summary>
        /// One scheduled run: local changes out first, then the server's list in.
        /// </summary>
        public async Task<bool> Execute()
        {
            await running.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!await Ready().ConfigureAwait(false))
                    return false;

                var status = true;
                var local = Filter(await LocalData().ConfigureAwait(false), ExpressionAllData);
                var done = new HashSet<T>(new ReferenceComparer<T>());

                foreach (var model in Filter(local, ExpressionDeleteData))
                    if (done.Add(model) && !await InternalDeleteRemote(model).ConfigureAwait(false))
                        status = false;

                foreach (var model in Filter(local, ExpressionCreateData))
                    if (done.Add(model) && !await InternalCreateRemote(model).ConfigureAwait(false))
                        status = false;

                foreach (var model in Filter(local, ExpressionUpdateData))
                    if (done.Add(model) && !await InternalUpdateRemote(model).ConfigureAwait(false))
                        status = false;

                if (!await ReadRemote().ConfigureAwait(false))
                    status = false;

                return status;
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
                return false;
            }
            finally
            {
                running.Release();
            }
        }

        /// <summary>
        /// Sends one record now (SyncNow): deleted, created or updated as the filters say; a record
        /// none of them picks has nothing to send.
        /// </summary>
        public async Task<bool> ExecuteSync(T model)
        {
            if (model == null)
                return false;

            await running.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!await Ready().ConfigureAwait(false))
                    return false;

                // A scheduled run may have sent the stored row while the caller held this copy.
                if (model.Id > 0)
                {
                    var stored = (await LocalData().ConfigureAwait(false)).FirstOrDefault(m => m.Id == model.Id);
                    if (stored != null && model.ServerId == 0)
                        model.ServerId = stored.ServerId;
                    if (stored != null && stored.LastSync > model.LastSync)
                        model.LastSync = stored.LastSync;
                }

                var single = new List<T> { model };
                if (Filter(single, ExpressionAllData).Count == 0)
                    return true;
                if (Filter(single, ExpressionDeleteData).Count == 1)
                    return await InternalDeleteRemote(model).ConfigureAwait(false);
                if (Filter(single, ExpressionCreateData).Count == 1)
                    return await InternalCreateRemote(model).ConfigureAwait(false);
                if (Filter(single, ExpressionUpdateData).Count == 1)
                    return await InternalUpdateRemote(model).ConfigureAwait(false);

                return true;
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Exception, e).Send();
                return false;
            }
            finally
            {
                running.Release();
            }
        }

        public Task<bool> CreateRemote(T model) => InternalCreateRemote(model);

        public Task<bool> UpdateRemote(T model) => InternalUpdateRemote(model);

        public Task<bool> DeleteRemote(T model) => InternalDeleteRemote(model);

        private async Task<bool> Ready()
        {
            // Not set up yet: there is no server to talk to.
            if (CreateRequest == null && ReadRequest == null)
                return false;

            return ReadyRequest == null || await ReadyRequest().ConfigureAwait(false);
        }

        /// <summary>
        /// Posts a record the server does not know and keeps what the server answers (its id).
        /// </summary>
        private async Task<bool> InternalCreateRemote(T model)
        {
            if (CreateRequest == null)
                return false;

            var args = NewArgs();
            if (!await CreateRequest(args, model).ConfigureAwait(false))
                return false;

            return await Send(args, model).ConfigureAwait(false);
        }

        private async Task<bool> InternalUpdateRemote(T model)
        {
            if (UpdateRequest == null)
                return false;

            var args = NewArgs();
            if (!await UpdateRequest(args, model).ConfigureAwait(false))
                return false;

            return await Send(args, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the record on the server (one the server never had needs no request), then
        /// removes the local row.
        /// </summary>
        private async Task<bool> InternalDeleteRemote(T model)
        {
            if (model.ServerId != 0)
            {
                if (DeleteRequest == null)
                    return false;

                var args = NewArgs();
                if (!await DeleteRequest(args, model).ConfigureAwait(false))
                    return false;

                if (!string.IsNullOrEmpty(args.Url))
                {
                    await AddAuthorization(args, await model.CredentialLevel().ConfigureAwait(false)).ConfigureAwait(false);
                    var result = await DownloadManager.Execute(args).ConfigureAwait(false);
                    // Already gone on the server counts as deleted.
                    if (result == null || (!result.ResponseSuccess && result.Response?.StatusCode != HttpStatusCode.NotFound))
                        return false;
                }
            }

            if (model.Id > 0)
                await model.Delete().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Sends a create or update and, on success, takes the server's record into the model and
        /// marks it as synced. A builder that set no URL needs no request.
        /// </summary>
        private async Task<bool> Send(IDownloadArgs args, T model)
        {
            if (!string.IsNullOrEmpty(args.Url))
            {
                await AddAuthorization(args, await model.CredentialLevel().ConfigureAwait(false)).ConfigureAwait(false);
                var result = await DownloadManager.Execute(args).ConfigureAwait(false);
                // An update of a record the server no longer has (deleted on another device): the
                // deletion wins, and the record goes here too.
                if (model.ServerId != 0 && result?.Response?.StatusCode == HttpStatusCode.NotFound)
                {
                    if (model.Id > 0)
                        await model.Delete().ConfigureAwait(false);
                    return true;
                }

                if (result == null || !result.ResponseSuccess)
                    return false;

                var content = result.Response?.Content;
                if (!string.IsNullOrWhiteSpace(content) && content.TrimStart().StartsWith("{", StringComparison.Ordinal))
                {
                    var wrapper = NewWrapper();
                    await wrapper.Populate(model).ConfigureAwait(false);
                    JsonConvert.PopulateObject(content, wrapper, JsonSettings);
                }
            }

            model.RegisterSync();
            if (model.Id > 0)
                await model.Update().ConfigureAwait(false);
            else
                await model.Insert().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Reads the server's list (a JSON array of records) and applies it to the active level's
        /// records: new ones are inserted, known ones take the server's values unless they have
        /// local changes not yet sent, and synced ones the server no longer lists are removed.
        /// </summary>
        private async Task<bool> ReadRemote()
        {
            if (ReadRequest == null)
                return true;

            var level = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (level == null)
                return false;

            var args = NewArgs();
            args.Method = DownloadMethod.GET;
            if (!await ReadRequest(args).ConfigureAwait(false) || string.IsNullOrEmpty(args.Url))
                return false;

            await AddAuthorization(args, level).ConfigureAwait(false);
            var result = await DownloadManager.Execute(args).ConfigureAwait(false);
            if (result == null || !result.ResponseSuccess)
                return false;

            var items = JArray.Parse(result.Response.Content);
            var records = new Dictionary<TWrapper, JToken>(new ReferenceComparer<TWrapper>());
            var wrappers = new List<TWrapper>();
            var remoteIds = new HashSet<int>();
            foreach (var item in items)
            {
                var wrapper = item.ToObject<TWrapper>(JsonSerializer.Create(JsonSettings));
                if (wrapper == null)
                    continue;

                var remote = await wrapper.Result().ConfigureAwait(false);
                if (remote.ServerId == 0)
                    continue;

                remoteIds.Add(remote.ServerId);
                records[wrapper] = item;
                wrappers.Add(wrapper);
            }

            // The set-up's step may drop records (the list is changed in place) and prepares what
            // the kept ones need, such as their editions.
            if (WrapperPreInsert != null && !await WrapperPreInsert(wrappers).ConfigureAwait(false))
                return false;

            var local = Filter(await LocalData().ConfigureAwait(false), ExpressionAllData)
                .Where(m => m.CredentialLevelFk == level.Id)
                .ToList();
            var pending = new HashSet<T>(Filter(local, ExpressionCreateData)
                .Concat(Filter(local, ExpressionUpdateData))
                .Concat(Filter(local, ExpressionDeleteData)), new ReferenceComparer<T>());

            foreach (var wrapper in wrappers)
            {
                var remote = await wrapper.Result().ConfigureAwait(false);
                var found = local.FirstOrDefault(m => m.ServerId == remote.ServerId);

                if (found == null)
                {
                    remote.CredentialLevelFk = level.Id;
                    remote.RegisterUpdate();
                    remote.RegisterSync();
                    await remote.Insert().ConfigureAwait(false);
                    continue;
                }

                if (pending.Contains(found) || found.Deleted || found.LastUpdate > found.LastSync)
                    continue;

                var update = NewWrapper();
                await update.Populate(found).ConfigureAwait(false);
                JsonConvert.PopulateObject(records[wrapper].ToString(), update, JsonSettings);
                await update.Result().ConfigureAwait(false);
                found.RegisterSync();
                await found.Update().ConfigureAwait(false);
            }

            foreach (var model in local)
            {
                if (model.ServerId == 0 || remoteIds.Contains(model.ServerId) || pending.Contains(model) || model.Deleted || model.LastUpdate > model.LastSync)
                    continue;

                await model.Delete().ConfigureAwait(false);
            }

            return true;
        }

        private static IDownloadArgs NewArgs()
        {
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Type = DownloadType.InMemory;
            args.TimeOut = 10;
            return args;
        }

        private static TWrapper NewWrapper() => Activator.CreateInstance<TWrapper>();

        /// <summary>
        /// Requests whose builder added no Authorization header (reads and deletes) carry the
        /// token of the record's level, joined as the set-ups join it.
        /// </summary>
        private static Task AddAuthorization(IDownloadArgs args, ICredentialLevelModel level)
        {
            var parameters = args.Parameters ?? new List<IDownloadParameter>();
            if (level == null || string.IsNullOrEmpty(level.Token) || parameters.Any(p => p.Name == "Authorization"))
                return Task.CompletedTask;

            args.AddParameter("Authorization", level.TokenType + level.Token, ParameterType.Header);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every stored record of the model's table (the set-up's filters run in memory).
        /// </summary>
        private async Task<List<T>> LocalData()
        {
            if (modelType == null)
                modelType = Mvx.IoCProvider.Resolve(typeof(T)).GetType();

            var getAll = typeof(IRepository).GetMethod(nameof(IRepository.GetAll)).MakeGenericMethod(modelType);
            var task = (Task)getAll.Invoke(Repository, null);
            await task.ConfigureAwait(false);
            var rows = (IEnumerable)task.GetType().GetProperty("Result").GetValue(task);
            return rows.Cast<T>().ToList();
        }

        private static List<T> Filter(List<T> models, Expression<Func<T, bool>> expression)
        {
            if (expression == null)
                return new List<T>();

            var predicate = expression.Compile();
            return models.Where(predicate).ToList();
        }

        /// <summary>
        /// Records are told apart by instance; some models compare equal by content.
        /// </summary>
        private class ReferenceComparer<TItem> : IEqualityComparer<TItem>
        {
            public bool Equals(TItem x, TItem y) => ReferenceEquals(x, y);
            public int GetHashCode(TItem obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
