/*
 * Raises ConnectionStatusChanged for every broadcast it receives and ignores the intent's
 * contents; which broadcasts arrive depends on how the receiver is registered.
 */
using Android.Content;
using System;

namespace CyriLia.Framework.Utils
{
    [BroadcastReceiver]
    public class NetworkStatusBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler ConnectionStatusChanged;

        public override void OnReceive(Context context, Intent intent)
        {
            if(ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, EventArgs.Empty);
            }
        }
    }
}
