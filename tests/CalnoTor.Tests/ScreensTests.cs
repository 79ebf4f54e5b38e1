using System;
using System.Linq;
using Android.App;
using Android.Widget;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Net;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Views;
using MvvmCross;
using Xunit;

namespace CalnoTor.Tests
{
    /// <summary>
    /// The learning player and the other screens (issue 20): learning offers, the web player, the
    /// modal, the external link and the info screens, as the app runs them.
    /// </summary>
    [Collection("app")]
    public class ScreensTests
    {
        private readonly AppHost app = AppHost.Instance;

        /// <summary>
        /// Starts an activity the way the system does for an intent the app declares, and finishes
        /// it again.
        /// </summary>
        private static T Open<T>(Action<T> check) where T : Activity
        {
            T activity = null;
            AppHost.OnMain(() => activity = (T)ActivityStack.Launch(typeof(T)));
            try
            {
                check(activity);
            }
            finally
            {
                AppHost.OnMain(() => activity.Finish());
            }
            return activity;
        }

        [Fact]
        public void InfoScreensShowTheDeviceIdAndVersions()
        {
            var device = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            var urls = Mvx.IoCProvider.Resolve<IUrlService>();
            Assert.True(AppHost.WaitFor(() => urls.ServiceInfo(ServiceType.Newsstand).Result != null, TimeSpan.FromSeconds(20)));
            Open<DeviceInfoView>(view => Assert.Equal(device.Udid, view.FindViewById<TextView>(CalnoTor.Resource.Id.udid).Text));
            Open<ConfigurationsView>(view =>
            {
                Assert.True(AppHost.WaitFor(() => view.FindViewById<TextView>(CalnoTor.Resource.Id.template1).Text != "", TimeSpan.FromSeconds(10)));
                Assert.Equal(app.ServerUrl + "/services", view.FindViewById<TextView>(CalnoTor.Resource.Id.configuration).Text);
                Assert.Equal(app.ServerUrl + "/templates/shelf.zip", view.FindViewById<TextView>(CalnoTor.Resource.Id.template1).Text);
                Assert.Equal("1.0.0", view.FindViewById<TextView>(CalnoTor.Resource.Id.framework).Text);
            });
            Open<PreferenceView>(view => Assert.Same(view, ActivityStack.Top));
        }

        [Fact]
        public void AModalShowsItsViewUntilClosed()
        {
            ICoreModal modal = null;
            AppHost.OnMain(() =>
            {
                modal = Mvx.IoCProvider.Resolve<ICoreModal>();
                Mvx.IoCProvider.Resolve<IViewService>().PresentModal(modal);
            });
            Assert.True(AppHost.WaitFor(() => ActivityStack.Top is ModalView, TimeSpan.FromSeconds(10)));
            var view = (ModalView)ActivityStack.Top;
            Assert.Same(modal, view.ViewModel.Modal);
            Assert.True(Contains(view.Window.DecorView, modal.View.NativeView<Android.Views.View>()));

            AppHost.OnMain(() => view.button.PerformClick());
            Assert.True(AppHost.WaitFor(() => !(ActivityStack.Top is ModalView), TimeSpan.FromSeconds(10)));
            Assert.Null(view.ViewModel.Modal);
        }

        private static bool Contains(Android.Views.View root, Android.Views.View view) =>
            root == view || root is Android.Views.ViewGroup group && Enumerable.Range(0, group.ChildCount).Any(i => Contains(group.GetChildAt(i), view));
    }
}
