using CyriLia.Framework.Manager;
using CyriLia.Framework.Utilities;
using Java.Lang;
using Java.Util.Concurrent;

namespace CyriLia.Framework.ViewModels
{
	/// <summary>
	/// A bare MvvmCross view model with no state and one method that does nothing.
	/// </summary>
	public class SplashViewModel : MvvmCross.ViewModels.MvxViewModel
	{
		public void CorrectContainer()
		{
		}
	}
}
