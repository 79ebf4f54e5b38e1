/*
 * Turns raw authentication responses into a credential, an error message or a status code, picking
 * the parsing path from the server type held in configuration. Each public method reads that
 * setting afresh, treats Underfined as Library, and then dispatches to the matching per-server
 * parser. Cactus responses are first loaded as XML; if that fails, the exception is sent as an
 * error system message and the method returns null or 0 instead of throwing. Two private helpers
 * classify an already parsed document by which elements it contains.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Authentication
{
    /// <summary>
    /// Provides methods to parse the different authentication responses from the IXVELIO server.
    /// </summary>
    [LazySingletonIoC]
    public class AuthParser : IAuthParser
    {
		/// <summary>
		/// Set once in the constructor and read on every call, so a change to the configured server
		/// type takes effect on the next parse.
		/// </summary>
		private IConfigManager configManager;

		public AuthParser(IConfigManager configManager)
        {
			this.configManager = configManager;
        }

		/// <summary>
		/// Parses the specified credential response.
		/// </summary>
		/// <param name="credentialResponse">The credential response.</param>
		/// <param name = "defaultSystemCredential"></param>
		/// <returns>A cedential model.</returns>
		public async Task<CredentialModel> Parse(string credentialResponse, string defaultSystemCredential)
        {
			// Stays null if the server type matches none of the cases, so callers must handle a
			// null credential.
			CredentialModel credential = null;

			ServerType currentServerType = await configManager.GetValue<ServerType>(ConfigType.ServerType, true);
			if (currentServerType == ServerType.Underfined)
			{
				// Default value is library.
				currentServerType = ServerType.Library;
			}

            // Only the Cactus branch parses XML here; the other server types receive the raw
            // string and do their own parsing.
            switch (currentServerType)
            {
                case ServerType.Cactus:
                    XDocument document = null;

                    try
                    {
                        // Throws on malformed or empty input, which is why the load sits in its
                        // own try block.
                        document = XDocument.Parse(credentialResponse);
                    }
                    catch (Exception ex)
                    {
                        IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                        document = null;
                    }

                    // A failed XML load ends the method with null rather than passing a missing
                    // document on to CactusParser.
                    if (document == null) return null;
                    credential = await CactusParser.Parse(document, defaultSystemCredential).ConfigureAwait(false);
                    break;
                case ServerType.Library:
                    credential = await LibraryParser.Parse(credentialResponse,defaultSystemCredential).ConfigureAwait(false);
                    break;
				case ServerType.Learning:
					credential = await LearningParser.Parse(credentialResponse, defaultSystemCredential).ConfigureAwait(false);
					break;
				case ServerType.Manager:
					// Manager parsing takes only the response; defaultSystemCredential is not
					// passed on for this server type.
					credential = await ManagerParser.Parse(credentialResponse).ConfigureAwait(false);
					break;
            }

            return credential;
        }

		/// <summary>
		/// Extracts the error message from a fail response.
		/// </summary>
		/// <param name="responseError">The response error.</param>
		/// <returns>When success - the error message, null otherwise.</returns>
		public async Task<string> ExtractErrorMessage(string responseError)
        {
            string message = null;

			ServerType currentServerType = await configManager.GetValue<ServerType>(ConfigType.ServerType, true);
			if (currentServerType == ServerType.Underfined)
			{
				// Default value is library.
				currentServerType = ServerType.Library;
			}

            switch (currentServerType)
            {
                case ServerType.Cactus:
                    XDocument document = null;

                    try
                    {
                        document = XDocument.Parse(responseError);
                    }
                    catch (Exception ex)
                    {
                        IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                        document = null;
                    }

                    // Same fallback as in Parse: a response that will not load as XML yields a
                    // null message after the error has been reported.
                    if (document == null) return null;
                    message = CactusParser.ExtractErrorMessage(document);
                    break;
                case ServerType.Library:
                    message = LibraryParser.ExtractErrorMessage(responseError);
                    break;
				case ServerType.Learning:
					message = LearningParser.ExtractErrorMessage(responseError);
					break;
				case ServerType.Manager:
					message = ManagerParser.ExtractErrorMessage(responseError);
					break;
            }

            return message;
        }

		/// <summary>
		/// Extracts the status code from a fail response.
		/// </summary>
		/// <param name="responseStatusCode">The response status code.</param>
		/// <returns>When success - the status code, 0 otherwise.</returns>
		public async Task<int> ExtractStatusCode(string responseStatusCode)
        {
            // Zero is returned for every server type except Cactus, and also for any Cactus
            // response that fails to load as XML.
            int statusCode = 0;

			ServerType currentServerType = await configManager.GetValue<ServerType>(ConfigType.ServerType, true);
			if (currentServerType == ServerType.Underfined)
			{
				// Default value is library.
				currentServerType = ServerType.Library;
			}

            switch (currentServerType)
            {
                case ServerType.Cactus:
                    XDocument document = null;

                    try
                    {
                        document = XDocument.Parse(responseStatusCode);
                    }
                    catch (Exception ex)
                    {
                        IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                        document = null;
                    }

                    if (document == null) return statusCode;
                    statusCode = CactusParser.ExtractStatusCode(document);
                    break;
                // Library, Learning and Manager responses are not inspected, so statusCode keeps
                // its initial 0.
                case ServerType.Library:
                    break;
				case ServerType.Learning:
					break;
				case ServerType.Manager:
					break;
            }

            return statusCode;

        }

        /// <summary>
        /// Classifies a parsed document: a result element anywhere makes it Cactus, otherwise a
        /// user element makes it Library, otherwise it stays Underfined. Because result is checked
        /// first, a document that holds both elements counts as Cactus.
        /// </summary>
        private ServerType IdentifierServerFromSuccessResponse(XDocument document)
        {
            var successCodeTag = document.XPathSelectElement("//result");
            var userIdTag = document.XPathSelectElement("//user");

            var serverType = ServerType.Underfined;

            if (successCodeTag != null)
            {
                serverType = ServerType.Cactus;
            }
            else if (userIdTag != null)
            {
                serverType = ServerType.Library;
            }

            return serverType;
        }

        /// <summary>
        /// Uses the same two lookups and the same precedence as
        /// IdentifierServerFromSuccessResponse, so both helpers return the same server type for a
        /// given document.
        /// </summary>
        private ServerType IdentifierServerFromFailResponse(XDocument document)
        {
            var errorMessageTag = document.XPathSelectElement("//result");
            var statusCodeTag = document.XPathSelectElement("//user");

            var serverType = ServerType.Underfined;

            if (errorMessageTag != null)
            {
                serverType = ServerType.Cactus;
            }
            else if (statusCodeTag != null)
            {
                serverType = ServerType.Library;
            }

            return serverType;
        }

    }
}
