/*
 * Java value callback that turns one evaluateJavascript result into the string result of a .NET
 * task.
 */
using Android.Runtime;
using Java.Lang;
using System.Threading.Tasks;
using IValueCallback = Android.Webkit.IValueCallback;

namespace Cordova.Droid
{
	public class ExecuteScript : Java.Lang.Object, IValueCallback
	{

		public TaskCompletionSource<string> TaskSource { get; set; }

		public ExecuteScript()
		{
			this.TaskSource = new TaskCompletionSource<string>();
		}

		public void OnReceiveValue(Java.Lang.Object value)
		{

			// A null value interpolates to an empty string, and SetResult accepts only one result.
			var content = $"{value}" ?? "";
			TaskSource.SetResult(content);
		}

	}
}
