/*
 * Provides an abstract MvvmCross AppCompat activity that places its content inside an ICoreView
 * container resolved from the IoC container, and drives that container from app-wide messages. The
 * constructor resolves optional services and subscribes to user-interaction and system messages.
 * Their handlers show or remove components, the loading overlay, a fullscreen view on the decor
 * window and the laser pointer. Lifecycle overrides keep IxvelioApplication.CurrentActivity and
 * its background detection timer in step and broadcast started and paused messages. Activity
 * results go to in-app billing, a Cordova plugin callback and tasks awaited by request code.
 * Container is only assigned in SetContentView, so the handlers that add views rely on that call
 * having happened first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Generic;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.LaserPointer;
using CyriLia.Framework.Manager.Push;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

using Org.Apache.Cordova;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.LoadingOverlay;
using Plugin.CurrentActivity;
using CyriLia.Framework.Components.Gestures;
using Android.Activity;
using MvvmCross.ViewModels;

#pragma warning disable 169

namespace CyriLia.Framework
{
    public abstract class IxvelioActivity<TViewModel> : MvxAppCompatActivity<TViewModel>, IIxvelioActivity where TViewModel : class, IMvxViewModel
    {
        /// <summary>
        /// A single static instance holds these parameters for every activity: match parent in both
        /// directions, centred. ShowOnDecorWindow uses them when it adds the fullscreen view to the
        /// decor window.
        /// </summary>
        private static FrameLayout.LayoutParams COVER_SCREEN_GRAVITY_CENTER = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, Android.Views.GravityFlags.Center);

        /// <summary>
        /// Window flags read just after Fullscreen is added in ShowOnDecorWindow, so they include
        /// that flag; RemoveFromDecor adds them back.
        /// </summary>
        private WindowManagerFlags winParams;
        /// <summary>
        /// The requested orientation from before ShowOnDecorWindow unlocked it. RemoveFromDecor
        /// restores it after its delay.
        /// </summary>
        private ScreenOrientation originalScreenOrientation;
        /// <summary>
        /// The configuration orientation at the moment the fullscreen view was shown.
        /// RemoveFromDecor uses it to pick a sensor portrait or sensor landscape lock.
        /// </summary>
        private Android.Content.Res.Orientation originalOrientation;
        /// <summary>
        /// Non-null only from ShowOnDecorWindow until RemoveFromDecor takes the view off the decor
        /// window.
        /// </summary>
        private Android.Views.View CustomFullscreenView;
        /// <summary>
        /// Registered at most once per instance, on the first OnResume, and disposed in OnDestroy.
        /// </summary>
        private TreeObserver observer;

        public Action<object> OnCompletion { get; set; }

        #region -[EC] class members
        public Action<IMenu, MenuInflater> OnMenuContext { get; set; }
        public Action<IMenuItem> OnMenuContextSelected { get; set; }
        /// <summary>
        /// Components shown through system messages, keyed by their GetHashCode. Show uses
        /// Dictionary.Add, so showing a component whose hash code is already present throws
        /// ArgumentException.
        /// </summary>
        Dictionary<int, ICoreComponent> componentReferences = new Dictionary<int, ICoreComponent>();
        private ICoreView Container { get; set; }
        public ILaserPointerView Laser { get; private set; }
        /// <summary>
        /// A static field in a generic class exists once per constructed type, so this flag is
        /// shared by all activities with the same TViewModel and is separate for other view models.
        /// </summary>
        public static bool laserActive { get; private set; }

        protected Action<Android.Content.Res.Configuration> OnExitDecorWindow;

        IIxvelioMessageUserInteraction Interaction { get; set; }
        IRDPSystemMessage SystemMessages { get; set; }
        IAndroidGestureManager GestureManager { get; set; }

        /// <summary>
        /// True from ShowOnDecorWindow until five seconds after RemoveFromDecor. While it is true,
        /// further fullscreen requests are ignored.
        /// </summary>
        public bool HasDecorView { get; private set; } = false;

        public global::Android.Content.Context Context
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Constructor -[EC]
        /// <summary>
        /// Each service is optional. When it is not registered, the matching property stays null,
        /// and later uses test for null. Subscribing here means messages can arrive before
        /// OnCreate.
        /// </summary>
        public IxvelioActivity() : base()
        {
            if (Mvx.IoCProvider.CanResolve<IIxvelioMessageUserInteraction>())
            {
                Interaction = Mvx.IoCProvider.Resolve<IIxvelioMessageUserInteraction>();
                Interaction.NewMessage += NewIxvelioMessage;
                Interaction.Subscribe();
            }

            if (Mvx.IoCProvider.CanResolve<IRDPSystemMessage>())
            {
                SystemMessages = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                SystemMessages.NewMessage += NewSystemMessage;
                SystemMessages.Subscribe();
            }

            if (Mvx.IoCProvider.CanResolve<ILaserPointerView>())
            {
                Laser = Mvx.IoCProvider.Resolve<ILaserPointerView>();
                Laser.Setup(0, 0, "#ff0000", 25, 0.7f);
            }

            if (Mvx.IoCProvider.CanResolve<IAndroidGestureManager>())
            {
                GestureManager = Mvx.IoCProvider.Resolve<IAndroidGestureManager>();
            }
        }
        #endregion


        /// <summary>
        /// CurrentActivity is cleared and the background timer started only when this instance is
        /// still current, so a newer activity that has already registered itself is left alone.
        /// Shown components are removed before the container that hosts them is disposed.
        /// </summary>
        protected override void OnDestroy()
        {
            if (IxvelioApplication.CurrentActivity == this)
            {
                IxvelioApplication.App.StartBackgroundDetectionTimer();
                IxvelioApplication.CurrentActivity = null;
            }

            // Release all the nested elements
            RemoveAllComponents();
            Interaction?.Dispose(); Interaction = null;
            Laser?.Dispose(); Laser = null;
            NativeLoadingOverlay?.Dispose(); NativeLoadingOverlay = null;
            LoadingOverlay = null;
            Container?.Dispose(); Container = null;
            OnCompletion = null;

            if (observer != null)
            {
                observer.Dispose();
                observer = null;
            }

            Interaction?.UnSubscribe();
            Interaction?.Dispose(); Interaction = null;

            if (SystemMessages != null)
            {
                SystemMessages.UnSubscribe();
                SystemMessages?.Dispose(); SystemMessages = null;
            }

            CustomFullscreenView?.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Objects that are not IxvelioMessageUserInteraction, and unlisted types, are ignored.
        /// Paused turns the laser on and running turns it off. Each returns early when the shared
        /// flag already has that value, so a repeated message does nothing. Play and open only
        /// recheck. CheckLaser may overwrite the flag set here with LaserPointerService.Status().
        /// </summary>
        private void NewIxvelioMessage(object newMessage)
        {
            // Check if the message is valid

            IxvelioMessageUserInteraction message;
            if ((message = newMessage as IxvelioMessageUserInteraction) == null)
                return;

            switch (message.Type)
            {
                case IxvelioMessageUserInteractionType.RESOURCE_PAUSED:
                    if (IxvelioActivity<TViewModel>.laserActive)
                        return;
                    IxvelioActivity<TViewModel>.laserActive = true;
                    CheckLaser();
                    break;
                case IxvelioMessageUserInteractionType.RESOURCE_RUNNING:
                    if (IxvelioActivity<TViewModel>.laserActive == false)
                        return;
                    IxvelioActivity<TViewModel>.laserActive = false;
                    CheckLaser();
                    break;

                case IxvelioMessageUserInteractionType.RESOURCE_PLAY:
                case IxvelioMessageUserInteractionType.RESOURCE_OPEN:
                    CheckLaser();
                    break;

                default: return;
            }
        }

        public LoadingOverlayAndroid LoadingOverlay
        {
            get;
            private set;
        }
        /// <summary>
        /// Wraps LoadingOverlay as an ICoreView so it can be added to the container.
        /// </summary>
        ICoreView NativeLoadingOverlay { get; set; }

        #region -[EC] component interaction

        /// <summary>
        /// Overlay messages are handled by every subscribed instance. Component and fullscreen
        /// messages act only when this activity is IxvelioApplication.CurrentActivity. Data that is
        /// the wrong type becomes null through the as casts, and the called method then returns
        /// without doing anything.
        /// </summary>
        void NewSystemMessage(object newMessage)
        {
            // Check if the message is valid
            IxvelioSystemMessage message;
            if ((message = newMessage as IxvelioSystemMessage) == null)
                return;

            switch (message.Type)
            {
                case SystemMessageType.ShowLoadingOverlay:

                    // The overlay is created lazily and reused until HideLoadingOverlay clears it.
                    if (LoadingOverlay == null)
                    {
                        // Built on ApplicationContext rather than the activity. The overlay keeps
                        // a back-reference to its wrapper through refView.
                        LoadingOverlay = new LoadingOverlayAndroid(ApplicationContext);
                        NativeLoadingOverlay = new IxvelioAndroidView(LoadingOverlay);
                        LoadingOverlay.refView = NativeLoadingOverlay;
                    }

                    // Runs on every show message, including when the overlay already exists.
                    Container.AddSubView(NativeLoadingOverlay);
                    break;

                case SystemMessageType.HideLoadingOverlay:
                    // A finish with no overlay showing does nothing.
                    LoadingOverlay?.AnimateOutAndRemoveFromSuperview();
                    // Dropping the reference makes the next show message build a fresh overlay.
                    LoadingOverlay = null;
                    break;
                case SystemMessageType.ShowForChoice:
                case SystemMessageType.ShowComponent:
                    // check if container activity is available
                    if (IxvelioApplication.CurrentActivity != this)
                        return;

                    Show(message.Data as ICoreComponent);
                    break;

                case SystemMessageType.RemoveComponent:
                    // check if container activity is available
                    if (IxvelioApplication.CurrentActivity != this)
                        return;

                    Remove(message.Data as ICoreComponent);
                    break;
                case SystemMessageType.ShowWebViewFullscreen:
                    // check if container activity is available
                    if (IxvelioApplication.CurrentActivity != this)
                        return;

                    ShowOnDecorWindow(message.Data as global::Android.Views.View);

                    break;
                case SystemMessageType.HideWebViewFullscreen:
                    if (IxvelioApplication.CurrentActivity != this)
                        return;
                    RemoveFromDecor();

                    break;

                default: return;
            }
        }
        #endregion

        /// <summary>
        /// Every call resolves a new container sized to its full rect and stretches the given view
        /// to fill it. The new container becomes the real content view before the old one is
        /// disposed. The laser is then re-attached, so an active pointer moves over to the new
        /// container.
        /// </summary>
        public override void SetContentView(View view)
        {
            var oldContainer = Container;

            //new root and replace the old one
            ICoreView newContainer = Mvx.IoCProvider.Resolve<ICoreView>();
            newContainer.Rect = newContainer.FullRect();

            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            newContainer.NativeView<ViewGroup>().AddView(view);

            base.SetContentView(newContainer.NativeView<Android.Views.View>());
            Container = newContainer;
            oldContainer?.Dispose();
            ActiveLaser();
        }


        /// <summary>
        /// Android requires RequestWindowFeature before any content is set, so it comes first.
        /// CurrentActivity is set before base.OnCreate so work started by the base already sees
        /// this activity. ForceOrientation values other than portrait or landscape leave the
        /// orientation as it is.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            IxvelioApplication.CurrentActivity = this;
            base.OnCreate(bundle);

            IxvelioApplication.App.StopBackgroundDetectionTimer();
            CrossCurrentActivity.Current.Init(this, bundle);

            //Check configuration
            if (DeviceInfoCommon.ForceOrientation == InterfaceOrientation.Portrait)
                this.RequestedOrientation = ScreenOrientation.SensorPortrait;
            else if (DeviceInfoCommon.ForceOrientation == InterfaceOrientation.Landscape)
                this.RequestedOrientation = ScreenOrientation.SensorLandscape;

        }
        /// <summary>
        /// Setting sessionLaser to -1 overwrites any time-based stamp left by CheckLaser. A fresh
        /// message object is resolved for each broadcast, with this activity as its data.
        /// </summary>
        protected override void OnPause()
        {
            IxvelioApplication.App.StartBackgroundDetectionTimer();
            sessionLaser = -1;
            var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
            message.Type = SystemMessageType.APPLICATION_PAUSED;
            message.Data = this;
            message.Send();
            base.OnPause();
        }
        /// <summary>
        /// Only intents that carry extras replace the pending bundle. OnResume consumes that
        /// bundle.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Extras != null)
                IxvelioApplication.ApplicationIntent = intent.Extras;
        }
        /// <summary>
        /// Pending extras go to the MessageIntent service once, because the bundle is then cleared;
        /// AppConfigView leaves them in place for a later activity. The layout observer is
        /// registered only on the first resume.
        /// </summary>
        protected override void OnResume()
        {
            IxvelioApplication.CurrentActivity = this;
            IxvelioApplication.App.StopBackgroundDetectionTimer();
            base.OnResume();

            //Take in count the Intent message
            Bundle bundle = IxvelioApplication.ApplicationIntent;
            if (!(this is Views.AppConfigView) && bundle != null)
            {
                //Check notification intent
                Intent message = new Intent(this, typeof(MessageIntent));
                message.PutExtras(bundle);
                this.StartService(message);
                IxvelioApplication.ApplicationIntent = null;
            }


            //==========================================================//
            //========== Setup orientation manager observer ============//
            if (observer == null)
            {
                observer = new TreeObserver();
                Window.DecorView.RootView.ViewTreeObserver.AddOnGlobalLayoutListener(observer);
            }

            var message2 = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
            message2.Type = SystemMessageType.APPLICATION_STARTED;
            message2.Data = this;
            message2.Send();
        }


        /// <summary>
        /// A stamp taken from the hash of DateTime.Now in CheckLaser, or -1 after OnPause.
        /// </summary>
        int sessionLaser;
        /// <summary>
        /// Returns early unless the type test on this activity passes. Otherwise it refreshes the
        /// shared flag from LaserPointerService.Status() and attaches or detaches the laser view
        /// through ActiveLaser.
        /// </summary>
        public void CheckLaser()
        {
            if (!GetType().IsAssignableFrom(typeof(Views.ShelfView)) && !GetType().IsAssignableFrom(typeof(Views.ReaderView)))
                return;


            sessionLaser = System.DateTime.Now.GetHashCode();
            var sLaser = sessionLaser;

            IxvelioActivity<TViewModel>.laserActive = LaserPointerService.Status();

            if (sLaser != sessionLaser)
                return;

            ActiveLaser();
        }

        /// <summary>
        /// Does nothing after the container has been cleared in OnDestroy, or when the laser
        /// service is missing, has no view or is disposed.
        /// </summary>
        void ActiveLaser()
        {
            //[EC] when container is destroyed
            if (Container == null || Laser?.View == null || Laser?.IsDisposed == true)
                return;


            if (IxvelioActivity<TViewModel>.laserActive)
                Container.AddSubView(Laser.View);
            else
                Container.RemoveSubView(Laser.View);
        }

        /// <summary>
        /// Called with each new configuration (a rotation, say), after the activity has taken it.
        /// </summary>
        public virtual void NewConfig(global::Android.Content.Res.Configuration config)
        {
        }

        /// <summary>
        /// NewConfig runs before the orientation is reported. Only portrait and landscape are
        /// passed to IDeviceInfo; any other orientation value is ignored.
        /// </summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            NewConfig(newConfig);
            if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape || newConfig.Orientation == Android.Content.Res.Orientation.Portrait)
            {
                InterfaceOrientation orientation = InterfaceOrientation.Portrait;
                if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                    orientation = InterfaceOrientation.Landscape;
                }

                var deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
                deviceInfo.DeviceOrientationUpdated(orientation);
            }
        }


        /// <summary>
        /// A one-shot callback, cleared after it runs.
        /// </summary>
        Action ActionAfterLayoutChange;
        void ViewOnLayoutChange(object sender, View.LayoutChangeEventArgs layoutChangeEventArgs)
        {
            // Both the bottom and the right edge must change. A rotation from 1080x1920 to
            // 1920x1080 moves both, while a change in height alone does not trigger the callback.
            if (layoutChangeEventArgs.Bottom != layoutChangeEventArgs.OldBottom && layoutChangeEventArgs.Right != layoutChangeEventArgs.OldRight)
            {
                if (ActionAfterLayoutChange != null)
                {
                    this.ActionAfterLayoutChange.Invoke();
                    this.ActionAfterLayoutChange = null;
                }
            }
        }

        #region IIxvelioActivity implementation

        public Activity Activity => this;

        /// <summary>
        /// Each read creates a new cached thread pool through Executors.NewCachedThreadPool.
        /// </summary>
        public Java.Util.Concurrent.IExecutorService ThreadPool => Java.Util.Concurrent.Executors.NewCachedThreadPool();

        
        public bool HasPermission(string p0)
        {
            return false;
        }

        public Java.Lang.Object OnMessage(string p0, Java.Lang.Object p1)
        {
            return null;
        }

        public void RequestPermission(CordovaPlugin p0, int p1, string p2)
        {
            
        }

        public void RequestPermissions(CordovaPlugin p0, int p1, string[] p2)
        {
           
        }

        /// <summary>
        /// Holds one plugin at a time. Every set replaces the previous one, and OnActivityResult
        /// clears it after the first result it forwards.
        /// </summary>
        CordovaPlugin resultCallback;
        public void SetActivityResultCallback(CordovaPlugin p0)
        {
            //[EC] We are allwyas using Cordova with one plugin in background
            resultCallback = p0;
        }

        /// <summary>
        /// The plugin is stored before the launch so that the result reaches it.
        /// </summary>
        public void StartActivityForResult(CordovaPlugin p0, Intent p1, int p2)
        {
            resultCallback = p0;
            StartActivityForResult(p1, p2);
        }


        #endregion


        /// <summary>
        /// Each result goes, in order, to in-app billing, then to the stored Cordova plugin, then
        /// to any task waiting in ActivityForResult. The entry is removed before the task
        /// completes, so the request code can be reused at once. Any result other than Ok completes
        /// the task with null instead of the returned intent.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            //[IAP] We need to report to IAP the Activity Results
            Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
            // Reports Cordova
            resultCallback?.OnActivityResult(requestCode, (int)resultCode, data);

            resultCallback = null;

            if (activityResult.ContainsKey(requestCode))
            {
                var task = activityResult[requestCode];
                activityResult.Remove(requestCode);
                var internalData = data;


                if (resultCode != Result.Ok)
                {
                    internalData = null;
                }

                task?.SetResult(internalData);
            }

        }

        /// <summary>
        /// Only the media request code is handled here. A null or empty result array counts as
        /// denied; otherwise only the first entry is checked. TrySetResult keeps a repeated or late
        /// result from throwing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // [EC] This resolve permission policy for access internal and external storage
            if (requestCode == AndroidContentObserver.REQUEST_MEDIA_PERMISSION)
            {
                var granted = grantResults != null && grantResults.Length > 0 && grantResults[0] != Permission.Denied;

                AndroidContentObserver.PermissionTask?.TrySetResult(granted);
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        /// <summary>
        /// While a media permission request is pending, reports that a rationale should be shown
        /// for reading external storage. All other cases defer to the base class.
        /// </summary>
        public override bool ShouldShowRequestPermissionRationale(string permission)
        {
            if (permission == "android.permission.READ_EXTERNAL_STORAGE" && AndroidContentObserver.PermissionTask != null)
                return true;

            return base.ShouldShowRequestPermissionRationale(permission);
        }

        /// <summary>
        /// While an action mode is running, gestures are cleared before every touch. After normal
        /// dispatch, an attached laser follows down and move events in the coordinates of the
        /// container's parent. For example, x 300 with ScrollX 0 and Left 20 gives 280.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            if (actionModeInitialized)
                GestureManager?.RemoveAllGestures();
            bool ret = base.DispatchTouchEvent(ev);

            //-[ER] ViewGroup to draw in
            if (Laser?.View?.Parent == null)
                return ret;
            ViewGroup viewGroup;
            if ((viewGroup = Container.NativeView<Android.Views.View>().Parent as ViewGroup) == null)
                return ret;

            switch (ev.ActionMasked)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    {
                        //subtract scroll and the left offset of the parent
                        var x = ev.GetX() - viewGroup.ScrollX - viewGroup.Left;
                        //the same for the top
                        var y = ev.GetY() - viewGroup.ScrollY - viewGroup.Top;

                        Laser.MoveLaser(x, y, false);

                    }
                    break;
                case MotionEventActions.Cancel:
                case MotionEventActions.Up:
                    break;
            }

            return ret;
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            OnMenuContextSelected?.Invoke(item);
            return base.OnContextItemSelected(item);
        }

        /// <summary>
        /// Set while a contextual action mode is showing. DispatchTouchEvent reads it.
        /// </summary>
        bool actionModeInitialized = false;
        public override void OnActionModeStarted(ActionMode mode)
        {
            // Lets the owner fill the action mode's menu before the base class handles it.
            OnMenuContext?.Invoke(mode.Menu, MenuInflater);
            actionModeInitialized = true;
            base.OnActionModeStarted(mode);
        }

        public override void OnActionModeFinished(ActionMode mode)
        {
            actionModeInitialized = false;
            base.OnActionModeFinished(mode);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }


        #region Components

        /// <summary>
        /// Iterates over a copy because Remove deletes entries from the dictionary during the loop.
        /// </summary>
        void RemoveAllComponents()
        {
            foreach (var component in new List<ICoreComponent>(componentReferences.Values))
            {
                Remove(component);
            }
            componentReferences.Clear();
        }

        /// <summary>
        /// Display the specified component within the activity.
        /// </summary>
        /// <param name="component">Component.</param>
        void Show(ICoreComponent component)
        {
            if (component == null)
                return;

            componentReferences.Add(component.GetHashCode(), component);
            // A component that closes itself goes through the same removal path as a remove
            // message.
            component.CloseTrigger += () =>
            {
                Remove(component);
            };

            // Add component accordinly
            Container.AddSubView(component.View);
            // The full rect is assigned after the view is added to the container, and Initialize
            // runs last.
            component.View.Rect = component.View.FullRect();

            // Initialize the core component
            component.Initialize();
        }

        /// <summary>
        /// CloseTrigger is cleared first so that a later trigger cannot remove the component again.
        /// A component that is not in the dictionary is still taken out of its superview and
        /// disposed.
        /// </summary>
        void Remove(ICoreComponent component)
        {

            if (component == null)
                return;
            //key  can be the hashcode as in show();
            component.CloseTrigger = null;
            componentReferences.Remove(component.GetHashCode());
            component?.View?.RemoveFromSuperView();
            component?.Dispose();
        }

        #endregion

        #region Over decor 

        /// <summary>
        /// Only one fullscreen view at a time: null or a second request is ignored until
        /// HasDecorView is cleared. The screen is kept awake and rotation unlocked to User while
        /// the view covers the decor window.
        /// </summary>
        private void ShowOnDecorWindow(global::Android.Views.View component)
        {
            if (component == null)
                return;

            if (HasDecorView)
                return;

            CustomFullscreenView = component;
            HasDecorView = true;

            //Hide the current notification bar and title fild for decor view
            var currentActivity = this;
            //Hide the current notification bar by using current window and set full screen to change root view
            var win = currentActivity.Window;
            win.AddFlags(WindowManagerFlags.Fullscreen);
            winParams = win.Attributes.Flags;
            // Make sure that we stay awake
            CustomFullscreenView.KeepScreenOn = true;

            // Store original screen orientation
            originalScreenOrientation = currentActivity.RequestedOrientation;
            currentActivity.RequestedOrientation = ScreenOrientation.User;

            // Create layout parameters
            var decorView = (ViewGroup)currentActivity.Window.DecorView;

            originalOrientation = currentActivity.Resources.Configuration.Orientation;

            // Add the view to the window
            decorView.AddView(CustomFullscreenView, COVER_SCREEN_GRAVITY_CENTER);



        }



        /// <summary>
        /// The orientation is locked to the sensor variant of the one saved at show time. Five
        /// seconds after the view is removed, the original requested orientation is restored and
        /// new fullscreen requests are accepted again. A second call during that wait does the
        /// whole sequence again.
        /// </summary>
        private async void RemoveFromDecor()
        {
            if (!HasDecorView)
                return;

            var activity = this;
            var win = activity.Window;

            if (originalOrientation == Android.Content.Res.Orientation.Landscape)
                activity.RequestedOrientation = ScreenOrientation.SensorLandscape;
            else
                activity.RequestedOrientation = ScreenOrientation.SensorPortrait;


            win.AddFlags(winParams);

            // Remove our view and restore visibilities
            CustomFullscreenView.KeepScreenOn = false;

            var decorView = (ViewGroup)activity.Window.DecorView;
            decorView.RemoveView(CustomFullscreenView);
            CustomFullscreenView = null;

            await Task.Delay(TimeSpan.FromSeconds(5));

            HasDecorView = false;

            activity.RequestedOrientation = originalScreenOrientation;

        }
        #endregion

        /// <summary>
        /// Maps request codes to pending tasks. A second call with the same code replaces the
        /// earlier entry.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<Intent>> activityResult = new Dictionary<int, TaskCompletionSource<Intent>>();
        /// <summary>
        /// A null intent returns null without launching anything. Otherwise the returned task
        /// completes in OnActivityResult with the result intent, or with null when the result is
        /// not Ok.
        /// </summary>
        public async Task<Intent> ActivityForResult(Intent intent, int requestCode)
        {
            if (intent == null)
                return null;

            //Create a TaskCompletionSource This is what will create a new Task that we can return and await
            TaskCompletionSource<Intent> taskCompletionSource = new TaskCompletionSource<Intent>();

            //Add this to our dictionary so we can access it later.  We use our requestCode as the Key
            activityResult[requestCode] = taskCompletionSource;
            //At the very end we StartActivityForResult. When the activity comes back, our
            //OnActivityResult will be fired and complete the task.
            StartActivityForResult(intent, requestCode);
            //Wait for task to complete and then return results
            return await taskCompletionSource.Task;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// OnGlobalLayout runs Updated once and then clears it. OnDraw runs it without clearing, so
    /// there it can run again.
    /// </summary>
    public class TreeObserver : Java.Lang.Object, global::Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
    {
        public Action Updated;
        public void OnGlobalLayout()
        {
            Updated?.Invoke();
            Updated = null;
        }

        public void OnDraw()
        {
            Updated?.Invoke();
        }
    }
}
