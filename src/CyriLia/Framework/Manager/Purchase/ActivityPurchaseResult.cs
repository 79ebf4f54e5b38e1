/*
 * Bundles the request code, result code and returned intent of an activity result into one
 * settable object.
 */
using Android.App;
using Android.Content;
using Android.Widget;

namespace CyriLia.Framework.Manager.Purchase
{
    public class ActivityPurchaseResult
    {
        public int RequestCode { get; set; }
        public Result ResultCode { get; set; }
        public Intent Data { get; set; }
    }
}
