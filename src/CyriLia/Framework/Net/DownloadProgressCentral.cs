/*
 * Tracks download progress per download id for two kinds of subscriber. Throttled subscribers are
 * checked by a loop that runs every TimerInterval, and their callback fires only when progress has
 * changed since it last fired. Live subscribers get every value at once. SetProgress posts each
 * update to the synchronization context captured when the instance is built, so dictionary changes
 * and live callbacks run there. An edition-download system message clears that edition's throttled
 * entry. WaitingDownload is built on the live path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriLia.Framework.Notification;
using System.Threading;
using CyriLia.Framework.Manager.Edition;
using Android.Content.Res;
using System.Threading.Tasks;

namespace CyriLia.Framework.Net
{
    [LazySingletonIoC(SpecificType = typeof(IDownloadProgressCentral))]
    public class DownloadProgressCentral : IDownloadProgressCentral
    {
        /// <summary>
        /// Delay in milliseconds between polling passes over throttled subscribers.
        /// </summary>
        private const int TimerInterval = 400;

        private IRDPMessageInteraction SystemMessage { get; set; }
        public IEditionProgressCentral EditionProgress { get; private set; }

        /// <summary>
        /// Completes the first time a live update reports progress of 1 or more; null updates and
        /// lower values are ignored. TrySetResult stops later updates at 1 from throwing, and the
        /// live callback stays attached after completion.
        /// </summary>
        public async Task WaitingDownload(string downloadId)
        {
            var task = new TaskCompletionSource<bool>();
            SubscribeOnLiveProgressNotification(downloadId, (progress) =>
            {
                if (progress != null && progress.Progress >= 1f)
                {
                    task.TrySetResult(true);
                }
            });
            await task.Task;
        }

        private readonly Dictionary<string, ProgressSubscriber> Subscribers = new Dictionary<string, ProgressSubscriber>();
        private readonly Dictionary<string, ProgressSubscriber> LiveSubscribers = new Dictionary<string, ProgressSubscriber>();

        /// <summary>
        /// Captured by the field initializer on the thread that constructs the instance;
        /// SetProgress posts all updates back to this context.
        /// </summary>
        private SynchronizationContext context = SynchronizationContext.Current;


        public DownloadProgressCentral(IEditionProgressCentral editionProgress, IRDPMessageInteraction systemMessage)
        {
            EditionProgress = editionProgress;
            SystemMessage = systemMessage;
            SystemMessage.NewMessage = NewUserInteraction;
            SystemMessage.Subscribe();

            // Starts the self-rescheduling polling loop, which nothing in this class stops.
            UpdateValuesWithDelay();
        }

        private void NewUserInteraction(object o)
        {
            // Only edition-download messages that carry an edition model count. The null progress
            // then removes the throttled entry for that id and is passed to any live subscriber.
            if (o is IRDPMessageInteraction interaction && interaction.Type == CyriLia.Framework.Notification.IXVELIOMessageType.Edition_Download)
            {
                if (interaction.Data is Model.IEditionModel model)
                {
                    SetProgress(model.Id.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Each call waits TimerInterval and then runs a pass, and the pass calls this method
        /// again, forming an endless chain. The await resumes on the current synchronization
        /// context, if there is one.
        /// </summary>
        async void UpdateValuesWithDelay()
        {
            await Task.Delay(TimerInterval);
            OnNotificationTimerFired();
        }

        void OnNotificationTimerFired()
        {
            // Only subscribers with a non-null progress whose CurrentProgress differs from the
            // last fired value are notified, so a download that has not changed gets no repeated
            // callbacks.
            var subscriberCollection = Subscribers.Values.Where(s => s.CurrentProgress != s.LastFiredProgress && s.progress != null);
            foreach (var subscriber in subscriberCollection)
            {
                subscriber.OnProgress?.Invoke(subscriber.progress);

                // Recording the fired value is what keeps later passes silent until progress
                // changes again.
                subscriber.LastFiredProgress = subscriber.CurrentProgress;
            }

            UpdateValuesWithDelay();
        }

        public void SetProgress(string downloadId, IDownloadProgress progress)
        {
            // The work is queued to the captured context, so it runs asynchronously after
            // SetProgress returns.
            context.Post(state =>
            {
                if (Subscribers.ContainsKey(downloadId))
                {
                    // A null progress removes the throttled entry instead of storing null.
                    if (progress == null)
                    {
                        Subscribers.Remove(downloadId);
                    }
                    else
                    {
                        Subscribers[downloadId].progress = progress;
                    }
                }

                if (LiveSubscribers.ContainsKey(downloadId))
                {
                    var liveSubscriber = LiveSubscribers[downloadId];
                    // Live subscribers store and receive every value, null included, without
                    // throttling.
                    liveSubscriber.progress = progress;
                    liveSubscriber.OnProgress?.Invoke(liveSubscriber.progress);
                }
            }, null);
        }

        public void SubscribeProgressNotification(string downloadId, Action<IDownloadProgress> onProgress)
        {
            // A second subscription for an id that is already present is ignored, and the first
            // callback is kept.
            if (!Subscribers.ContainsKey(downloadId))
            {
                Subscribers[downloadId] = new ProgressSubscriber
                {
                    OnProgress = onProgress
                };
            }
        }

        public void SubscribeOnLiveProgressNotification(string downloadId, Action<IDownloadProgress> onProgress)
        {
            ProgressSubscriber subscriber = null;
            if (!LiveSubscribers.ContainsKey(downloadId))
            {
                subscriber = new ProgressSubscriber();
                LiveSubscribers[downloadId] = subscriber;
            }
            else
            {
                subscriber = LiveSubscribers[downloadId];
            }

            // Callbacks pile up on one entry, so several WaitingDownload calls can watch the same
            // id.
            subscriber.OnProgress += onProgress;
        }

        public void UnsubscribeProgressNotification(string downloadId)
        {
            // Removes both kinds of entry together; callbacks attached to them, including those
            // from WaitingDownload, receive no further updates.
            Subscribers.Remove(downloadId);
            LiveSubscribers.Remove(downloadId);
        }
    }
}
