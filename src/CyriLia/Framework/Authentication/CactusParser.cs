/*
 * Turns an XML authentication response into a CredentialModel tree of systems and credential
 * levels. Parse checks the httpResponseCode attribute and the authToken element. It sends the
 * document to ParseSystemResponse when a systems element with children exists. Otherwise
 * ParseDefaultResponse builds one system holding one level under the given default identifier.
 * ExtractErrorMessage and ExtractStatusCode read the failure message and status code from the same
 * root, for callers handling a rejected login.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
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
    public class CactusParser
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AuthParser));

        #region HELPER
        /// <summary>
        /// Returns null, after logging a warning, when the status is not 200 or authToken is null
        /// or empty; a null status value converts to 0 and ends the same way. For example,
        /// httpResponseCode="200" with an authToken and no systems children takes the default path.
        /// The same response with one systems child takes the system path.
        /// </summary>
        public static async Task<CredentialModel> Parse(XDocument doc, string defaultSystemCredential)
        {
            var status = (HttpStatusCode)Convert.ToInt32(doc.Root.GetAttributeValue("httpResponseCode"));
            if (status == HttpStatusCode.OK)
            {
                var authToken = doc.Root.GetElementValue("authToken");
                if (authToken == null || string.IsNullOrEmpty(authToken))
                {
                    log.Warn("authToken is null or empty");
                    return null;
                }
                var systems = doc.Root.GetElement("systems");
                if (systems != null && systems.HasElements)
                {
                    return await ParseSystemResponse(doc).ConfigureAwait(false);
                }
                return await ParseDefaultResponse(doc, defaultSystemCredential).ConfigureAwait(false);
            }
            log.WarnFormat("httpStatusCode: {0}", status);
            return null;
        }

        public static string ExtractErrorMessage(XDocument document)
        {
            return document.Root.GetElementValue("failMessage");
        }

        public static int ExtractStatusCode(XDocument document)
        {
            // Uses the same conversion as Parse, so a non-numeric attribute throws FormatException
            // and a null value gives 0.
            return Convert.ToInt32(document.Root.GetAttributeValue("httpResponseCode"));
        }
        #endregion

        #region PARSER
        /// <summary>
        /// Each child of systems becomes one CredentialSystemModel, named from its name attribute
        /// and given a thumb from its brand element. Each child of that system's levels element
        /// becomes one level whose text content is stored as Credentials. A system gets all its
        /// levels before it is added to the credential.
        /// </summary>
        private static async Task<CredentialModel> ParseSystemResponse(XDocument xml)
        {
            var credential = new CredentialModel { IgnoreAutoChildrenLoad = true };
            // The newly created credential is asked for its systems, and those are passed to
            // RemoveSystems before any parsed system is added.
            var primitiveSystems = await credential.Systems().ConfigureAwait(false);
            await credential.RemoveSystems(primitiveSystems);
            var systems = xml.Root.GetElement("systems");
            foreach (var element in systems.Elements())
            {
                var system = new CredentialSystemModel
                {
                    IgnoreAutoChildrenLoad = true,
                    Thumb = element.GetElementValue("brand"),
                    Name = element.GetAttributeValue("name"),
                };
                var levels = element.GetElement("levels");
                foreach (var levelRaw in levels.Elements())
                {
                    var level = new CredentialLevelModel
                    {
                        IgnoreAutoChildrenLoad = true,
                        UserId = levelRaw.GetAttributeValue("userId"),
                        TypeId = levelRaw.GetAttributeValue("type"),
                        TypeName = levelRaw.GetAttributeValue("typeToDisplay"),
                        Group = levelRaw.GetAttributeValue("group"),
                        Token = levelRaw.GetAttributeValue("token"),
                        Credentials = levelRaw.Value,
                    };
                    await system.AddCredentialLevel(level);
                }
                await credential.AddSystem(system);
            }
            return credential;
        }

        private static async Task<CredentialModel> ParseDefaultResponse(XDocument xml, string genericSystemIdentifier)
        {
            var credential = new CredentialModel { IgnoreAutoChildrenLoad = true };
            var system = new CredentialSystemModel { IgnoreAutoChildrenLoad = true };
            var level = new CredentialLevelModel { IgnoreAutoChildrenLoad = true };
            // genericSystemIdentifier is both the system name and the level's UserId. The level's
            // token, data and credentials come from the root authToken, data and levels elements.
            system.Name = genericSystemIdentifier;
            await system.AddCredentialLevel(level).ConfigureAwait(false);
            level.UserId = genericSystemIdentifier;
            level.Data = xml.Root.GetElementValue("data");
            level.Token = xml.Root.GetElementValue("authToken");
            level.Credentials = xml.Root.GetElementValue("levels");
            await credential.AddSystem(system).ConfigureAwait(false);
            return credential;
        }
        #endregion
    }
}
