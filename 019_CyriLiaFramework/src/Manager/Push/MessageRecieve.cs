using System.Runtime.CompilerServices;
using Android.Util;
using Android.App;
using CyriLia.Framework.Model.Protocol;
using Android.Content;
using CyriLia.Framework.Managers;

namespace CyriLia.Framework.Manager.Push
{
}
