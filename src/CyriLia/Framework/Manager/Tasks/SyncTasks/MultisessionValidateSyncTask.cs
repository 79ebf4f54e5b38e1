/*
 * Task with a one-minute interval, requiring notifications and a logged-in user, that registers
 * itself with the task service on Initialize. On each run it asks the auth service whether the
 * multisession token is still valid. When the token is not valid, it sends a
 * MULTISESSION_DUPLICATED user-interaction message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(MultisessionValidateSyncTask))]
    public class MultisessionValidateSyncTask : BaseSyncTask, ITask, IIxvelioSingletonModule
    {
        public string Name { get; set; } = "Multisession Validate Task";
        public TimeSpan Interval { get; set; } = new TimeSpan(0, 1, 0);
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>()
        {
            TaskRequirements.NOTIFICATION,
            TaskRequirements.LoggedIn
        };

        public MultisessionValidateSyncTask(
            IUrlService urlService,
            IDownloadManager downloadManager,
            IAuthService authService,
            IRepository repository,
            IEditionService editionService
        ) : base(urlService, downloadManager, authService, repository, editionService)
        {}

        public async Task Initialize()
        {
            await MvvmCross.Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
        }

        /// <summary>
        /// No remote service is tied to this task, and Execute never calls this method.
        /// </summary>
        protected override Task<Model.IUrlServiceModel> GetService()
        {
            return null;
        }

        public DateTime LastActivity { get; set; }
        public async Task<bool> Execute()
        {
            if (await AuthService.ValidMultisessionToken().ConfigureAwait(false))
            {
                return true;
            }

            // The only sign of an invalid token is this message, since the result below is true
            // either way.
            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.MULTISESSION_DUPLICATED, null).Send();
            // Returns true whether or not the token was valid.
            return true;
        }

    }
}
