// Stand-in for the Android host's Android.Media and Android.Speech.Tts: a media player that keeps its play state (nothing plays),
// ringtone URIs, and a speech engine that speaks nothing.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public static class RingtoneManager
    {
        /// <summary>
        /// Ignores the context and type and always gives the same notification-sound URI, unlike
        /// Android, which looks up the default for the type asked.
        /// </summary>
        public static Android.Net.Uri GetActualDefaultRingtoneUri(Context context, RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public abstract class MediaDataSource : Java.Lang.Object
    {
        public abstract long Size { get; }
        public abstract int ReadAt(long position, byte[] buffer, int offset, int size);
        public abstract void Close();
    }

    public enum VideoScalingMode { ScaleToFit = 1, ScaleToFitWithCropping = 2 }

    /// <summary>Keeps its source and play state (nothing plays: a prepared source has no size and no duration). PrepareAsync reports
    /// Prepared on the main looper.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public MediaPlayer() { }

        public bool IsPlaying { get; private set; }
        public bool Looping { get; set; }
        public int CurrentPosition { get; private set; }
        public int Duration => 0;
        public int VideoWidth => 0;
        public int VideoHeight => 0;
        public int AudioSessionId { get; } = 1;

        public event EventHandler Prepared;
        public event EventHandler<VideoSizeChangedEventArgs> VideoSizeChanged;

        public void SetDataSource(Context context, Android.Net.Uri uri) { }
        public void SetDataSource(MediaDataSource dataSource) { }
        public void SetAudioStreamType([GeneratedEnum] Stream streamtype) { }
        public void SetSurface(Android.Views.Surface surface) { }
        public void SetVideoScalingMode(VideoScalingMode mode) { }

        public void PrepareAsync() => Android.OS.Looper.MainLooper.Post(() =>
        {
            Prepared?.Invoke(this, EventArgs.Empty);
            VideoSizeChanged?.Invoke(this, new VideoSizeChangedEventArgs(this, VideoWidth, VideoHeight));
        });
        public void Start() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void SeekTo(int msec) => CurrentPosition = msec;
        /// <summary>
        /// Only clears the play state and the player stays usable, unlike Android, where a released
        /// player can no longer be used.
        /// </summary>
        public void Release() { IsPlaying = false; CurrentPosition = 0; }
        public void Reset() { IsPlaying = false; CurrentPosition = 0; Looping = false; }

        public class VideoSizeChangedEventArgs : EventArgs
        {
            public VideoSizeChangedEventArgs(MediaPlayer mp, int width, int height) { Mp = mp; Width = width; Height = height; }
            public MediaPlayer Mp { get; }
            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }

    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>A speech engine that initialises at once (on the main looper) and speaks nothing.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Android.OS.Looper.MainLooper.Post(() => listener?.OnInit(OperationResult.Success));
        }

        public OperationResult Speak(string text, QueueMode queueMode, System.Collections.Generic.IDictionary<string, string> @params) => OperationResult.Success;

        public interface IOnInitListener : IJavaObject
        {
            void OnInit([GeneratedEnum] OperationResult status);
        }
    }
}
