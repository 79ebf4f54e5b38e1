/*
 * Receives GCM RECEIVE broadcasts, accepted only from senders holding the C2DM SEND permission,
 * hands each intent to Message.Process, then reports an OK result code.
 */
using Android.App;
using Android.Content;

namespace CyriLia.Framework.Manager.Push
{
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
    public class CustomBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Message.Process(context, intent);
            ResultCode = Result.Ok;
        }
    }
}
