/*
 * Android activity that hosts the learning player full screen inside a black container resolved
 * from the IoC provider. OnCreate builds that container and makes it the content view. Only the
 * first OnResume hands the container to ViewModel.Setup, while every resume and pause starts and
 * finishes tracking, so tracking runs only while the screen is in front. Orientation and
 * screen-size changes are declared as handled, so Android does not recreate the activity;
 * OnConfigurationChanged forwards the rotation to the view model instead. OnDestroy unloads the
 * view model and disposes the container.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Views
{
    /// <summary>
    /// The screen of the learning player, as WebPlayerView is the web player's: a full-screen
    /// container the view model fills with its player. Rotation is handed to the player instead of
    /// recreating the screen.
    /// </summary>
    [Activity(Label = "LearningPlayerView",
       Theme = "@style/Theme.AppCompat.NoActionBar",
       NoHistory = false,
       ScreenOrientation = ScreenOrientation.Behind,
       ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
       HardwareAccelerated = true)]
    [MvxActivityPresentation]
    public class LearningPlayerView : IxvelioActivity<LearningPlayerViewModel>
    {
        private ICoreView Container { get; set; }
        /// <summary>
        /// Set once per activity instance, because OnResume runs again every time the screen
        /// returns.
        /// </summary>
        private bool playerAdded;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features have to be requested before SetContentView adds content, which is
            // why this comes before the container is built.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            Container = Mvx.IoCProvider.Resolve<ICoreView>();
            Container.Name = "MasterLearningPlayerView";
            Container.SetBackgroundColor("#000000");

            var view = Container.NativeView<View>();
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            view.SetBackgroundColor(Color.Black);
            SetContentView(view);
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // While HasDecorView is true, the view model receives no rotation calls at all.
            if (this.HasDecorView)
            {
                return;
            }
            var newOrientation = newConfig.Orientation == Orientation.Landscape ? InterfaceOrientation.Landscape : InterfaceOrientation.Portrait;
            // The old orientation is inferred as the opposite of the new one rather than
            // remembered. A change to Landscape reports Portrait to Landscape, and any
            // non-landscape value counts as Portrait.
            var oldOrientation = newOrientation == InterfaceOrientation.Landscape ? InterfaceOrientation.Portrait : InterfaceOrientation.Landscape;
            ViewModel.WillRotation(oldOrientation, newOrientation);
            ViewModel.DidRotation();
        }

        /// <summary>
        /// The player is put in the container and set up on the first resume only.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            ViewModel.StartTracking();
            // Tracking starts before this check, so it restarts on every resume even when Setup is
            // skipped.
            if (Container == null || playerAdded)
            {
                return;
            }
            // The flag is set before the await, so a resume that arrives while Setup is still
            // running does not start a second Setup.
            playerAdded = true;
            await ViewModel.Setup(Container);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.FinishTracking();
        }

        protected override void OnDestroy()
        {
            // The view model unloads before the container it was given is disposed. Clearing the
            // field then makes a later OnResume skip Setup.
            ViewModel?.Unload();
            Container?.Dispose();
            Container = null;
            base.OnDestroy();
        }
    }
}
