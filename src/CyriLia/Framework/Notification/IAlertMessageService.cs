namespace CyriLia.Framework.Notification
{
    using System;

    /// <summary>
    /// Shows a message to the user; the callback is run when the message is dismissed.
    /// </summary>
    public interface IAlertMessageService
    {
        /// <summary>
        /// Notification sending.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="callback"></param>
        void Send(string message, Action callback);
    }
}
