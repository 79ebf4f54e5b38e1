/*
 * Implements ICoreVideo on Android and is registered for it through InstanceIoC. InitView stacks a
 * CustomVideo and a VideoControls overlay inside a CustomViewGroup, which becomes the native view.
 * Playback calls go to the CustomVideo, and Play and Stop raise PlayListen and StopListen after
 * acting. When the container reports a size change, the controls are resized and scaled to match
 * the converted rect. HideControllers dereferences the child views, so it needs InitView to have
 * run first.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components;
using CyriLia.Framework.Components.Primitive;
using Android.Net;
using Android.Runtime;
using System.Threading.Tasks;
using CyriLia.Framework.Views.Custom;

namespace CyriLia.Framework.Components.Video
{
  [InstanceIoC(SpecificType = typeof(ICoreVideo))]
  public class IxvelioAndroidVideo : IxvelioAndroidView, ICoreVideo
  {
    bool hideControllers;

    CustomViewGroup Container { get; set; }
    public CustomVideo VideoComponent { get; set; }
    public VideoControls Controls { get; set; }

    public event VideoHandler PlayListen;
    public event VideoHandler StopListen;

    public bool HideControllers
    {
      get { return hideControllers; }
      set
      {
        hideControllers = value;
        // Hiding makes the overlay invisible, the video background transparent and the container
        // clickable; showing reverses all three.
        Controls.Visibility = value ? ViewStates.Invisible : ViewStates.Visible;
        VideoComponent.SetBackgroundColor(value ? Color.Transparent : Color.Black);
        Container.Clickable = value;
      }
    }

    public bool Repeat
    {
      // Reads false whenever there is no video or media player yet, and the setter below then does
      // nothing.
      get { return VideoComponent?.mediaPlayer?.Looping == true; }
      set
      {
        if (VideoComponent?.mediaPlayer != null)
          VideoComponent.mediaPlayer.Looping = value;
      }
    }

    protected override void InitView()
    {
      base.InitView();

      Container = new CustomViewGroup(Application.Context.ApplicationContext);
      Container.DimensionUpdated += Container_DimensionUpdated;

      VideoComponent = new CustomVideo(Application.Context.ApplicationContext);
      VideoComponent.SetBackgroundColor(Color.Black);

      // VideoControls reads VideoComponent.Context in its constructor, so the video must be
      // created before it.
      Controls = new VideoControls(this);

      // Both children fill the container (MatchParent), and the controls are added last so
      // they sit on top of the video.
      var param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      Container.AddView(VideoComponent, param);
      Container.AddView(Controls, param);
      NativeViewComponent = Container;
    }


    public override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      VideoComponent?.Dispose();
      // Nulling the children after disposal turns the null-conditional calls in Unload, Play and
      // Stop into no-ops.
      VideoComponent = null;
      Controls?.Dispose();
      Controls = null;
    }

    public override void SetupViews()
    {
      base.SetupViews();

      Name = nameof(IxvelioAndroidVideo);
    }

    public Task LoadUri(string uri)
    {
      var videoUri = Android.Net.Uri.Parse(uri);
      VideoComponent.VideoUri = videoUri;
      // The URI is only handed to the video view here, so the task returned is already complete.
      return Task.FromResult(0);
    }

    public void Unload()
    {
      // Unload only pauses playback; the URI stays set on the video view.
      VideoComponent?.Pause();
    }

    public void Pause()
    {
      // Pause is skipped when the player reports it cannot pause.
      if (VideoComponent?.CanPause() == true)
        VideoComponent?.Pause();
    }

    public void Play()
    {
      VideoComponent?.Start();
      PlayListen?.Invoke();
    }

    public void Stop()
    {
      VideoComponent?.Pause();
      StopListen?.Invoke();
    }

    public void Redraw()
    {
    }

    private void Container_DimensionUpdated(View obj)
    {
      var rect = Rect;

      var convertRect = ConvertRect(rect, null);

      // Ratio of on-screen width to converted width; for a rect 1080 wide that converts to 360,
      // the scale is 3.
      var scale = (float)rect.Width / (float)convertRect.Width;

      // The controls are laid out at the converted size, 360 wide in that example, and the scale
      // below stretches them back to 1080 on screen.
      var layoutParams = new ViewGroup.MarginLayoutParams((int)(rect.Width / scale), (int)(rect.Height / scale));

      layoutParams.LeftMargin = 0;
      layoutParams.TopMargin = 0;

      // The scale is reset to 1 before the new layout parameters are applied, and the new scale is
      // set only afterwards.
      Controls.ScaleX = 1;
      Controls.ScaleY = 1;
      Controls.LayoutParameters = layoutParams;
      // A pivot of zero anchors the scaling at the top-left corner, so the scaled controls stay
      // aligned with the container's origin.
      Controls.PivotY = 0f;
      Controls.PivotX = 0f;
      Controls.ScaleY = scale;
      Controls.ScaleX = scale;
    }

  }
}
