using System;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Views;

namespace CalnoTor
{
    /// <summary>
    /// The app's Application: the framework's, under the app's name. Its server's address is the
    /// IXVELIOLibraryDomain setting, which the manual command of the preferences can change.
    /// </summary>
    [Application(Label = "CalnoTor")]
    public class MainApplication : IxvelioApplication
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            AppSettings.Set(ConfigType.IXVELIOLibraryDomain, "http://127.0.0.1:5080");
            // Downloaded PDFs are stamped with their reader (the SocialMarks stamping; nothing else turns it on).
            CyriLia.Framework.Security.SocialMarks.PdfSocialMark.Enabled = true;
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
