/*
 * Carries one call from the page to a native plugin: the plugin class name, the action name, the
 * string arguments and the callback id that any reply must use.
 */
using CyriLia.Framework.Components.ServicesBridge.Models;
using System.Collections.Generic;
using Android.Runtime;

namespace Cordova.Droid
{
	[Preserve(AllMembers = true)]
	public class CdvCommand : ICDVCommand
	{
		public string Class { get; set; }
		public string Method { get; set; }
		public List<string> Arguments { get; set; }

		public string CallbackIdentifier { get; set; }

		public override string ToString()
		{
			return ($"class: {Class} method: {Method} args: {Arguments}");
		}
	}
}
