/*
 * Checks the paywall plugin's sign-in paths against the test server and the local store: online
 * sign-in, a rejected password, and offline sign-in from a stored credential. The constructor runs
 * before each test and fails it when the auth service entry has not appeared within 20 seconds.
 * SignIn here returns the raw PluginResult so tests can assert on error results, while SignOut
 * asserts success and is called in finally blocks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using IXVELIOMenuStandard.SharedUtilities;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Org.Apache.Cordova;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// Sign-in and the account, through the paywall plugin of the shelf page. Every test
    /// leaves the app signed out.
    /// </summary>
    [Collection("app")]
    public class SignInTests
    {
        private readonly AppHost app = AppHost.Instance;
        private readonly IAuthService auth = Mvx.IoCProvider.Resolve<IAuthService>();

        public SignInTests()
        {
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.Auth).Result != null, TimeSpan.FromSeconds(20)), "no sign-in service");
        }

        private PluginResult SignIn(string login, string password) =>
            app.Exec("PaywallPlugin", "Authenticate", new JArray(login, password).ToString());

        private void SignOut() => Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "Logout", "[]").ResultStatus);

        [Fact]
        public async Task OnlineSignInStoresTheUserWithTokenAndLevel()
        {
            try
            {
                var result = SignIn("ana@example.org", "ana-secret");

                Assert.Equal(PluginResult.Status.Ok, result.ResultStatus);
                var user = JObject.Parse(result.Message);
                Assert.Equal("Ana Lima", (string)user["name"]);
                var level = await auth.ActiveLevel();
                // The token handed back to the page is the one stored on the active level, which
                // belongs to system 1 and is among the active levels.
                Assert.Equal((string)user["authentication_token"], level.Token);
                Assert.Equal(1, (await level.System()).SystemId);
                Assert.Contains(await auth.ActiveLevels(), l => l.Id == level.Id);
                // The password is stored as given, which is what the offline sign-in below
                // compares against.
                Assert.Equal("ana-secret", (await Mvx.IoCProvider.Resolve<IRepository>().QueryFirst<CredentialModel>(c => c.Login == "ana@example.org")).Password);

                // The stored token is the one the server knows.
                Assert.Equal(PluginResult.Status.Ok, app.Exec("PaywallPlugin", "RefreshUserInfo", "[]").ResultStatus);
                // RefreshUserInfo succeeding and the credit count of "3" show that the server
                // accepted the stored token.
                Assert.Equal("3", app.Exec("PaywallPlugin", "GetUserCredits", "[]").Message);
            }
            finally
            {
                SignOut();
            }
            // Checked after the finally block, so these assertions describe the state Logout
            // leaves: signed out, with credits reported as "0".
            Assert.False(await auth.IsLogged());
            Assert.Equal("0", app.Exec("PaywallPlugin", "GetUserCredits", "[]").Message);
        }

        [Fact]
        public async Task WrongPasswordAnswersTheInvalidCredentialsMessage()
        {
            var result = SignIn("ana@example.org", "not-her-secret");

            Assert.Equal(PluginResult.Status.Error, result.ResultStatus);
            Assert.Equal(UiMessages.LoginInvalidCredentials, result.Message);
            Assert.False(await auth.IsLogged());
        }

        [Fact]
        public async Task OfflineSignInWorksOnlyWithTheStoredPassword()
        {
            Assert.Equal(PluginResult.Status.Ok, SignIn("bruno@example.org", "bruno-secret").ResultStatus);
            SignOut();
            // Counts the sign-in posts the server has seen so far, so the test can show below that
            // offline attempts send none.
            var signIns = app.Requests.Count(r => r.StartsWith("POST /users/sign_in.json"));
            AppHost.OnMain(() => Android.Net.ConnectivityManager.Connected = false);
            try
            {
                // Offline, a password that differs from the stored one is refused with the offline
                // failure message and leaves the user signed out.
                var wrong = SignIn("bruno@example.org", "ana-secret");
                Assert.Equal(PluginResult.Status.Error, wrong.ResultStatus);
                Assert.Equal(UiMessages.LoginOfflineFailed, wrong.Message);
                Assert.False(await auth.IsLogged());

                var right = SignIn("bruno@example.org", "bruno-secret");
                Assert.Equal(PluginResult.Status.Ok, right.ResultStatus);
                Assert.Equal("Bruno Reis", (string)JObject.Parse(right.Message)["name"]);
                Assert.True(await auth.IsLogged());
                // An unchanged count proves that the successful sign-in was answered locally.
                Assert.Equal(signIns, app.Requests.Count(r => r.StartsWith("POST /users/sign_in.json")));
            }
            finally
            {
                AppHost.OnMain(() => Android.Net.ConnectivityManager.Connected = true);
                SignOut();
            }
        }
    }
}
