/*
 * Plays a video from a URI into a TextureView hosted in a relative layout, and exposes the player
 * through the media controller interface. Setting VideoUri resets the player and picks a data
 * source. Remote or non-secure files go straight to the player. Files the crypto service reports
 * as secure are read through the file system service, as a media data source on Android M and
 * later or through a local HTTP server on older versions. Playback commands wait for the Prepared
 * event, and layout letterboxes the texture to the video's aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.IO;
using CyriLia.Framework.Security;
using CyriLia.Framework.Utils;
using LanroRel;
using Stream = Android.Media.Stream;
using System.IO;
using Uri = Android.Net.Uri;
using MvvmCross;

namespace CyriLia.Framework.Views.Custom
{
    public class CustomVideo : RelativeLayout, MediaController.IMediaPlayerControl, TextureView.ISurfaceTextureListener
    {

        public MediaPlayer mediaPlayer;

        protected CustomVideo(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer):base(javaReference, transfer)
        {
            Setup(Application.Context.ApplicationContext);
        }

        public int AudioSessionId => mediaPlayer.AudioSessionId;

        public int BufferPercentage => 0;

        public int CurrentPosition => mediaPlayer.CurrentPosition;

        public int Duration => mediaPlayer.Duration;

        public bool IsPlaying => mediaPlayer.IsPlaying;

        TaskCompletionSource<MediaPlayer> MediaPlayerSetup { get; set; }
        TextureView TextureView { get; set; }
        Surface SurfaceView { get; set; }
        INativeHttpServer HttpServer { get; set; }
        /// <summary>
        /// Maps a request path of the form "/guid" to the local file path the HTTP server should
        /// stream for it.
        /// </summary>
        Dictionary<string,string> MapStream { get; set; }

        public CustomVideo(Context context) : base(context)
        {
            Setup(context);
        }

        public CustomVideo(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Setup(context);
        }

        public CustomVideo(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Setup(context);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            mediaPlayer?.Release();
            mediaPlayer?.Dispose();
            mediaPlayer = null;

            SurfaceView?.Release();
            SurfaceView?.Dispose();
            SurfaceView = null;

            TextureView?.Dispose();
            TextureView = null;

            CloseAllServerStream();
        }

        void Setup(Context ctx)
        {
            ContentDescription = "TestVideo";

            MapStream = new Dictionary<string, string>();

            MediaPlayerSetup = new TaskCompletionSource<MediaPlayer>();

            TextureView = new TextureView(ctx){
                SurfaceTextureListener = this
            };
            TextureView.SetOpaque(true);

            // MatchParent for both dimensions; OnLayout later sets the real bounds.
            AddView(TextureView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            mediaPlayer = new MediaPlayer();
            mediaPlayer.SetAudioStreamType(Stream.Music);
            mediaPlayer.VideoSizeChanged += MediaPlayerOnVideoSizeChanged;
            mediaPlayer.Prepared += PlayerPrepared;           
        }

        /// <summary>
        /// Skips base child layout and instead fits the TextureView inside this view at the video's
        /// aspect ratio, centred. With a 1000×1000 view and an 800×400 video, wr = 1.25 and hr =
        /// 2.5, so width limits: scale = 1000 / 800 = 1.25, the texture becomes 1000×500 and sits
        /// 250 pixels down.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Video size is 0 until the player knows it; VideoSizeChanged then requests another
            // layout.
            if (mediaPlayer.VideoWidth == 0 || mediaPlayer.VideoHeight == 0)
            {
                return;
            }

            float
                wr = Width / (float)mediaPlayer.VideoWidth,
                hr = Height / (float)mediaPlayer.VideoHeight;

            bool useWr = wr < hr;

            var fittedVideoSide = useWr ? mediaPlayer.VideoWidth : mediaPlayer.VideoHeight;

            float scale = (useWr ? Width : Height) / (float)fittedVideoSide;

            int scaledWidth = (int)(mediaPlayer.VideoWidth * scale);
            int scaledHeight = (int)(mediaPlayer.VideoHeight * scale);

            var offsetY = (Height - scaledHeight) / 2;
            var offsetX = (Width - scaledWidth) / 2;

            TextureView.Layout(offsetX, offsetY, offsetX + scaledWidth, offsetY + scaledHeight);
        }

        private void MediaPlayerOnVideoSizeChanged(object sender, MediaPlayer.VideoSizeChangedEventArgs videoSizeChangedEventArgs)
        {
            RequestLayout();
        }

        /// <summary>
        /// initiaized is true only between Prepared and the next source change. requestPlay records
        /// whether Start was asked for, so a Start issued before preparation is replayed in
        /// PlayerPrepared unless Pause clears it first.
        /// </summary>
        bool initiaized = false;
        bool requestPlay = false;
        private void PlayerPrepared(object sender, EventArgs e)
        {
            initiaized = true;

            mediaPlayer.SetVideoScalingMode(VideoScalingMode.ScaleToFitWithCropping);
            if (requestPlay)
            {
                Start();
            }
        }
        
        public bool CanPause()
        {
            return true;
        }

        public bool CanSeekBackward()
        {
            return true;
        }

        public bool CanSeekForward()
        {
            return true;
        }

        public void Pause()
        {
            requestPlay = false;
            if (!initiaized) {
                return;
            }
            mediaPlayer?.Pause();
        }

        public void SeekTo(int pos)
        {
            if (!initiaized) {
                return;
            }
            mediaPlayer?.SeekTo(pos);
        }

        public void Start()
        {
            requestPlay = true;
            if (!initiaized) {
                return;
            }
            mediaPlayer?.Start();

            
            RequestLayout();
        }

        public Uri VideoUri {

            get => videoUri;

            set {

                videoUri = value;
                UpdateVideoSource();
            }
        }

        Uri videoUri = null;

        /// <summary>
        /// Runs unawaited from the VideoUri setter; the player is prepared only after the
        /// secure-file check and file open finish, and Prepared then calls PlayerPrepared.
        /// </summary>
        async void UpdateVideoSource()
        {
            CloseAllServerStream();

            // Reset drops the player's configuration, so looping, the audio stream type and the
            // current surface are applied again before the new source is set.
            var looping = mediaPlayer.Looping;
            mediaPlayer.Reset();
            mediaPlayer.Looping = looping;
            mediaPlayer.SetAudioStreamType(Stream.Music);
            if (SurfaceView != null) {
                mediaPlayer.SetSurface(SurfaceView);
            }
            // Control calls are ignored from here until Prepared fires for the new source.
            initiaized = false;

            var crypto = Mvx.IoCProvider.Resolve<ICryptoService>();

            var isSecureFile = await crypto.IsSecureFile(videoUri.Path);

            // URIs whose scheme starts with "http" and files not reported as secure go straight to
            // the player; only secure local files go through the file system service.
            if (videoUri?.Scheme?.StartsWith("http", StringComparison.InvariantCulture) == true || isSecureFile == false) {
                 mediaPlayer.SetDataSource(Context, videoUri);
            }
            else {

                var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();

                if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                    // Media data sources exist from Android M on, so newer versions hand the
                    // opened stream to the player directly.
                    var src = new CustomMediaDataSource(await fs.File.OpenRead(videoUri.Path));

                    mediaPlayer.SetDataSource(src);
                }
                else {
                    // Older versions get a local HTTP server instead: the player requests a URL
                    // with a random GUID path, and ResolveContent opens the mapped file for that
                    // path or returns null for any other.
                    HttpServer = Mvx.IoCProvider.Resolve<INativeHttpServer>();

                    HttpServer.ResolveContent = async (url) => {

                        if (MapStream.ContainsKey(url)) {
                            return await fs.File.OpenRead(MapStream[url]);
                        }

                        return null;
                    };

                    string key = System.Guid.NewGuid().ToString();

                    string url = "http://localhost:" + HttpServer.Port + "/" + key;

                    MapStream.Add("/" + key, videoUri.Path);

                    
                    mediaPlayer.SetDataSource(Context, Uri.Parse(url));
                }
            }

            mediaPlayer.PrepareAsync();
        }

        /// <summary>
        /// Called before each source change and on dispose, so the server and path map from an
        /// earlier source are gone before a new one is set up.
        /// </summary>
        void CloseAllServerStream()
        {
            HttpServer?.Dispose();
            HttpServer = null;
            MapStream.Clear();
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Intercepting every touch keeps events away from the TextureView, so this layout
            // handles them itself.
            return true;
        }

        public void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            if (mediaPlayer == null) {
                return;
            }

            // The SurfaceTexture is wrapped in a Surface and handed to the player; the previous
            // surface is released and the new one stored so UpdateVideoSource can reattach it
            // after Reset.
            Surface newSurface = new Surface(surface);
            mediaPlayer.SetSurface(newSurface);

            this.SurfaceView?.Release();
            this.SurfaceView?.Dispose();
            this.SurfaceView = newSurface;
            
        }

        public bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface)
        {
            // Returning true lets TextureView release the SurfaceTexture itself.
            return true;
        }

        public void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            
        }

        public void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface)
        {
            
        }
    }
}
