/*
 * Pushes edition updates to a callback registered through RegisterEditionChanges, and drops every
 * update while no callback is set. Updates come from two subscriptions. Completed downloads carry
 * one edition. Valid purchase tickets pull editions from the repository. SendEditionUpdated
 * gathers these into a queue keyed by edition Id and waits two seconds so a burst forms one batch.
 * It then parses each edition's raw server data, runs the insertion step on it and sends the
 * entries that succeeded as one JSON array. The processing flag allows only one batch at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Library.Api.Interfaces;
using Library.Api.Util;
using Library.Api.Wrapper;
using Newtonsoft.Json;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace Library.Api.Service
{
    public class EditionChangesServices : BaseService, IServiceBase
    {
        /// <summary>
        /// True from the start of a batch's delay until its finally block, so calls made in that
        /// window only queue their edition.
        /// </summary>
        private bool processing;
        
        public Func<ServiceApiAttribute, Task<object>> Intercept { get; set; }
        private Action<string> DirectMessage { get; set; }
        /// <summary>
        /// Keyed by Id, so a later update for the same edition replaces the pending one. For
        /// example, two updates for Id 5 within the delay send only the second model.
        /// </summary>
        private Dictionary<int, IEditionModel> QueueEditions { get; set; } = new Dictionary<int, IEditionModel>();
        private IRepositoryModel<IEditionModel> RepositoryModel { get; set; }
        private IRDPDownloadProgressInteraction DownloadProgress { get; set; }
        private IRDPMessageModel MessageModel { get; set; }
        
        public EditionChangesServices()
        {
            RepositoryModel = LibraryApiService.InstanceService.Resolve<IRepositoryModel<IEditionModel>>();
            DownloadProgress = LibraryApiService.InstanceService.Resolve<IRDPDownloadProgressInteraction>();
            MessageModel = LibraryApiService.InstanceService.Resolve<IRDPMessageModel>();

            DownloadProgress.NewMessage += DownloadProgressUpdated;
            DownloadProgress.Subscribe();

            MessageModel.NewMessage += ModelUpdated;
            MessageModel.Subscribe();
        }

        /// <summary>
        /// Only a purchase ticket that passes IsValid triggers pushes. A subscription ticket
        /// refreshes every stored edition with a non-zero Id, and any other ticket type refreshes
        /// only editions of the ticket's product.
        /// </summary>
        private async void ModelUpdated(object obj)
        {
            var interaction = obj as IRDPMessageModel;
            if (interaction.Model is IPurchaseTicketModel ticket)
            {
                if (!ticket.IsValid())
                {
                    return;
                }
                
                if (ticket.Type == PaymentType.Subscription)
                {
                    (await RepositoryModel.Search(e => e.Id != 0)).ForEach(SendEditionUpdated);
                }
                else
                {
                    (await RepositoryModel.Search(e => e.ProductId == ticket.ProductId)).ForEach(SendEditionUpdated);
                }
            }
        }

        private void DownloadProgressUpdated(object obj)
        {
            if (obj is IRDPDownloadProgressInteraction interaction &&
                interaction.Type == IxvelioMessageDownloadProgressType.Completed &&
                interaction.Data is IEditionModel model)
            {
                SendEditionUpdated(model);
            }
        }

        private async void SendEditionUpdated(IEditionModel model)
        {
            if (DirectMessage == null)
            {
                return;
            }

            QueueEditions[model.Id] = model;

            if (processing)
            {
                return;
            }

            processing = true;

            // The delay lets further updates join this batch before the queue is copied.
            await Task.Delay(TimeSpan.FromSeconds(2));

            // The queue is copied and then cleared, so editions that arrive while this batch is
            // sent wait for the next batch.
            var editionQueue = QueueEditions.Values.ToList();
            QueueEditions.Clear();

            try
            {
                var tasks = new List<Task<bool>>();
                var result = new List<dynamic>();

                foreach (var queuedEdition in editionQueue)
                {
                    dynamic info;
                    try
                    {
                        info = JsonConvert.DeserializeObject<dynamic>(queuedEdition.RawServerData);
                    }
                    catch (Exception)
                    {
                        // An edition whose raw data fails to parse is left out of this batch and
                        // is not requeued.
                        continue;
                    }
                    tasks.Add(TryInsertEditionInfo(info, queuedEdition));
                    result.Add(info);
                }

                var inserted = await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
                // The tasks and result lists are filled in the same order, so index i pairs each
                // parsed entry with its insertion outcome. For example, inserted [true, false,
                // true] keeps the first and third entries.
                result = result.Where((r, i) => inserted[i]).ToList();

                var json = JsonConvert.SerializeObject(result, Formatting.None,
                    new JsonSerializerSettings {DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"});

                DirectMessage(json);
            }
            catch (Exception)
            {
                // On failure each edition is requeued unless a newer copy was queued meanwhile;
                // the retry happens while processing is still true, so it only queues and the
                // next batch is started once this one finishes.
                foreach (var queuedEdition in editionQueue)
                {
                    if (!QueueEditions.ContainsKey(queuedEdition.Id))
                    {
                        SendEditionUpdated(queuedEdition);
                    }
                }
            }
            finally
            {
                // The flag is cleared first so that the call below can start a new batch. Passing
                // one queued model starts that batch, and the batch then collects every edition
                // still in the queue.
                processing = false;
                if (QueueEditions.Count > 0)
                {
                    SendEditionUpdated(QueueEditions.Values.First());
                }
            }
        }

        /// <summary>
        /// Turns any insertion exception into false, so one failing edition does not fault WhenAll
        /// and the other editions are still sent.
        /// </summary>
        private static async Task<bool> TryInsertEditionInfo(dynamic info, IEditionModel model)
        {
            try
            {
                await EditionUtil.InsertEditionInfo(info, model);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces any earlier callback. Updates are only queued after this has been called.
        /// </summary>
        [ServiceApi(Name = "RegisterEditionsChanges")]
        public void RegisterEditionChanges(ServiceApiAttribute service, Action<string> directMessage)
        {
            DirectMessage = directMessage;
        }
    }
}
