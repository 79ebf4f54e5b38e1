/*
 * Handles a sign-in request: it first obtains a result from ReplaceRemoteReferencesToLocal, then
 * reads login and password from the JSON "user" parameter and checks them through the resolved
 * IAuthService. On success it returns that earlier result; when authentication yields null it
 * throws a 401 error.
 */
namespace Manager.Api.Service
{
    using System;
    using System.Threading.Tasks;

    using global::Library.Api.Service;

    using global::Library.Api;

    using global::Library.Api.Interfaces;

    using global::Library.Api.Util;

    using Newtonsoft.Json;

    using CyriLia.Framework.Authentication;
    using CyriLia.Framework.Net;

    public class UserService : BaseService, IServiceBase
    {
        private IAuthService AuthService { get; set; }

        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }

        public UserService()
        {
            // Resolved once per instance, so IAuthService must be registered before any
            // UserService is constructed.
            this.AuthService = LibraryApiService.InstanceService.Resolve<IAuthService>();
        }

        [ServiceApi(PathName = "/users/sign_in.json", Method = DownloadMethod.POST)]
        public async Task<object> UserInfo(ServiceApiAttribute service)
        {
            var result = await ReplaceRemoteReferencesToLocal(service);
            
            // The request must carry a parameter named "user", since Find returns null otherwise.
            var user = (service.Parameters.Find(p => p.Name == "user").Value).ToString();

            dynamic raw = JsonConvert.DeserializeObject<object>(user);

            // The "as string" cast passes null when the earlier result is not a string.
            var authResult = await this.AuthService.Authenticate(raw.login.ToString(), raw.password.ToString(), result as string).ConfigureAwait(false);

            // A failed authentication answers with an error, so the page's callback completes.
            if (authResult == null)
                throw new CustomException(result as string, "authentication failed", 401);

            return result;
        }
    }
}
