/*
 * Full-screen activity that hosts the web player view model's main view inside a black container.
 * OnCreate prepares the view model, wraps its MainView in the container and sets that as the
 * content view. When the activity is recreated from saved state that has no content URL, it
 * closes. Each resume starts tracking and passes the container to Setup, and each pause ends
 * tracking. Orientation changes keep the activity alive and are sent to the view model as
 * will-rotate and did-rotate calls.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;

using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Android.Content.Res;
using Android.Graphics;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using Android.Views;

namespace CyriLia.Framework.Views
{
    [Activity(Label = "WebPlayerView",
       Theme = "@style/Theme.AppCompat.NoActionBar",
       NoHistory = false,
       ScreenOrientation = ScreenOrientation.Behind,
       ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        HardwareAccelerated = true)]
    [MvxActivityPresentation]
    public class WebPlayerView : IxvelioActivity<WebPlayerViewModel>
    {
        /// <summary>
        /// This key is written in OnSaveInstanceState and read back in OnCreate.
        /// </summary>
        const string ContentUrlKey = "contentUrl";
        private ICoreView Container { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            // Prepare runs before MainView is read below, when the container is built.
            this.ViewModel.Prepare();
            if (this.Container == null)
            {
                this.Container = Mvx.IoCProvider.Resolve<ICoreView>();
                this.Container.Name = "MasterReaderView";
                this.Container.SetBackgroundColor("#000000");

                this.Container.AddSubView(this.ViewModel.MainView.View);
            }


            var view = Container.NativeView<View>();
            view.LayoutParameters = new ViewGroup.MarginLayoutParams
           (ViewGroup.LayoutParams.MatchParent,
           ViewGroup.LayoutParams.MatchParent);
            view.SetBackgroundColor(Color.Black);
            SetContentView(view);

            // Only a recreated activity gets a bundle. OnSaveInstanceState skips an empty URL, so
            // a missing key reads as "" and the view model is closed.
            if (bundle != null)
            {
                var mainPage = bundle.GetString(ContentUrlKey, "");
                if (string.IsNullOrEmpty(mainPage))
                {
                    this.ViewModel.Close();
                    return;
                }
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (this.HasDecorView)
            {
                return;
            }
            // The old orientation is taken as the opposite of the new one. A new Landscape gives
            // Portrait to Landscape. Any other value, including undefined, counts as Portrait,
            // with Landscape as the old one.
            var newOrientation = newConfig.Orientation == Orientation.Landscape ? InterfaceOrientation.Landscape : InterfaceOrientation.Portrait;
            var oldOrientation = newOrientation == InterfaceOrientation.Landscape ? InterfaceOrientation.Portrait : InterfaceOrientation.Landscape;
            
            this.ViewModel.WillRotation(oldOrientation, newOrientation);
            this.ViewModel.DidRotation();
        }

        private void UpdateSupport(InterfaceOrientation obj)
        {
            Mvx.IoCProvider.Resolve<IDeviceInfo>().OrientationSupported = obj;
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (ViewModel != null && !string.IsNullOrEmpty(ViewModel.ContentManagerUrl))
            {
                outState.PutString(ContentUrlKey, this.ViewModel.ContentManagerUrl);
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();
            // The container is null only after OnDestroy.
            if(this.Container == null)
            {
                return;
            }
            ViewModel.StartTracking();
            // Setup runs on every resume, not only the first, and gets the same container each
            // time.
            await this.ViewModel.Setup(Container);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.FinishTracking();
        }


        protected override void OnDestroy()
        {
            // The view model is unloaded before the container holding its view is disposed.
            this.ViewModel?.Unload();
            this.Container?.Dispose();
            this.Container = null;
            base.OnDestroy();
        }


    }
}
