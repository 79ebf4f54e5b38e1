/*
 * Delivers its results only through settable actions: a credential, a system, a level, and an
 * error given as two strings.
 */
namespace CyriLia.Framework.Workflow
{
    using System;
    using CyriLia.Framework.Model;

    public interface IAuthenticationWorkflow : IDisposable
    {
        Action<ICredentialModel> CredentialModel { get; set; }
        Action<ICredentialSystemModel> CredentialSystemModel { get; set; }
        Action<ICredentialLevelModel> CredentialLevelModel { get; set; }
        Action<string, string> ErroMessageAndCode { get; set; }
    }
}
