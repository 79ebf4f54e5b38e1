// Replacement for MvvmCross's Android side (not served here): the application that names the setup,
// the setup that fills the IoC container and creates the app, the splash screen that runs the app's
// start, activities bound to their view model, and the navigation service that creates a view model
// and starts the activity whose generic argument names it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    internal class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => ActivityStack.Top;
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute
    {
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// Fills the IoC container once per process: the platform services, then the app's own
    /// (InitializeFirstChance), then the app itself (Initialize), then InitializeLastChance.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        internal static Func<MvxAndroidSetup> Factory { get; set; }

        internal static MvxAndroidSetup Instance { get; private set; }

        public IMvxApplication App { get; private set; }

        public static MvxAndroidSetup EnsureInitialized()
        {
            if (Instance == null)
            {
                Instance = Factory();
                Instance.Initialize();
            }
            return Instance;
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeFirstChance() { }

        protected virtual void InitializeLastChance() { }

        private void Initialize()
        {
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            ioc.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            InitializeFirstChance();
            App = CreateApp();
            ioc.RegisterSingleton(App);
            App.Initialize();
            InitializeLastChance();
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxAppCompatSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }

    public abstract class MvxAppCompatApplication<TMvxAndroidSetup, TApplication> : Application
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAppCompatApplication() { MvxAndroidSetup.Factory = () => new TMvxAndroidSetup(); }

        protected MvxAppCompatApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            MvxAndroidSetup.Factory = () => new TMvxAndroidSetup();
        }
    }

    /// <summary>
    /// An activity bound to its view model: the one the navigation service made for it, else a new one.
    /// </summary>
    public abstract class MvxAppCompatActivity<TViewModel> : Android.Support.V7.App.AppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            ViewModel ??= MvxNavigationService.TakeViewModel(Intent) as TViewModel ?? MvxNavigationService.Create(typeof(TViewModel)) as TViewModel;
            MvxNavigationService.Bind(ViewModel, this);
            base.OnCreate(bundle);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy(IsFinishing);
        }
    }

    /// <summary>
    /// The first screen: shows its layout, makes sure the setup ran, then runs the app's start
    /// (Startup, then navigation to the start view model).
    /// </summary>
    public abstract class MvxSplashScreenAppCompatActivity : Android.Support.V7.App.AppCompatActivity
    {
        private readonly int resourceId;
        private static bool started;

        protected MvxSplashScreenAppCompatActivity(int resourceId = 0) { this.resourceId = resourceId; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (resourceId != 0)
                SetContentView(resourceId);
            MvxAndroidSetup.EnsureInitialized();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            if (started)
                return;
            started = true;
            var app = MvxAndroidSetup.Instance.App;
            await app.Startup();
            if (app is MvxApplication mvxApplication && mvxApplication.StartViewModel != null)
                await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(mvxApplication.StartViewModel);
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragmentActivity : Android.Support.V4.App.FragmentActivity
    {
    }
}

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Creates the view model (constructor injection), prepares and initialises it, and starts the
    /// activity whose generic argument is that view model type.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private const string RequestKey = "MvxViewModelRequest";
        private static readonly Dictionary<string, IMvxViewModel> requests = new Dictionary<string, IMvxViewModel>();
        private static readonly List<KeyValuePair<IMvxViewModel, WeakReference<Activity>>> views = new List<KeyValuePair<IMvxViewModel, WeakReference<Activity>>>();

        internal static IMvxViewModel Create(Type viewModelType) => (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);

        internal static IMvxViewModel TakeViewModel(Intent intent)
        {
            var key = intent?.GetStringExtra(RequestKey);
            lock (requests)
            {
                if (key == null || !requests.TryGetValue(key, out var viewModel))
                    return null;
                requests.Remove(key);
                return viewModel;
            }
        }

        internal static void Bind(IMvxViewModel viewModel, Activity activity)
        {
            lock (views)
                views.Add(new KeyValuePair<IMvxViewModel, WeakReference<Activity>>(viewModel, new WeakReference<Activity>(activity)));
        }

        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
            => Show(typeof(TViewModel), vm => vm.Prepare());

        public Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
            => Show(typeof(TViewModel), vm => ((IMvxViewModel<TParameter>)vm).Prepare(param));

        public Task Navigate(Type viewModelType, IMvxBundle presentationBundle = null)
            => Show(viewModelType, vm => vm.Prepare());

        public Task Navigate<TParameter>(Type viewModelType, TParameter param)
            => Show(viewModelType, vm =>
            {
                if (vm is IMvxViewModel<TParameter> withParameter)
                    withParameter.Prepare(param);
                else
                    vm.Prepare();
            });

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            Activity activity = null;
            lock (views)
                activity = views.Where(v => v.Key == viewModel).Select(v => v.Value.TryGetTarget(out var a) ? a : null).LastOrDefault(a => a != null);
            activity?.Finish();
            return Task.FromResult(activity != null);
        }

        private Task Show(Type viewModelType, Action<IMvxViewModel> prepare)
        {
            var viewModel = Create(viewModelType);
            prepare(viewModel);
            // As in MvvmCross 6, Initialize starts here and the view is shown without waiting for it.
            viewModel.Initialize();

            var viewType = FindView(viewModelType);
            if (viewType == null)
                throw new InvalidOperationException("No view for " + viewModelType.FullName);

            var key = Guid.NewGuid().ToString();
            lock (requests)
                requests[key] = viewModel;
            var from = (Context)ActivityStack.Top ?? Application.Context;
            var intent = new Intent(from, viewType);
            intent.PutExtra(RequestKey, key);
            from.StartActivity(intent);
            return Task.CompletedTask;
        }

        private static Type FindView(Type viewModelType)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.ExceptionSafeGetTypes())
                .Where(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t))
                .FirstOrDefault(t => ViewModelTypeOf(t) == viewModelType);
        }

        private static Type ViewModelTypeOf(Type activityType)
        {
            for (var t = activityType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity<>))
                    return t.GetGenericArguments()[0];
            return null;
        }
    }
}

namespace MvvmCross.IoC
{
    /// <summary>
    /// Kept for the linker hints of the app; property injection is not used.
    /// </summary>
    public class MvxPropertyInjector
    {
    }
}
