/*
 * Manages who is signed in. It logs in online against the auth service or offline against stored
 * credentials, parses the server reply into credential, system and level models, merges them into
 * the local repository and marks the chosen system and level active. The active level is cached in
 * cacheActiveLevel and mirrored into listActiveLevel (the active level, the shared "everyone"
 * level, or both) and into config values, with a one-slot semaphore guarding those reads and
 * writes. A login runs StartLogin, then ProcessAuthentication or AuthenticateOffline, then
 * InternalAuthenticate and SyncLocalAuthCredentials, and ends in UpdateActiveLevel, which clears
 * every active flag before setting new ones. The same download manager also carries OAuth2 browser
 * logins, the Authorization header, institution list sync, credit queries and fragment rentals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.BridgeServices.Abstractions;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using IXVELIOMenuStandard.SharedUtilities;
using Android.Content;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Auth;
using Application = Android.App.Application;

namespace CyriLia.Framework.Authentication
{
    [LazySingletonIoC]
    public class AuthService : IAuthService
    {
        /// <summary>
        /// Reserved UserId of the anonymous shared level; ActiveLevel and IsLogged exclude it, so
        /// holding only this level counts as logged out.
        /// </summary>
        private const string defaultUserId = "everyone";

        /// <summary>
        /// Levels whose content is currently accessible, rebuilt by the parameterless
        /// UpdateActiveLevel and handed out as copies by ActiveLevels; after the first rebuild it
        /// holds at least one entry, because the everyone level is added whenever no user level is
        /// active.
        /// </summary>
        private readonly List<ICredentialLevelModel> listActiveLevel;
        private readonly IUrlService urlService;
        private readonly IRepository repository;
        private readonly IConfigManager configManager;
        private readonly IAuthParser authenticationParser;
        private readonly IInstitutionParser institutionParser;
        private readonly IDownloadCreditParser downloadCreditParser;
        private readonly INetworkReachabilty networkReachabilty;
        /// <summary>
        /// Initial count 1, so it acts as a non-reentrant async lock; code that holds it must
        /// release it before calling ActiveLevel, EveryoneLevel or an UpdateActiveLevel overload,
        /// since those wait on it again.
        /// </summary>
        private readonly SemaphoreSlim semaphore;
        /// <summary>
        /// Result of the last ActiveLevel query; only InactivateAllCredentials resets it, which is
        /// why every activation change goes through that method first.
        /// </summary>
        private ICredentialLevelModel cacheActiveLevel;
        private DateTime LastGetInstitutionsRequest;

        /// <summary>
        /// When set, ProcessAuthentication sends the auth request through this instead of
        /// downloadManager.Execute; the result must carry a non-null Response, which is read
        /// without a check.
        /// </summary>
        public Func<IDownloadArgs, Task<IDownloadResult>> CustomLoginOnlineRequest { get; set; }
        /// <summary>
        /// When set, AuthenticateOffline returns this delegate's level directly, skipping the
        /// stored-credential lookup and the activation step.
        /// </summary>
        public Func<string, string, Task<ICredentialLevelModel>> CustomLoginOfflineRequest { get; set; }

        /// <summary>
        /// Resolved from the container on every access rather than captured in the constructor.
        /// </summary>
        private IDownloadManager downloadManager => Mvx.IoCProvider.Resolve<IDownloadManager>();

        private static readonly ILog log = LogManager.GetLogger(typeof(AuthService));

        public AuthService(IConfigManager configManager, IAuthParser authParser, IInstitutionParser institutionParser,
            IDownloadCreditParser downloadCreditParser, IUrlService urlService, IRepository repository, INetworkReachabilty networkReachabilty)
        {
            listActiveLevel = new List<ICredentialLevelModel>();
            this.configManager = configManager;
            semaphore = new SemaphoreSlim(1);
            authenticationParser = authParser;
            this.institutionParser = institutionParser;
            this.downloadCreditParser = downloadCreditParser;
            this.urlService = urlService;
            this.repository = repository;
            this.networkReachabilty = networkReachabilty;

            ModelHandler();
        }

        private void ModelHandler()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().SubscribeOnThreadPoolThread<IXVELIOMessageModel>(model => { });
        }

        #region IAuthService implementation
        /// <summary>
        /// Both success events are raised back to back with the same model in StartLogin and
        /// Authenticate, so a handler may attach to either one.
        /// </summary>
        public event OnAuthSuccess AuthenticationSuccess;
        public event OnAuthSuccess AuthenticationSucess;
        public event OnAuthFailed AuthenticationFail;
        public event OnAuthLogout AuthenticationLogout;
        //Custom
        public event OnShowLevelOptions ShowLevelOptions;
        public event OnShowSystemOptions ShowSystemOptions;

        /// <summary>
        /// The three LastLogin* diagnostics below are reset at the start of each StartLogin and
        /// filled by ProcessAuthentication or the offline branch.
        /// </summary>
        public string LastLoginErrorMessage { get; set; }
        public int LastLoginErrorStatusCode { get; set; }
        public string LastLoginServerResponse { get; set; }
        public int LastLoginStatusCode { get; set; }
        /// <summary>
        /// Returns the cache without locking when it holds a level; otherwise queries the first
        /// active non-everyone level under the semaphore. A null result is cached too, so while
        /// nobody is logged in each call queries again.
        /// </summary>
        public async Task<ICredentialLevelModel> ActiveLevel()
        {
            if (cacheActiveLevel != null)
                return cacheActiveLevel;

            await semaphore.WaitAsync().ConfigureAwait(false);
            var model = await repository.QueryFirst<CredentialLevelModel>(l => l.Active && l.UserId != defaultUserId).ConfigureAwait(false);
            // A stored level that fails IsValid is deleted and treated as absent, which logs the
            // user out.
            if (model != null && !model.IsValid())
            {
                log.WarnFormat("Credential Level alterado: {0}", model.UserId);
                await model.Delete();
                model = null;
            }

            cacheActiveLevel = model;
            semaphore.Release();

            return cacheActiveLevel;
        }

        public async Task<List<ICredentialLevelModel>> ActiveLevels()
        {
            // Lazily builds the list on first use; UpdateActiveLevel takes the semaphore itself,
            // so it runs before the lock below.
            if (listActiveLevel.Count == 0)
                await UpdateActiveLevel().ConfigureAwait(false);

            await semaphore.WaitAsync();
            // Returns a copy so callers cannot see or disturb the list while UpdateActiveLevel
            // clears and refills it.
            var result = new List<ICredentialLevelModel>(listActiveLevel);
            semaphore.Release();

            return result;
        }
        /// <summary>
        /// Ensures one anonymous level exists, creating it with SystemId -1 when it is missing or
        /// invalid; the semaphore keeps two concurrent callers from both inserting.
        /// </summary>
        public async Task<ICredentialLevelModel> EveryoneLevel()
        {
            await semaphore.WaitAsync();
            var model = await repository.QueryFirst<CredentialLevelModel>(l => l.UserId == defaultUserId).ConfigureAwait(false);
            if (model != null && !model.IsValid())
            {
                log.WarnFormat("Credential Level alterado: {0}", model.UserId);
                await model.Delete().ConfigureAwait(false);
                model = null;
            }

            if (model == null)
            {
                model = new CredentialLevelModel { UserId = defaultUserId, SystemId = -1 };
                await model.Insert().ConfigureAwait(false);
            }

            semaphore.Release();

            return model;
        }

        public async Task<ICredentialModel> LoggedUser()
        {
            if (!await IsLogged().ConfigureAwait(false))
                return null;

            // Walks active level to its system to its credential; the result is the stored
            // credential record of the logged-in user.
            return await (await (await ActiveLevel().ConfigureAwait(false))
                .System().ConfigureAwait(false)).Credential().ConfigureAwait(false);
        }

        public async Task<bool> IsLogged()
        {
            var active = await ActiveLevel().ConfigureAwait(false);
            return active != null && active.UserId != defaultUserId;
        }

        /// <summary>
        /// Returns false only when the server's multisession_login_token differs from the stored
        /// one. Every case where the check cannot be made returns true and keeps the session: no
        /// level, no internet, not multisession, no URL, a failed request, or a missing token key.
        /// </summary>
        public async Task<bool> ValidMultisessionToken()
        {
            var hasInternet = networkReachabilty.HasInternet();
            var activeLevel = await ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null || !hasInternet || !activeLevel.Multisession || !await IsLogged())
                return true;

            var serviceInfo = await this.urlService.ServiceInfo(ServiceType.UserInfo);
            var args = await this.urlService.Convert(serviceInfo);
            if (args == null) return true;

            args.Type = DownloadType.InMemory;
            var result = await downloadManager.Execute(args);

            if (result?.Response == null || !result.ResponseSuccess) return true;
            var dicResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.Response.Content);
            if (dicResult == null || !dicResult.TryGetValue("multisession_login_token", out var token) || token == null) return true;
            // Case-sensitive comparison of the server token's string form with the token saved at
            // login.
            return token.ToString().Equals(activeLevel.MultisessionLoginToken, StringComparison.InvariantCulture);
        }

        public async Task<bool> ResetPassword(string email)
        {
            // The email is written to config before the request; the request itself receives only
            // the ResetPassword service info here.
            await configManager.SaveConfig(ConfigType.UserLastEmailSentForNewPassword, email);

            // Bridges the RequestService callback to an awaitable result; the returned task
            // completes only when that callback runs.
            var result = new TaskCompletionSource<bool>();

            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.UrlServiceModel = await urlService.ServiceInfo(ServiceType.ResetPassword);
            args.Type = DownloadType.InMemory;
            args.Callback += (IDownloadResult obj) =>
            {
                result.SetResult(obj.ResponseSuccess);
            };

            downloadManager.RequestService(args);

            return await result.Task;
        }

        public async Task Logout()
        {
            // A no-op when nothing is active; otherwise it clears all active flags and the cache,
            // then rebuilds the list to the everyone level and blanks the login config before
            // notifying listeners.
            var activeCredential = await ActiveLevel();
            if (activeCredential == null)
                return;

            await InactivateAllCredentials();
            await UpdateActiveLevel();

            AuthenticationLogout?.Invoke();
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.NotifyLogout).Send();
        }

        public Task<ICredentialLevelModel> StartLogin(string login, string password, bool onlyLocal)
        {
            return StartLogin(login, password, onlyLocal, null);
        }

        public async Task<ICredentialLevelModel> StartLogin(string login, string password, bool onlyLocal, Dictionary<string, object> customParameters)
        {
            // A null login stays null after trimming and, like an empty or all-blank login, takes
            // the invalid-credentials branch below without any network call.
            login = login?.Trim();
            password = password ?? "";

            LastLoginErrorMessage = null;
            LastLoginErrorStatusCode = 0;
            LastLoginServerResponse = null;

            ICredentialLevelModel model = null;
            string message = null;

            // Any current session is ended first, so a failed login also leaves the user logged
            // out.
            if (await IsLogged())
                await Logout();

            // Elapsed time since the Unix epoch (a TimeSpan), sent with the pre-login message.
            var javascriptTimestamp = DateTime.UtcNow - new DateTime(1970, 1, 1);
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialPrefLogin, javascriptTimestamp).Send();

            if (!string.IsNullOrEmpty(login))
            {
                if (onlyLocal)
                {
                    model = await AuthenticateOffline(login, password);

                    if (model == null)
                        LastLoginErrorMessage = UiMessages.LoginOfflineFailed;
                }
                else
                {
                    model = await ProcessAuthentication(login, password, customParameters);
                }
            }
            else
            {
                message = UiMessages.LoginInvalidCredentials;
            }

            if (model == null)
            {
                // Message precedence on failure: the local invalid-credentials text when the login
                // was empty, otherwise whatever the online or offline path left in
                // LastLoginErrorMessage, which can be null.
                if (string.IsNullOrEmpty(message))
                    message = LastLoginErrorMessage;

                AuthenticationFail?.Invoke(message, LastLoginErrorStatusCode);
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialLoginFail, login).Send();
            }
            else
            {
                // The returned model is the level UpdateActiveLevel actually activates through the
                // owning credential. That is null unless the credential holds exactly one system
                // with exactly one level.
                model = await UpdateActiveLevel(model);
                AuthenticationSuccess?.Invoke(model);
                AuthenticationSucess?.Invoke(model);
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialLoginSuccess, login).Send();
            }

            return model;
        }

        private async Task<ICredentialLevelModel> AuthenticateOffline(string login, string password)
        {
            if (CustomLoginOfflineRequest != null)
            {
                return await CustomLoginOfflineRequest(login, password);
            }

            // The query narrows by login, then FirstOrDefault also requires an exact password
            // match; with no match, null goes to UpdateActiveLevel, which still clears all active
            // flags before returning null.
            var credentialsList = await (await repository
                .Query<CredentialModel>(model => model.Login == login).ConfigureAwait(false)).AsList().ConfigureAwait(false);

            var credential = credentialsList?.FirstOrDefault(model => model.Login == login && model.Password == password);
            return await UpdateActiveLevel(credential).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the login and password to config, then sends the auth request with any custom
        /// parameters. 200 and 201 are parsed and activated; 400 and 401 pull an error message and
        /// code from the body. Other statuses build a generic message ending in the status name.
        /// Only the success path returns a level.
        /// </summary>
        private async Task<ICredentialLevelModel> ProcessAuthentication(string login, string password, Dictionary<string, object> customParameters)
        {
            await configManager.SaveConfig(ConfigType.UserCurrentLogin, login ?? string.Empty);
            await configManager.SaveConfig(ConfigType.UserCurrentPassword, password ?? string.Empty);

            var service = await urlService.ServiceInfo(ServiceType.Auth);
            IDownloadArgs args = await urlService.Convert(service);
            args.Type = DownloadType.InMemory;

            if (customParameters != null)
                foreach (var key in customParameters.Keys)
                    args.AddParameter(key, customParameters[key]);

            IDownloadResult result = null;
            if (CustomLoginOnlineRequest != null)
            {
                result = await CustomLoginOnlineRequest(args);
            }
            else
            {
                result = await downloadManager.Execute(args);
            }

            // The raw body is kept in LastLoginServerResponse for every status, including
            // failures.
            var response = result.Response;
            ICredentialLevelModel currentLevel = null;
            LastLoginServerResponse = response.Content;
            switch (result.Response.StatusCode)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                    currentLevel = await InternalAuthenticate(login, password, response.Content);
                    break;
                case HttpStatusCode.BadRequest:
                case HttpStatusCode.Unauthorized:
                    try
                    {
                        LastLoginErrorMessage = await authenticationParser.ExtractErrorMessage(response.Content);
                        LastLoginErrorStatusCode = await authenticationParser.ExtractStatusCode(response.Content);
                    }
                    catch (Exception ex)
                    {
                        var errMessage = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                        errMessage.Type = SystemMessageType.Init;
                        errMessage.Data = ex;
                        errMessage.Send();
                    }
                    break;
                default:
                    // For example, a 500 response gives the suffix "InternalServerError", while
                    // any status whose error message contains "timed out" gives "TO".
                    var detailed = result.Response.StatusCode.ToString();
                    if (!string.IsNullOrEmpty(result.Response.ErrorMessage) && result.Response.ErrorMessage.Contains("timed out"))
                        detailed = "TO";
                    LastLoginErrorMessage = "Autenticação falhou, tente novamente. Código " + detailed;
                    break;
            }

            return currentLevel;
        }

        /// <summary>
        /// Activates a login from a response obtained elsewhere. Unlike StartLogin, it neither logs
        /// out first nor resets the LastLogin* fields, and on failure it always reports the
        /// invalid-credentials message.
        /// </summary>
        public async Task<ICredentialLevelModel> Authenticate(string login, string password, string response)
        {
            var javascriptTimestamp = DateTime.UtcNow - new DateTime(1970, 1, 1);
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialPrefLogin, javascriptTimestamp).Send();

            var model = await InternalAuthenticate(login, password, response);
            if (model != null)
            {
                AuthenticationSuccess?.Invoke(model);
                AuthenticationSucess?.Invoke(model);
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialLoginSuccess, login).Send();
            }
            else
            {
                AuthenticationFail?.Invoke(UiMessages.LoginInvalidCredentials, LastLoginErrorStatusCode);
                IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CredentialLoginFail, login).Send();
            }

            return model;
        }

        /// <summary>
        /// Fetches user info again with the credential already stored and replays it through
        /// InternalAuthenticate, which resyncs the repository and reactivates. Each missing link, a
        /// failed request or an empty body returns null.
        /// </summary>
        public async Task<ICredentialLevelModel> RefreshUserInfo()
        {
            var currentLevel = await ActiveLevel();
            if (currentLevel == null)
                return null;

            var systemModel = await currentLevel.System();
            if (systemModel == null)
                return null;

            var credential = await systemModel.Credential();
            if (credential == null)
                return null;

            var service = await urlService.ServiceInfo(ServiceType.UserInfo);
            IDownloadArgs args = await urlService.Convert(service);
            if (args == null) return null;
            var response = new TaskCompletionSource<string>();

            args.Type = DownloadType.InMemory;
            args.Callback += (obj) =>
            {
                // A failed response resolves the wait with null, so the method returns instead of
                // hanging.
                if (!obj.ResponseSuccess)
                {
                    response.SetResult(null);
                    return;
                }
                response.SetResult(obj?.Response?.Content);
            };

            downloadManager.Request(args);
            string content = await response.Task;
            if (string.IsNullOrEmpty(content))
                return null;

            currentLevel = await InternalAuthenticate(credential.Login, credential.Password, content);
            return currentLevel;
        }

        /// <summary>
        /// Parses the reply, adds the gamification token when needed, merges the result into the
        /// repository and activates it. Any exception along the way is sent as a system message and
        /// yields null.
        /// </summary>
        private async Task<ICredentialLevelModel> InternalAuthenticate(string login, string password, string response)
        {
            ICredentialLevelModel updatedModel = null;
            try
            {
                var rawCredentials = await authenticationParser.Parse(response, login);
                var serverType = await configManager.GetValue<ServerType>(ConfigType.URLServiceType, true);
                // On gamification servers the first level of the first system gets an extra token;
                // First throws on an empty list, which the catch below turns into a null result.
                if (serverType == ServerType.Gamification)
                {
                    var firstSystem = (await rawCredentials.Systems()).First();
                    var firstLevel = (await firstSystem.Levels()).First();
                    await CustomAdditionalToken(firstLevel);
                }

                var newCredentials = await SyncLocalAuthCredentials(login, password, rawCredentials);
                updatedModel = await UpdateActiveLevel(newCredentials).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                IRDPSystemMessage errMessage = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                errMessage.Type = SystemMessageType.Init;
                errMessage.Data = ex;
                errMessage.Send();

                return null;
            }

            return updatedModel;
        }

        /// <summary>
        /// Falls back to the active level when none is given, and returns false without touching
        /// args when there is no token.
        /// </summary>
        public async Task<bool> InsertAuthorization(IDownloadArgs args, ICredentialLevelModel level = null)
        {
            if (level == null)
                level = await ActiveLevel().ConfigureAwait(false);

            if (string.IsNullOrEmpty(level?.Token))
                return false;

            // For example, TokenType "Bearer" and Token "abc" give the header value "Bearer abc";
            // the Replace removes a space that directly follows "=", so "x= y" becomes "x=y".
            var accessValue = $"{level.TokenType} {level.Token}";
            accessValue = accessValue.Replace("= ", "=");
            args.AddParameter("Authorization", accessValue, ParameterType.Header);

            return true;
        }

        /// <summary>
        /// Runs a Xamarin.Auth OAuth2 flow from the four dictionary entries, which must all be
        /// present or the indexer throws. The task resolves to the serialized account on success
        /// and to null on cancel or error.
        /// </summary>
        public Task<string> OAuthAuthorize(Dictionary<string, string> data)
        {
            const string OAuthKeyUrl = "url";
            const string OAuthKeyClientId = "clientId";
            const string OAuthKeyRedirectUrl = "redirectUrl";
            const string OAuthKeyScope = "scope";
            const string OAuthKeyType = "type";

            var task = new TaskCompletionSource<string>();

            var oauthUrl = data[OAuthKeyUrl];
            var clientId = data[OAuthKeyClientId];
            var redirectUrl = data[OAuthKeyRedirectUrl];
            var scope = data[OAuthKeyScope];

            var authenticator = new OAuth2Authenticator(
                clientId,
                scope,
                new Uri(oauthUrl),
                new Uri(redirectUrl)
            );

            authenticator.Completed += (sender, e) =>
            {
                if (e.IsAuthenticated)
                {
                    var accountData = e.Account.Serialize();
                    task.SetResult(accountData);
                }
                else
                {
                    task.SetResult(null);
                }
            };

            authenticator.Error += (sender, e) =>
            {
                task.SetResult(null);
            };

            // The login UI opens as a new activity started from the app's current activity; the
            // returned task completes only when the authenticator raises Completed or Error.
            var activity = CyriLia.Framework.IxvelioApplication.CurrentActivity;
            var intent = authenticator.GetUI(activity);
            activity.StartActivity(intent);

            return task.Task;
        }

        /// <summary>
        /// Holds the authenticator of the most recent OAuth2Login, set before its UI is started.
        /// </summary>
        public IIxvelioOAuth2Authenticator Authenticator { get; set; }

        /// <summary>
        /// Builds the authenticator from the OAuthUrl service. client_id, scope and redirect_uri
        /// are lifted out of the service parameters, and every other parameter is passed through as
        /// an extra request field. Returns null when the service cannot be converted to request
        /// args.
        /// </summary>
        public async Task<string> OAuth2Login()
        {
            var service = await urlService.ServiceInfo(ServiceType.OAuthUrl);
            var args = await urlService.Convert(service);
            if (args == null) return null;
            var urlParams = args.Parameters;
            var clientId = string.Empty;
            var scope = string.Empty;
            var oauthUrl = await service.Url();
            var redirectUrl = string.Empty;
            var dic = new Dictionary<string, string>();
            foreach (var item in urlParams)
            {
                if (item.Name == "client_id")
                {
                    clientId = item.Value.ToString();
                    continue;
                }

                if (item.Name == "scope")
                {
                    scope = item.Value.ToString();
                    continue;
                }

                if (item.Name == "redirect_uri")
                {
                    redirectUrl = item.Value.ToString();
                    continue;
                }

                // Two extra parameters with the same name would make Add throw.
                dic.Add(item.Name, item.Value.ToString());
            }

            var authenticator = new IxvelioOAuth2Authenticator(
                clientId,
                scope,
                new Uri(oauthUrl),
                new Uri(redirectUrl), null, true, dic
            );

            Authenticator = authenticator;

            var task = new TaskCompletionSource<string>();

            authenticator.Completed += (sender, e) =>
            {
                if (e.IsAuthenticated)
                {
                    var accountData = e.Account.Serialize();
                    task.SetResult(accountData);
                }
                else
                {
                    task.SetResult(null);
                }
            };

            authenticator.Error += (sender, e) =>
            {
                task.SetResult(null);
            };

            var activity = CyriLia.Framework.IxvelioApplication.CurrentActivity;
            var intent = authenticator.GetUI(activity);
            activity.StartActivity(intent);

            return await task.Task;
        }

        /// <summary>
        /// Posts each top-level key of the JSON data as a parameter, then replays the reply through
        /// InternalAuthenticate. The fixed login and password "oauth" mean the local credential is
        /// stored under login "oauth". The result reflects HTTP success only, not whether the login
        /// parsed.
        /// </summary>
        public async Task<bool> OAuth2ForwardToken(string data)
        {
            var service = await urlService.ServiceInfo(ServiceType.OAuthCallback);
            IDownloadArgs args = await urlService.Convert(service);
            if (args == null) return false;

            var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            foreach (var item in jsonObject.Keys)
            {
                args.AddParameter(item, jsonObject[item]);
            }

            var result = await downloadManager.Execute(args);
            await InternalAuthenticate("oauth", "oauth", result.Response.Content);

            return result.ResponseSuccess;
        }
        #endregion

        /// <summary>
        /// Calls the gamification token service using the level's TokenManager as a bearer token
        /// and stores the reply's "token" property in TokenLibrary. The level is saved later, when
        /// SyncLocalAuthCredentials merges or inserts it.
        /// </summary>
        private async Task CustomAdditionalToken(ICredentialLevelModel level)
        {
            var service = await urlService.ServiceInfo(ServiceType.GamificationToken);
            var args = await urlService.Convert(service);
            if (args == null) return;

            args.Type = DownloadType.InMemory;

            args.AddParameter("Authorization", ("Bearer " + level.TokenManager), ParameterType.Header);
            var result = await downloadManager.Execute(args);

            var information = JObject.Parse(result.Response.Content);
            var gamificationToken = information?.Property("token")?.Value?.ToString();
            level.TokenLibrary = gamificationToken;
        }

        /// <summary>
        /// Merges a parsed credential tree into the repository, keyed by login. The credential is
        /// inserted or has its password and LastLogin updated, and the user is merged or attached.
        /// Systems are matched by SystemId and levels by UserId: matches are merged and reattached,
        /// new ones inserted, and stored ones absent from the reply deleted. Returns null for a
        /// null incoming model.
        /// </summary>
        private async Task<CredentialModel> SyncLocalAuthCredentials(string login, string password, ICredentialModel incoming)
        {
            if (incoming == null)
                return null;

            string localLogin = string.Copy(login);
            string localPassword = string.Copy(password);

            var local = await repository.QueryFirst<CredentialModel>(model => model.Login == localLogin).ConfigureAwait(false);
            var lastLogin = DateTime.Now;

            if (local == null)
            {
                local = new CredentialModel() { Login = localLogin, Password = localPassword, LastLogin = lastLogin };
                await local.Insert();
            }
            else
            {
                local.LastLogin = lastLogin;
                local.Password = localPassword;
                await local.Update();
            }

            // Both users are cast to the concrete model type; another implementation of the user
            // interface would make the cast throw.
            var localUser = (CredendialUserModel)await local.User().ConfigureAwait(false);
            var incomeUser = (CredendialUserModel)await incoming.User().ConfigureAwait(false);

            if (localUser != null)
            {
                await localUser.MergeModel(incomeUser);
                await localUser.Update();
            }
            else
            {
                local.SetUser(incomeUser);
                await incomeUser.Insert();
            }

            var currentSystem = await local.Systems();
            var newSystem = await incoming.Systems();
            // Every stored system is detached first; matched ones are reattached in the loop, and
            // whatever is left in currentSystem is deleted at the end.
            await local.RemoveSystems(currentSystem);

            foreach (var systemModel in newSystem)
            {
                var system = currentSystem.Find(model => model.SystemId == systemModel.SystemId);
                if (system != null)
                {
                    // Removing the match from currentSystem keeps it out of the final delete loop.
                    currentSystem.RemoveAll(model => model.SystemId == system.SystemId);
                    await system.MergeModel(systemModel);
                    await local.AddSystem(system);
                    await system.Update();

                    var currentLevels = await system.Levels();
                    var newLevels = await systemModel.Levels();
                    await system.RemoveCredentialLevels(currentLevels);

                    foreach (var systemLevel in newLevels)
                    {
                        // A level without UserId takes the login, so it matches stored levels
                        // saved the same way.
                        if (string.IsNullOrEmpty(systemLevel.UserId))
                        {
                            systemLevel.UserId = login;
                        }
                        // Example: stored levels A and B, incoming B and C; B is merged and
                        // updated, C is inserted, and A remains in currentLevels and is deleted
                        // below.
                        var level = currentLevels.Find(model => model.UserId == systemLevel.UserId);
                        if (level != null)
                        {
                            currentLevels.RemoveAll(model => model.UserId == systemLevel.UserId);
                            await level.MergeModel(systemLevel);
                            await system.AddCredentialLevel(level);
                            await level.Update();
                        }
                        else
                        {
                            await system.AddCredentialLevel(systemLevel);
                            await systemLevel.Insert();
                        }
                    }

                    foreach (var level in currentLevels)
                    {
                        await level.Delete();
                    }
                }
                else
                {
                    await local.AddSystem(systemModel);
                    await systemModel.Insert();

                    var newLevels = await systemModel.Levels();
                    // ToList takes a snapshot, because the loop removes and re-adds levels on the
                    // same system while iterating.
                    foreach (var level in newLevels.ToList())
                    {
                        if (string.IsNullOrEmpty(level.UserId))
                        {
                            level.UserId = login;
                        }
                        await systemModel.RemoveCredentialLevel(level);
                        await systemModel.AddCredentialLevel(level);
                        await level.Insert();
                    }
                }
            }

            foreach (var system in currentSystem)
            {
                await system.Delete();
            }

            // Re-reads the credential, so the caller gets the saved record rather than the
            // in-memory objects.
            return await repository.QueryFirst<CredentialModel>(model => model.Login == localLogin).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the active and everyone levels first, because each takes the semaphore itself,
        /// then rebuilds listActiveLevel and the login config under the lock. When a user level is
        /// active it saves the token, level id and login, plus the subdomain on OpenAPI or Default
        /// servers; otherwise those entries are blanked.
        /// </summary>
        private async Task UpdateActiveLevel()
        {
            var activeLevel = await ActiveLevel();
            var everyoneLevel = await EveryoneLevel();

            await semaphore.WaitAsync();
            listActiveLevel.Clear();

            if (activeLevel != null)
            {
                await configManager.SaveConfig(ConfigType.GenericGAccessToken, activeLevel.Token).ConfigureAwait(false);
                await configManager.SaveConfig(ConfigType.UserCurrentLevelId, activeLevel.UserId).ConfigureAwait(false);

                var serverType = await configManager.GetValue<ServerType>(ConfigType.URLServiceType, true).ConfigureAwait(false);
                if (serverType == ServerType.OpenAPI || serverType == ServerType.Default)
                    await configManager.SaveConfig(ConfigType.ClientSubDomain, activeLevel.Subdomain).ConfigureAwait(false);

                var credential = await (await activeLevel.System().ConfigureAwait(false))?.Credential();
                var login = credential?.Login ?? string.Empty;

                await configManager.SaveConfig(ConfigType.UserCurrentLogin, login).ConfigureAwait(false);
                await configManager.SaveConfig(ConfigType.UserCurrentLoginRedir, login).ConfigureAwait(false);

                //Servidores que forçam filtro de acesso
                bool loadOnlyPublications = await configManager.GetValue<bool>(ConfigType.EditionAPILOAD_ONLY_PUBLICATION, true).ConfigureAwait(false);
                // Servers that load only publications expose just the user's level; others also
                // expose the shared everyone level.
                if (loadOnlyPublications)
                {
                    listActiveLevel.Add(activeLevel);
                }
                else
                {
                    listActiveLevel.Add(activeLevel);
                    listActiveLevel.Add(everyoneLevel);
                }
                semaphore.Release();
            }
            else
            {
                listActiveLevel.Add(everyoneLevel);
                await configManager.SaveConfig(ConfigType.GenericGAccessToken, string.Empty).ConfigureAwait(false);
                await configManager.SaveConfig(ConfigType.UserCurrentLevelId, string.Empty).ConfigureAwait(false);
                await configManager.SaveConfig(ConfigType.UserCurrentLogin, string.Empty).ConfigureAwait(false);
                await configManager.SaveConfig(ConfigType.UserCurrentLoginRedir, string.Empty).ConfigureAwait(false);
                semaphore.Release();
            }
        }

        /// <summary>
        /// Finds the credential that owns the level under the lock, releases it, and activates
        /// through that credential. The level activated is the credential's only level, not
        /// necessarily the one passed in.
        /// </summary>
        private async Task<ICredentialLevelModel> UpdateActiveLevel(ICredentialLevelModel model)
        {
            if (model == null)
                return null;

            await semaphore.WaitAsync().ConfigureAwait(false);
            var system = await model.System().ConfigureAwait(false);
            ICredentialModel credential = null;
            if (system != null)
                credential = await system.Credential().ConfigureAwait(false);

            semaphore.Release();

            return await UpdateActiveLevel(credential).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears every active flag, then activates a system and level only when the credential has
        /// exactly one system with exactly one level; otherwise nothing is active and null is
        /// returned. Both flags are written in one transaction, and the lock is released before the
        /// list rebuild because that rebuild re-acquires it.
        /// </summary>
        private async Task<ICredentialLevelModel> UpdateActiveLevel(ICredentialModel credential)
        {
            await InactivateAllCredentials().ConfigureAwait(false);

            await semaphore.WaitAsync().ConfigureAwait(false);
            ICredentialLevelModel currentLevel = null;

            if (credential != null)
            {
                var systems = await credential.Systems().ConfigureAwait(false);
                if (systems.Count == 1)
                {
                    var system = systems[0];
                    var levels = await system.Levels().ConfigureAwait(false);
                    if (levels.Count == 1)
                    {
                        currentLevel = levels[0];
                        await repository.InTransaction(obj =>
                        {
                            system.Active = true;
                            currentLevel.Active = true;
                            system.Update(obj);
                            currentLevel.Update(obj);
                        });
                    }
                }
            }

            semaphore.Release();
            await UpdateActiveLevel().ConfigureAwait(false);
            return currentLevel;
        }

        private async Task InactivateAllCredentials()
        {
            // Clearing the cache first makes the next ActiveLevel query the repository instead of
            // returning a deactivated level.
            cacheActiveLevel = null;
            var activeSystems = await repository.Execute<CredentialSystemModel>(m => m.Active);
            var activeLevels = await repository.Execute<CredentialLevelModel>(m => m.Active);
            // One transaction clears the flag on every active system and level row, the everyone
            // level included.
            await repository.InTransaction(transactionId =>
            {
                activeSystems.ForEach(m => { m.Active = false; m.Update(transactionId); });
                activeLevels.ForEach(m => { m.Active = false; m.Update(transactionId); });
            });
        }

        //CONSULTA TODAS BIBLIOTECAS

        public async Task<List<IInstitutionModel>> GetInstitutions()
        {
            // Reads only the local table; the remote refresh is ListRemoteInstitutions.
            return await ListLocalInstitutions();
        }

        public async Task<List<IInstitutionModel>> ListLocalInstitutions()
        {
            var query = await repository.Query<InstitutionModel>().ConfigureAwait(false);
            var result = await query.OrderBy(model => model.Order).AsList().ConfigureAwait(false);

            return new List<IInstitutionModel>(result);
        }

        /// <summary>
        /// Returns null when no Institution service is configured and an empty list when the sync
        /// yields null; a failed download falls back to the stored list inside SyncInstitutions.
        /// </summary>
        public async Task<List<IInstitutionModel>> ListRemoteInstitutions()
        {
            var service = await urlService.ServiceInfo(ServiceType.Institution);
            if (service == null)
                return null;

            var args = await urlService.Convert(service);
            args.Type = DownloadType.InMemory;
            var downloadInfo = await downloadManager.Execute(args);
            var result = await SyncInstitutions(downloadInfo).ConfigureAwait(false);

            return result ?? new List<IInstitutionModel>();
        }

        /// <summary>
        /// On a failed download it returns the stored list unchanged. On success it replaces every
        /// stored institution with the parsed ones in a single transaction, so an empty parse
        /// empties the table.
        /// </summary>
        private async Task<List<IInstitutionModel>> SyncInstitutions(IDownloadResult downloadInfo)
        {
            if (downloadInfo?.Response == null || !downloadInfo.ResponseSuccess)
                return await ListLocalInstitutions().ConfigureAwait(false);
            string xml = downloadInfo.Response.Content;
            var removeInstitutions = await (await repository.Query<InstitutionModel>().ConfigureAwait(false)).AsList().ConfigureAwait(false);
            var newInstitutions = institutionParser.ParseInstitutions(xml);

            await repository.InTransaction((int transactionId) =>
            {
                removeInstitutions.ForEach(model => model.Delete(transactionId));
                newInstitutions.ForEach(model => model.Insert(transactionId));
            }).ConfigureAwait(false);

            return await ListLocalInstitutions().ConfigureAwait(false);
        }

        //DOWNLOADABLE CREDITS
        public async Task ListRemoteCreditsForDownload(Action<List<ICreditModel>> callback)
        {
            var service = await urlService.ServiceInfo(ServiceType.DownloadCredits);
            var args = Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IDownloadArgs>();
            args.UrlServiceModel = service;
            args.Type = DownloadType.InMemory;
            args.Callback = (CyriLia.Framework.Net.IDownloadResult result) =>
            {
                RemoteDownloadCreditsCallback(result, callback);
            };
            downloadManager.RequestService(args);
        }

        private void RemoteDownloadCreditsCallback(IDownloadResult downloadInfo, Action<List<ICreditModel>> callback)
        {
            var content = downloadInfo.Response.Content;
            if (!downloadInfo.ResponseSuccess || String.IsNullOrEmpty(content))
            {
                callback?.Invoke(null);
                return;
            }
            var results = downloadCreditParser.ParseDownloadCredits(content);
            callback?.Invoke(results);
        }

        //USER CREDITS
        public async Task<int> GetUserCredits()
        {
            var activeUser = await ActiveLevel();
            var service = await urlService.ServiceInfo(ServiceType.UserCredits);

            if (activeUser == null || service == null)
                return 0;

            if (!networkReachabilty.HasInternet())
                return activeUser.CreditsToDownload;

            var internalTask = new TaskCompletionSource<int>();

            var args = Mvx.IoCProvider.Resolve<CyriLia.Framework.Net.IDownloadArgs>();
            args.UrlServiceModel = service;
            args.Type = DownloadType.InMemory;
            args.Callback = async (IDownloadResult result) =>
            {
                int credits = result.ResponseSuccess ? GetUserCreditsCallback(result) : activeUser.CreditsToDownload;

                activeUser.CreditsToDownload = credits;
                await activeUser.Update();
                internalTask.SetResult(credits);
            };
            downloadManager.RequestService(args);
            return await internalTask.Task;
        }

        /// <summary>
        /// Reads the integer "total" from a JSON body; for example {"total": 3} gives 3. A missing
        /// field or unparsable body is caught and yields 0, which the caller then stores as the new
        /// count.
        /// </summary>
        private int GetUserCreditsCallback(IDownloadResult downloadInfo)
        {
            var content = downloadInfo?.Response?.Content;
            if (!downloadInfo.ResponseSuccess || String.IsNullOrEmpty(content))
                return 0;
            int remainDownloadCount = 0;
            try
            {
                JObject json = JObject.Parse(content);
                remainDownloadCount = json["total"].Value<int>();
            }
            catch (Exception)
            {
                remainDownloadCount = 0;
            }
            return remainDownloadCount;
        }

        #region Trades

        /// <summary>
        /// Deserializes the cart JSON, flattens it into indexed form parameters and sends the rent
        /// request; on success a shelf-update message carries the rented fragments, and the
        /// callback receives the success flag either way.
        /// </summary>
        public async Task RentFragments(Action<bool> callback, string json)
        {
            var serviceInfo = await urlService.ServiceInfo(ServiceType.UserEditionFragmentRent);
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.UrlServiceModel = serviceInfo;
            args.Type = DownloadType.InMemory;
            var publications = JsonConvert.DeserializeObject<EditionFragmentCartHolder>(json);
            BuildEditionFragmentsParameters(args, publications);
            args.Callback = result =>
            {
                if (result.ResponseSuccess)
                {
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.NotifyUpdateShelf, new Dictionary<string, object> { { "fragments", publications } })
                        .Send();
                }
                callback?.Invoke(result.ResponseSuccess);
            };
            downloadManager.RequestService(args);
        }

        /// <summary>
        /// Example: publication 10 with fragments 5 and 6, then publication 11 with fragment 7,
        /// gives publications[0][id]=10, publications[0][fragment_ids][0]=5,
        /// publications[0][fragment_ids][1]=6, publications[1][id]=11,
        /// publications[1][fragment_ids][0]=7.
        /// </summary>
        private void BuildEditionFragmentsParameters(IDownloadArgs args, EditionFragmentCartHolder publicationHolder)
        {
            int count = 0;
            foreach (var publication in publicationHolder.Publications)
            {
                var editionKey = string.Format("publications[{0}][id]", count);
                args.AddParameter(editionKey, publication.Id);
                int index = 0;
                foreach (var fragmentId in publication.FragmentsId)
                {
                    var key = string.Format("publications[{0}][fragment_ids][{1}]", count, index);
                    args.AddParameter(key, fragmentId);
                    index++;
                }
                count++;
            }
        }

        #endregion
    }
}
