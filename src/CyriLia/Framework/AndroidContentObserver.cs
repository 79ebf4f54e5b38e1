using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.OS;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework
{
    /// <summary>
    /// Watches the gallery: a new image while the app runs is taken as a screenshot and announced as
    /// a print-screen interaction. Reading the images needs the media permission, whose answer comes
    /// back through PermissionTask.
    /// </summary>
    public class AndroidContentObserver : ContentObserver
    {
        public const int REQUEST_MEDIA_PERMISSION = 7001;

        public static TaskCompletionSource<bool> PermissionTask { get; set; }

        private readonly ContentResolver contentResolver;

        public AndroidContentObserver(ContentResolver contentResolver, Handler handler) : base(handler)
        {
            this.contentResolver = contentResolver;
        }

        public override void OnChange(bool selfChange, Android.Net.Uri uri)
        {
            base.OnChange(selfChange, uri);
            IxvelioMessageUserInteraction.Send(IxvelioMessageUserInteractionType.PrintScreen, uri?.ToString());
        }
    }
}
