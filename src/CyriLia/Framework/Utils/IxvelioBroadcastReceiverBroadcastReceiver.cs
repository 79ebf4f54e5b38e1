/*
 * Turns taps on the edition notification's buttons into app messages. The intent action is parsed
 * as a NotificationType name, matching the actions NotificationProvider builds with
 * NotificationType.ToString(). The "Parameter" extra gives the edition Id. The edition is loaded
 * or created through IEditionService and sent as a cancel, delete or open interaction message.
 */
using Android.Content;
using MvvmCross;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Notification;
using System;

namespace CyriLia.Framework.Utils
{
    public class IxvelioBroadcastReceiverBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Being async void, OnReceive returns to Android at the first await, before the edition
        /// lookup finishes.
        /// </summary>
        public async override void OnReceive(Context context, Intent intent)
        {
            if (!Enum.TryParse(intent.Action, out NotificationType typeNotification))
                return;

            var editionIdText = intent.GetStringExtra("Parameter");

            if (editionIdText == null)
                return;

            // Convert.ToInt32 expects the decimal text that MakePendingIntent writes from the
            // edition Id.
            var id = Convert.ToInt32(editionIdText);

            var edition = await Mvx.IoCProvider.Resolve<IEditionService>().GetOrCreateEdition(id);

            if (edition == null)
                return;

            // NotificationType values other than these three send nothing.
            switch (typeNotification)
            {
                case NotificationType.EditionCancelDownload:
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.CancelEditionDownload, edition).Send();
                    break;
                case NotificationType.EditionDelete:
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.DeleteEdition, edition).Send();
                    break;
                case NotificationType.EditionOpen:
                    IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.EditionSelected, edition).Send();
                    break;
            }
        }
    }
}
