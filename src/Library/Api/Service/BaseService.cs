/*
 * Calls remote services and rewrites the returned JSON so that its remote references point to
 * local cached copies. When a cache window is given, it can reuse the last rewritten content for
 * the same request token instead of calling the service again. Two dictionaries hold, per token,
 * the time of the last logged call and its rewritten content. Each dictionary has its own
 * single-slot semaphore that serves as an async lock. Authentication events reset this state: a
 * successful login clears the timestamps, logout clears the stored content, and Dispose detaches
 * both handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.IO;
using CyriLia.Framework.Model;

namespace Library.Api.Service
{
    public class BaseService : IDisposable
    {
        public ICacheFileNameBuilder CacheFileName { get; private set; }
        IAuthService AuthService { get; set; }
        /// <summary>
        /// Maps each request token to the time its last uncached call started. LastRequest reads
        /// it, LogService writes it, and a login clears it.
        /// </summary>
        Dictionary<string, DateTime> RequestLog { get; }
        /// <summary>
        /// Maps each request token to its last rewritten JSON. LastContent reads it,
        /// RegisterContent writes it, and a logout clears it.
        /// </summary>
        Dictionary<string, string> RequestContent { get; }

        /// <summary>
        /// Both semaphores start with a count of 1, so at most one caller at a time touches the
        /// dictionary each one guards.
        /// </summary>
        SemaphoreSlim SemaphoreLog { get; }
        SemaphoreSlim SemaphoreContent { get; }

        public BaseService()
        {
            CacheFileName = LibraryApiService.InstanceService.Resolve<ICacheFileNameBuilder>();
            AuthService = LibraryApiService.InstanceService.Resolve<IAuthService>();

            RequestLog = new Dictionary<string, DateTime>();
            RequestContent = new Dictionary<string, string>();

            SemaphoreLog = new SemaphoreSlim(1);
            SemaphoreContent = new SemaphoreSlim(1);

            // While subscribed, the auth service holds a reference to this instance, so Dispose
            // must detach these handlers.
            AuthService.AuthenticationSuccess += LoginUpdated;
            AuthService.AuthenticationLogout += Logout;
        }

        public virtual void Dispose()
        {
            AuthService.AuthenticationSuccess -= LoginUpdated;
            AuthService.AuthenticationLogout -= Logout;
        }

        /// <summary>
        /// Clearing the timestamps makes LastRequest return MinValue, so the next windowed call
        /// goes to the service again.
        /// </summary>
        async void LoginUpdated(ICredentialLevelModel currentLevel)
        {
            await SemaphoreLog.WaitAsync();
            RequestLog.Clear();

            SemaphoreLog.Release();
        }

        async void Logout()
        {
            await SemaphoreContent.WaitAsync();

            RequestContent.Clear();

            SemaphoreContent.Release();
        }

        /// <summary>
        /// Replaces the remote references that point to the remote server, to point the local ip
        /// </summary>
        public async Task<object> ReplaceRemoteReferencesToLocal(ServiceApiAttribute service, TimeSpan cacheLimit = default(TimeSpan))
        {
            var logRequest = true;

            var requestToken = service.HashToken;
            var currentDate = DateTime.Now;

            // A cached result is used only when a limit is given, the service does not ignore the
            // cache, and the last logged call is younger than the limit. For example, with a
            // 5-minute limit and a call logged 2 minutes ago, the check passes; a token that was
            // never logged yields MinValue and fails.
            if (cacheLimit != default(TimeSpan) && !service.IgnoreCache && (currentDate - await LastRequest(requestToken)) < cacheLimit)
            {
                service.UpdateCacheIfPossible = false;
                logRequest = false;
            }

            if (!logRequest)
            {
                var content = await LastContent(requestToken).ConfigureAwait(false);
                // Content that is missing or empty, for example after a logout has cleared it
                // while the timestamp remains, falls through to a live call. Because logRequest
                // stays false in that case, the result is neither stored nor re-timestamped.
                if (!string.IsNullOrEmpty(content))
                {
                    return content;
                }
            }

            var result = await LibraryApiService.ResolveService(service).ConfigureAwait(false);

            var replacedJson = await CacheFileName.ExtractAndCacheUri(result).ConfigureAwait(false);

            if (logRequest)
            {
                // The timestamp stored is currentDate, taken before the service call, so the
                // window is measured from when the request started.
                await LogService(requestToken, currentDate).ConfigureAwait(false);
                await RegisterContent(requestToken, replacedJson).ConfigureAwait(false);
            }

            return replacedJson;

        }

        /// <summary>
        /// Replaces the remote references.
        /// </summary>
        public async Task<object> ReplaceRemoteReferencesToLocal(string json)
        {
            // Only rewrites the references; there is no token, timestamp or stored content here.
            return await CacheFileName.ExtractAndCacheUri(json).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns DateTime.MinValue for a token that was never logged.
        /// </summary>
        protected async Task<DateTime> LastRequest(string token)
        {
            await SemaphoreLog.WaitAsync().ConfigureAwait(false);

            var time = DateTime.MinValue;
            if (RequestLog.ContainsKey(token))
            {
                time = RequestLog[token];
            }

            SemaphoreLog.Release();

            return time;
        }

        protected async Task LogService(string token, DateTime time)
        {
            await SemaphoreLog.WaitAsync().ConfigureAwait(false);

            RequestLog[token] = time;

            SemaphoreLog.Release();
        }

        protected async Task<string> LastContent(string token)
        {
            await SemaphoreContent.WaitAsync().ConfigureAwait(false);

            string content = null;
            if (RequestContent.ContainsKey(token))
            {
                content = RequestContent[token];
            }

            SemaphoreContent.Release();

            return content;
        }

        protected async Task RegisterContent(string token, string content)
        {
            await SemaphoreContent.WaitAsync().ConfigureAwait(false);

            RequestContent[token] = content;

            SemaphoreContent.Release();
        }
    }
}
