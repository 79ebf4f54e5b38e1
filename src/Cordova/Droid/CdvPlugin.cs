/*
 * Runs page actions on native plugins and sends status replies back to the page. Execute finds a
 * public method named after the action on the concrete plugin type. It packs the JSON argument
 * array into a CdvCommand of strings and posts the reflective call to the main looper, so Execute
 * returns true as soon as the method exists and the handler runs later. Status-only replies go out
 * at once on the calling thread, while replies carrying a string are posted to the main looper.
 * After OnDestroy, Execute returns false and both reply paths do nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Android.Runtime;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using Org.Json;

using CyriLia.Framework.Components.Generic;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using CyriLia.Framework.Notification;

namespace Cordova.Droid
{
	/// <summary>
	/// Base for native plugins. A page action runs the public method of the same name on the subclass,
	/// which receives one CdvCommand.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class CdvPlugin : CordovaPlugin, ICDVPlugin
	{

		bool disposed = false;
		private System.Threading.SynchronizationContext synchronization = null;

		public CdvPlugin()
		{
			// Queued calls and string replies run on the main looper, whichever thread built the
			// plugin.
			this.synchronization = global::Android.OS.Looper.MainLooper.SynchronizationContext;
		}

		public CdvPlugin(IntPtr handle, global::Android.Runtime.JniHandleOwnership jniHandle)
			: base(handle, jniHandle)
		{
			// This activation constructor is used when the plugin wraps an existing Java handle,
			// and it takes the same main-looper context as the default one.
			this.synchronization = global::Android.OS.Looper.MainLooper.SynchronizationContext;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// With the context cleared, the null-conditional Post calls below queue nothing.
				synchronization = null;
				base.WebView = null;
			}

			base.Dispose(disposing);
		}

		public virtual void Initialize()
		{
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			base.Dispose();
			disposed = true;
		}

		public override bool Execute(string actionName, string rawArgs, CallbackContext callbackContext)
		{
			if (disposed) return false;

			// GetMethod matches public methods by exact, case-sensitive name, so the action echo
			// finds a method named echo but not Echo; with no match, Execute returns false.
			var method = this.GetType().GetMethod(actionName);
			bool ret = false;

			if (method != null)
			{
				// rawArgs must be JSON array text, or the JSONArray constructor throws out of
				// Execute.
				var arguments = new JSONArray(rawArgs);
				var command = new CdvCommand()
				{
					Class = Class.Name,
					Method = actionName,
					CallbackIdentifier = callbackContext.CallbackId,
					Arguments = new List<string>()

				};

				// Each element becomes its string form, so [1, "a"] gives "1" and "a"; nested
				// objects and arrays arrive as their JSON text.
				for (int i = 0; i < arguments.Length(); i++)
				{
					var argument = arguments.OptString(i, "");
					command.Arguments.Add(argument);
				}
				Action action = () =>
				{
					try
					{
						// The handler must take one parameter that a CdvCommand can be passed to,
						// or Invoke throws. Any exception, including one the handler raises, ends
						// the call without a reply.
						method.Invoke(this, new object[] { command });
					}
					catch (Exception)
					{
						return;
					}
				};

				synchronization?.Post(state => action(), null);

				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Maps each bridge status to the Cordova status of the same name; a value not listed falls
		/// back to InvalidAction.
		/// </summary>
		Org.Apache.Cordova.PluginResult.Status NativeStatus(CDVResponseStatus status)
		{
			Org.Apache.Cordova.PluginResult.Status nativeStatus = Org.Apache.Cordova.PluginResult.Status.InvalidAction;

			switch (status)
			{
				case CDVResponseStatus.CLASS_NOT_FOUND_EXCEPTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.ClassNotFoundException;
					break;
				case CDVResponseStatus.ERROR:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.Error;
					break;
				case CDVResponseStatus.ILLEGAL_ACCESS_EXCEPTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.IllegalAccessException;
					break;
				case CDVResponseStatus.INSTANTIATION_EXCEPTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.InstantiationException;
					break;
				case CDVResponseStatus.INVALID_ACTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.InvalidAction;
					break;
				case CDVResponseStatus.JSON_EXCEPTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.JsonException;
					break;
				case CDVResponseStatus.MALFORMED_URL_EXCEPTION:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.MalformedUrlException;
					break;
				case CDVResponseStatus.NO_RESULT:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.NoResult;
					break;
				case CDVResponseStatus.OK:
					nativeStatus = Org.Apache.Cordova.PluginResult.Status.Ok;
					break;
			}

			return nativeStatus;
		}

		public void ResponseWithStatus(CDVResponseStatus status, string callbackIdentifier)
		{
			this.ResponseWithStatus(status, callbackIdentifier, false);
		}

		/// <summary>
		/// With keepCallback true, the same callback id can receive more results later; errors
		/// while sending are ignored.
		/// </summary>
		public void ResponseWithStatus(CDVResponseStatus status, string callbackIdentifier, bool keepCallback)
		{
			if (disposed) return;

			try
			{
				PluginResult pluginResult = new PluginResult(this.NativeStatus(status))
				{
					KeepCallback = keepCallback
				};
				WebView?.SendPluginResult(pluginResult, callbackIdentifier);
			}
			catch
			{

			}
		}

		public void ResponseWithStatusAsString(CDVResponseStatus status, string callbackIdentifier, string message)
		{
			ResponseWithStatusAsString(status, callbackIdentifier, message, false);
		}

		public void ResponseWithStatusAsString(CDVResponseStatus status, string callbackIdentifier, string message, bool keepCallback)
		{
			if (disposed) return;

			PluginResult result = new PluginResult(this.NativeStatus(status), message)
			{
				KeepCallback = keepCallback
			};

			// WebView is read when the posted work runs on the main looper, not when this method
			// is called.
			synchronization?.Post(state => WebView?.SendPluginResult(result, callbackIdentifier), null);

		}
	}
}
