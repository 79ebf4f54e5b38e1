/*
 * Base class for sync tasks that fetch a remote service's content through the download manager. A
 * subclass supplies the service through GetService. RemoteContentModified sends a HEAD request and
 * compares the response's Last-Modified or ETag header with the value saved by the last
 * RetrieveRemoteContent GET, which saves that header and returns the body. Both methods turn the
 * download manager's callback into an awaitable result with a TaskCompletionSource. DefaultArgs
 * builds an in-memory request carrying the active level's authorization header. Host resolves the
 * web server root URL and reports any exception as a system message instead of throwing.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using System;
using System.Text;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks
{
    public abstract class BaseSyncTask
    {
        /// <summary>
        /// Set only after a successful GET; while it is null, the first HEAD comparison reports the
        /// content as modified.
        /// </summary>
        protected string LastRemoteSyncEtag { get; set; }
        /// <summary>
        /// Retry counter for subclasses that keep trying to register themselves.
        /// </summary>
        protected int registerAttempts = 0;
        
        protected IUrlService UrlService { get; }
        protected IDownloadManager DownloadManager { get; }
        protected IAuthService AuthService { get; }
        protected IRepository Repository { get; }
        protected IEditionService EditionService { get; }
        
        protected abstract Task<IUrlServiceModel> GetService();
        
        protected BaseSyncTask(
            IUrlService urlService, 
            IDownloadManager downloadManager,
            IAuthService authService,
            IRepository repository,
            IEditionService editionService
        )
        {
            UrlService = urlService;
            DownloadManager = downloadManager;
            AuthService = authService;
            Repository = repository;
            EditionService = editionService;
        }
        
        protected virtual async Task<bool> RemoteContentModified()
        {
            var service = await GetService().ConfigureAwait(false);
            // When there is no service, the result is "not modified" and no request is sent.
            if (service == null)
            {
                return false;
            }

            // Completed inside the download callback; the method's result is whatever the callback
            // sets.
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            
            var downloadArgs = await UrlService.Convert(service).ConfigureAwait(false);
            downloadArgs.Method = DownloadMethod.HEAD;
            downloadArgs.Type = DownloadType.InMemory;
            downloadArgs.Callback = (info) =>
            {
                if (!info.ResponseSuccess)
                {
                    result.SetResult(false);
                    return;
                }
                
                // If the response has neither header, the current time string stands in, and it
                // will almost never equal the saved value, so the content counts as modified.
                var etag = DateTime.Now.ToString();
                // Convert.ToBoolean turns the null from ?. (no headers at all) into false;
                // Last-Modified is checked before ETag.
                if ( Convert.ToBoolean(info.Response.Headers?.ContainsKey("Last-Modified")))
                {
                    etag = info.Response.Headers["Last-Modified"];
                }
                else  if ( Convert.ToBoolean(info.Response.Headers?.ContainsKey("ETag")))
                {
                    etag = info.Response.Headers["ETag"];
                }

                // Matching the value saved by the last GET means the remote content is unchanged.
                if (LastRemoteSyncEtag == etag)
                {
                    result.SetResult(false);
                    return;
                }

                result.SetResult(true);
            };
            
            DownloadManager.Request(downloadArgs);
            return await result.Task;
        }

        protected virtual async Task<string> RetrieveRemoteContent()
        {
            TaskCompletionSource<string> result = new TaskCompletionSource<string>();
            
            // A failed response completes with null; a successful one completes with the body
            // after saving the header.
            Action<Net.IDownloadResult> callback = (info) =>
            {
                if (info.ResponseSuccess)
                {
                    var etag = DateTime.Now.ToString();
                    if ( Convert.ToBoolean(info.Response.Headers?.ContainsKey("Last-Modified")))
                    {
                        etag = info.Response.Headers["Last-Modified"];
                    }
                    else if (Convert.ToBoolean(info.Response.Headers?.ContainsKey("ETag")))
                    {
                        etag = info.Response.Headers["ETag"];
                    }

                    // Saved so a later RemoteContentModified has a value to compare with.
                    LastRemoteSyncEtag = etag;
                    result.SetResult(info.Response.Content);
                }
                else
                {
                    result.SetResult(null);
                }
            };
            
            var service = await GetService().ConfigureAwait(false);
            if (service == null)
            {
                return null;
            }

            var downloadArgs = await UrlService.Convert(service);
            downloadArgs.Type =  DownloadType.InMemory;
            downloadArgs.Method = DownloadMethod.GET;
            downloadArgs.Callback = callback;
            DownloadManager.Request(downloadArgs);

            return await result.Task;
        }
        
        protected virtual async Task<IDownloadArgs> DefaultArgs()
        {
            var level = await AuthService.ActiveLevel().ConfigureAwait(false);
            var token = level?.Token;

            // Without an active level or a token there are no args, and callers get null.
            if (level == null || string.IsNullOrEmpty(token))
            {
                return null;
            }
    
            var downloadArgs = MvvmCross.Mvx.IoCProvider.Resolve<IDownloadArgs>();
            downloadArgs.Type = DownloadType.InMemory;
            downloadArgs.TimeOut = 10;
            
            // Example: TokenType "Bearer" and Token "abc" give "Bearer abc"; the Replace below
            // turns "x= y" into "x=y".
            var authorizationContent = level.TokenType + " " + level.Token;
            authorizationContent = authorizationContent.Replace("= ", "=");
            
            downloadArgs.AddParameter("Authorization", authorizationContent  , ParameterType.Header);
            return downloadArgs;
        }

        protected async  Task<string> Host()
        {
            var service = await UrlService.ServiceInfo(ServiceType.WEBSERVER_ROOT).ConfigureAwait(false);
            if (service == null)
            {
                return null;
            }

            string host = null;

            // An exception from Url() is sent as an exception system message, and host stays null.
            try
            {
                host = await service.Url().ConfigureAwait(false);
            }
            catch (Exception err)
            {
                IRDPSystemMessage msg = MvvmCross.Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                msg.Type = SystemMessageType.EXCEPTION_IXVELIO;
                msg.Data = err;
                msg.Send();
            }

            return host;
        }
    }
}
