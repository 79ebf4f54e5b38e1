/*
 * Supplies the Android side of the shared device-info contract. It covers device identifiers,
 * screen metrics and dp-to-pixel conversion, orientation control and detection, storage
 * directories, disk and memory figures, asset lookup, cookie clearing, URL opening and persisting
 * settings to shared preferences. The constructor registers process-wide exception handlers and
 * starts an asynchronous probe of the GPU's maximum texture size on the main looper, so
 * MaxRenderSize reads 0 until that probe finishes. Directory properties form a chain: RootDir is
 * cached in the inherited _rootDir and cleared when UseInternalDisk changes. RichPacksDir and
 * GetEditionDir build on RootDir, and UsageDisk and FreeDisk measure it.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Webkit;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Config;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.ViewModels.Arguments;
using UiMessages = IXVELIOMenuStandard.SharedUtilities.UiMessages;
using MvvmCross;
using MvvmCross.Navigation;
using Preferences = Android.Preferences.PreferenceManager;
using Android.Provider;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using HeyRed.Mime;
using System.Collections.Generic;
using System.Text;
using Javax.Microedition.Khronos.Opengles;
using Javax.Microedition.Khronos.Egl;
using static Android.Views.ViewGroup;
using static Android.Opengl.GLES10;
using System.Linq;
using Android.App;
using Android.Views;
using static Javax.Microedition.Khronos.Egl.EGL10;

namespace CyriLia.Framework.Utils
{
    public class AndroidDeviceInfo : DeviceInfoCommon, IDeviceInfo
    {
        PackageStats packageStats;
        private readonly Context applicationContext;
        /// <summary>
        /// Cache for Udid; a null or empty value makes the getter recompute it.
        /// </summary>
        string udid;
        /// <summary>
        /// Cache for DeviceUdid; only null triggers recomputation, so an empty hash result would
        /// stay cached.
        /// </summary>
        private string deviceUdid;
        /// <summary>
        /// Written by Setup once the EGL probe posted to the main looper completes; 0 before that.
        /// </summary>
        private int _maxRenderSize;
        /// <summary>
        /// While false, RootDir first tries the external SD card path before falling back to
        /// internal storage.
        /// </summary>
        private bool _useInternalDisk = false;
        /// <summary>
        /// Fetched lazily by TotalMemory and UsageMemory and then reused.
        /// </summary>
        private Java.Lang.Runtime runtime;

        /// <summary>
        /// Looked up on every access; yields null when the context is null or the service is not an
        /// ActivityManager.
        /// </summary>
        global::Android.App.ActivityManager ActivityManager
        {
            get
            {
                return applicationContext?.GetSystemService(Context.ActivityService) as Android.App.ActivityManager;
            }
        }
        /// <summary>
        /// Setup is not awaited, so the constructor returns before MaxRenderSize is known.
        /// </summary>
        public AndroidDeviceInfo(Context applicationContext)
        {
            this.applicationContext = applicationContext;
            packageStats = new PackageStats(applicationContext.PackageName);
            AndroidEnvironment.UnhandledExceptionRaiser += HandleAndroidException;
            System.AppDomain.CurrentDomain.UnhandledException += HandleExceptions;
            Setup();
        }

        /// <summary>
        /// async void means no caller can await this; _maxRenderSize changes whenever the main
        /// looper runs the posted probe.
        /// </summary>
        private async void Setup()
        {
            _maxRenderSize = await GetMaxRenderSize();
        }

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.Android;
            }
        }

        /// <summary>
        /// Joins three build fields with commas, e.g. manufacturer A, model B and product C give
        /// "A,B,C".
        /// </summary>
        public override Task<string> DeviceModel()
        {
            return Task.FromResult(Build.Manufacturer + "," + Build.Model + "," + Build.Product);
        }

        public override String Udid
        {
            get
            {
                // Once computed, the cached hash is returned without touching the settings
                // provider again.
                if (!System.String.IsNullOrEmpty(udid))
                {
                    return udid;
                }

                string android_id = Android.Provider.Settings.Secure.GetString(applicationContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                // ANDROID_ID plus the fixed suffix "android" is hashed with SHA1 and lowercased,
                // so the same device id always yields the same Udid.
                udid = (System.Security.Cryptography.SHA1.Create()).ComputeHash(android_id + "android").ToLower();

                return udid;
            }
        }

        /// <summary>
        /// Same hashing scheme as Udid, but seeded with DeviceIDInfo.HardwareUniqueID. That is the
        /// telephony device id, or the literal "android_id" when telephony or the phone-state
        /// permission is unavailable.
        /// </summary>
        [Obsolete]
        public override String DeviceUdid
        {
            get
            {
                if (deviceUdid != null)
                {
                    return deviceUdid;
                }

                string hardwareUDID = DeviceIDInfo.HardwareUniqueID();
                deviceUdid = (System.Security.Cryptography.SHA1.Create()).ComputeHash(hardwareUDID + "android").ToLower();

                return deviceUdid;
            }
        }

        /// <summary>
        /// The raw ANDROID_ID, neither hashed nor cached; it is the same value that Udid hashes.
        /// </summary>
        [Obsolete]
        public override String OldDeviceUdid
        {
            get
            {
                return Android.Provider.Settings.Secure.GetString(applicationContext.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
        }

        public override Task<string> DeviceVersion()
        {
            return Task.FromResult(Build.VERSION.Release.ToString());
        }

        /// <summary>
        /// Width and height are physical pixels from the application context's DisplayMetrics, not
        /// dp.
        /// </summary>
        public override ICoreSize GetScreenSize()
        {
            var metrics = applicationContext.Resources.DisplayMetrics;
            return new CoreSize(metrics.WidthPixels, metrics.HeightPixels, false);
        }

        public override float ScreenDensity
        {
            get
			{
                return applicationContext.Resources.DisplayMetrics.Density;
            }
        }

        /// <summary>
        /// Goes through the float overload and then truncates; with density 2.0, 10 becomes 20.5
        /// and then 20.
        /// </summary>
        public override int AdjustDpi(int px)
        {
            return (int)(AdjustDpi((float)px));
        }

        /// <summary>
        /// The added 0.5 makes the int cast round to nearest for positive inputs: density 1.5 and
        /// px 3 give 5.0, so 5; px 5 gives 8.0, so 8.
        /// </summary>
        public override float AdjustDpi(float px)
        {
            return (ScreenDensity * px) + 0.5f;
        }

        /// <summary>
        /// Creates a throwaway 64x64 pbuffer EGL context on the main looper and reads the maximum
        /// texture size through the GLES 1 entry point. It then tears everything down and completes
        /// the TaskCompletionSource with that value. The await only finishes after the looper has
        /// run the posted action.
        /// </summary>
        async Task<int> GetMaxRenderSize()
        {
            TaskCompletionSource<int> task = new TaskCompletionSource<int>();

            using (var handler = new Handler(Looper.MainLooper))
            {
                handler.Post(() => {
                    var egl = EGLContext.EGL.JavaCast<IEGL10>();
                    EGLDisplay display = egl.EglGetDisplay(EGL10.EglDefaultDisplay);
                    int[] version = new int[2];
                    egl.EglInitialize(display, version);
                    // Asks for an RGB colour buffer that can back a pbuffer surface; the attribute
                    // list must end with EglNone.
                    int[] configAttributes = {
                        EGL10.EglColorBufferType, EGL10.EglRgbBuffer,
                        EGL10.EglLevel, 0,
                        EGL10.EglSurfaceType, EGL10.EglPbufferBit,
                        EGL10.EglNone
                    };
                    EGLConfig[] configs = new EGLConfig[1];
                    int[] numConfig = new int[1];
                    // Requests at most one matching config, and configs[0] is used as returned.
                    egl.EglChooseConfig(display, configAttributes, configs, 1, numConfig);
                    EGLConfig config = configs[0];
                    int[] surfaceAttributes = {
                        EGL10.EglWidth, 64,
                        EGL10.EglHeight, 64,
                        EGL10.EglNone
                    };
                    EGLSurface surface = egl.EglCreatePbufferSurface(display, config, surfaceAttributes);
                    // Client version 1 matches the GLES10 glGetIntegerv call made below.
                    int EGL_CONTEXT_CLIENT_VERSION = 0x3098;
                    int[] contextAttributes = { EGL_CONTEXT_CLIENT_VERSION, 1, EGL10.EglNone };
                    EGLContext context = egl.EglCreateContext(display, config, EGL10.EglNoContext, contextAttributes); ;
                    // A context must be current on this thread before glGetIntegerv returns a
                    // meaningful value.
                    egl.EglMakeCurrent(display, surface, surface, context);
                    int[] maxSize = new int[1];
                    GlGetIntegerv(GlMaxTextureSize, maxSize, 0);
                    // Unbinds first, then destroys the surface and context, then terminates the
                    // display, releasing the resources in reverse order of creation.
                    egl.EglMakeCurrent(display, EGL10.EglNoSurface, EGL10.EglNoSurface, EGL10.EglNoContext);
                    egl.EglDestroySurface(display, surface);
                    egl.EglDestroyContext(display, context);
                    egl.EglTerminate(display);

                    // Completing here resumes the awaiting GetMaxRenderSize and, through it,
                    // Setup.
                    task.SetResult(maxSize[0]);
                });
            }
            return await task.Task;
        }

        /// <summary>
        /// Holds 0 until the Setup probe has completed.
        /// </summary>
        public int MaxRenderSize
        {
            get
            {
                return _maxRenderSize;
            }
        }

        /// <summary>
        /// Chooses between the in-app viewer (ShowUrl) and an external ACTION_VIEW intent. Web
        /// addresses, text/html URLs and forceModal calls open in-app. Other http URLs open in an
        /// external app, and anything else is treated as a local file shared through the
        /// FileProvider. All exceptions are swallowed.
        /// </summary>
        public override async void OpenExternalUrl(string url, bool forceModal = false)
        {
            try
            {
                Intent browserIntent = null;
                FragmentActivity activity = IxvelioApplication.CurrentActivity;
                PackageManager packManager = activity.PackageManager;
                string extension = Path.GetExtension(url);
                string mimeType = HeyRed.Mime.MimeTypesMap.GetMimeType(Path.GetFileName(url));

                // A substring match on the extension: ".com", ".net", ".org" or ".br" mark a
                // domain rather than a file type, and the URL then goes to the in-app viewer.
                if (extension.Contains("com") || extension.Contains("br") || extension.Contains("net") || extension.Contains("org"))
                {
                    extension = null;
                }

                if (extension != null)
                {
                    if ((mimeType == "text/html") || (forceModal))
                    {
                        await ShowUrl(url);
                    }
                    else if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    }
                    else
                    {
                        Java.IO.File file = new Java.IO.File(url);
                        // GetUriForFile only succeeds for a provider registered under this exact
                        // authority; otherwise it throws and the catch below ends the call
                        // silently.
                        string authority = activity.PackageName + ".fileProvider.provider";
                        Android.Net.Uri uri = FileProvider.GetUriForFile(activity, authority, file);
                        browserIntent = new Intent(Intent.ActionView);
                        // Lets the receiving app read the content URI it is handed.
                        browserIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                        // Fallback type used when the file name maps to no MIME type.
                        if (string.IsNullOrEmpty(mimeType))
                            mimeType = "application/stream";
                        browserIntent.SetDataAndType(uri, mimeType);
                    }

                    // ResolveActivity returning null means no installed app handles the intent;
                    // the alert naming the file is shown instead, because StartActivity would
                    // throw.
                    if ((browserIntent != null) && (browserIntent.ResolveActivity(packManager) == null))
                    {
                        var alert = MvvmCross.Mvx.IoCProvider.Resolve<ICoreAlertView>();

                        alert.Title = UiMessages.NoAvailableAppForContentTitle;
                        alert.Message = UiMessages.NoAvailableAppForContentMessage + " " + Path.GetFileName(url);
                        alert.PositiveLabel = "Ok";
                        alert.Show();
                    }
                    else if (browserIntent != null)
                    {
                        IxvelioApplication.CurrentActivity.StartActivity(browserIntent);
                    }
                }
                else
                {
                    await ShowUrl(url);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Navigates to ExternalLinkViewModel with the URL, through the MvvmCross navigation
        /// service resolved from the IoC container.
        /// </summary>
        private async Task ShowUrl(string url)
        {
            var parameter = new ExternalLinkViewArguments { Url = url };

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ExternalLinkViewModel, ExternalLinkViewArguments>(parameter);
        }

        /// <summary>
        /// All config values are awaited first, and then the five strings are written together
        /// through a single editor and Commit, so a failed lookup writes nothing.
        /// </summary>
        public override async Task UpdateNativeAppSettings()
        {
            var preferences = Preferences.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            var serviceString = await ApplicationConfigUri();
            var shelfFilename = await ShelfUri();
            var compilation = await ConfigManager.GetValue<string>(ConfigType.Hashfiles, true);
            var framework = await ConfigManager.GetValue<string>(ConfigType.AppFramework, true);

            preferences.PutString(AppServiceKey, serviceString);
            preferences.PutString(DeviceUdidKey, Udid);
            preferences.PutString(ShelfVersionKey, shelfFilename);
            preferences.PutString(CompilationHashsKey, compilation);
            preferences.PutString(FrameworkVersionKey, framework);
            preferences.Commit();
        }

        /// <summary>
        /// Reads the global http_proxy setting; the result is null when it is not set.
        /// </summary>
        public override string GetSystemProxy()
        {
            return Settings.Secure.GetString(applicationContext.ContentResolver, "http_proxy");
        }

        /// <summary>
        /// From Lollipop on, it uses the CookieManager calls without callbacks. Older versions wrap
        /// the removal in a CookieSyncManager session and Sync so the deletion is flushed.
        /// Afterwards, a registered web view has its data reset and the resolved instance disposed.
        /// Any exception ends the call silently.
        /// </summary>
        public override async Task RemoveAllCookies()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    CookieManager.Instance.RemoveAllCookies(null);
                    CookieManager.Instance.RemoveSessionCookies(null);
                }
                else
                {
                    CookieSyncManager cookieSyncMngr = CookieSyncManager.CreateInstance(Android.App.Application.Context);
                    cookieSyncMngr.StartSync();
                    CookieManager cookieManager = CookieManager.Instance;
                    cookieManager.RemoveAllCookie();
                    cookieManager.RemoveSessionCookie();
                    cookieSyncMngr.StopSync();
                    cookieSyncMngr.Sync();
                }
				
			    if (Mvx.IoCProvider.CanResolve<ICoreWebView>())
				{
                    var webView = Mvx.IoCProvider.Resolve<ICoreWebView>();
                    await webView.ResetData();
                    webView.Dispose();
                }
            }
            catch (System.Exception)
            { }
        }

		/// <summary>
		/// Optional filter applied to every value assigned to OrientationSupported before it is
		/// stored.
		/// </summary>
		public Func<InterfaceOrientation, InterfaceOrientation> ValidationOrientationSupported { get; set; }

        /// <summary>
        /// The setter stores the filtered value in the inherited orientationSupported and applies
        /// it on the current activity's UI thread; nothing is applied when no activity exists.
        /// Landscape alone maps to SensorLandscape and Portrait alone to SensorPortrait. Both or
        /// neither map to the fullest sensor mode the SDK level offers.
        /// </summary>
        public override InterfaceOrientation OrientationSupported
        {
            set
            {
                if (ValidationOrientationSupported != null)
                {
                    value = ValidationOrientationSupported(value);
                }

                orientationSupported = value;

                var activity = IxvelioApplication.CurrentActivity;

                activity?.RunOnUiThread(() =>
                {
                    if (OrientationSupported.HasFlag(InterfaceOrientation.Landscape) 
                    && !OrientationSupported.HasFlag(InterfaceOrientation.Portrait))
                    {
                        activity.RequestedOrientation = ScreenOrientation.SensorLandscape;
                    }
                    else if (!OrientationSupported.HasFlag(InterfaceOrientation.Landscape)
                        && OrientationSupported.HasFlag(InterfaceOrientation.Portrait))
                    {
                        activity.RequestedOrientation = ScreenOrientation.SensorPortrait;
                    }
                    else if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2)
                    {
                        activity.RequestedOrientation = ScreenOrientation.FullUser;
                    }
                    else if (Build.VERSION.SdkInt >= BuildVersionCodes.Gingerbread)
                    {
                        activity.RequestedOrientation = ScreenOrientation.FullSensor;
                    }
                    else
                    {
                        activity.RequestedOrientation = ScreenOrientation.Sensor;
                    }
                });
            }
        }

        /// <summary>
        /// Infers orientation from the display rotation together with its pixel dimensions, because
        /// rotation alone does not say whether the device's natural orientation is portrait or
        /// landscape. Without a current activity it returns Portrait.
        /// </summary>
        public override InterfaceOrientation InterfaceOrientation
        {
            get
            {
                var activity = IxvelioApplication.CurrentActivity;

                if (activity == null)
                {
                    return InterfaceOrientation.Portrait;
                }

                var display = activity.WindowManager.DefaultDisplay;
                var rotation = display.Rotation;
                var metrics = new DisplayMetrics();

                display.GetMetrics(metrics);

                var width = metrics.WidthPixels;
                var height = metrics.HeightPixels;

                // Parsed as (0/180 and taller) or (90/270 and wider), which means a
                // portrait-natural device: 0/180 map to Portrait and 90/270 to Landscape.
                // Otherwise, for example a tablet at Rotation0 with width 1920 and height 1080, or
                // a square display, the second switch flips the mapping.
                if (((rotation == SurfaceOrientation.Rotation0) || (rotation == SurfaceOrientation.Rotation180)) && (height > width) ||
                    ((rotation == SurfaceOrientation.Rotation90) || (rotation == SurfaceOrientation.Rotation270)) && (width > height))
                {
                    switch (rotation)
                    {
                        case SurfaceOrientation.Rotation0:
                            return Utilities.Enum.InterfaceOrientation.Portrait;
                        case SurfaceOrientation.Rotation90:
                            return Utilities.Enum.InterfaceOrientation.Landscape;
                        case SurfaceOrientation.Rotation180:
                            return Utilities.Enum.InterfaceOrientation.Portrait;
                        case SurfaceOrientation.Rotation270:
                            return Utilities.Enum.InterfaceOrientation.Landscape;
                        default:
                            return Utilities.Enum.InterfaceOrientation.Portrait;
                    }
                }

                switch (rotation)
                {
                    case SurfaceOrientation.Rotation0:
                        return Utilities.Enum.InterfaceOrientation.Landscape;
                    case SurfaceOrientation.Rotation90:
                        return Utilities.Enum.InterfaceOrientation.Portrait;
                    case SurfaceOrientation.Rotation180:
                        return Utilities.Enum.InterfaceOrientation.Landscape;
                    case SurfaceOrientation.Rotation270:
                        return Utilities.Enum.InterfaceOrientation.Portrait;
                    default:
                        return Utilities.Enum.InterfaceOrientation.Landscape;
                }
            }
        }

        void HandleExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;
        }

        void HandleAndroidException(object sender, RaiseThrowableEventArgs args)
        {
            // handle the exception
            args.Handled = true;
            // continue with the shutdown
            throw args.Exception;
        }

        /// <summary>
        /// Changing the value clears the cached RootDir so the next read resolves it again;
        /// assigning the same value keeps the cache.
        /// </summary>
        public bool UseInternalDisk
        {
            get { return _useInternalDisk; }
            set
            {
                if (_useInternalDisk != value)
                {
                    _useInternalDisk = value;
                    _rootDir = null;
                }
            }
        }
        
        /// <summary>
        /// Resolved once and cached. Unless UseInternalDisk is set, it is the external SD card
        /// path; it falls back to the app's internal files dir when that path is null or empty.
        /// </summary>
        public override string RootDir
        {
            get
            {
                if (_rootDir != null)
                {
                    return _rootDir;
                }

                if (!UseInternalDisk)
                    _rootDir = ExternalSdCardInfo.GetExternalSdCardPath();
                if (string.IsNullOrEmpty(_rootDir))
                    _rootDir = applicationContext.FilesDir.AbsolutePath;
                return _rootDir;
            }
        }

        /// <summary>
        /// Always the internal files dir, regardless of UseInternalDisk; TemplatesDir builds on it.
        /// </summary>
        public override string SystemDir
        {
            get
            {
                return applicationContext.FilesDir.AbsolutePath;
            }
        }

        public override string CacheDir
        {
            get
            {
                return applicationContext.CacheDir.AbsolutePath;
            }
        }

        public override string DefaultAssetPath
        {
            get
            {
                return "file:///android_asset/";
            }
        }

        public override string RichPacksDir
        {
            get
            {
                return Path.Combine(RootDir, "packs");
            }
        }

        /// <summary>
        /// e.g. editionId 42 gives RootDir/packs/42.
        /// </summary>
        public override string GetEditionDir(int editionId)
        {
            return Path.Combine(RichPacksDir, editionId.ToString());
        }

        public override string TemplatesDir
        {
            get
            {
                return Path.Combine(SystemDir, "templates");
            }
        }

        public override Task<string> ExistsAsset(string pathName, bool absolute)
        {
            if (string.IsNullOrEmpty(pathName))
            {
                return null;
            }

            try
            {
                string folderPath = FileSystem.Path.FileFolder(pathName);
                // Strips "folder/" from the path; e.g. "www/js/app.js" with folder "www/js" leaves
                // "app.js".
                string assetName = pathName.Replace(folderPath + "/", "");

                String[] assets = applicationContext.ApplicationContext.Assets.List(folderPath);
                bool fileFoundInAssets = false;
                foreach (var asset in assets)
                {
                    if (asset == assetName)
                    {
                        fileFoundInAssets = true;
                        break;
                    }
                }

                if (!fileFoundInAssets)
                {
                    return Task.FromResult(string.Empty);
                }

                // The stream is opened only to confirm the asset is readable, and it is disposed
                // straight away.
                var stream = applicationContext.Assets.Open(pathName);

                string result = null;
                if (stream != null)
                {
                    result = "file:///android_asset/" + pathName;
                }
                stream?.Dispose();
                return Task.FromResult(result);

            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the whole asset as text, with StreamReader's default UTF-8 decoding. If the asset
        /// cannot be opened or read, it returns null itself rather than a task.
        /// </summary>
        public override Task<string> ReadAsset(string assetName)
        {
            try
            {
                using (var stream = applicationContext.Assets.Open(assetName))
                using (var reader = new System.IO.StreamReader(stream))
                {
                    return Task.FromResult(reader.ReadToEnd());
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Capacity in bytes (block count times block size) of the primary external storage volume,
        /// independent of RootDir.
        /// </summary>
        public override long TotalDisk
        {
            get
            {
                StatFs stat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                return stat.BlockCountLong * stat.BlockSizeLong;
            }
        }

        /// <summary>
        /// Sums every file under RootDir recursively through FolderSize, so the cost grows with the
        /// number of files.
        /// </summary>
        public override long UsageDisk
        {
            get
            {
                return FolderSize(new Java.IO.File(RootDir));
            }
        }

        /// <summary>
        /// Free bytes on the volume holding RootDir. Before JellyBeanMr2 the int block count is
        /// widened to long before multiplying; e.g. 1,000,000 blocks of 4096 bytes give
        /// 4,096,000,000, which is above int's maximum.
        /// </summary>
        public override long FreeDisk
        {
            get {
                bool hasJellyBeanMr2 = Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr2;
                StatFs stat = new StatFs(RootDir);

                if (!hasJellyBeanMr2)
                {
                    return (long)stat.AvailableBlocks * stat.BlockSize;
                }

                return stat.AvailableBlocksLong * stat.BlockSizeLong;
            }
        }

        /// <summary>
        /// True only when free bytes on RootDir's volume strictly exceed the inherited
        /// DiskSpaceThreshold.
        /// </summary>
        public override bool SuficientAppSpace()
        {
            return FreeDisk > DiskSpaceThreshold;
        }

        /// <summary>
        /// Depth-first: a plain file returns its own length and a directory returns the sum over
        /// its children.
        /// </summary>
        long FolderSize(Java.IO.File file)
        {
            long size = 0;
            if (file.IsDirectory)
            {
                foreach (Java.IO.File item in file.ListFiles())
                {
                    size += FolderSize(item);
                }
            }
            else
            {
                size = file.Length();
            }
            return size;
        }

        /// <summary>
        /// The maximum heap the runtime may grow to, in MB; e.g. 268,435,456 bytes / 1024 / 1024 =
        /// 256.0.
        /// </summary>
        public override float TotalMemory
        {
            get
            {
                if (runtime == null)
                {
                    runtime = Java.Lang.Runtime.GetRuntime();
                }
                long bytes = runtime.MaxMemory();
                return (float)bytes / 1024 / 1024;
            }
        }
        
        /// <summary>
        /// The heap currently allocated by the runtime, in MB, not the bytes in use within it.
        /// </summary>
        public override float UsageMemory
        {
            get
            {
                if (runtime == null)
                {
                    runtime = Java.Lang.Runtime.GetRuntime();
                }
                long bytes = runtime.TotalMemory();
                return (float)bytes / 1024 / 1024;
            }
        }

        public override bool LowMemory
        {
            get
            {
                // Compared against TotalMemory, which is in MB. 256 MB in KB is 1024 * 256, so
                // dividing by 1024 gives 256 MB; for example 512 MB does not count as low.
                var criterio = 1024 * 256 / 1024;
                // Strictly less than, so a heap limit of exactly 256 MB does not count as low.
                return TotalMemory < criterio;
            }
        }

        /// <summary>
        /// Reads ManualCommandKey from the default shared preferences; the value is an empty string
        /// when it was never set.
        /// </summary>
        public override Task<string> ManualCommand
        {
            get
            {
                var preferences = Preferences.GetDefaultSharedPreferences(Android.App.Application.Context);
                string manualCommand = preferences.GetString(ManualCommandKey, "");
                return Task.FromResult(manualCommand);
            }
        }
    }
}
