/*
 * Offers a list of credential systems or levels; each method takes the list, a callback receiving
 * one item of it, and a parameterless cancelCallback.
 */
namespace CyriLia.Framework.Notification
{
    using System;
    using System.Collections.Generic;
    using CyriLia.Framework.Model;

    public interface IAuthNotificationService
    {
        void SendSystemOptions(IList<ICredentialSystemModel> systems, Action<ICredentialSystemModel> callback, Action cancelCallback);
        void SendLevelOptions(IList<ICredentialLevelModel> levels, Action<ICredentialLevelModel> callback, Action cancelCallback);
    }
}
