/*
 * Overlay of playback controls for IxvelioAndroidVideo, inflated from video_controls, with a bar
 * holding play/pause, elapsed and total time, a seek bar and a full-screen toggle. The constructor
 * that takes the video wires every handler and starts a loop that refreshes times, seek progress
 * and the play icon once a second until Dispose sets the disposed flag. Tapping the overlay slides
 * the bar in or out, and dragging the seek bar pauses playback and resumes it only if it was
 * playing. The full-screen toggle calls CustomChangePresentationMode when set, otherwise it moves
 * the native view through IxvelioApplication and flips VideoMode.
 */
using System;
using System.Timers;
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Video
{
  public class VideoControls : RelativeLayout
  {
    /// <summary>
    /// Resolved from MvvmCross; each tap handler clears its discrete gestures before acting.
    /// </summary>
    IAndroidGestureManager gestureManager;

    readonly LinearLayout videoBar;
    readonly IxvelioAndroidVideo componentVideo;
    readonly ImageButton play;
    readonly ImageButton fullscreen;
    readonly TextView elapsed;
    readonly TextView duration;
    readonly SeekBar seek;

    /// <summary>
    /// Records whether the video was playing when a seek drag began, so the drag end knows whether
    /// to restart it.
    /// </summary>
    bool playingOnSeek;

    /// <summary>
    /// Set by Dispose and checked by the progress loop before it schedules its next pass.
    /// </summary>
    bool disposed;

    public Action CustomChangePresentationMode { get; set; }

    /// <summary>
    /// Write-only from outside; every assignment also refreshes the full-screen icon.
    /// </summary>
    VideoMode videoMode;

    public VideoMode VideoMode
    {
      set
      {
        videoMode = value;
        UpdatePresentationModeIcon();
      }
    }

    protected VideoControls(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <summary>
    /// These constructors leave componentVideo and all child views null, and ShowOrHiddenControl
    /// returns early when videoBar is null.
    /// </summary>
    public VideoControls(Context context) : base(context)
    {
    }

    public VideoControls(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public VideoControls(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
    }

    public VideoControls(IxvelioAndroidVideo component) : base(component.VideoComponent.Context)
    {
      componentVideo = component;
      gestureManager = Mvx.IoCProvider.Resolve<IAndroidGestureManager>();

      LayoutInflater.From(component.VideoComponent.Context).Inflate(Resource.Layout.video_controls, this, true);

      videoBar = FindViewById<LinearLayout>(Resource.Id.VideoControlsBar);
      play = FindViewById<ImageButton>(Resource.Id.VideoPlay);
      elapsed = FindViewById<TextView>(Resource.Id.VideoControlsElapsed);
      duration = FindViewById<TextView>(Resource.Id.VideoControlsDurantion);
      seek = FindViewById<SeekBar>(Resource.Id.VideoControlsSeekBar);
      fullscreen = FindViewById<ImageButton>(Resource.Id.VideoControlsFullscreen);

      // Assigned after the fullscreen button is found, because the setter sets that button's icon.
      VideoMode = VideoMode.Small;
      Click += ShowOrHiddenControl;

      seek.StartTrackingTouch += SeekOnStartTrackingTouch;
      seek.StopTrackingTouch += SeekOnStopTrackingTouch;
      fullscreen.Click += FullscreenOnClick;
      play.Click += PlayOnClick;

#pragma warning disable CS4014 
      // Deliberately not awaited: the first pass runs right away and later passes continue after
      // each one-second delay.
      ListenVideoProgress();
#pragma warning restore CS4014 
    }

    /// <summary>
    /// Keeps an existing IXVELIO layout, wraps any other layout, and falls back to match-parent when
    /// given null.
    /// </summary>
    public CyriLia.Framework.Views.Custom.LayoutParams ToIxvelioLayout(ViewGroup.LayoutParams layoutParams)
    {
      return (layoutParams as CyriLia.Framework.Views.Custom.LayoutParams)
          ?? (layoutParams != null ? new CyriLia.Framework.Views.Custom.LayoutParams(layoutParams) : null)
          ?? new CyriLia.Framework.Views.Custom.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
    }

    void ShowOrHiddenControl(object sender, EventArgs eventArgs)
    {
      if (videoBar == null)
        return;

      gestureManager.RemoveDiscreteGestures();

      var animatorSet = new AnimatorSet();
      var list = new List<Animator>();
      int startValue = 0;
      // A bar at or above its rest position slides down by its own height, otherwise it returns to
      // 0; with a height of 120, 0 animates to 120 and 120 animates back to 0.
      if (videoBar.TranslationY <= 0)
        startValue = videoBar.Height;
      list.Add(ObjectAnimator.OfFloat(videoBar, "TranslationY", startValue));
      animatorSet.PlayTogether(list);
      animatorSet.SetDuration(300);
      animatorSet.SetInterpolator(new AccelerateDecelerateInterpolator());
      animatorSet.Start();
    }

    async void ListenVideoProgress()
    {
      var currentPosition = componentVideo?.VideoComponent?.CurrentPosition;
      var duration = componentVideo?.VideoComponent?.Duration;

      int progress = 0;
      string strTimeActual = "0:00", strTotal = "0:00";
      // Both values must be positive; if either is null the comparison is false, so an unloaded
      // video shows 0:00 and zero progress.
      if (currentPosition > 0 && duration > 0)
      {
        var actualTime = TimeSpan.FromMilliseconds(currentPosition.Value);

        // Only the Minutes and Seconds parts are shown, each padded to two digits: 75,000 ms gives
        // 01:15 and 3,725,000 ms gives 02:05.
        string s = actualTime.Seconds < 10 ? "0" + actualTime.Seconds : actualTime.Seconds.ToString();
        string mi = actualTime.Minutes < 10 ? "0" + actualTime.Minutes : actualTime.Minutes.ToString();
        strTimeActual = $"{mi}:{s}";

        var totalTime = TimeSpan.FromMilliseconds(duration.Value);

        s = totalTime.Seconds < 10 ? "0" + totalTime.Seconds : totalTime.Seconds.ToString();
        mi = totalTime.Minutes < 10 ? "0" + totalTime.Minutes : totalTime.Minutes.ToString();
        strTotal = $"{mi}:{s}";
        // Progress is a percentage of the duration, so 30,000 ms of 120,000 ms gives 25.
        progress = Convert.ToInt32(Math.Abs(Convert.ToDouble(currentPosition) / Convert.ToDouble(duration) * 100d));
      }

      elapsed.Text = strTimeActual;
      this.duration.Text = strTotal;
      seek.Progress = progress;

      // The icon follows the player's real state on each pass, so changes made elsewhere show up
      // within a second.
      if (componentVideo?.VideoComponent?.IsPlaying == true)
        OnPlay();
      else
        OnPause();

      await Task.Delay(TimeSpan.FromSeconds(1));

      if (!disposed)
        ListenVideoProgress();
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      disposed = true;
    }

    void SeekOnStopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs args)
    {
      // The drop position is applied before playback resumes, so play restarts from the new point.
      MoveTo(args.SeekBar.Progress);

      if (playingOnSeek)
        componentVideo?.VideoComponent?.Start();
    }

    void SeekOnStartTrackingTouch(object sender, SeekBar.StartTrackingTouchEventArgs startTrackingTouchEventArgs)
    {
      // The state is captured before pausing, because pausing would make IsPlaying read false.
      playingOnSeek = componentVideo?.VideoComponent?.IsPlaying == true;
      componentVideo?.VideoComponent?.Pause();
    }

    void OnPause()
    {
      play.SetImageResource(Android.Resource.Drawable.IcMediaPlay);
    }

    void OnPlay()
    {
      play.SetImageResource(Android.Resource.Drawable.IcMediaPause);
    }

    void PlayOnClick(object sender, EventArgs eventArgs)
    {
      gestureManager.RemoveDiscreteGestures();

      // The button toggles on the player's current state rather than on the icon shown.
      if (componentVideo?.VideoComponent?.IsPlaying == true)
      {
        componentVideo?.VideoComponent?.Pause();
        OnPause();
      }
      else
      {
        componentVideo?.VideoComponent?.Start();
        OnPlay();
      }
    }

    void FullscreenOnClick(object sender, EventArgs eventArgs)
    {
      gestureManager.RemoveDiscreteGestures();

      if (CustomChangePresentationMode != null)
      {
        CustomChangePresentationMode();
      }
      else
      {
        // VideoMode changes only on this built-in path; a custom handler must set it itself.
        if (videoMode == VideoMode.Small)
        {
          IxvelioApplication.ShowInFullScreen(componentVideo.NativeView<View>());
          VideoMode = VideoMode.Full;
        }
        else
        {
          IxvelioApplication.RemoveFromFullScreen(componentVideo.NativeView<View>());
          VideoMode = VideoMode.Small;
        }
      }
    }

    void UpdatePresentationModeIcon()
    {
      if (videoMode == VideoMode.Small)
        fullscreen.SetImageResource(Android.Resource.Drawable.ButtonPlus);
      else
        fullscreen.SetImageResource(Android.Resource.Drawable.ButtonMinus);
    }

    void MoveTo(int progress)
    {
      // Maps the 0–100 seek progress to milliseconds: 25 on a 120,000 ms video seeks to 30,000.
      var targetPosition = componentVideo?.VideoComponent?.Duration * progress / 100;
      componentVideo?.VideoComponent?.SeekTo(targetPosition.Value);
    }
  }
}
