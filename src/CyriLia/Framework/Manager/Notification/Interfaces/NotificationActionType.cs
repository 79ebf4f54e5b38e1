namespace CyriLia.Framework.Manager.Notification.Interfaces
{
    /// <summary>
    /// Action a notification asks for; the values start at 1, so 0 is not a defined action.
    /// </summary>
    public enum NotificationActionType 
    {
        Undefined = 1,

        /// <summary>
        /// External link
        /// </summary>
        ExternalLink = 2,

        /// <summary>
        /// Force sync purchases
        /// </summary>
        ForceSyncPurchases = 3,

        /// <summary>
        /// User notification
        /// </summary>
        UserNotification = 4,

        /// <summary>
        /// User logout
        /// </summary>
        ForceUserLogout = 5
    }
}
