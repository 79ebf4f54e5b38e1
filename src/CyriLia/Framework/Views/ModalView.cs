/*
 * Android activity that shows a core view container from the IoC provider below a bar holding one
 * close button. OnCreate resolves and names the container, passes it to the view model's Setup,
 * and builds the layout around its native view. The close button calls CloseModel. OnResume calls
 * WillAppear, and OnDestroy calls WillDisappear and Unload before disposing the container.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using CyriLia.Framework.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Webkit;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Views
{
    [Activity (Label = "ModalView", NoHistory = false, ScreenOrientation = ScreenOrientation.Behind, Theme = "@style/Theme.AppCompat.NoActionBar", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Keyboard | global::Android.Content.PM.ConfigChanges.KeyboardHidden, HardwareAccelerated = true, WindowSoftInputMode=SoftInput.AdjustResize)]
    public class ModalView : IxvelioWithCordovaActivity<ModalViewModel>
    {
        ICoreView container;
        public LinearLayout linear;
        public LinearLayout buttonContainer;
        public RelativeLayout relative;
        public Button button;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            RequestWindowFeature(WindowFeatures.NoTitle);

            // The container must exist before Create runs, because Create places its native view
            // under the button bar.
            container = Mvx.IoCProvider.Resolve<ICoreView>();
            container.Name = "ModalViewContainer";
            ViewModel?.Setup(container);
            var androidView = Create();
            SetContentView(androidView);
        }

        public View Create()
        {
            linear = new LinearLayout(this);
            linear.SetBackgroundColor(Color.LightGray);
            linear.Orientation = Orientation.Vertical;

            var scale = Resources.DisplayMetrics.Density;
            // Converts 44 dp to pixels, rounded to the nearest whole pixel. At density 2.625, 44 ×
            // 2.625 = 115.5, and adding 0.5 gives 116. The result sets both the bar height and the
            // square button size.
            var dpAsPixels = (int)(44 * scale + 0.5f);

            buttonContainer = new LinearLayout(this);
            buttonContainer.Orientation = Orientation.Vertical;

            buttonContainer.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, dpAsPixels);
            linear.AddView(buttonContainer);

            button = new Button(this);
            button.Background = null;
            button.Click += (sender, e) =>
            {
                ViewModel?.CloseModel();
            };
            // The built-in cancel icon is drawn at the button's left edge, while the layout
            // gravity puts the button at the right of the bar.
            button.SetCompoundDrawablesWithIntrinsicBounds(global::Android.Resource.Drawable.IcMenuCloseClearCancel, 0, 0, 0);
            button.LayoutParameters = new LinearLayout.LayoutParams(dpAsPixels, dpAsPixels) { Gravity = GravityFlags.Right };
            buttonContainer.AddView(button);

            var view = container.NativeView<View>();
            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            linear.AddView(view);
            return linear;
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.WillAppear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is read once so both calls act on the same instance, and the
            // container is disposed after them.
            var viewModel = ViewModel;
            viewModel?.WillDisappear();
            viewModel?.Unload();
            container?.Dispose();
            container = null;
        }
    }

}
