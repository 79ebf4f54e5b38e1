/*
 * Disposable message with Send, Subscribe and UnSubscribe, plus a settable NewMessage handler
 * taking object.
 */
namespace CyriLia.Framework.Notification
{
    using System;

    public interface IIxvelioMessage : IDisposable
    {
        Action<object> NewMessage { get; set; }
        void Send();
        void Subscribe();
        void UnSubscribe();
    }
}
