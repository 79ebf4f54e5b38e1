using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android;
using CyriLia.Framework.Config;
using CyriLia.Framework.Interfaces.Android.Activity;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utils;
using Activity = Android.App.Activity;
using Application = Android.App.Application;

namespace CyriLia.Framework
{
    [Preserve(AllMembers = true)]
    public class IxvelioApplication :
        MvxAppCompatApplication<Setup,App>, CyriLia.Framework.Utilities.IController, IIxvelioApplication
    {

        private readonly WeakReference<FragmentActivity> currentActivity
            = new WeakReference<FragmentActivity>(null);

        /// <summary>
        /// This is the current status of the application.
        /// </summary>
        /// <value>The running status.</value>
        
        public AppRunningStatus RunningStatus { get; set; } 

        public static Bundle ApplicationIntent { get; set; }

        private Timer backgroundDetectionTimer;

        public IxvelioApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            e.Handled = true;
        }

        private void CurrentDomain_FirstChanceException(object sender, System.Runtime.ExceptionServices.FirstChanceExceptionEventArgs e)
        {
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Moves a view out of its parent and into a full-screen activity, keyed by the view's hash
        /// code. The code is passed to the activity as an extra and as the request code, so that
        /// activity can look the view up again through GetFullScreenComponent.
        /// </summary>
        public static void ShowInFullScreen(View component)
        {
            int code = component.GetHashCode();

            if (!MapViews.ContainsKey(code))
            {
                MapViews.Add(code, component);
            }

            //Save position
            var parent = (component.Parent as ViewGroup);
            if (parent != null)
            {
                var index = parent.IndexOfChild(component);
                var position = component.LayoutParameters;

                // Dictionary.Add throws on a duplicate key, so calling this twice for the same
                // view while it still has a parent throws before the view is removed.
                // RestoreComponent has to clear these entries first.
                Positions.Add(code, position);
                Index.Add(code, index);
                Parent.Add(code, parent);

                //Remove element from parent
                parent.RemoveView(component);
            }

            //Launch activity to show in full screen
            using (var intent = new Intent(Application.Context.ApplicationContext, typeof(CyriLia.Framework.Components.Video.ComponentInFullScreen)))
            {
                intent.PutExtra(CyriLia.Framework.Components.Video.ComponentInFullScreen.ComponentId,code);
                CurrentActivity.StartActivityIfNeeded(intent, code);
            }
        }

        /// <summary>
        /// This only finishes the full-screen activity. Putting the view back in its old place is
        /// done separately by RestoreComponent.
        /// </summary>
        public static void RemoveFromFullScreen(View component)
        {
            int code = component.GetHashCode();
            if (!Activities.ContainsKey(code))
            {
                return;

            }
            var activity = Activities[code];

          
            Activities.Remove(code);

            activity.Finish();
        }

        /// <summary>
        /// Returns null when the code was never registered by ShowInFullScreen. Only the first
        /// activity that asks for a code is stored, so a later request with the same code does not
        /// replace it.
        /// </summary>
        public static Android.Views.View GetFullScreenComponent(int code, Android.App.Activity activityRequest)
        {
            if (!MapViews.ContainsKey(code))
            {
                return null;
            }
            var value = MapViews[code];
            if (!Activities.ContainsKey(code))
            {
                Activities.Add(code, activityRequest);
            }
            return value;
        }

        /// <summary>
        /// Removes the view from whatever parent it has now, such as the full-screen activity, and
        /// puts it back at its saved index with its saved layout parameters. A view that had no
        /// parent when it went full screen is only forgotten, not added anywhere.
        /// </summary>
        public static void RestoreComponent(int code)
        {
            if (!MapViews.ContainsKey(code))
            { 
                return;
            }

            var value = MapViews[code];

            //Remove from previous parent
            var parent = (value.Parent as ViewGroup);
            if (parent != null)
            {
                parent.RemoveView(value);
            }
            //Add to original parent
            if(Parent.ContainsKey(code) )
            {
                var _parent = Parent[code];
                var index = Index[code];
                var position = Positions[code];

                //Put to original position
                _parent.AddView(value, index, position);
                Parent.Remove(code);
                Index.Remove(code);
                Positions.Remove(code);
            }
            MapViews.Remove(code);
        }

        /// <summary>
        /// These maps are all keyed by the view hash code. Positions, Index and Parent are always
        /// filled and cleared together, so checking Parent alone before reading the others is
        /// enough.
        /// </summary>
        private static Dictionary<int, View> MapViews = new Dictionary<int, View>();
        private static Dictionary<int, ViewGroup.LayoutParams> Positions = new Dictionary<int, ViewGroup.LayoutParams>();
        private static Dictionary<int, int> Index = new Dictionary<int, int>();
        private static Dictionary<int, ViewGroup> Parent = new Dictionary<int, ViewGroup>();

 
        private static Dictionary<int, Android.App.Activity> Activities = new Dictionary<int, Android.App.Activity>();

        public static AndroidContentObserver AndroidContentObserver { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();


            // Creating a CP850 instance is a way of referencing the I18N.West assembly at startup;
            // the object itself is never used.
            var codePage = new I18N.West.CP850();

            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // The lifecycle callbacks are registered before the settings are written, and the
            // settings before the observers, so everything runs once for each process in this
            // order.
            this.RegisterActivityLifecycleCallbacks(new CalnoTorLifeCycle());

            // Set default properties

            this.SetDefaultAppSettings();
            this.SetupContentObservers();
            this.HandlerDownloadNotificationMessage();
        }

        /// <summary>
        /// The observer runs its callbacks on its own HandlerThread, which keeps image library
        /// changes off the main thread. It watches external images including descendant URIs,
        /// because notifyForDescendants is true. The thread is never quit, so it lives as long as
        /// the process.
        /// </summary>
        private void SetupContentObservers()
        {
            HandlerThread thread = new HandlerThread("android_content_observer_external");
            thread.Start();
            Handler handler = new Handler(thread.Looper);
            AndroidContentObserver = new AndroidContentObserver(this.ContentResolver, handler);
            this.ContentResolver.RegisterContentObserver(MediaStore.Images.Media.ExternalContentUri, true, AndroidContentObserver);
        }

        /// <summary>
        /// In this method we first select the different
        /// actions that the user can receive and
        /// we create a BroadcastReceiver
        /// to receive and dynamically alert of downloads
        /// </summary>
        void HandlerDownloadNotificationMessage(
           )
        {
            // Each NotificationType member name becomes an action string. A broadcast is only
            // received when its action matches an enum name exactly.
            IntentFilter filter = new IntentFilter();
            // We put the different types of actions that the NotificationManager can receive
            foreach (var name in Enum.GetNames(typeof(NotificationType)))
            {
                filter.AddAction(name);
            }
            // We create the broadcast receiver
            var receiver = new IxvelioBroadcastReceiverBroadcastReceiver();
            this.RegisterReceiver(receiver, filter);
           
        }

    
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }


