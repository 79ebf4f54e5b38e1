/*
 * Logger with four levels: Debug, Info, Warn and Error. Each level takes a message, an exception,
 * both, or a format string with arguments.
 */
using System;

namespace CyriLia.Framework.Log
{
    public interface ILog
    {
        void Debug(string message);
        void Debug(Exception e);
        void Debug(string message, Exception e);
        /// <summary>
        /// The Format forms take params arguments, so values follow the message directly.
        /// </summary>
        void DebugFormat(string message, params object[] args);

        void Info(string message);
        void Info(Exception e);
        void Info(string message, Exception e);
        void InfoFormat(string message, params object[] args);

        void Warn(string message);
        void Warn(Exception e);
        void Warn(string message, Exception e);
        void WarnFormat(string message, params object[] args);

        void Error(string message);
        void Error(Exception e);
        void Error(string message, Exception e);
        void ErrorFormat(string message, params object[] args);
    }
}
