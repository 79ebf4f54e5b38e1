/*
 * Keeps one Android download notification per edition. It listens to two message streams resolved
 * from the container: download-progress messages start, update and drop notifications, and
 * user-interaction messages for cancelling or deleting an edition remove them. The dictionary
 * keyed by edition Id is the state both handlers read and change. An entry is added only on a
 * start and removed on a cancel, a delete or a Remove. Both subscriptions are made once, in the
 * constructor.
 */
using CyriLia.Framework.Components.Primitive;
using System;
using System.Collections.Generic;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using MvvmCross;
using CyriLia.Framework.Utils;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Services
{
    [IxvelioModuleAttributeSingletonIoC]
    public class NotificationDownloadServices : INotificationDownloadServices
    {
        /// <summary>
        /// Maps an edition Id to the provider that shows its notification; Dictionary.Add throws on
        /// an existing key, so there is at most one provider per Id.
        /// </summary>
        private Dictionary<int, NotificationProvider> notificationDictionary = null;
        /// <summary>
        /// Holds the edition of the latest progress message; every call of NewMessage overwrites
        /// it, also across its awaits.
        /// </summary>
        private IEditionModel edition;

        private IRDPDownloadProgressInteraction MessageProgress { get; set; }
        public IIxvelioMessageUserInteraction UserInteraction { get; set; }

        public NotificationDownloadServices()
        {
            MessageProgress = Mvx.IoCProvider.Resolve<IRDPDownloadProgressInteraction>();
            MessageProgress.NewMessage += NewMessage;
            MessageProgress.Subscribe();

            UserInteraction = Mvx.IoCProvider.Resolve<IIxvelioMessageUserInteraction>();
            UserInteraction.NewMessage += NewUserInteractionMessage;
            UserInteraction.Subscribe();

            notificationDictionary = new Dictionary<int, NotificationProvider>();
        }

        /// <summary>
        /// Handles cancel and delete requests, such as those the notification buttons send through
        /// IxvelioBroadcastReceiverBroadcastReceiver: the edition's provider is cancelled, disposed
        /// and forgotten. Other message types, data that is not an edition, and Ids that are not
        /// tracked are ignored.
        /// </summary>
        private void NewUserInteractionMessage(object o)
        {
            var notification = o as IIxvelioMessageUserInteraction;

            if (notification == null)
                return;

            if (notification.Type != IxvelioMessageUserInteractionType.CancelEditionDownload && notification.Type != IxvelioMessageUserInteractionType.DeleteEdition)
                return;

            var editionCancel = notification.Data as IEditionModel;
            if (editionCancel == null)
                return;

            if (!notificationDictionary.ContainsKey(editionCancel.Id))
                return;

            var notificationRemove = notificationDictionary[editionCancel.Id];
            notificationRemove.CancelNotification();
            notificationRemove.Dispose();

            notificationDictionary.Remove(editionCancel.Id);
        }

        /// <summary>
        /// Being async void, nothing waits on this handler; errors inside its try blocks are caught
        /// and dropped.
        /// </summary>
        private async void NewMessage(object downloadProgress)
        {
            // On SDK levels below 20 no download notification is shown at all.
            if ((int)Android.OS.Build.VERSION.SdkInt < 20)
                return;

            var notification = downloadProgress as IRDPDownloadProgressInteraction;
            if (notification == null)
                return;

            edition = notification.Data as IEditionModel;
            var type = notification.Type;

            // The rich-pack queue tells of each page set it has fetched: the edition's download
            // starts with the first one and its progress follows its pages.
            if (notification.Data is IPageModel page && type == IxvelioMessageDownloadProgressType.FinishDowloadPage)
            {
                try
                {
                    // Example: a FinishDowloadPage for a page of edition 7 becomes
                    // StartEditionDownload the first time, and EditionProgressUpdated for each
                    // later page while 7 is tracked.
                    edition = await page.Edition();
                    // Refreshes DownloadProgress before it is read below; the completed-task
                    // fallback lets a page with no edition reach the null check instead of
                    // throwing here.
                    await (edition?.UpdateDownloadProgress() ?? System.Threading.Tasks.Task.CompletedTask);
                    type = edition != null && notificationDictionary.ContainsKey(edition.Id) ? IxvelioMessageDownloadProgressType.EditionProgressUpdated : IxvelioMessageDownloadProgressType.StartEditionDownload;
                }
                catch (Exception)
                {
                    // If the page's edition can't be looked up, this message is dropped.
                    return;
                }
            }

            if (edition == null)
                return;

            // An edition taken off the disk drops its notification, so a new download starts afresh.
            if (type == IxvelioMessageDownloadProgressType.Remove && notificationDictionary.TryGetValue(edition.Id, out var removed))
            {
                removed.CancelNotification();
                removed.Dispose();
                notificationDictionary.Remove(edition.Id);
                return;
            }

            try
            {

                // StartEditionDownload creates a provider only for an Id not yet tracked;
                // EditionProgressUpdated affects only tracked Ids. A duplicate start is ignored.
                if ((type == IxvelioMessageDownloadProgressType.StartEditionDownload && !notificationDictionary.ContainsKey(edition.Id)) ||
                    notificationDictionary.ContainsKey(edition.Id))
                {
                    if (type == IxvelioMessageDownloadProgressType.StartEditionDownload)
                    {
                        NotificationProvider notificationProvider = new NotificationProvider(edition);

                        // Passing true gives the in-progress form, whose bar is indeterminate
                        // while progress is still 0.
                        notificationProvider.SendNotification(true, edition.DownloadProgress);

                        notificationDictionary.Add(edition.Id, notificationProvider);
                    }
                    else if (type == IxvelioMessageDownloadProgressType.EditionProgressUpdated)
                    {
                        if (notificationDictionary?.ContainsKey(edition.Id) == true)
                        {
                            // UpdateNotification skips a value equal to the last one and switches
                            // to the finished form at 100.
                            notificationDictionary[edition.Id]?.UpdateNotification(edition.DownloadProgress);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
