/*
 * Re-validates purchases on a schedule while the user is logged in. Initialize registers the task
 * with the task service, together with its five-minute Interval and its LoggedIn requirement.
 * Execute then compares two ticket lists from the purchase service and asks it to validate again
 * only when their counts differ.
 */
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Purchases.Validation
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(PurchaseValidationTask))]
    public class PurchaseValidationTask : ITask,
        IIxvelioSingletonModule
    {
        public string Name { set; get; } = "PurchaseValidation";
        public TimeSpan Interval { set; get; } = TimeSpan.FromMinutes(5);
        public List<TaskRequirements> Requirements { set; get; } = new List<TaskRequirements>
        {
            TaskRequirements.LoggedIn
        };

        public DateTime LastActivity
        {
            get; set;
        }

        public bool RefreshPurchases { set; get; }

        ITaskService TaskService { get; }
        IPurchaseService PurchaseService { get; }

        public PurchaseValidationTask(ITaskService taskService,
            IPurchaseService purchaseService)
        {
            TaskService = taskService;
            PurchaseService = purchaseService;
        }

        public async Task Initialize()
        {
            await TaskService.Register(this);
        }

        public async Task<bool> Execute()
        {
            // The cast requires the injected purchase service to be an AndroidPurchase, otherwise
            // InvalidCastException is thrown.
            var android = (AndroidPurchase)PurchaseService;
            // se não existe nenhum ticket expirado, nada a fazer, somente tentar novamente
            var allTickets = await android.Tickets(false);

            var tickets = await android.Tickets(true);

            // For example, counts of 0, or of 3 and 3, return true at once, while counts of 3 and
            // 1 lead to ValidadePurchases.
            if (allTickets.Count == 0 || allTickets.Count == tickets.Count) { return true; }

            //try an validate the purchase again, maybe android succeed
            return await android.ValidadePurchases();
        }
    }
}
