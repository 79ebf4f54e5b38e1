using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using CyriLia.Framework;
using Org.Apache.Cordova;

namespace Android.Activity
{
    /// <summary>
    /// The app's base screen as components and modules see it: Cordova's host, the context menu
    /// hooks, the laser pointer and activity results.
    /// </summary>
    public interface IIxvelioActivity : ICordovaInterface
    {
        Action<IMenu, MenuInflater> OnMenuContext { get; set; }

        Action<IMenuItem> OnMenuContextSelected { get; set; }

        ILaserPointerView Laser { get; }

        bool HasDecorView { get; }

        Context Context { get; }

        void CheckLaser();

        Task<Intent> ActivityForResult(Intent intent, int requestCode);
    }
}
