/*
 * Shared registry that hands a fullscreen view from the web view side to the activity that shows
 * it, and later closes it. PutView stores the view and its hide callback under the view's hash
 * code. GetView hands the view out once and records the requesting activity weakly. RemoveView
 * fires the callback, can finish that activity, and forgets both, so the key from PutView must be
 * registered before GetView can find the view.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Webkit;

namespace Cordova.Droid.Manager
{
    public class FullscreenService
    {
        public static FullscreenService SharedInstance = new FullscreenService();

        Dictionary<int, View> dicViews;
        Dictionary<int, WebChromeClient.ICustomViewCallback> fullscreenCallback;
        Dictionary<int, WeakReference<Activity>> dicActivity;

        private FullscreenService()
        {
            dicViews = new Dictionary<int, View>();
            dicActivity = new Dictionary<int, WeakReference<Activity>>();
            fullscreenCallback = new Dictionary<int, WebChromeClient.ICustomViewCallback>();
        }

        public int PutView(View view, WebChromeClient.ICustomViewCallback callback)
        {
            // A null view stores nothing and returns int.MinValue as the key.
            if (view == null)
                return int.MinValue;

            // The key is the view's hash code, so RemoveView can find the entries again from the
            // view alone.
            int key = view.GetHashCode();

            // A view whose entries are still stored has them all dropped before it is stored again.
            if (dicViews.ContainsKey(key) || fullscreenCallback.ContainsKey(key))
                RemoveAll(key);

            dicViews.Add(key, view);

            fullscreenCallback.Add(key, callback);

            return key;
        }

        public View GetView(int key, Activity activityRequest)
        {
            // Unknown keys and a null activity give null. The view is removed here, so a second
            // GetView for the same key also gives null, while the callback stays for RemoveView.
            if (!dicViews.ContainsKey(key) || activityRequest == null)
                return null;

            View view = dicViews[key];
            dicActivity.Remove(key);
            dicActivity.Add(key, new WeakReference<Activity>(activityRequest));
            dicViews.Remove(key);
            return view;
        }

        public bool RemoveView(View view, bool closeActivity)
        {
            int? key = view?.GetHashCode();
            if (!key.HasValue || !fullscreenCallback.ContainsKey(key.Value))
                return false;

            WebChromeClient.ICustomViewCallback callback = this.fullscreenCallback[key.Value];
            fullscreenCallback.Remove(key.Value);
            // The web view is told that the custom view is gone before any activity is finished.
            callback.OnCustomViewHidden();
            Activity activityToClose = null;
            WeakReference<Activity> activityRef = null;
            // The activity is finished only when asked and only if the weak reference still holds
            // it.
            if (closeActivity && this.dicActivity.TryGetValue(key.Value, out activityRef) && activityRef.TryGetTarget(out activityToClose))
            {
                activityToClose.Finish();
            }
            this.dicActivity.Remove(key.Value);
            return true;
        }

        void RemoveAll(int key)
        {
            dicViews.Remove(key);
            dicActivity.Remove(key);
            fullscreenCallback.Remove(key);
        }
    }
}
