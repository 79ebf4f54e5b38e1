/*
 * Hosts the reader full screen. OnCreate builds two ICoreView containers, with mainContainer
 * wrapping container, and gives both to the view model. It then passes mainContainer to an
 * optional IReaderContainer from IoC, or sets it as the content view directly. After that it waits
 * for the inner container and starts the reader. The edition id and download-on-demand flag go
 * into a bundle on save and on orientation reload, and LoadContent restores them into the view
 * model. Back and menu presses go first to the custom container's drawer, then to the fragment
 * back stack, then to the default handling.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using CyriLia.Framework.Config;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Views;
using System.Threading.Tasks;
using Java.Interop;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using Android.Support.V4.View;

namespace CyriLia.Framework.Views
{
    [Activity(
    NoHistory = false,
    ScreenOrientation = ScreenOrientation.Behind,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
    HardwareAccelerated = true,
        Theme = "@style/Theme.AppCompat.NoActionBar" )]
    [IntentFilter(new[] { "android.intent.action.GET_CONTENT" }, DataMimeType = "*/*",
Categories = new[] {
                "android.intent.category.SAMPLE_CODE",
                "android.intent.category.DEFAULT",
        "android.intent.category.OPENABLE"
    })]
    [MvxActivityPresentation]
    [MetaData("android.app.searchable",
        Resource = "@xml/searchable")]
    public class ReaderView : IxvelioActivity<ReaderViewModel>
    {
        private ICoreView container;
        private ICoreView mainContainer;
        // This is null when no IReaderContainer is registered, so every use goes through the
        // null-conditional operator.
        private IReaderContainer<AppCompatActivity> customContainer;

        // These keys are shared by OnSaveInstanceState, ReloadOrientation and LoadContent, and the
        // three must agree.
        private const string EditionStateKey = "editionIdState";
        private const string EditionDownloadOnDemandStateKey = "downloadOnDemandState";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This runs before CreateContainer sets the content view. Android rejects window
            // feature requests made after content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            this.CreateContainer(bundle);
        }

        private async void CreateContainer(Bundle bundle)
        {
            // A new activity instance has a null container, so both views are created here. The
            // guard keeps existing views if this is called again.
            if (this.container == null)
            {
                this.container = Mvx.IoCProvider.Resolve<ICoreView>();
                this.container.Name = "MasterReaderView";
                this.container.SetBackgroundColor("#000000");

                this.mainContainer = Mvx.IoCProvider.Resolve<ICoreView>();
                this.mainContainer.Name = "MasterReaderView";
                this.mainContainer.SetBackgroundColor("#000000");
                this.mainContainer.AddSubView(this.container);
            }

            // The view model must hold both containers before LoadContent starts the reader.
            ViewModel.View = this.container;
            ViewModel.MainContainer = this.mainContainer;

            // When an IReaderContainer is registered, it roots mainContainer in its own layout,
            // which may hold a drawer, instead of the activity using mainContainer as its content
            // view.
            if (Mvx.IoCProvider.CanResolve<IReaderContainer<AppCompatActivity>>())
            {
                this.customContainer = Mvx.IoCProvider.Resolve<IReaderContainer<AppCompatActivity>>();
                this.customContainer.Initialize(this);
                this.customContainer.RootContent(mainContainer);
            }
            else
            {
                var view = mainContainer .NativeView<View>();
                view.LayoutParameters = new ViewGroup.MarginLayoutParams
                (ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent);

                SetContentView(view);
            }

            await LoadContent(bundle);
        }

        private async Task LoadContent(Bundle bundle)
        {
            if (bundle != null)
            {
                // A missing edition key yields 0. Any restored bundle sets SkipDownloadEdition, so
                // the reader starts from the stored id and flag.
                var editionId = bundle.GetInt(EditionStateKey, 0);
                var downloadOnDemand = bundle.GetBoolean(EditionDownloadOnDemandStateKey);
                this.ViewModel.SkipDownloadEdition = true;
                this.ViewModel.EditionId = editionId;
                this.ViewModel.DownloadOnDemand = downloadOnDemand;
            }
            // StartReader is called only after the inner container reports that it is prepared.
            await container.PrepareView;
            await ViewModel.StartReader();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The drawer toggle gets the first chance at the item. With no custom container or no
            // toggle, the expression becomes false and the back stack is checked next.
            if (customContainer?.NativeElement<ActionBarDrawerToggle>()?.OnOptionsItemSelected(item) ?? false)
            {
                return true;
            }
            else if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                this.SupportFragmentManager.PopBackStack();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Without a custom container this is null, so back only pops fragments or falls
            // through to the default handling.
            DrawerLayout mDrawerLayout = customContainer?.NativeElement<DrawerLayout>();
            if (mDrawerLayout != null && mDrawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                mDrawerLayout.CloseDrawer(GravityCompat.Start);
            }
            else if (this.SupportFragmentManager.BackStackEntryCount > 0)
            {
                this.SupportFragmentManager.PopBackStack();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The reader is rebuilt only when HasDecorView is false.
            if (this.HasDecorView)
            {
                return;
            }
            this.ReloadOrientation();
        }

        public virtual void ReloadOrientation()
        {
            this.ViewModel.UnloadReader();
            var bundle = new Bundle();

            // These use the same keys as OnSaveInstanceState, so LoadContent takes its restore
            // branch, including SkipDownloadEdition.
            if (this.ViewModel != null && this.ViewModel.Edition != null)
            {
                bundle.PutInt(EditionStateKey, this.ViewModel.Edition.Id);
            }
            bundle.PutBoolean(EditionDownloadOnDemandStateKey, this.ViewModel.DownloadOnDemand);
            // This is not awaited, so ReloadOrientation returns before the reader has restarted.
            LoadContent(bundle);

        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (this.ViewModel != null && this.ViewModel.Edition != null)
            {
                outState.PutInt(EditionStateKey, this.ViewModel.Edition.Id);
            }
            outState.PutBoolean(EditionDownloadOnDemandStateKey, this.ViewModel.DownloadOnDemand);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (customContainer?.ProcessNativeElement(menu) ?? false)
            {
                return true;
            }
            return base.OnCreateOptionsMenu(menu);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The container is null only after OnDestroy. Tracking starts on each resume and stops
            // in OnPause.
            if (this.container == null)
            {
                return;
            }
            this.ViewModel.StartTracking();
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.ViewModel.FinishTracking();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Gives the custom container the saved state after creation. It does nothing without a
            // custom container.
            customContainer?.ProcessNativeElement(savedInstanceState);
        }

        public override void NewConfig(Android.Content.Res.Configuration config)
        {
            base.NewConfig(config);
            customContainer?.ProcessNativeElement(config);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
        }
        
        protected override void OnDestroy()
        {
            // The reader is unloaded while its containers still exist. Each container is then
            // disposed and its field nulled, and the view model is disposed before base.OnDestroy.
            this.ViewModel.UnloadReader();
            this.customContainer?.Dispose();
            this.customContainer = null;
            this.container?.Dispose();
            this.container = null;
            this.mainContainer?.Dispose();
            this.mainContainer = null;
            this.ViewModel?.Dispose();


            base.OnDestroy();
        }

        // Export makes this method callable from Java by name. It forwards the item to
        // OnMenuContextSelected and does nothing when there are no subscribers.
        [Export]
        public void OnContextualMenuItemClicked(IMenuItem menu)
        {
            this.OnMenuContextSelected?.Invoke(menu);

        }

    }
}
