/*
 * SafeLock overloads run an action while holding a Monitor lock, and wait only a bounded time to
 * get it. On timeout they prefix the message with the instance's type name, send it as a Generic
 * IxvelioSystemMessage, and then throw LockFailedException. On success they run the action and
 * release the lock in finally, and only when it was taken. Overloads with a timeout lock on a
 * separate mutex. The short forms lock on the instance itself for 30000 ms and add a stack
 * listing. The named-argument forms only reorder parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Extensions
{
    public static class ObjectExtensions
    {
        private static IList funcDict = new List<string>();

        /// <summary>
        /// The timeout is in milliseconds and the lock is held on mutex. Here instance only
        /// supplies the type name for the error text.
        /// </summary>
        public static void SafeLock(this object instance, int timeout, object mutex, string errorMessage, Action action)
        {
            bool lockTaken = false;
            try
            {
                // TryEnter with ref lockTaken leaves the flag false on timeout, so finally never
                // calls Exit on a lock this thread does not hold.
                Monitor.TryEnter(mutex, timeout, ref lockTaken);
                if (!lockTaken)
                {
                    errorMessage = $"{ instance.GetType().Name}" + " - " + errorMessage;
                    LockFailedException exception = new LockFailedException(errorMessage);
                    // The report is sent before the throw, so the failure is recorded even if a
                    // caller catches the exception.
                    IxvelioSystemMessage.Create(SystemMessageType.Generic, exception).Send();
                    throw exception;
                }
                else
                {
                    action();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(mutex);
                }
            }
        }

        /// <summary>
        /// Builds one "Type::Method" line per stack frame and skips any frame whose method is named
        /// GetLogStack. Each entry ends with "\n" plus AppendLine's newline, so entries are
        /// separated by a blank line. A null ReflectedType gives an empty type part.
        /// </summary>
        public static string GetLogStack()
        {
            StringBuilder stringBuilder = new StringBuilder();
            var trace =   new System.Diagnostics.StackTrace().GetFrames();
            foreach (var frame in trace)
            {
                var method = frame.GetMethod();
                // Ignore the current one.
                if (method.Name.Equals("GetLogStack"))
                    continue;

                stringBuilder.AppendLine($"{method.ReflectedType?.Name ?? string.Empty}" + "::" + $"{method.Name}\n");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Locks on instance itself for up to 30000 ms and returns the action's result, or null if
        /// the action returned null.
        /// </summary>
        public static object SafeLock(this object instance, Func<object> action)
        {
            bool lockTaken = false;
            var methodName = action.Method.Name;
            object result = null;
            try
            {
                Monitor.TryEnter(instance, 30000, ref lockTaken);
                if (!lockTaken)
                {
                    var errorMessage = "Instance of: " + instance.GetType().Name;
                    errorMessage += "; StackTrace: " + GetLogStack();
                    methodName = instance.GetType().Name +" - " + methodName;
                    // The resulting message reads like "Foo - Bar; details:: Instance of: Foo;
                    // StackTrace: ...". Here Foo is the instance type and Bar is the action's
                    // method name.
                    methodName += $"; details:: {errorMessage} ";        
                    LockFailedException exception = new LockFailedException(methodName);
                    IxvelioSystemMessage.Create(SystemMessageType.Generic, exception).Send();
                    throw exception;
                }
                else
                {
                    result = action();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(instance);
                }
            }
            return result;
        }

        public static void SafeLock(this object instance, Action action)
        {
            // The Action is wrapped as a Func that returns null, so the void form uses the same
            // 30000 ms lock path on instance.
            Func<object> executor = () => { action(); return null; };
            instance.SafeLock(executor);
        }

        public static TResult SafeLock<TResult>(this object instance, int timeout, object mutex, string errorMessage, Func<TResult> action)
        {
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(mutex, timeout, ref lockTaken);
                if (!lockTaken)
                {
                    errorMessage = $"{ instance.GetType().Name}" + " - " + errorMessage;
                    LockFailedException exception = new LockFailedException(errorMessage);
                    IxvelioSystemMessage.Create(SystemMessageType.Generic, exception).Send();
                    throw exception;
                }
                else
                {
                    // Returning inside try still runs finally, so the mutex is released after
                    // action's result is computed, or after it throws.
                    return action();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(mutex);
                }
            }
        }

        /// <summary>
        /// The timed lock in the named form its callers write:
        /// SafeLock(action, timeOut: ms, objName: name, objLock: mutex).
        /// </summary>
        public static void SafeLock(this object instance, Action action, int timeOut, string objName, object objLock)
        {
            // Forwards to the timed overload with objLock as the mutex; objName becomes the error
            // message text.
            instance.SafeLock(timeOut, objLock, objName, action);
        }

        public static TResult SafeLock<TResult>(this object instance, Func<TResult> action, int timeOut, string objName, object objLock)
        {
            // The value-returning counterpart: same forwarding, with action's result passed back.
            return instance.SafeLock(timeOut, objLock, objName, action);
        }

        /// <summary>
        /// Disposes the object when it is disposable; anything else is left as it is.
        /// </summary>
        public static void DisposeIfDisposable(this object instance)
        {
            (instance as IDisposable)?.Dispose();
        }
    }
}
