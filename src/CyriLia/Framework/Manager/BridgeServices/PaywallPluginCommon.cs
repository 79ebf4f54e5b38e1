/*
 * Serves the paywall page's commands. Each command reads positional string arguments, calls the
 * authentication, purchase, config, device, reachability or URL service, and answers on the
 * command's callback id. All sign-in variants end in AnswerLogin, so success and failure answers
 * have one shape. Two callback ids that the page registers are kept in fields and reused for later
 * pushes. The constructor subscribes to the auth service's sign-in and sign-out events, whose
 * handlers push credits and a sign-out notice on those ids, and Dispose removes the subscriptions.
 * A successful purchase also pushes credits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// The paywall page's commands: sign-in, sign-out, password reset, the signed-in user's details,
    /// credits and institutions, the first-access intro, and the purchases, which go to the purchase
    /// service. A signed-in answer carries the user as the server described it at sign-in.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IPaywallPluginCommon))]
    public class PaywallPluginCommon : BaseCordovaPlugin, IPaywallPluginCommon
    {
        private readonly IAuthService authService;
        private readonly IPurchaseService purchaseService;
        private readonly IConfigManager configManager;
        private readonly IDeviceInfo deviceInfo;
        private readonly INetworkReachabilty networkReachabilty;
        private readonly IUrlService urlService;

        /// <summary>
        /// Callback id of the page's sign-out handler. It stays empty until RegisterLogoutHandler
        /// runs, and each later registration replaces it, so only the most recent handler is told.
        /// </summary>
        private string logoutCallbackId;
        /// <summary>
        /// Callback id for credit pushes. While it is null or empty, SendCredits does nothing.
        /// </summary>
        private string creditsCallbackId;

        /// <summary>
        /// The auth service's events hold delegates to this instance from here on, until Dispose
        /// removes them.
        /// </summary>
        public PaywallPluginCommon(IAuthService authService, IPurchaseService purchaseService, IConfigManager configManager,
            IDeviceInfo deviceInfo, INetworkReachabilty networkReachabilty, IUrlService urlService)
        {
            this.authService = authService;
            this.purchaseService = purchaseService;
            this.configManager = configManager;
            this.deviceInfo = deviceInfo;
            this.networkReachabilty = networkReachabilty;
            this.urlService = urlService;

            // Every successful sign-in reported by the auth service pushes credits to the
            // registered credits callback, if one is registered.
            this.authService.AuthenticationSuccess += AuthServiceOnAuthenticationSuccess;
            this.authService.AuthenticationLogout += AuthServiceOnAuthenticationLogout;
        }

        /// <summary>
        /// The handlers are detached after the base disposal. Without this, the auth service's
        /// events would keep referencing this plugin and keep invoking its handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.authService.AuthenticationSuccess -= AuthServiceOnAuthenticationSuccess;
            this.authService.AuthenticationLogout -= AuthServiceOnAuthenticationLogout;
        }

        /// <summary>
        /// Arguments: login, password. Signs in with the server when the device is online, and with
        /// the credentials stored at an earlier sign-in when it is not or when the server gives no
        /// answer at all.
        /// </summary>
        public async void Authenticate(ICDVCommand command)
        {
            // A missing argument comes back as null rather than throwing, so a command with no
            // password still reaches the auth service.
            var login = Argument(command, 0);
            var password = Argument(command, 1);
            var online = networkReachabilty.HasInternet();

            // The third argument is true only when the device is offline, so the first attempt
            // uses stored credentials only in that case.
            var level = await authService.StartLogin(login, password, !online);
            // The offline retry needs four things: the online attempt failed, the device was
            // online, the login is not blank, and LastLoginServerResponse is empty. A server that
            // answered with a rejection therefore does not lead to a second, offline attempt.
            if (level == null && online && !string.IsNullOrWhiteSpace(login) && string.IsNullOrEmpty(authService.LastLoginServerResponse))
                level = await authService.StartLogin(login, password, true);

            AnswerLogin(command, level);
        }

        /// <summary>
        /// Arguments: login, password, a JSON object whose members go to the server with the
        /// sign-in.
        /// </summary>
        public async void AuthenticateWithCustomParameters(ICDVCommand command)
        {
            Dictionary<string, object> parameters;
            try
            {
                // A missing third argument is read as an empty JSON object, so the sign-in still
                // goes ahead with no extra members. Malformed JSON answers JSON_EXCEPTION and
                // skips the sign-in entirely.
                parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(Argument(command, 2) ?? "{}");
            }
            catch (JsonException)
            {
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
                return;
            }

            // Always an online attempt, and unlike Authenticate there is no offline retry.
            var level = await authService.StartLogin(Argument(command, 0), Argument(command, 1), false, parameters);
            AnswerLogin(command, level);
        }

        /// <summary>
        /// Arguments: login, password and the sign-in answer the page already got from the server.
        /// </summary>
        public async void AuthenticateWithContent(ICDVCommand command)
        {
            var level = await authService.Authenticate(Argument(command, 0), Argument(command, 1), Argument(command, 2));
            AnswerLogin(command, level);
        }

        /// <summary>
        /// Argument: the token data (a JSON object) the page got from the sign-in provider; the
        /// server turns it into the user's sign-in.
        /// </summary>
        public async void RegisterTokenUser(ICDVCommand command)
        {
            // A missing token argument becomes "{}". On success, the answer is built from the
            // level that is active after forwarding. If that level is null, or forwarding failed,
            // AnswerLogin reports the last error.
            var success = await authService.OAuth2ForwardToken(Argument(command, 0) ?? "{}");
            AnswerLogin(command, success ? await authService.ActiveLevel() : null);
        }

        /// <summary>
        /// Answers ERROR with no payload when no level comes back. Otherwise it sends the refreshed
        /// level's ServerResponse, which is the same payload a sign-in answer carries.
        /// </summary>
        public async void RefreshUserInfo(ICDVCommand command)
        {
            var level = await authService.RefreshUserInfo();
            if (level == null)
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            else
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, level.ServerResponse);
        }

        public async void Logout(ICDVCommand command)
        {
            // The command is answered OK once the awaited sign-out completes. There is no failure
            // answer.
            await authService.Logout();
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        /// <summary>
        /// Argument: the e-mail. OK when the server accepted it.
        /// </summary>
        public async void ResetPassword(ICDVCommand command)
        {
            var email = Argument(command, 0);
            // The && short-circuits, so a blank e-mail is answered ERROR without any server call.
            // Otherwise surrounding spaces are removed before the address is sent.
            var sent = !string.IsNullOrWhiteSpace(email) && await authService.ResetPassword(email.Trim());
            ResponseWithStatus(sent ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, command.CallbackIdentifier);
        }

        /// <summary>
        /// The page is told of every sign-out on this callback.
        /// </summary>
        public void RegisterLogoutHandler(ICDVCommand command)
        {
            // There is no unregister command, so once set the id stays until another registration
            // replaces it.
            logoutCallbackId = command.CallbackIdentifier;
        }

        /// <summary>
        /// The page gets the user's credits now and again whenever they may have changed.
        /// </summary>
        public void RegisterCreditsHandler(ICDVCommand command)
        {
            creditsCallbackId = command.CallbackIdentifier;
            // Sends the current credits right away on the new id, so the page need not ask
            // separately.
            SendCredits();
        }

        /// <summary>
        /// The institutions stored on the device (the institutions task keeps them), fetched from
        /// the server when none are stored yet.
        /// </summary>
        public async void GetInstitutions(ICDVCommand command)
        {
            // The stored list is used first. A remote fetch happens only when that list is empty
            // and the device is online.
            var institutions = await authService.GetInstitutions();
            if (institutions.Count == 0 && networkReachabilty.HasInternet())
                institutions = await authService.ListRemoteInstitutions() ?? institutions;

            // Each model is wrapped in WrapperLibraryInstitution before serializing, so the JSON
            // shape is the wrapper's, not the model's.
            var json = JsonConvert.SerializeObject(institutions.Select(model => new WrapperLibraryInstitution(model)).ToList());
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, json);
        }

        /// <summary>
        /// Opens the server's sign-up page.
        /// </summary>
        public async void RegisterUser(ICDVCommand command)
        {
            var service = await urlService.ServiceInfo(ServiceType.RegisterUserUrl);
            // The conditional keeps Url() from being called on a missing service entry. Either a
            // missing entry or an empty URL leads to ERROR.
            var url = service == null ? null : await service.Url();
            if (string.IsNullOrEmpty(url))
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }

            deviceInfo.OpenExternalUrl(url, true);
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        public void GetMemoryDiskUsage(ICDVCommand command)
        {
            // The three figures are sent as strings in a JSON object. The BusyDisk key carries the
            // UsageDisk value.
            var usage = new Dictionary<string, string>
            {
                { "FreeDisk", deviceInfo.FreeDisk.ToString() },
                { "TotalDisk", deviceInfo.TotalDisk.ToString() },
                { "BusyDisk", deviceInfo.UsageDisk.ToString() }
            };
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(usage));
        }

        public async void GetUserCredits(ICDVCommand command)
        {
            var credits = await authService.GetUserCredits();
            // The credits are answered as their ToString text. There is no error path in this
            // command.
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, credits.ToString());
        }

        public async void IsFirstAccess(ICDVCommand command)
        {
            var accessed = await configManager.GetValue<bool>(ConfigType.AlreadyAccessed, true);
            // The negation is sent in lower case, as "true" or "false", and "true" means this is
            // the first access.
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, (!accessed).ToString().ToLower());
        }

        public async void FinishIntro(ICDVCommand command)
        {
            // Stores bool.ToString() text under AlreadyAccessed, and IsFirstAccess reads that
            // value back as a bool.
            await configManager.SaveConfig(ConfigType.AlreadyAccessed, true.ToString());
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        /// <summary>
        /// Argument: the product id.
        /// </summary>
        public async void BuyProduct(ICDVCommand commnad)
        {
            var productId = Argument(commnad, 0);
            var bought = false;
            try
            {
                // An empty product id short-circuits to false without calling the purchase
                // service.
                bought = !string.IsNullOrEmpty(productId) && await purchaseService.Purchase(new PurchaseProductModel { ProductId = productId });
            }
            catch (Exception)
            {
                // Any exception from the purchase service is caught here and answered as ERROR.
                bought = false;
            }

            // The purchase answer goes out first. Credits are pushed afterwards, and only after a
            // successful purchase.
            ResponseWithStatus(bought ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, commnad.CallbackIdentifier);
            if (bought)
                SendCredits();
        }

        public async void RestorePurchases(ICDVCommand command)
        {
            var restored = false;
            try
            {
                // As with purchases, any exception counts as a failed restore. Credits are not
                // pushed after a restore.
                restored = await purchaseService.Restore();
            }
            catch (Exception)
            {
                restored = false;
            }

            ResponseWithStatus(restored ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, command.CallbackIdentifier);
        }

        /// <summary>
        /// Shared ending of every sign-in command. On failure it sends the auth service's last
        /// error text, or UiMessages.LoginInvalidCredentials when no error text was recorded. On
        /// success it sends the level's raw ServerResponse.
        /// </summary>
        private void AnswerLogin(ICDVCommand command, ICredentialLevelModel level)
        {
            if (level == null)
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, authService.LastLoginErrorMessage ?? UiMessages.LoginInvalidCredentials);
            else
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, level.ServerResponse);
        }

        /// <summary>
        /// Pushes the current credits to the registered credits callback. It runs after
        /// registration, sign-in, sign-out and a successful purchase.
        /// </summary>
        private async void SendCredits()
        {
            if (string.IsNullOrEmpty(creditsCallbackId))
                return;

            var credits = await authService.GetUserCredits();
            // This push goes to the stored callback id, not to a command's id, so it can arrive at
            // any time after registration.
            ResponseWithStatusAsString(CDVResponseStatus.OK, creditsCallbackId, credits.ToString(), true);
        }

        private void AuthServiceOnAuthenticationSuccess(ICredentialLevelModel currentLevel)
        {
            SendCredits();
        }

        private void AuthServiceOnAuthenticationLogout()
        {
            // The sign-out notice is sent only when the page registered a handler. Credits are
            // pushed in either case.
            if (!string.IsNullOrEmpty(logoutCallbackId))
                ResponseWithStatus(CDVResponseStatus.OK, logoutCallbackId, true);
            SendCredits();
        }

        private static string Argument(ICDVCommand command, int index)
        {
            // Returns null when the index is past the end, so on an empty argument list index 0
            // gives null. Callers treat a missing argument and a null argument alike.
            return command.Arguments.Count > index ? command.Arguments[index] : null;
        }
    }
}
