/*
 * Declares an Android activity with a fixed label and the Holo light theme, whose creation runs
 * only the base Activity setup.
 */
using Android.App;
using Android.OS;
using CyriLia.Framework.Log;
using MvvmCross.IoC;
using Android.Widget;

namespace CyriLia.Framework.Manager.Purchase
{
    [Activity(Label = "Minhas Compras", Theme = "@android:style/Theme.Holo.Light")]
    public class RestorePurchaseActivity : Activity
    {
        private ListView productListView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
