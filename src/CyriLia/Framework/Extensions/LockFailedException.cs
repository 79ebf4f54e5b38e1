/*
 * Exception that carries only a message; SafeLock throws it when a lock is not taken within its
 * timeout.
 */
using System;

namespace CyriLia.Framework.Extensions
{
    public class LockFailedException : Exception
    {
        public LockFailedException(string errorMessage) : base(errorMessage)
        {
        }
    }
}
