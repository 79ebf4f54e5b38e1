/*
 * Shows and maintains one Android status-bar notification for a single edition, with the edition
 * Id as notification id. SendNotification builds either the downloading form, with a progress bar
 * and a cancel action, or the finished form, with delete and open actions and the default
 * notification sound. UpdateNotification then edits the stored builder as progress moves, so
 * SendNotification must run first. Each action is a broadcast PendingIntent whose action is a
 * NotificationType name. CancelNotification removes the notification, and Dispose frees the bitmap
 * and notification objects.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Media.Session;
using Android.Text;
using Java.IO;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using System;

namespace CyriLia.Framework.Utils
{
    public class NotificationProvider : IDisposable
    {
        private IEditionModel edition;
        /// <summary>
        /// Kept from SendNotification so that UpdateNotification and the bitmap callback can change
        /// the same notification without rebuilding it.
        /// </summary>
        private NotificationCompat.Builder notificationBuilder;
        private ICoreBitmap CoreBitmap;

        public NotificationProvider(IEditionModel model)
        {
            notificationManager = NotificationManager.FromContext(Application.Context);
            edition = model;
        }

        public void Dispose()
        {
            CoreBitmap?.Dispose();
            CoreBitmap = null;

            notification?.Dispose();
            notification = null;
        }

        private Android.App.Notification notification;
        private NotificationManager notificationManager;
        /// <summary>
        /// Starts at 0, so a first update reporting 0 is skipped.
        /// </summary>
        private int lastEditionProgress = 0;


        public void SendNotification(bool downloading, int downloadProgress)
        {

            if (edition == null)
                return;

            // Without a title, the ISBN is shown after a fixed prefix.
            string messageBody = (!String.IsNullOrEmpty(edition.Title)) ? edition.Title : "Edição: " + edition.Isbn;

            var id = edition.Id.ToString();

            PendingIntent pendingIntent = MakePendingIntent(NotificationType.EditionOpen.ToString(), Application.Context, id);

            notificationBuilder = new NotificationCompat.Builder(Application.Context)
                                    .SetContentTitle(messageBody)
                                    .SetContentIntent(pendingIntent)
                                    .SetAutoCancel(true);
                                    
            // GetIdentifier returns 0 when no such drawable exists, and then no small icon is set.
            var iconId = Application.Context.Resources.GetIdentifier("iconpush", "drawable", Application.Context.PackageName);

            if (iconId != 0)
                notificationBuilder.SetSmallIcon(iconId);

            if (downloading)
            {
                notificationBuilder.SetContentText("Carregando...");
                notificationBuilder.AddAction(Android.Resource.Drawable.IcMenuCloseClearCancel, "Cancelar", MakePendingIntent(NotificationType.EditionCancelDownload.ToString(), Application.Context, id));
                // With progress 0 the bar is indeterminate; any other value is drawn against a
                // maximum of 100.
                notificationBuilder.SetProgress(100, downloadProgress, downloadProgress == 0);
            }
            else
            {
                notificationBuilder.SetContentText(Html.FromHtml("Carregado"));
                notificationBuilder.AddAction(Android.Resource.Drawable.IcMenuDelete, "Apagar", MakePendingIntent(NotificationType.EditionDelete.ToString(), Application.Context, id));
                notificationBuilder.AddAction(Android.Resource.Drawable.IcMenuInfoDetails, "Visualizar", MakePendingIntent(NotificationType.EditionOpen.ToString(), Application.Context, id));

                global::Android.Net.Uri sound = RingtoneManager.GetActualDefaultRingtoneUri(Application.Context, RingtoneType.Notification);
                notificationBuilder.SetSound(sound);
            }

            // Cancelling and then posting under the same id replaces any earlier notification for
            // this edition.
            notificationManager.Cancel(edition.Id);

            notification?.Dispose();
            notification = notificationBuilder.Build();

            notificationManager.Notify(edition.Id, notification);

            // The thumbnail loads through a newly resolved ICoreBitmap. Its callback sets the
            // large icon on the builder only, so the icon appears the next time the notification
            // is built, for example on the next progress update.
            CoreBitmap = Mvx.IoCProvider.Resolve<ICoreBitmap>();
            CoreBitmap.BitmapStatusListener += CoreBitmapOnBitmapStatusListener;
            CoreBitmap.Load(edition.ThumbUri);
        }

        public void UpdateNotification(int progress)
        {
            // Example: updates of 30, 30 and 45 post twice, because a repeated value posts
            // nothing.
            if (lastEditionProgress == progress)
            {
                return;
            }

            lastEditionProgress = progress;

            // At 100 the whole notification is rebuilt in its finished form.
            if (progress == 100)
            {
                SendNotification(false, 100);
                return;
            }


            notificationBuilder.SetContentText($"{progress}% carregando...");
            notificationBuilder.SetProgress(100, progress, false);
            notification = notificationBuilder.Build();

            notificationManager.Notify(edition.Id, notification);
        }


        private void CoreBitmapOnBitmapStatusListener(bool status)
        {
            // A failed load leaves the notification without a large icon.
            if (!status) return;

            notificationBuilder.SetLargeIcon(CoreBitmap.NativeBitmap<Bitmap>(false));
        }

        /// <summary>
        /// Every intent uses the edition Id as request code with UpdateCurrent, so a new intent with
        /// the same action and edition refreshes the earlier one.
        /// </summary>
        private static PendingIntent MakePendingIntent(string broadcast, Context context, string editionId)
        {
            Intent intent = new Intent(broadcast);

            // An empty Id adds no extra, and IxvelioBroadcastReceiverBroadcastReceiver then
            // ignores the broadcast.
            if (editionId != "")
                intent.PutExtra("Parameter", editionId);

            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

            // An Id that isn't a number fails TryParse and gives request code 0; "42" gives 42.
            int.TryParse(editionId, out int requestCode);

            return PendingIntent.GetBroadcast(context, requestCode, intent, PendingIntentFlags.UpdateCurrent);
        }

        public void CancelNotification()
        {
            // Does nothing until a notification has been built; errors from Cancel are ignored.
            if (notification == null) return;

            notification.Dispose();
            notification = null;
            try
            {
                notificationManager.Cancel(edition.Id);
            }
            catch (Exception) { }
        }
    }
}
