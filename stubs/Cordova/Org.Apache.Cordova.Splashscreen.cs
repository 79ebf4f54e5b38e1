// Stand-in for cordova-plugin-splashscreen's Java API (org.apache.cordova.splashscreen, as the Xamarin binding names it).
// The app only imports the namespace; the plugin knows no action here (every call answers InvalidAction).
namespace Org.Apache.Cordova.Splashscreen
{
    public class SplashScreen : CordovaPlugin
    {
    }
}
