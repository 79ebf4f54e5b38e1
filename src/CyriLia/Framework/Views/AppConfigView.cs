/*
 * Android activity for the app configuration screen. It mirrors its view model onto a status
 * label, a progress bar and an optional web tour. StatusDescription updates the text, IsBusy
 * toggles the progress bar, and SetupProgress goes to the tour plugin. WebTour builds a web view,
 * registers the shelf and tour plugins and loads the URL. Tour plugin events complete the view
 * model's TourAuthorizedDownload and TourCompleded results. OnResume starts tracking and the model
 * and calls LoadCorrectView once modelLoaded is set; OnPause finishes tracking.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Widget;
using Android.Webkit;
using CyriLia.Framework.Components.Primitive;
using Android.Graphics;
using CyriLia.Framework.ViewModels;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Views
{
    [Activity (Label = "AppConfigView", NoHistory = false, ScreenOrientation = ScreenOrientation.Behind, Theme = "@style/Theme.AppCompat.NoActionBar")]
    [MvxActivityPresentation]
    public class AppConfigView : IxvelioWithCordovaActivity<AppConfigViewModel>
    {
        LinearLayout linearContainer;
        ProgressBar progressBar;
        TextView statusMessage;
        ICoreWebView WebView;
        IApplicationTourPlugin PluginTour { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features must be requested before SetContentView adds content, so this call
            // comes before the layout is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // Remove a linha na area dos botões soft keys
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Kitkat)
            {
                Window.SetFlags(WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);
            }
            SetContentView(Resource.Layout.View_AppConfig);
            statusMessage = FindViewById(Resource.Id.statusMessage) as TextView;
            linearContainer = FindViewById(Resource.Id.linearContainer) as LinearLayout;
            progressBar = FindViewById(Resource.Id.progressBar1) as ProgressBar;
            // Subscribes only after the views have been found, so the handlers can use those
            // fields.
            ViewModel.PropertyChanged += Model_PropertyChanged;
        }

        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) 
        {
            if (e.PropertyName == "StatusDescription" && statusMessage != null)
            {
                statusMessage.Text = ViewModel.StatusDescription;
            }
            else if (e.PropertyName == "WebTour" )
            {
                UpdateWebTour();
            }
            else if (e.PropertyName == "IsBusy")
            {
                // The value is read back from the sender by reflection and used only when it is a
                // bool; any other value leaves the bar unchanged.
                var val = sender.GetType().GetProperty(e.PropertyName).GetValue(sender, null) as bool?;
                if(val != null)
                {
                    progressBar.Visibility = val.Value ? ViewStates.Visible : ViewStates.Invisible;
                }
            }
            else if (e.PropertyName == "SetupProgress")
            {
                var val = sender.GetType().GetProperty(e.PropertyName).GetValue(sender, null) as int?;
                if(val != null)
                {
                    // PluginTour stays null until a web tour has been built, so progress reported
                    // before that is dropped.
                    PluginTour?.UpdateSetupProgress(val.Value);
                }
            }
        }

        void UpdateWebTour()
        {
            // An empty WebTour shows the progress bar and disposes any current web view. A
            // non-empty one hides the bar and replaces the container's content with a newly
            // resolved web view.
            var isBusy = string.IsNullOrEmpty(ViewModel.WebTour);
            progressBar.Visibility = isBusy ? ViewStates.Visible : ViewStates.Invisible;
            if (string.IsNullOrEmpty(ViewModel.WebTour)) {
                WebView?.Dispose();
                return;
            }
            WebView = Mvx.IoCProvider.Resolve<ICoreWebView>();
            WebView.SetBackgroundColor("#FFFFFF");
            // Plugins are registered against the new WebView before it is attached and loaded,
            // because RegisterServices receives that instance.
            RegisterPlugins();
            var wvAndroid = WebView.NativeView<ViewGroup>();
            var matchParent = ViewGroup.LayoutParams.MatchParent;
            wvAndroid.LayoutParameters = new LinearLayout.LayoutParams(matchParent, matchParent);
            linearContainer.RemoveAllViews();
            linearContainer.AddView(wvAndroid);
            WebView.LoadUrl(ViewModel.WebTour);
        }

        void RegisterPlugins()
        {
            PluginTour = Mvx.IoCProvider.Resolve<IApplicationTourPlugin>();
            PluginTour.SetupAuthorized += (obj) => ViewModel?.TourAuthorizedDownload?.SetResult(obj);
            PluginTour.Completed += OnTourCompleted;
            var plugins = new System.Collections.Generic.Dictionary<string, Components.ServicesBridge.Plugins.ICDVPlugin>()
            {
                { "ShelfPlugin", Mvx.IoCProvider.Resolve<IShelfPlugin>() },
                { "TourPlugin", PluginTour }
            };
            Mvx.IoCProvider.Resolve<Manager.WebviewPluginService.IWebviewPluginService>().RegisterServices(WebView, plugins, true);
        }

        protected async override void OnResume()
        {
            base.OnResume();
            ViewModel.StartTracking();
            ViewModel.StartModel();
            if (ViewModel.modelLoaded) {
                await ViewModel.LoadCorrectView();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.FinishTracking();
        }

        void OnTourCompleted()
        {
            ViewModel?.TourCompleded?.SetResult(true);
        }
    }

}
