/*
 * A placeholder background task that registers itself with the task scheduler and, whenever the
 * scheduler runs it while a user is signed in, reports success without doing any work.
 */
using CyriLia.Framework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Net;
using CyriLia.Framework.Manager.Edition;
using Plugin.InAppBilling;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Notification;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks.Purchase
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(PurchaseValidationTask))]
    public class PurchaseValidationTask : BaseSyncTask, ITask, IIxvelioSingletonModule
    {
        public string Name { get; set; } = "Purchase Validation Sync";
        /// <summary>
        /// Every two hours, although Execute currently does nothing.
        /// </summary>
        public TimeSpan Interval { get; set; } = new TimeSpan(2 , 0, 0);
        /// <summary>
        /// The scheduler has no check for NOTIFICATION, so only LoggedIn can hold a run back; a
        /// skipped run leaves LastActivity unchanged.
        /// </summary>
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>()
        {
            TaskRequirements.NOTIFICATION,
            TaskRequirements.LoggedIn
        };

        public PurchaseValidationTask(
            IUrlService urlService,
            IDownloadManager downloadManager,
            IAuthService authService,
            IRepository repository,
            IEditionService editionService
        ) :base(urlService, downloadManager, authService, repository, editionService)
        {}

        public async Task Initialize()
        {
            // Register rejects a task already listed, so a repeated Initialize adds no second
            // entry; it also starts the scheduler loop if idle.
            await MvvmCross.Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
        }


        /// <summary>
        /// No endpoint, so base change detection would report nothing changed.
        /// </summary>
        protected override Task<IUrlServiceModel> GetService()
        {
            return null;
        }


        /// <summary>
        /// Starts at DateTime.MinValue, so the first scheduler check after registration finds the
        /// task due; Run sets it after each Execute.
        /// </summary>
        public DateTime LastActivity { get; set; }

        /// <summary>
        /// Completes successfully straight away so the scheduler records a finished run.
        /// </summary>
        public Task<bool> Execute()
        {
            return Task.FromResult(true);
        }
    }
}
