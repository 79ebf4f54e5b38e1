/*
 * Passes a single string message into a layer.
 */
using System;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface IMessageLayer
    {
        void TransferMessage(String message);
    }
}
