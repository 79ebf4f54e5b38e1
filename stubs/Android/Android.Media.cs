// Stand-in for the Android host's Android.Media and Android.Speech.Tts: a media player that keeps its source and state (nothing
// plays; a prepared source reports no size and a zero duration), ringtone URIs, and a speech engine that speaks nothing.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetActualDefaultRingtoneUri(Context context, RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public abstract class MediaDataSource : Java.Lang.Object
    {
        public abstract long Size { get; }
        public abstract int ReadAt(long position, byte[] buffer, int offset, int size);
        public abstract void Close();
    }

    /// <summary>Keeps its data source and play state; Prepare/PrepareAsync report Prepared at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public MediaPlayer() { }

        public string DataSource { get; private set; }
        public MediaDataSource MediaDataSource { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool Looping { get; set; }
        public int CurrentPosition { get; private set; }
        public int Duration => 0;
        public int VideoWidth => 0;
        public int VideoHeight => 0;
        public Stream AudioStreamType { get; private set; } = Stream.Music;
        public Android.Views.Surface Surface { get; private set; }

        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<VideoSizeChangedEventArgs> VideoSizeChanged;
        public event EventHandler<BufferingUpdateEventArgs> BufferingUpdate;
        public event EventHandler<InfoEventArgs> Info;
        public event EventHandler SeekComplete;

        public void SetDataSource(string path) => DataSource = path;
        public void SetDataSource(Context context, Android.Net.Uri uri) => DataSource = uri?.ToString();
        public void SetDataSource(MediaDataSource dataSource) => MediaDataSource = dataSource;
        public void SetAudioStreamType([GeneratedEnum] Stream streamtype) => AudioStreamType = streamtype;
        public void SetSurface(Android.Views.Surface surface) => Surface = surface;
        public void SetVolume(float leftVolume, float rightVolume) { }
        public int AudioSessionId { get; } = 1;
        public VideoScalingMode VideoScalingMode { get; private set; } = VideoScalingMode.ScaleToFit;
        public void SetVideoScalingMode(VideoScalingMode mode) => VideoScalingMode = mode;

        public void Prepare() => Prepared?.Invoke(this, EventArgs.Empty);
        public void PrepareAsync() => Android.OS.Looper.MainLooper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        public void Start() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void Stop() => IsPlaying = false;
        public void SeekTo(int msec) { CurrentPosition = msec; SeekComplete?.Invoke(this, EventArgs.Empty); }
        public void Reset() { IsPlaying = false; DataSource = null; MediaDataSource = null; CurrentPosition = 0; }
        public void Release() => Reset();

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(bool handled, MediaError what, int extra) { Handled = handled; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaError What { get; }
            public int Extra { get; }
        }

        public class VideoSizeChangedEventArgs : EventArgs
        {
            public VideoSizeChangedEventArgs(MediaPlayer mp, int width, int height) { Mp = mp; Width = width; Height = height; }
            public MediaPlayer Mp { get; }
            public int Width { get; }
            public int Height { get; }
        }

        public class BufferingUpdateEventArgs : EventArgs
        {
            public BufferingUpdateEventArgs(MediaPlayer mp, int percent) { Mp = mp; Percent = percent; }
            public MediaPlayer Mp { get; }
            public int Percent { get; }
        }

        public class InfoEventArgs : EventArgs
        {
            public InfoEventArgs(bool handled, MediaPlayer mp, MediaInfo what, int extra) { Handled = handled; Mp = mp; What = what; Extra = extra; }
            public bool Handled { get; set; }
            public MediaPlayer Mp { get; }
            public MediaInfo What { get; }
            public int Extra { get; }
        }
    }

    public enum VideoScalingMode { ScaleToFit = 1, ScaleToFitWithCropping = 2 }

    public enum MediaError { Unknown = 1, ServerDied = 100 }

    public enum MediaInfo { Unknown = 1, VideoRenderingStart = 3, BufferingStart = 701, BufferingEnd = 702 }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }

    /// <summary>A speech engine that initialises at once and keeps what it was asked to say.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Android.OS.Looper.MainLooper.Post(() => listener?.OnInit(OperationResult.Success));
        }

        public string LastSpoken { get; private set; }
        public bool IsSpeaking => false;

        public OperationResult Speak(string text, QueueMode queueMode, Android.OS.Bundle @params, string utteranceId) { LastSpoken = text; return OperationResult.Success; }
        public OperationResult Speak(string text, QueueMode queueMode, System.Collections.Generic.IDictionary<string, string> @params) { LastSpoken = text; return OperationResult.Success; }
        public OperationResult Stop() => OperationResult.Success;
        public void Shutdown() { }

        public interface IOnInitListener : IJavaObject
        {
            void OnInit([GeneratedEnum] OperationResult status);
        }
    }

    public enum QueueMode { Flush = 0, Add = 1 }
}