        /// <summary>
        /// This method is executed when the application is 
        /// loaded it has the function of defining default 
        /// values in the configuration  in case they do not exist
        /// </summary>
        private void SetDefaultAppSettings()
        {
            //Default non mandatory menu or navigation collapsed state
            AppSettings.Set(ConfigType.NonMandatoryMenuCollapsed, false);
            
            //Default access pin
            AppSettings.Set(ConfigType.LockPin, "");

            //Default time to multi touch
            AppSettings.Set(ConfigType.MinMultiTouch, 25);
            //Default multi touch taps to access codes
            AppSettings.Set(ConfigType.MinMultiTouchTaps, 3);

            //Default time to video multi touch
            AppSettings.Set(ConfigType.MinVideoMultiTouch, 25);

            //Default multi touch taps to video listener
            AppSettings.Set(ConfigType.MinVideoMultiTouchTaps, 3);

            //Default quiz resume
            AppSettings.Set(ConfigType.QuizResume, -1);

            //Default time offset for random question in word list
            AppSettings.Set(ConfigType.RandomOffestRandomizeQuestion, 15);

            //Timeout for random question in word list
            AppSettings.Set(ConfigType.RandomAllowedOffestRandomizeQuestion, 20);

            //Set Crono for random question in the word list
            AppSettings.Set(ConfigType.CronomatorRandomizeQuestion, true);

            //Animation for the wrong random question in the word list
            AppSettings.Set(ConfigType.AnimationRandomizeQuestion, true);

            //Timeout for the intro and credit
            AppSettings.Set(ConfigType.IntroCreditTimout, 4);

            //Library code index start
            AppSettings.Set(ConfigType.LastQuizPage, "menu/index.html");

            //Inicialize index in the musicList
            AppSettings.Set(ConfigType.DefaultMusicNumber, "39E9517E82D5DA7C726A6C8CD6EAD111");

            //Returns to the last positopn in feedback page.
            AppSettings.Set(ConfigType.FeedbackPageReset, false);

            //Default quiz result resume 
            AppSettings.Set(ConfigType.QuizResultResume, true);

            //Default annotations back key
            AppSettings.Set(ConfigType.AnnotationsBackKey, true);

            // Colors are hex strings in #RRGGBB form, here black keys with white text.
            AppSettings.Set(ConfigType.BackKeyColor, "#000000");
            AppSettings.Set(ConfigType.BackKeyTextColor, "#ffffff");
            AppSettings.Set(ConfigType.IntroCreditWithoutProcess, false);
        }


