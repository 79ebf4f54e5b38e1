/*
 * Hosts the shelf screen as a full-window web view loaded with a local Cordova template and
 * bridged to native plugins. OnCreate builds the web view and subscribes to system and
 * user-interaction messages. It then loads the view model, registers the plugins and starts the
 * asynchronous template load, sends an OpenShelf interaction, and begins optional push
 * registration. Lifecycle methods start and stop view-model tracking and release the web view and
 * subscriptions. MessagesActivity, defined alongside, forwards notification extras either to the
 * running app or to a fresh launch of it.
 */
using System;
using Android.Support.V7.Widget;
using Android.OS;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System.Collections.Generic;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Authentication;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using CyriLia.Framework.Manager.Template;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Push;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.WebviewPluginService;

namespace CyriLia.Framework.Views
{
    /// <summary>
    /// Declaring size and orientation config changes keeps the activity alive across rotation
    /// instead of recreating it, so the web view and subscriptions persist. The GET_CONTENT filter
    /// with any MIME type and OPENABLE lists this activity as a content picker.
    /// </summary>
    [Android.App.Activity(Label = "Banca", ScreenOrientation = Android.Content.PM.ScreenOrientation.Behind,
        NoHistory = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Theme = "@style/Theme.AppCompat.NoActionBar")]
    [Android.App.IntentFilter(new string[] { "android.intent.action.GET_CONTENT" }, Categories = new string[] { "android.intent.category.SAMPLE_CODE", "android.intent.category.DEFAULT", "android.intent.category.OPENABLE" }, DataMimeType = "*/*")]
    [MvxActivityPresentation]
    public class ShelfView : IxvelioWithCordovaActivity<ShelfViewModel>
    {
        ICoreWebView webView;


        IRDPSystemMessage systemMessage;
        IIxvelioMessageUserInteraction userInteraction;

        bool _isFocus;

        // Counted on each DownloadUnauthorized system message and never reset or read in this class.
        int NotAuthorizedMessages = 0;
        

        protected override void OnCreate(Android.OS.Bundle bundle)
        {

            // The window feature must be requested before any content is added, so it comes ahead
            // of base.OnCreate and SetContentView.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            base.OnCreate(bundle);


            this.webView = Mvx.Resolve<ICoreWebView>();
            this.webView.SetBackgroundColor("#ffffff");
            this.webView.Rect = this.webView.FullRect();

            // The web view's native ViewGroup becomes the entire content view, sized by the
            // FullRect assigned just above.
            SetContentView(this.webView.NativeView<Android.Views.ViewGroup>());

            SetupSystemMessage();

            CreateWebContainer();

            IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.OpenShelf).Send();


            RegisterGCMIntent();

        }

        public override View OnCreateView(string name, Android.Content.Context context, IAttributeSet attrs)
        {
            return base.OnCreateView(name, context, attrs);
        }


        void SetupSystemMessage()
        {
            this.systemMessage = Mvx.Resolve<IRDPSystemMessage>();
            this.systemMessage.NewMessage += NewSystemMessage;

            this.systemMessage.Subscribe();

            this.userInteraction = Mvx.Resolve<IIxvelioMessageUserInteraction>();
            this.userInteraction.NewMessage += NewInteractionMessage;
            this.userInteraction.Subscribe();

        }


