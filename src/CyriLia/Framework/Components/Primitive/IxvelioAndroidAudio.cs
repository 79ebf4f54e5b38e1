using System;
using Android.Media;
using CyriLia.Framework.Log;

namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// Audio player over an Android MediaPlayer. PlayListen is raised when playback starts and
    /// StopListen when it pauses or stops, so listeners can time what was heard. A Play asked for
    /// before the source is prepared starts once it is.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(ICoreAudio))]
    public class IxvelioAndroidAudio : IxvelioAndroidView, ICoreAudio
    {
        static readonly ILog log = LogManager.GetLogger(typeof(IxvelioAndroidAudio));

        private MediaPlayer player;
        private bool prepared;
        private bool playRequested;

        public event AudioHandler PlayListen;

        public event AudioHandler StopListen;

        public override void SetupViews()
        {
            base.SetupViews();
            Name = nameof(IxvelioAndroidAudio);
        }

        /// <summary>
        /// Replaces the current source; what was playing stops first.
        /// </summary>
        public void LoadUri(string uri)
        {
            Stop();
            ReleasePlayer();

            if (string.IsNullOrEmpty(uri))
                return;

            try
            {
                player = new MediaPlayer();
                player.Prepared += PlayerOnPrepared;
                player.SetDataSource(Android.App.Application.Context, Android.Net.Uri.Parse(uri));
                player.PrepareAsync();
            }
            catch (Exception e)
            {
                log.Error(e);
                ReleasePlayer();
            }
        }

        private void PlayerOnPrepared(object sender, EventArgs e)
        {
            prepared = true;
            if (playRequested)
                Play();
        }

        public void Play()
        {
            if (player == null)
                return;

            if (!prepared)
            {
                playRequested = true;
                return;
            }

            playRequested = false;
            if (player.IsPlaying)
                return;

            player.Start();
            PlayListen?.Invoke();
        }

        public void Pause()
        {
            playRequested = false;
            if (player == null || !prepared || !player.IsPlaying)
                return;

            player.Pause();
            StopListen?.Invoke();
        }

        /// <summary>
        /// Stops and goes back to the start, so a later Play starts over.
        /// </summary>
        public void Stop()
        {
            playRequested = false;
            if (player == null || !prepared)
                return;

            bool wasPlaying = player.IsPlaying;
            if (wasPlaying)
                player.Pause();
            player.SeekTo(0);

            if (wasPlaying)
                StopListen?.Invoke();
        }

        private void ReleasePlayer()
        {
            if (player == null)
                return;

            player.Prepared -= PlayerOnPrepared;
            player.Release();
            player.Dispose();
            player = null;
            prepared = false;
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Stop();
            ReleasePlayer();
            PlayListen = null;
            StopListen = null;
        }
    }
}
