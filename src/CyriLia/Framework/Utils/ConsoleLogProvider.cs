using System;

using CyriLia.Framework.Log;

namespace CyriLia.Framework.Utils
{
    /// <summary>
    /// Class for logging to the debug console
    /// </summary>
    public class ConsoleLogProvider : ILogManagerProvider
	{
		public ILog GetLogger(Type type)
		{
			return new ConsoleLogger(type);
		}
	}

	/// <summary>
	/// Logger whose Log method has an empty body, so every message is discarded.
	/// </summary>
	public class ConsoleLogger : ILog
	{
		private readonly Type type;
		public ConsoleLogger(Type type)
		{
			this.type = type;
		}

		/// <summary>
		/// Every public method ends here, so nothing is written anywhere.
		/// </summary>
		void Log(string message)
		{ }

        /// <summary>
        /// Logs a Debug-Message
        /// </summary>
        /// <param name="message"></param>
        public void Debug(string message)
		{
			Log(message);
		}

        /// <summary>
        /// Logs a Debug-Message using the specified Exception Parameter
        /// </summary>
        /// <param name="e"></param>
        public void Debug(Exception e)
		{
			// Formatting still happens before the message is dropped. A null exception throws
			// here, and so does a malformed format string in the *Format methods.
			Log(e.ToString());
		}

        /// <summary>
        /// Logs a Debug-Message using the specified Message and Exception Parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void Debug(string message, Exception e)
		{
			// Message and exception are joined with a single space. A null exception formats as an
			// empty string.
			Log(string.Format("{0} {1}", message, e));
		}

        /// <summary>
        /// Logs a Debug-Message using the specified Message and Format parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void DebugFormat(string message, params object[] args)
		{
			// string.Format runs even though the result is discarded, so a format string whose
			// placeholders exceed args throws FormatException.
			Log(string.Format(message, args));
		}

        /// <summary>
        /// Logs an Info-Message
        /// </summary>
        /// <param name="message"></param>
        public void Info(string message)
		{
			Log(message);
		}

        /// <summary>
        /// Logs an Info-Message using the specified Exception Parameter
        /// </summary>
        /// <param name="e"></param>
        public void Info(Exception e)
		{
			Log(e.ToString());
		}

        /// <summary>
        /// Logs an Info-Message using the specified Message and Exception Parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void Info(string message, Exception e)
		{
			Log(string.Format("{0} {1}", message, e));
		}

        /// <summary>
        /// Logs an Info-Message using the specified Message and Format parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void InfoFormat(string message, params object[] args)
		{
			Log(string.Format(message, args));
		}

        /// <summary>
        /// Logs a Warning-Message
        /// </summary>
        /// <param name="message"></param>
        public void Warn(string message)
		{
			Log(message);
		}

        /// <summary>
        /// Logs a Warning-Message using the specified Exception Parameter
        /// </summary>
        /// <param name="e"></param>
        public void Warn(Exception e)
		{
			Log(e.ToString());
		}

        /// <summary>
        /// Logs a Warning-Message using the specified Message and Exception Parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void Warn(string message, Exception e)
		{
			Log(string.Format("{0} {1}", message, e));
		}

        /// <summary>
        /// Logs a Warning-Message using the specified Message and Format parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void WarnFormat(string message, params object[] args)
		{
			Log(string.Format(message, args));
		}

        /// <summary>
        /// Logs an Error-Message
        /// </summary>
        /// <param name="message"></param>
        public void Error(string message)
		{
			Log(message);
		}

        /// <summary>
        /// Logs an Error-Message using the specified Exception Parameter
        /// </summary>
        /// <param name="e"></param>
        public void Error(Exception e)
		{
			Log(e.ToString());
		}

        /// <summary>
        /// Logs an Error-Message using the specified Message and Exception Parameter
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void Error(string message, Exception e)
		{
			Log(string.Format("{0} {1}", message, e));
		}

        /// <summary>
        /// Logs an Error-Message using the specified Message and Format parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="args"></param>
        public void ErrorFormat(string message, params object[] args)
		{
			Log(string.Format(message, args));
		}
	}
}