        // The method returns without action when no sender ID is configured. The registration
        // service starts only when Google Play services reports Success, so devices without it
        // never register.
        async void RegisterGCMIntent()
        {
            string senderID = await Mvx.Resolve<IConfigManager>().GetValue<string>(ConfigType.GCMSenderID, true);

            if (string.IsNullOrEmpty(senderID))
            {
                return;
            }

            if (Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) == Android.Gms.Common.ConnectionResult.Success)
            {
                var intent = new Android.Content.Intent(this, typeof(RegistrationIntentService));
                StartService(intent);
            }
        }
        

        #region userInteraction

        void NewInteractionMessage(object o)
        {
        }

        #endregion


        #region systemMessage

        void NewSystemMessage(object o)
        {
            // Objects that are not IRDPSystemMessage, and message types other than the two handled
            // below, are ignored.
            IRDPSystemMessage message = o as IRDPSystemMessage;

            if (message != null && message.Type == SystemMessageType.DownloadUnauthorized)
            {
                NotAuthorizedMessages++;

                return;
            }
            else if (message != null && message.Type == SystemMessageType.TriggerShelf)
            {
                ViewModel.OpenNewInstance();
                return;
            }
        }

        #endregion

        // InsertCordova is awaited before LoadUrl, so the page loads only after Cordova has been
        // inserted for that path. Because this method is async void, CreateWebContainer returns
        // before loading finishes.
        async void LoadShelfTemplate()
        {
            string path = await Mvx.Resolve<ITemplateService>().ShelfLocalPath();

            await this.webView.InsertCordova(path);
            this.webView.LoadUrl(path);
        }




        // RegisterWebViewPlugins runs synchronously before LoadShelfTemplate starts, so the
        // plugins are registered on the web view before the template URL is loaded.
        void CreateWebContainer(bool initManual = false)
        {
            ViewModel.Load();
            RegisterWebViewPlugins();
            LoadShelfTemplate();
        }


        #region activity lifecycle

        protected override void OnResume()
        {
            base.OnResume();
            _isFocus = true;

            // Each resume resets the supported orientation to portrait and restarts tracking.
            // OnPause finishes tracking before calling base.OnPause.
            Mvx.Resolve<IDeviceInfo>().OrientationSupported = CyriLia.Framework.Utilities.Enum.InterfaceOrientation.Portrait;

            ViewModel.StartTracking();
       
        }
        protected override void OnPause()
        {
            _isFocus = false;

            ViewModel.FinishTracking();

            base.OnPause();
        }


        protected override void OnDestroy()
        {
            // The view model is unloaded first. The null checks let teardown run even when
            // OnCreate did not create every resource.
            ViewModel.Unload();

            if (this.webView != null)
            {
                this.webView.Dispose();
            }
            this.webView = null;

            if (this.systemMessage != null)
            {
                this.systemMessage.Dispose();
            }
            this.systemMessage = null;

            if (this.webView != null)
            {
                this.webView.Dispose();
            }
            this.webView = null;

            if (this.userInteraction != null)
            {
                this.userInteraction.Dispose();
            }
            this.userInteraction = null;

            base.OnDestroy();
        }


        #endregion
      

        #region plugins

        private void RegisterWebViewPlugins()
        {
            // The keys name each of the ten plugins handed to the plugin service. Dictionary.Add
            // throws on a repeated key, so every name must stay unique.
            Dictionary<string, ICDVPlugin> dict = new Dictionary<string, ICDVPlugin>();
            dict.Add("ShelfPlugin", Mvx.Resolve<IShelfPlugin>());
            dict.Add("PaywallPlugin", Mvx.Resolve<IPaywallPlugin>());
            dict.Add("StoragePlugin", Mvx.Resolve<IStoragePlugin>());
            dict.Add("LearningPlugin", Mvx.Resolve<ILearningPlugin>());
            dict.Add("GlobalMessagePlugin", Mvx.Resolve<IGlobalMessagePlugin>());
            dict.Add("UtilPlugin", Mvx.Resolve<IUtilPlugin>());
            dict.Add("EditionPlugin", Mvx.Resolve<IEditionPlugin>());
            dict.Add("ApplicationPlugin", Mvx.Resolve<IApplicationPlugin>());
            dict.Add("PurchasePlugin", Mvx.Resolve<IPurchasePlugin>());
            dict.Add("CustomListPlugin", Mvx.Resolve<ICustomListsPlugin>());

            Mvx.Resolve<IWebviewPluginService>().RegisterServices(this.webView, dict, true);
        }

        #endregion


    }

    /// <summary>
    /// NoHistory removes this activity from the back stack once the user leaves it. SingleTop
    /// delivers a new intent through OnNewIntent when the activity is already on top.
    /// </summary>
    [Android.App.Activity(Label = "", NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Theme = "@style/Splash")]
    public class MessagesActivity : Android.App.Activity
    {
        Android.Content.Intent AppIntent;

        protected override void OnCreate(Bundle savedInstanceState)
        {   

            base.OnCreate(savedInstanceState);
            this.AppIntent = this.Intent;
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);

            this.AppIntent = intent;

            this.ProcessMessage(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.ProcessMessage(this.AppIntent);
        }

        /// <summary>
        /// Intents without extras are ignored and the activity stays open. If the app already has a
        /// current activity, the extras are handed over through
        /// IxvelioApplication.ApplicationIntent and this activity finishes. Otherwise, or if that
        /// check throws, the extras are copied onto the package's launch intent and the app is
        /// started.
        /// </summary>
        void ProcessMessage(Android.Content.Intent intent)
        {
            if (intent.Extras == null)
            {
                return;
            }

            var appIntent = PackageManager.GetLaunchIntentForPackage(PackageName);
            try
            {
                if (IxvelioApplication.CurrentActivity != null)
                {
                    IxvelioApplication.ApplicationIntent = intent.Extras;
                    this.Finish();
                    return;
                }
            }
            catch (Exception)
            {
            }



            appIntent.PutExtras(intent);
            StartActivity(appIntent);
        }
    }


}
