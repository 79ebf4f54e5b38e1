/*
 * Task with a 24-hour interval, requiring notifications, that refreshes the remote institution
 * list through the auth service. It registers itself with the task service only once the
 * institutions service is configured, checking again every five seconds for a limited number of
 * tries. Execute reports success whenever the list comes back non-null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Net;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Notification;
using Newtonsoft.Json;
using CyriLia.Framework;

namespace CyriLia.Framework.Manager.Tasks.SyncTasks.Institutions
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(InstitutionsSyncTask))]
    public class InstitutionsSyncTask : BaseSyncTask, ITask, IIxvelioSingletonModule
    {
        public string Name { get; set; } = "Institutions Sync";
        public TimeSpan Interval { get; set; } = new TimeSpan(24, 0, 0);
        public List<TaskRequirements> Requirements { get; set; } = new List<TaskRequirements>()
        {
            TaskRequirements.NOTIFICATION
        };

        private ITaskService TaskService;
        public InstitutionsSyncTask(
            IUrlService urlService,
            IDownloadManager downloadManager,
            IAuthService authService,
            IRepository repository,
            IEditionService editionService,
            ITaskService taskService
        ) : base(urlService, downloadManager, authService, repository, editionService)
        {
            TaskService = taskService;
        }

        public async Task Initialize()
        {
            // RegisterTask is not awaited, so Initialize returns before registration has happened.
            RegisterTask();
        }

        private async void RegisterTask()
        {
            // Once the service is configured, the task registers and the retry loop stops.
            var serivce = await UrlService.ServiceInfo(ServiceType.GET_ACCOUNTS_INSTITUTIONS);
            if (serivce != null)
            {
                await MvvmCross.Mvx.IoCProvider.Resolve<ITaskService>().Register(this);
                return;
            }

            // The check comes before the increment: the counter goes from 0 to 6 over six delays,
            // so there are seven lookups (about 30 seconds of waiting) before it gives up.
            if (registerAttempts > 5)
            {
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(5));
            registerAttempts++;
            // Each retry is a new fire-and-forget call rather than a loop.
            RegisterTask();
        }

        protected override async Task<IUrlServiceModel> GetService()
        {
            return await UrlService.ServiceInfo(ServiceType.GET_ACCOUNTS_INSTITUTIONS);
        }

        public DateTime LastActivity { get; set; }
        public async Task<bool> Execute()
        {
            await GetService();
            var list = await AuthService.ListRemoteInstitutions();
            if (list != null)
            {
                // A non-null list counts as success even when it is empty.
                return true;
            }

            return false;
        }
    }
}
