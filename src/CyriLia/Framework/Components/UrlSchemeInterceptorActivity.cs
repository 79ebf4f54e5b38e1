/*
 * Android activity that receives the OAuth redirect URI through its intent filter, forwards it to
 * the authenticator of the resolved auth service, and closes itself immediately.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross;
using CyriLia.Framework.Authentication;


namespace CyriLia.Framework.Components
{
    [IntentFilter(new[] {"android.intent.action.VIEW"}
    , DataScheme = "vellaren.com.br.mm"
    , DataPath = "/oauth2redirect"
    , Categories = new[] {"android.intent.category.DEFAULT", "android.intent.category.BROWSABLE"})]
    [Activity(Label = "UrlSchemeInterceptorActivity", NoHistory = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class UrlSchemeInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Intent.Data carries the redirect URI that was opened. When no authenticator is set,
            // the URI is dropped.
            System.Uri uri = new System.Uri(Intent.Data.ToString());
            Mvx.Resolve<IAuthService>().Authenticator?.OnPageLoading(uri);

            // Finishing right away, together with NoHistory, keeps this activity off the back
            // stack.
            Finish();
        }
    }
}
