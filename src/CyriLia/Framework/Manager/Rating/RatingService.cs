/*
 * Keeps a user's ratings of book editions in the local repository and syncs them with remote
 * services. Save writes the active user's rating for an ISBN locally, and a rating counts as
 * pending while its LastUpdate is later than its LastSync. As a periodic task, Execute first posts
 * every pending rating to the publication host, then downloads the user's remote ratings and
 * merges them into the repository. RequestSync runs the same Execute early after a short wait,
 * guarded by the forcingSync flag. Registration as a task waits until the user-rating service is
 * known.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Rating
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IRatingService))]
    public class RatingService : IRatingService, ITask, IIxvelioSingletonModule
    {
        private readonly IAuthService authService;
        private readonly IRepository repository;
        private readonly ITaskService taskService;
        private readonly IUrlService urlService;
        private readonly IDownloadManager downloadManager;
        /// <summary>
        /// True while a RequestSync call is waiting or running; further calls made then return at
        /// once instead of starting a second run.
        /// </summary>
        private bool forcingSync;

        public string Name { get; set; } = "User Rating Sync";

        /// <summary>
        /// Two-minute interval offered to the task service.
        /// </summary>
        public TimeSpan Interval { get; set; } = new TimeSpan(0, 2, 0);

        /// <summary>
        /// Declared conditions for running the task: an internet connection and a logged-in user.
        /// </summary>
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>
        {
            TaskRequirements.Internet,
            TaskRequirements.LoggedIn
        };

        public RatingService(IAuthService authService, IRepository repository, ITaskService taskService, IUrlService urlService, IDownloadManager downloadManager)
        {
            this.authService = authService;
            this.repository = repository;
            this.taskService = taskService;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
        }

        public async Task Initialize()
        {
            // Not awaited: the service list may still be on its way at start.
            RegisterTask(0);
        }

        /// <summary>
        /// Looks for the user-rating service every five seconds for half a minute, as the other
        /// sync tasks do. Without a configured user-rating service the periodic sync is never
        /// registered; rating locally still works.
        /// </summary>
        private async void RegisterTask(int attempts)
        {
            if (await GetService().ConfigureAwait(false) == null)
            {
                // attempts starts at zero, so lookups run with attempts 0 through 6: seven tries
                // with six five-second waits between them before giving up.
                if (attempts > 5)
                    return;
                await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                RegisterTask(attempts + 1);
                return;
            }

            await taskService.Register(this);
        }

        /// <inheritdoc />
        public async Task<IRatingModel> PublicRating(IEditionModel model)
        {
            // Public ratings are not tied to a user; the first one stored for the ISBN is
            // returned, or null.
            return await repository.QueryFirst<RatingModel>(r => r.IsPublic && r.EditionIsbn == model.Isbn).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task<IRatingModel> Save(IEditionModel model, string ratingValue)
        {
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            // With no logged-in level nothing is stored and null is returned.
            if (activeUser == null)
                return null;

            // An existing private rating for this user and ISBN is edited rather than a second one
            // being inserted.
            var rating = await repository.QueryFirst<RatingModel>(r => !r.IsPublic && r.CredentialLevelFk == activeUser.Id && r.EditionIsbn == model.Isbn).ConfigureAwait(false);
            if (rating == null)
            {
                // A new rating is stamped as changed, so the next sync run sends it.
                rating = new RatingModel
                {
                    LastUpdate = DateTime.Now,
                    CredentialLevelFk = activeUser.Id,
                    EditionIsbn = model.Isbn,
                    IsPublic = false,
                    RatingValue = ratingValue,
                    Created = DateTime.Now
                };

                await rating.Insert();

                return rating;
            }
            else
            {
                rating.RatingValue = ratingValue;
                rating.LastUpdate = DateTime.Now;

                await rating.Update();

                // Only the update path asks for an early sync; a new rating waits for the next
                // timer pass.
                RequestSync();

                return rating;
            }
        }

        /// <inheritdoc />
        public async void RequestSync()
        {
            // A change saved during the five-second wait is still sent by the run already waiting,
            // because Execute reads pending ratings only after the wait.
            if (forcingSync)
                return;

            forcingSync = true;
            try
            {
            await Task.Delay(TimeSpan.FromSeconds(5));

            await this.Execute();
            }
            catch (Exception)
            {
                // The next timer pass retries the sync.
            }
            finally
            {
                forcingSync = false;
            }
        }

        /// <inheritdoc />
        public async Task<IRatingModel> UserRating(IEditionModel model)
        {
            var activeUser = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeUser == null)
                return null;

            // Same lookup that Save uses, so this returns the rating Save last wrote for this user
            // and ISBN, or null.
            return await repository.QueryFirst<RatingModel>(r => !r.IsPublic && r.CredentialLevelFk == activeUser.Id && r.EditionIsbn == model.Isbn).ConfigureAwait(false);
        }

        private async Task<List<IRatingModel>> PendingUpdateSync()
        {
            // Pending means edited since the last successful sync; this covers every user's
            // private ratings, not only the active user's.
            return new List<IRatingModel>(await repository.Execute<RatingModel>(r => !r.IsPublic && r.LastUpdate > r.LastSync).ConfigureAwait(false));
        }

        private async Task<bool> SyncRemoteUserRating()
        {
            // Returns false when no user is logged in or the remote list could not be fetched,
            // which makes Execute report failure.
            var activeLevel = await authService.ActiveLevel();
            if (activeLevel == null)
                return false;

            var remote = await RemoteUserRating();
            if (remote == null)
                return false;

            // Loaded once, before the transaction, and searched in memory for each remote entry.
            var local = await repository.Execute<RatingModel>(r => r.CredentialLevelFk == activeLevel.Id);

            // Every update and insert of the merge goes through the one transaction t.
            await repository.InTransaction(t =>
            {
                foreach (var r in remote)
                {
                    var found = local.Find(m => m.ServerId == r.ServerId);
                    if (found != null)
                    {
                        // A local edit that is still unsent is kept over the server's value.
                        if (found.LastUpdate > found.LastSync)
                            continue;

                        found.RatingValue = r.RatingValue;
                        // Setting both stamps to the same instant marks the rating as synced, so
                        // PendingUpdateSync will not send the server's value back.
                        found.LastSync = found.LastUpdate = DateTime.Now;

                        found.Update(t);
                    }
                    else
                    {
                        // Remote entries with no local match become new rows, stamped as already
                        // synced.
                        r.LastSync = r.LastUpdate = DateTime.Now;
                        // Filed under the user, so the next run finds it by ServerId.
                        r.CredentialLevelFk = activeLevel.Id;
                        r.Insert(t);
                    }
                }
            });

            return true;
        }

        public async Task<IUrlServiceModel> GetService()
        {
            return await urlService.ServiceInfo(ServiceType.UserRating).ConfigureAwait(false);
        }

        public async Task<List<IRatingModel>> RemoteUserRating()
        {
            // Returns null when the user-rating service is not configured, the download fails, or
            // deserializing the content throws.
            var serviceModel = await GetService().ConfigureAwait(false);
            if (serviceModel == null)
                return null;

            var downloadArgs = await urlService.Convert(serviceModel).ConfigureAwait(false);
            // The download type is forced to InMemory whatever Convert produced.
            downloadArgs.Type = DownloadType.InMemory;

            var downloadResult = await downloadManager.Execute(downloadArgs);

            List<IRatingModel> result = null;
            if (downloadResult.ResponseSuccess)
            {
                try
                {
                    var ratings = JsonConvert.DeserializeObject<List<WrapperLibraryRating>>(downloadResult.Response.Content);
                    // result is created before the loop, so an exception while converting one
                    // entry returns the ratings converted so far rather than null.
                    result = new List<IRatingModel>();
                    foreach (var rating in ratings)
                    {
                        var ratingModel = await rating.Result();
                        result.Add(ratingModel);
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <inheritdoc />
        public async Task<bool> CreateRemoteUserRating(IRatingModel rating)
        {
            // The auth header comes from the credential level that owns the rating, so a pending
            // rating of another user is sent with that user's token, not the active one's.
            var args = await DefaultAuthArgs(rating);
            
            var host = await Host();
            // The POST goes to the publication service host, not to the user-rating service that
            // downloads use.
            args.Url = host + $"/users/publications/{rating.EditionIsbn}/ratings.json";
            args.AddParameter("rating[rvalue]", rating.RatingValue);
            args.Method = DownloadMethod.POST;
            args.Type = DownloadType.InMemory;
            var info = await downloadManager.Execute(args);
            if (info.ResponseSuccess)
            {
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(info.Response.Content);
                
                // One DateTime.Now feeds both stamps, so they are equal and the rating leaves the
                // pending set.
                rating.LastSync = rating.LastUpdate = DateTime.Now;
                // The "id" value from the flat JSON response becomes the ServerId that
                // SyncRemoteUserRating later matches remote entries against.
                rating.ServerId = Convert.ToInt32(json["id"]);

                await rating.Update();
            }

            // On a failed response the rating is left untouched and stays pending for the next
            // run.
            return info.ResponseSuccess;
        }

        private async Task<IDownloadArgs> DefaultAuthArgs(IRatingModel rating = null)
        {
            ICredentialLevelModel level = null;
            if (rating != null)
                level = await repository.QueryFirst<CredentialLevelModel>(m => m.Id == rating.CredentialLevelFk).ConfigureAwait(false);
            else
                level = await authService.ActiveLevel();
            
            // A fresh args object is resolved from the IoC container for each request.
            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Type = DownloadType.InMemory;
            args.TimeOut = 10;

            var auth = level.TokenType + " " + level.Token;
            // Any "= " in the joined text collapses to "=", so a part ending with "=" is not
            // followed by the separating space.
            auth = auth.Replace("= ", "=");

            args.AddParameter("Authorization", auth, ParameterType.Header);
            
            return args;
        }

        /// <summary>
        /// Returns the publication service URL, or null when that service is unknown or resolving
        /// its URL throws; the exception is reported as an error system message instead of
        /// propagating.
        /// </summary>
        private async Task<string> Host()
        {
            var serviceModel = await urlService.ServiceInfo(ServiceType.Publication).ConfigureAwait(false);
            if (serviceModel == null)
                return null;

            try
            {
                return await serviceModel.Url().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var systemMessage = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                systemMessage.Type = SystemMessageType.Error;
                systemMessage.Data = ex;
                systemMessage.Send();
            }

            return null;
        }

        /// <inheritdoc />
        public DateTime LastActivity { get; set; }

        /// <inheritdoc />
        public async Task<bool> Execute()
        {
            var status = true;
            // Pushing comes first: a successful push equalises the stamps, so the pull that
            // follows may replace that rating with the server's value, while a rating whose push
            // failed stays pending and the merge keeps it.
            var localRatings = await this.PendingUpdateSync().ConfigureAwait(false);
            foreach (var rating in localRatings)
            {
                var localStatus = await this.CreateRemoteUserRating(rating);
                // A failure does not stop the loop; the remaining ratings are still sent and only
                // the result becomes false.
                if (!localStatus)
                    status = localStatus;
            }

            if (!await this.SyncRemoteUserRating())
                status = false;

            return status;
        }
    }
}
