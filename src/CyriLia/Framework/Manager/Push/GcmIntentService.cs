/*
 * Two Android services that each pass a received intent to Message.Process: GcmIntentService
 * handles it as queued JobIntentService work, and MessageIntent as a non-exported IntentService.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using Android.Util;
using Android.Support.V4.App;

namespace CyriLia.Framework.Manager.Push
{
    /// <summary>
    /// Exported, but only callers holding the job-binding permission can bind to it.
    /// </summary>
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class GcmIntentService : JobIntentService
    {
        public override void OnRebind(Intent intent)
        {
            base.OnRebind(intent);
        }

        protected override void OnHandleWork(Intent data)
        {
            Message.Process(this, data);
        }
    }

    [Service(Exported = false)]
    public class MessageIntent : IntentService
    {
        protected override void OnHandleIntent(Intent data)
        {
            Message.Process(this, data);
        }
    }
}
