using Android.App;
using Android.OS;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework
{
    /// <summary>
    /// Follows the app's activities: when the last one stops the app went to the background, and
    /// when one starts again it came back; each change is announced as a user interaction.
    /// </summary>
    public class CalnoTorLifeCycle : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        private int started;
        private bool inBackground;

        public void OnActivityStarted(Activity activity)
        {
            if (started++ == 0 && inBackground)
            {
                inBackground = false;
                IxvelioMessageUserInteraction.Send(IxvelioMessageUserInteractionType.AppInForeground, activity);
            }
        }

        public void OnActivityStopped(Activity activity)
        {
            if (--started == 0)
            {
                inBackground = true;
                IxvelioMessageUserInteraction.Send(IxvelioMessageUserInteractionType.AppInBackground, activity);
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) { }

        public void OnActivityDestroyed(Activity activity) { }

        public void OnActivityPaused(Activity activity) { }

        public void OnActivityResumed(Activity activity) { }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
    }
}
