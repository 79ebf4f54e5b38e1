/*
 * Maps a JSON login response into a CredentialModel holding one user, one system and one
 * credential level. Parse reads top-level properties as text through GetPropertyJsonObject, which
 * turns a missing property into an empty string, and then converts that text to numbers, booleans
 * and dates. The system comes from an institution object when that key exists, and otherwise from
 * system_id or organization_id. A parse failure is reported through a system message and gives
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;
using MvvmCross;
using CyriLia.Framework.Utilities;
using LogManager = CyriLia.Framework.Log.LogManager;
using ILog = CyriLia.Framework.Log.ILog;


namespace CyriLia.Framework.Authentication
{
    public class LibraryParser
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(LibraryParser));

        /// <summary>
        /// Treats these as empty: a missing token, a JSON null, an empty string, and an array or
        /// object with no children. For example [] and {} give true, while 0 or false give false,
        /// because other value types never count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(JToken token)
        {
            bool isPresent = token != null;
            bool isEmpty = isPresent && (((token.Type == JTokenType.Array) && !token.HasValues) || 
                ((token.Type == JTokenType.Object) && !token.HasValues) || 
                ((token.Type == JTokenType.String) && (token.ToString() == String.Empty)) || (token.Type == JTokenType.Null));
            return !isPresent || isEmpty;
        }

        /// <summary>
        /// Returns the property's value as text, so a nested object comes back as JSON text and a
        /// JSON null as an empty string. A missing key gives String.Empty, and so does any
        /// exception, after it is sent as a system message.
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

        public static async Task<CredentialModel> Parse(string doc, string defaultSystemCredential)
        {
            JObject content = null;
            try
            {
                content = JObject.Parse(doc);
            }
            catch (Exception ex)
            {
                // The raw input is attached to the exception data so the reported message carries
                // the text that failed to parse.
                ex.Data ["json"] = doc;
                var systemMessage = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                systemMessage.Type = SystemMessageType.NotLoggedService;
                systemMessage.Data = ex;
                systemMessage.Send();
                content = null;
            } 
            if (content == null)
                return null;

            #region USER
            var user = new CredendialUserModel() {
                IgnoreAutoChildrenLoad = true,
                Id = Convert.ToInt32(GetPropertyJsonObject("id", content)),
                UserId = Convert.ToInt32(GetPropertyJsonObject("id", content)),
                Name = GetPropertyJsonObject("name", content).ToString(),
                Cpf = GetPropertyJsonObject("cpf", content).ToString(),
                Phone = GetPropertyJsonObject("phone", content).ToString(),
                Email = GetPropertyJsonObject("email", content).ToString(),
                Birth = DateTimeUtils.SafeParse(GetPropertyJsonObject("date_of_birth", content).ToString()),
                AcceptedTerms = DateTimeUtils.SafeParse(GetPropertyJsonObject("accepted_terms_at", content).ToString()),
                Created = DateTimeUtils.SafeParse(GetPropertyJsonObject("created_at", content).ToString()),
                Updated = DateTimeUtils.SafeParse(GetPropertyJsonObject("updated_at", content).ToString())
            };
            #endregion
            #region LEVEL
            var level = new CredentialLevelModel() {
                IgnoreAutoChildrenLoad = true,
                Token = GetPropertyJsonObject("authentication_token", content).ToString(),
                TokenType = "Token token=",
                UserId = GetPropertyJsonObject("id", content).ToString(),
                ServerResponse = doc,
                Subscriber = GetPropertyJsonObject("subscriber", content).ToString() != String.Empty && Convert.ToBoolean(GetPropertyJsonObject("subscriber", content)),
                LoginToken = GetPropertyJsonObject("login_token", content).ToString(), 
                MultisessionLoginToken = GetPropertyJsonObject("multisession_login_token", content).ToString()
            };
            var multisession = GetPropertyJsonObject("multisession", content).ToString();
            // Unlike subscriber, any conversion failure here falls back to false, including the
            // empty string from a missing property.
            try {
                level.Multisession = Convert.ToBoolean(multisession);
            }
            catch {
                level.Multisession = false;
            }

            #endregion
            #region SYSTEM
            var system = new CredentialSystemModel(){ IgnoreAutoChildrenLoad = true };
            await system.AddCredentialLevel(level);
            var institution = content["institution"];
            if (institution != null)
            {
                // An institution that is null, an empty string, {} or [] leaves the system
                // unnamed. Because the key is present, the system_id fallback below is skipped as
                // well.
                if (!IsNullOrEmpty(institution))
                {
                    system.Name = institution["name"].Value<string>();
                    system.SystemId = institution["system_id"].Value<int>();
                    var logo = institution["logo"]?["logo"];
                    if (logo != null)
                    { 
                        system.Thumb = logo["url"].Value<string>();
                    }
                    level.Subdomain = institution["subdomain"].Value<string>();
                    level.B2c = institution["b2c"].Value<bool>();
                }
            }
            else
            {
                var systemId = GetPropertyJsonObject("system_id", content).ToString();
                // organization_id is used only when system_id is missing or empty; when both are,
                // SystemId keeps its default.
                if(string.IsNullOrEmpty(systemId))
                    systemId = GetPropertyJsonObject("organization_id", content).ToString();
                if(!string.IsNullOrEmpty(systemId))
                    system.SystemId = Convert.ToInt32(systemId);
            }
            #endregion
            #region CREDENTIAL
            var credential = new CredentialModel() { IgnoreAutoChildrenLoad = true, Login = GetPropertyJsonObject("login", content).ToString(), InternalUser = user };
            await credential.AddSystem(system);
            #endregion

            return credential;
        }

        public static string ExtractErrorMessage(string doc)
        {
            // This fixed message is kept when the document fails to parse or its error field
            // cannot be read as a string.
            var res = "Acesso não autorizado";
            try {
                res = JObject.Parse(doc)["error"].Value<string>();
            } catch (Exception ex) {
                IxvelioSystemMessage.Create(SystemMessageType.NotLoggedService, ex).Send();
            }
            return res;
        }
    }
}
