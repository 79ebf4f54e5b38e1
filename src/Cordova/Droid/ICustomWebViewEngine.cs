/*
 * Cordova engine contract with an extra Init step that CdvView calls after Cordova setup.
 */
using System;
using Android.Runtime;
using Org.Apache.Cordova;

namespace Cordova.Droid
{
	public interface ICustomWebViewEngine : ICordovaWebViewEngine, IJavaObject, IDisposable
	{
		void Init();
	}
}
