/*
 * Handles an incoming push payload given as a key/value dictionary. A payload with an "action"
 * entry is routed by its type string to a matching handler. Otherwise its "message" is shown in a
 * plain OK alert. When the payload has no title, a configured default title is used. Alerts are
 * resolved per call from the MvvmCross IoC container, while the config and auth services are
 * injected once and reused.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Manager.Notification.Interfaces;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Authentication;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.Notification
{
	/// <summary>
	/// Notification service.
	/// </summary>
	[LazySingletonIoC(SpecificType = typeof(INotificationService))]
	public class NotificationService : INotificationService
	{
		private IConfigManager configManager;
		private IAuthService authService;

		/// <summary>
		/// Initializes a new instance of the <see cref="CyriLia.Framework.Manager.Notification.NotificationService"/> class.
		/// </summary>
		/// <param name="configManager">Config manager.</param>
		/// <param name="authService">Auth service.</param>
		public NotificationService(IConfigManager configManager, IAuthService authService)
		{
			this.configManager = configManager;
			this.authService = authService;
		}

		public async void OnReceiveNotification(Dictionary<string, object> values)
		{
			bool haveTitle = values.ContainsKey("title");
			bool haveMessage = values.ContainsKey("message");
			bool hasAction = values.ContainsKey("action");

			// A payload with only a title, or with nothing we know, is dropped. An action payload
			// goes on even without a message.
			if (!haveMessage && !hasAction)
			{
				return;
			}

			object messageRaw = null;
			object titleRaw = null;
			values.TryGetValue("message", out messageRaw);
			values.TryGetValue("title", out titleRaw);

			string message = messageRaw?.ToString();
			string title = titleRaw?.ToString();

			// The config lookup runs only when the payload carries no title. For example,
			// {"message":"Hi"} gets the DefaultMessageTitle value.
			title = title ?? await configManager.GetValue<string>(ConfigType.DefaultMessageTitle, true);

			if (hasAction)
			{
				// The action must be a nested dictionary; its "type" key picks the handler and
				// handlers read further keys such as "url".
				Dictionary<string, object> action = values["action"] as Dictionary<string, object>;
				ActionNotification(action, title, message);
			}
			else
			{
				// Without an action, an empty message would show a blank alert, so it is skipped.
				if (string.IsNullOrEmpty(message))
				{
					return;
				}
				ReceiveDataSystem(title, message);
			}
		}

		private void ActionNotification(Dictionary<string, object> action, string title, string message)
		{
			NotificationActionType actionType = ConvertActionType(action["type"] as string);
			if (actionType == NotificationActionType.Undefined)
			{
				return;
			}
			switch (actionType)
			{
				case NotificationActionType.ExternalLink:
					ReceiveExternalLink(action, title, message);
					break;
				case NotificationActionType.ForceSyncPurchases:
					ForceSyncPurchase(title, message);
					break;
				case NotificationActionType.UserNotification:
					ResolveUserNotification(action, title, message);
					break;
				case NotificationActionType.ForceUserLogout:
					ForceUserLogout(title, message);
					break;
				default:
					break;
			}
		}

		private void ReceiveExternalLink(Dictionary<string, object> action, string title, string message)
		{
			if (action == null || !action.ContainsKey("url"))
				return;

			string url = action["url"] as string;


			ICoreAlertView theAlert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			theAlert.Title = title;
			// If the payload has no message text, the URL itself is shown so the user knows what
			// will open.
			theAlert.Message = !string.IsNullOrEmpty(message) ? message : url;
			theAlert.PositiveLabel = UiMessages.OpenExternalUrl;
			theAlert.CancelLabel = UiMessages.Cancelar;
			// The URL opens only on the positive button; cancel just closes the alert.
			theAlert.OptionListen += (alert, button) =>
			{
				if (button == AlertButtonResult.Positive)
				{
					Mvx.IoCProvider.Resolve<IDeviceInfo>().OpenExternalUrl(url, false);
				}
			};
			theAlert.Show();
		}

		private void ForceSyncPurchase(string title, string message)
		{
		}

		/// <summary>
		/// Matching ignores case because both sides are lowercased. For example, "EXTERNALLINK"
		/// maps to ExternalLink. Empty or unknown strings map to Undefined, which
		/// ActionNotification ignores.
		/// </summary>
		private NotificationActionType ConvertActionType(string type)
		{
			if (string.IsNullOrEmpty(type))
			{
				return NotificationActionType.Undefined;
			}

			type = type.ToLower();

			if (NotificationActionType.ExternalLink.ToString().ToLower() == type)
			{
				return NotificationActionType.ExternalLink;
			}

			if (NotificationActionType.UserNotification.ToString().ToLower() == type)
			{
				return NotificationActionType.UserNotification;
			}

			if (NotificationActionType.ForceUserLogout.ToString().ToLower() == type)
			{
				return NotificationActionType.ForceUserLogout;
			}
			return NotificationActionType.Undefined;
		}

		private void ReceiveDataSystem(string title, string message)
		{
			ICoreAlertView theAlert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			theAlert.Title = title;
			theAlert.Message = message;
			// A single button with no listener, so it only dismisses the alert.
			theAlert.PositiveLabel = "OK";
			theAlert.Show();
		}

		private async Task ResolveUserNotification(Dictionary<string, object> action,
			string title, string message)
		{
			dynamic data = await authService.ActiveLevel();
			// User info is refreshed only when the auth service reports an active level.
			if (data == null)
			{
				return;
			}
			await authService.RefreshUserInfo();
		}

		private void ForceUserLogout(string title, string message)
		{
			ICoreAlertView theAlert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			theAlert.Title = title;
			theAlert.Message = message;
			theAlert.PositiveLabel = "OK";
			theAlert.Show();
			// Any button result triggers logout, and OK is the only button offered.
			theAlert.OptionListen += (al, button) =>
			{
				authService.Logout();
			};
		}
	}
}
