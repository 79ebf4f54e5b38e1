// Replacement for MvvmCross (not served here): application start, view models and the navigation
// contract. The Android side (activities, presenter) is in Android.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        void Prepare();
        Task Initialize();
        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : IMvxViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Prepare() { }

        public virtual Task Initialize() => Task.CompletedTask;

        public virtual void ViewDestroy(bool viewFinishing = true) { }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// The event is raised on the calling thread, unlike MvvmCross, which by default marshals
        /// it to the UI thread.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxPresentationHint
    {
        public MvxPresentationHint(IMvxBundle body) { Body = body; }

        public IMvxBundle Body { get; }
    }

    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
    }

    /// <summary>
    /// The app's core: Initialize registers its services and start view model; Startup runs once the
    /// container is ready.
    /// </summary>
    public abstract class MvxApplication : IMvxApplication
    {
        public Type StartViewModel { get; private set; }

        public virtual void Initialize() { }

        public virtual Task Startup() => Task.CompletedTask;

        /// <summary>
        /// Only records the type in StartViewModel; MvvmCross instead registers an app-start object
        /// in its IoC container.
        /// </summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            StartViewModel = typeof(TViewModel);
        }
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task Navigate(Type viewModelType, IMvxBundle presentationBundle = null);
        Task Navigate<TParameter>(Type viewModelType, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
