using Android.App;
using Android.Content;
using Org.Apache.Cordova;
using Android.Views;
using Android.OS;
using Org.Apache.Cordova.Splashscreen;
using Android.Util;
using Android.Webkit;
using CordovaView = Org.Apache.Cordova.CordovaWebView;
using MvvmCross.Platforms.Android;
using Android.Runtime;
using Android.OS.Health;
using Android.Graphics;
using MvvmCross.ViewModels;
using MvvmCross;

namespace CyriLia.Framework.Views
{
    /// <summary>
    /// Base for activities that host Cordova content. It adds ICordovaInterface to IxvelioActivity and
    /// declares no members of its own.
    /// </summary>
    public abstract class IxvelioWithCordovaActivity<TViewModel> : IxvelioActivity<TViewModel>, ICordovaInterface
        where TViewModel : class, IMvxViewModel
    {
    }
}
