using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Plugin.InAppBilling;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace CyriLia.Framework.Views
{
    /// <summary>
    /// Passing 0 selects the default splash layout View_Splash.
    /// </summary>
    public abstract class SplashView : MvxSplashScreenAppCompatActivity
    {
        public SplashView() : base(0)
        {
        }

        public SplashView(int layout) : base(layout == 0 ? Resource.Layout.View_Splash : layout)
        {
        }


        /// <summary>
        /// The passed-in intent replaces this.Intent, and its extras are stored.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            this.Intent = intent;
            if(this.Intent.Extras != null)
            {
                IxvelioApplication.ApplicationIntent = this.Intent.Extras;
            }
        }

        /// <summary>
        /// Stores the launch extras on each resume so they can be read from
        /// IxvelioApplication.ApplicationIntent.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();  
            if(this.Intent.Extras != null)
            {
                IxvelioApplication.ApplicationIntent = this.Intent.Extras;
            }
        }
    }
}
