using System.Runtime.CompilerServices;
using Android.Util;
using Android.App;
using Android.Content;

namespace CyriLia.Framework.Manager.Push
{
}
