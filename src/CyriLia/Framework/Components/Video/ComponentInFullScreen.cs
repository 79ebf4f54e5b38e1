/*
 * Shows a single view full screen in its own no-history activity. OnCreate reads an integer code
 * from the launching intent, sets an empty FrameLayout as the content and asks IxvelioApplication
 * for the view registered under that code. Any exit, by Back or any other Finish call, hands the
 * same code to IxvelioApplication.RestoreComponent before the activity closes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;
using Java.Util;
using Fragment = Android.App.Fragment;
using Uri = Android.Net.Uri;
using Android.Support.V4.App;
using Android.Content.PM;

namespace CyriLia.Framework.Components.Video
{
  [Activity(ScreenOrientation = ScreenOrientation.Behind, Theme = "@android:style/Theme.NoTitleBar.Fullscreen", HardwareAccelerated = true,
    NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
  public class ComponentInFullScreen : FragmentActivity
  {
    public static readonly string ComponentId = "componentId";

    FrameLayout container;

    View component;

    int componentCode;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      // The launching intent must carry this integer under the ComponentId key; it is the only
      // link back to the view being shown.
      componentCode = Intent.Extras.GetInt(ComponentId);

      container = new FrameLayout(this);

      SetContentView(container);

      LoadComponent();
    }

    void LoadComponent()
    {
      component = IxvelioApplication.GetFullScreenComponent(componentCode, this);
      // With no view for the code the screen stays an empty container, but Finish still passes the
      // code to RestoreComponent.
      if (component == null)
        return;

      // MatchParent on both axes makes the borrowed view fill the whole full-screen container.
      container.AddView(component, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
        ViewGroup.LayoutParams.MatchParent));
    }

    public override void Finish()
    {
      // RestoreComponent runs before base.Finish, so the view is returned on every way out,
      // including OnBackPressed below.
      IxvelioApplication.RestoreComponent(componentCode);
      base.Finish();
    }

    public override void OnBackPressed()
    {
      Finish();
    }
  }
}
