/*
 * Maps a JSON token response into a CredentialModel with one empty user, one empty system and one
 * credential level. The level keeps the raw response plus access_token, token_type and role_title.
 * The target server read from configuration decides whether the token is also copied to
 * TokenManager or to TokenLibrary. ExtractErrorMessage reads an HTML-decoded description and falls
 * back to a fixed text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Net;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;
using ILog = CyriLia.Framework.Log.ILog;
using LogManager = CyriLia.Framework.Log.LogManager;
using Mvx = MvvmCross.Mvx;
using MvvmCross;
using CyriLia.Framework.Config;

namespace CyriLia.Framework.Authentication
{
    public static class ManagerParser
    {
        public static async Task<CredentialModel> Parse(string doc)
        {
            JObject content = null;
            try
            {
                content = JObject.Parse(doc);
            }
            catch (Exception ex)
            {
                ex.Data ["json"] = doc;
                IxvelioSystemMessage.Create(SystemMessageType.NotLoggedService, ex).Send();
                content = null;
            }
            // A response that is not valid JSON is reported with its raw text attached and gives
            // null.
            if (content == null)
                return null;

            #region USER
            var user = new CredendialUserModel() {
                IgnoreAutoChildrenLoad = true,
            };
            #endregion
            #region SYSTEM
            var system = new CredentialSystemModel() {
                IgnoreAutoChildrenLoad = true,
            };
            #endregion
            #region LEVEL
            var level = new CredentialLevelModel() {
                IgnoreAutoChildrenLoad = true,
                Token = GetPropertyJsonObject("access_token", content).ToString(),
                TokenType = GetPropertyJsonObject("token_type", content).ToString(),
                RoleTitle = GetPropertyJsonObject("role_title", content).ToString(),
                ServerResponse = doc,
            };
            var server = await Mvx.IoCProvider.Resolve<IConfigManager>().GetValue<ServerType>(ConfigType.TargetServer, true);
            // Only these two server types get a copy of the token; any other target leaves both
            // fields unset.
            if (server == ServerType.SistemasWebPrincipalServer)
            {
                level.TokenManager = level.Token;
            }
            else if (server == ServerType.SistemasWebLibraryServer)
            {
                level.TokenLibrary = level.Token;
            }
            #endregion
            #region CREDENTIAL
            var credential = new CredentialModel() { IgnoreAutoChildrenLoad = true, InternalUser = user };
            await credential.AddSystem(system);
            await system.AddCredentialLevel(level);
            #endregion

            return credential;
        }

        public static string ExtractErrorMessage(string doc)
        {
            var res = "Acesso ao manager não autorizado";
            try {
                res = JObject.Parse(doc)["description"].Value<string>();
                // Decoding turns entities such as &amp; into &. Any failure, including a missing
                // or non-string description, keeps the default message.
                res = WebUtility.HtmlDecode(res);
            } catch (Exception ex) {
                IxvelioSystemMessage.Create(SystemMessageType.NotLoggedService, ex).Send();
            }
            return res;
        }


        /// <summary>
        /// Returns the property value as text. A missing key gives String.Empty, and so does an
        /// exception while reading, after it is sent as a system message.
        /// </summary>
        private static object GetPropertyJsonObject(string key, JObject obj)
        {
            try
            {
                if(obj.Property(key) != null)
                    return obj.Property(key).Value.ToString();
            }
            catch (Exception ex)
            {
                IxvelioSystemMessage.Create(SystemMessageType.NotLoggedService, ex).Send();
            }
            return String.Empty;
        }
    }
}
