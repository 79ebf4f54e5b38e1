/*
 * Provides the web page with a native alert dialog and the OAuth entry points, which are handled
 * by the auth service resolved from the IoC container. Alert builds the dialog from the page's
 * title, message and button labels, and returns the label of the pressed button. OAuth2 passes the
 * page's parameter object to the authorization call and returns the code it gets. OAuth2Login runs
 * login and token forwarding between pre-login and post-login system messages.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.BridgeServices
{
    [InstanceIoC(SpecificType = typeof(IUtilPluginCommon))]
    public class UtilPluginCommon : BaseCordovaPlugin, IUtilPluginCommon
    {
        /// <summary>
        /// Key names expected in the JSON object that the page sends to OAuth2; only the type key
        /// is read here, and the whole dictionary is passed to OAuthAuthorize.
        /// </summary>
        const string OAuthKeyUrl = "url";
        const string OAuthKeyClientId = "clientId";
        const string OAuthKeyRedirectUrl = "redirectUrl";
        const string OAuthKeyScope = "scope";
        const string OAuthKeyType = "type";

        public void Initialize()
        {
       
        }

        public void Alert(ICDVCommand command)
        {
            // Title, message and the JSON label array are all required; with fewer arguments the
            // page gets ERROR and no dialog is shown.
            if(command.Arguments.Count < 3)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }

            String title = command.Arguments[0];
            String message = command.Arguments[1];
            // Labels are given in positive, cancel, negative order; for ["Yes","Later","No"],
            // pressing cancel returns "Later" to the page.
            List<string> options = JsonConvert.DeserializeObject<List<string>>(command.Arguments[2]);

            ICoreAlertView alertDialog = Mvx.IoCProvider.Resolve<ICoreAlertView>();
            alertDialog.Title = title;
            alertDialog.Message = message;

            if (options.Count > 0){
                alertDialog.PositiveLabel = options[0];
            }

            if (options.Count > 1){
                alertDialog.CancelLabel = options[1];
            }

            if (options.Count > 2){
                alertDialog.NegativeLabel = options[2];
            }

            alertDialog.Show((_, button) => {
                // The first label is the starting value, so any button result other than the three
                // listed returns it.
                string value = options[0];
                if (button == AlertButtonResult.Positive){
                    value = options[0];
                }else if (button == AlertButtonResult.Cancel){
                    value = options[1];
                }else if (button == AlertButtonResult.Negative){
                    value = options[2];
                }
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, value);
            });
        }


        /// <summary>
        /// Argument 0 is a JSON object with the url, clientId, redirectUrl, scope and type keys.
        /// Authorization runs only when type is absent or equals "Authorize"; any other type leaves
        /// code empty and the call is reported as ERROR.
        /// </summary>
        public async void OAuth2(ICDVCommand command)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string,string>>(command.Arguments[0]);
                string code = "";
                if (!data.ContainsKey(OAuthKeyType) || data[OAuthKeyType] == "Authorize")
                {
                    code = await Mvx.IoCProvider.Resolve<IAuthService>().OAuthAuthorize(data);   
                }
          
                // An empty or null code from the auth service counts as failure, and the empty
                // code is still sent as the payload.
                ResponseWithStatusAsString(string.IsNullOrEmpty(code) ? CDVResponseStatus.ERROR : CDVResponseStatus.OK, command.CallbackIdentifier, code);
       
            }
            catch(Exception e)
            {
                // On an exception, its message text is sent to the page as the ERROR payload.
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
            }

           
        }

        public async void OAuth2Login(ICDVCommand command)
        {
            // The pre-login message goes out before the attempt, and the post-login message at the
            // end is sent after success, failure and caught exceptions alike.
            IxvelioSystemMessage.Create(SystemMessageType.PRE_LOGIN).Send();
            try
            {
                var service = Mvx.IoCProvider.Resolve<IAuthService>();
                string code = await service.OAuth2Login();
                // Success means the code obtained from login was forwarded and accepted; only then
                // does the page get OK.
                if (await service.OAuth2ForwardToken(code))
                {
                    ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
                }
                else
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                }
            }
            catch(Exception e)
            {
                ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
            }
            IxvelioSystemMessage.Create(SystemMessageType.POS_LOGIN).Send();
        }

    }
}
