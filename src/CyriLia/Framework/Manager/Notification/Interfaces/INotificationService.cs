/*
 * Contract that receives one notification as a dictionary of keys to values.
 */
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Notification.Interfaces
{
    public interface INotificationService
    {
        void OnReceiveNotification(Dictionary<string, object> values);
    }
}
