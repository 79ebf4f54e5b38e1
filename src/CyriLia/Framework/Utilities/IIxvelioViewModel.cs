/*
 * MvvmCross view model contract that adds paired start and finish tracking calls.
 */
using MvvmCross.ViewModels;

namespace CyriLia.Framework.Utilities
{
	public interface IIxvelioViewModel : IMvxViewModel
	{
		void StartTracking();
		void FinishTracking();
	}
}
