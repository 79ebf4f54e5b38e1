/*
 * Registers a non-exported FileProvider whose authority is the application id, a dot and Sufix,
 * reading its shareable paths from the shared_file_paths XML resource and letting callers grant
 * temporary URI permissions.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

namespace CyriLia.Framework.Manager.Content
{
    [ContentProvider(new string[] { "${applicationId}."+ Sufix }, Exported = false, GrantUriPermissions = true)]
    [MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/shared_file_paths")]
    public class CustomFileProvider : FileProvider
    {
        // Code that builds content URIs must use the same authority string declared in the
        // ContentProvider attribute, or the provider lookup fails.
        public const string Sufix = "fileProvider.provider";
        public const string Authoriry = "${applicationId}";

        public CustomFileProvider()
        {

        }

    }
}
