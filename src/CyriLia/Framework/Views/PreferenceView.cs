/*
 * Settings activity that fills its window content area with a preference fragment, which loads its
 * entries from the preferences XML resource when created.
 */
using Android.App;
using Android.OS;

namespace CyriLia.Framework.Views
{
    [Activity (Label = "Configurações", Theme = "@style/PlayerAppTheme.NoActionBar", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Behind)]
    public class PreferenceView: Activity
    {
        protected override void OnCreate(Bundle savedInstanceState){
            base.OnCreate(savedInstanceState);


            // Replaces whatever occupies the content area and commits without adding the
            // transaction to the back stack.
            FragmentManager.BeginTransaction().Replace(global::Android.Resource.Id.Content, new PreferenceFrag()).Commit();
        }
    }

    public class PreferenceFrag : Android.Preferences.PreferenceFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AddPreferencesFromResource(Resource.Xml.preferences);
        }
    }
}
