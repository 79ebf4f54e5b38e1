/*
 * Holds a string TaskCompletionSource, created pending, that callers can await for a value from a
 * WebView callback.
 */
using Android.Runtime;
using Android.Webkit;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader
{
    public class ValueCallback : Java.Lang.Object, IValueCallback
    {
        public TaskCompletionSource<string> Response { get; set; }
        public ValueCallback()
        {
            Response = new TaskCompletionSource<string>();
        }
    }
}
