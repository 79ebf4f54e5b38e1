/*
 * Relays authentication changes to a single registered callback. The constructor resolves the auth
 * service and subscribes to its success and logout events, and Dispose unsubscribes them.
 * RegisterSessionChanges stores the callback, which then gets the server response on each success
 * and an empty string on logout. The logout endpoint asks the auth service to log out and answers
 * with an empty body.
 */
using Library.Api.Interfaces;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using System;
using System.Threading.Tasks;

namespace Library.Api.Service
{
    public class CommonAppServices : BaseService, IServiceBase
    {

        private IAuthService AuthService { get; set; }
        public CommonAppServices() : base()
        {
            AuthService = LibraryApiService.InstanceService.Resolve<IAuthService>();
            AuthService.AuthenticationSuccess += SessionUpdated;
            AuthService.AuthenticationLogout += Logout;
        }

        public override void Dispose()
        {
            base.Dispose();
            AuthService.AuthenticationSuccess -= SessionUpdated;
            AuthService.AuthenticationLogout -= Logout;
        }

        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }

        [ServiceApi(PathName = "/app/logout", Method = default(DownloadMethod))]
        public async Task<object> Logout(ServiceApiAttribute service)
        {
            await AuthService.Logout().ConfigureAwait(false);
            return "";
        }

        private Action<string> DirectMessageSession { get; set; }

        [ServiceApi(Name = "RegisterSessionChanges")]
        public Task<object> RegisterSessionChanges(ServiceApiAttribute service, Action<string> directMessage)
        {
            // Holds a single callback, so a later registration replaces the earlier one.
            DirectMessageSession = directMessage;
            return null;
        }


        private void Logout()
        {
            // An empty string tells the registered callback that the session ended.
            DirectMessageSession?.Invoke("");
        }

        private void SessionUpdated(ICredentialLevelModel currentLevel)
        {
            DirectMessageSession?.Invoke(currentLevel.ServerResponse);
        }
    }
}
