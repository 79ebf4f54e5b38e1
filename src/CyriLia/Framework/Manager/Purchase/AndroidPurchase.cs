/*
 * Supplies the Android purchase service on the shared base class, built from a repository and an
 * auth service, and its purchase validation always succeeds without checking anything.
 */
using Android.Runtime;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Repository;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Purchase
{
    [Preserve(AllMembers = true)]
    [LazySingletonIoC(SpecificType = typeof(IPurchaseService))]
#pragma warning disable CS0618
    public class AndroidPurchase : PurchaseService
#pragma warning restore CS0618
    {
        public static string PurchaseKey { get; set; }

        public AndroidPurchase(IRepository repository, IAuthService authService) : base(repository, authService) { }

        public override Task<bool> ValidadePurchases()
        {
            // Returns an already-completed task holding true, so awaiting callers never wait and
            // never see a failed validation.
            return Task.FromResult(true);
        }
    }
}
