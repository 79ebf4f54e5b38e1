using System;
using Android.App;
using Plugin.CurrentActivity;

namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// An Android AlertDialog over the current activity with up to three buttons, one for each
    /// label set: PositiveLabel, NegativeLabel, and CancelLabel (the neutral button). The button
    /// pressed is passed to OptionListen and to the callback given to Show.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(ICoreAlertView))]
    public class IxvelioAndroidAlertView : ICoreAlertView
    {
        private AlertDialog dialog;

        public string Title { get; set; }

        public string Message { get; set; }

        public string PositiveLabel { get; set; }

        public string NegativeLabel { get; set; }

        public string CancelLabel { get; set; }

        public OptionSelected OptionListen { get; set; }

        public void Show()
        {
            Show(null);
        }

        public void Show(string title, string message, OptionSelected callback = null)
        {
            Title = title;
            Message = message;
            Show(callback);
        }

        /// <summary>
        /// Shown on the UI thread of the current activity (the one the app's activities register
        /// with CrossCurrentActivity); nothing is shown without one. An alert with buttons closes
        /// only by one of them, so the choice is always reported; one without buttons can be
        /// cancelled.
        /// </summary>
        public void Show(OptionSelected callback)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            if (activity == null)
                return;

            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity)
                    .SetTitle(Title)
                    .SetMessage(Message);

                bool hasButton = false;

                if (!string.IsNullOrEmpty(PositiveLabel))
                {
                    builder.SetPositiveButton(PositiveLabel, (sender, args) => Selected(AlertButtonResult.Positive, callback));
                    hasButton = true;
                }

                if (!string.IsNullOrEmpty(NegativeLabel))
                {
                    builder.SetNegativeButton(NegativeLabel, (sender, args) => Selected(AlertButtonResult.Negative, callback));
                    hasButton = true;
                }

                if (!string.IsNullOrEmpty(CancelLabel))
                {
                    builder.SetNeutralButton(CancelLabel, (sender, args) => Selected(AlertButtonResult.Cancel, callback));
                    hasButton = true;
                }

                builder.SetCancelable(!hasButton);

                dialog = builder.Create();
                dialog.Show();
            });
        }

        private void Selected(AlertButtonResult button, OptionSelected callback)
        {
            dialog = null;
            OptionListen?.Invoke(this, button);
            callback?.Invoke(this, button);
        }

        public void Dispose()
        {
            dialog?.Dismiss();
            dialog = null;
            OptionListen = null;
        }
    }
}
