using System;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Views;

namespace CalnoTor
{
    /// <summary>
    /// The app's Application: the framework's, under the app's name.
    /// </summary>
    [Application(Label = "CalnoTor")]
    public class MainApplication : IxvelioApplication
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    /// <summary>
    /// The first screen: the splash, which runs the app's start.
    /// </summary>
    [Activity(Label = "CalnoTor", MainLauncher = true, NoHistory = true, Theme = "@style/Splash", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainLauncher : SplashView
    {
    }
}
