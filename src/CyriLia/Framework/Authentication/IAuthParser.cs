/*
 * Contract for reading authentication responses: it parses XML into a credential model, given a
 * default system credential, and pulls out an error message and a status code.
 */
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Authentication
{
    public interface IAuthParser
    {
        Task<CredentialModel> Parse(string xml, string defaultSystemCredential);

        Task<string> ExtractErrorMessage(string requestContent);

        Task<Int32> ExtractStatusCode(string xml);
    }
}
