/*
 * Base view model that gets the MvvmCross navigation service once, when it is built, and routes
 * closing and navigation through it, either typed or by Type with string pairs. MvvmCross hands
 * the typed parameter to Prepare, which keeps it in Argument for derived view models. The tracking
 * hooks are empty virtuals for subclasses to override.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using MvvmCross;
using System.Threading.Tasks;
using CyriLia.Framework.IO;

namespace CyriLia.Framework.Utilities
{
	public class IxvelioViewModel<T> : MvxViewModel<T>
	{
        private IMvxNavigationService navigationService;

		public T Argument { get; private set; }

		public IxvelioViewModel()
		{
			// Resolved in the constructor, so the navigation service must be registered before any
			// derived view model is created.
			this.navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
		}

		public virtual void StartTracking()
		{
		}

		public virtual void FinishTracking()
		{
		}

		public void CleanHistory()
		{
			
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}

		public override void Prepare()
		{
			base.Prepare();
		}

        public void Close(MvxViewModel model)
        {
			navigationService.Close(model);
        }

		/// <summary>
		/// A default argument, null for references or zero for values, navigates without a
		/// parameter.
		/// </summary>
		public async Task ShowViewModel<TViewModel, TArgs>(TArgs args) where TViewModel : IMvxViewModel<TArgs>
		{
			// With a value type such as int, passing 0 equals default and takes the parameterless
			// route.
			var argsIsNull = EqualityComparer<TArgs>.Default.Equals(default(TArgs), args);
			if (argsIsNull)
			{
				await this.navigationService.Navigate<TViewModel>();
			}
			else
			{
				await this.navigationService.Navigate<TViewModel, TArgs>(args);
			}
        }

		public void ShowViewModel(Type instance, IDictionary<string, string> args = null)
		{
			if (args == null)
			{
				this.navigationService.Navigate(instance);
				return;
			}
            // The string pairs become the bundle sent as the navigation parameter.
            var bundle = new MvxBundle(args);
			this.navigationService.Navigate<MvxBundle>(instance, bundle);
		}

        public override void Prepare(T parameter)
        {
            // Stored for Initialize, which MvvmCross calls after Prepare.
            this.Argument = parameter;
        }
    }

    public class ClearHistoryPresentationHint : MvxPresentationHint
    {
        public ClearHistoryPresentationHint() : base(null)
        {
        }
    }
}