        /// <summary>
        /// Fires once after 1000 ms (1 s) with a period of -1, so it does not repeat. If
        /// StopBackgroundDetectionTimer runs within that second, the status stays Running. Calling
        /// this again replaces the field without disposing the old timer, and that old timer can
        /// still fire.
        /// </summary>
        public void StartBackgroundDetectionTimer()
        {
            backgroundDetectionTimer = new Timer((c) =>
            {
                this.RunningStatus = AppRunningStatus.Background;
            }, null, 1000 * 1, -1);
        }
        public void StopBackgroundDetectionTimer()
        {
            // The status is set to Running before the timer is disposed. A callback that is
            // already running can still set Background after this line.
            this.RunningStatus = AppRunningStatus.Running;
            if (backgroundDetectionTimer != null)
            {
                backgroundDetectionTimer.Dispose();
                backgroundDetectionTimer = null;
            }
        }


        /// <summary>
        /// Current CyriLia Application
        /// </summary>
        public static IxvelioApplication App => (IxvelioApplication)Android.App.Application.Context?.ApplicationContext;

        /// <summary>
        /// Current root view in the current activity
        /// </summary>
        public static View RootView => CurrentActivity.Window.DecorView.RootView;


        /// <summary>
        /// Current CyriLia Activity
        /// </summary>
        public static Android.Activity.IIxvelioActivity CurrentIxvelioActivity => CurrentActivity as Android.Activity.IIxvelioActivity;

        /// <summary>
        /// Current activity in the mobile application         
        /// </summary>
        public static FragmentActivity CurrentActivity
        {
            get
            {
                FragmentActivity activity = null;

                try
                {
                    // currentActivity is a weak reference, so the activity can be collected. When
                    // that happens, or nothing was set, the MvvmCross top activity is used
                    // instead. Any failure gives null rather than an exception.
                    App?.currentActivity?.TryGetTarget(out activity);
                    if (activity == null)
                    {
                        activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity as FragmentActivity;
                    }
                }
                catch (Exception)
                {
                    activity = null;
                }

                return activity;
            }

            set
            {
                // SDK 21 is the first level with navigation and status bar color APIs.
                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Lollipop)
                {
                    value?.Window?.SetNavigationBarColor(Color.Black);
                    value?.Window?.SetStatusBarColor(Color.Black);
                }

                if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.Honeycomb)
                {
                    // FLAG_SECURE blocks screenshots and stops the window content showing in the
                    // recent apps list, for every activity assigned here.
                    if (value != null)
                        value.Window?.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
                }
               
                // This throws a NullReferenceException if App is null, for example before an
                // application context exists.
                App.currentActivity.SetTarget(value);
            }
        }

        public object TopController => CurrentActivity;
        public FragmentActivity ActiveFragment => CurrentActivity;

    }

}
