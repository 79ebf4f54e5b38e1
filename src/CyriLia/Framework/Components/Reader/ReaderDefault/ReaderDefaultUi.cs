/*
 * Adds a side toolbar and a single-tap gesture to a container view and slides the toolbar in and
 * out. CreateUiElements stores the container and edition model and builds the toolbar once from an
 * HTML asset path in app settings. It places the toolbar one container width to the left and
 * subscribes to messenger messages that show or hide it; taps toggle it. Taps are accepted only
 * when the edition model's Navigation flags include the current interface orientation. Dispose
 * releases the subscription, toolbar and gesture on its first call only.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using CyriLia.Framework.Components.Gestures;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Components.Reader.ReaderDefault
{
    public class ReaderDefaultUi : IDisposable
    {
        private ICoreView uiContainer;
        private IEditionModel editionModel;

        private IEditionModel EditionModel
        {
            get => editionModel;
            // On the first CreateUiElements the gesture doesn't exist yet, so CheckBarStatus
            // returns without setting Enabled.
            set
            {
                editionModel = value;
                if (editionModel != null)
                    CheckBarStatus();
            }
        }

        private bool disposed;

        private ReaderToolbar sideBar;

        private int sideBarWidth;

        private ICoreTapGestureRecognizer tapGesture;
        private IMvxMessenger Messenger => Mvx.IoCProvider.Resolve<IMvxMessenger>();

        private MvxSubscriptionToken readerSideBarToken;

        public void Dispose()
        {
            // Repeat calls do nothing.
            if (disposed)
                return;
            disposed = true;

            if (readerSideBarToken != null)
            {
                Messenger.Unsubscribe<IxvelioMessageInteraction>(readerSideBarToken);
                readerSideBarToken.Dispose();
                readerSideBarToken = null;
            }

            sideBar?.Dispose();
            tapGesture?.Dispose();

            Dispose(true);
        }

        /// <summary>
        /// Empty hook for subclasses, called after the toolbar, gesture and subscription are
        /// released.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
        }

        public async Task CreateUiElements(ICoreView container, IEditionModel model)
        {
            uiContainer = container;
            EditionModel = model;
            // The model is stored even when the container is null; the toolbar and gesture are
            // each created only once.
            if (uiContainer == null)
                return;

            if (sideBar == null)
                await CreateSideBar();

            AddTapListener();
        }

        private async Task CreateSideBar()
        {
            var device = Mvx.IoCProvider.Resolve<IDeviceInfo>();

            var barPath = AppSettings.Get<string>(ConfigType.ReaderSideBarHtmlPath);
            var barAsset = await device.ExistsAsset(barPath);

            sideBar = new ReaderSideToolbar
            {
                HtmlAsset = barAsset
            };

            var frame = uiContainer.Bounds();
            uiContainer.AddSubView(sideBar.View);
            // Starting at X = -width puts the toolbar fully off the left edge; ToggleSideBar
            // treats X == 0 as shown.
            frame.X = frame.Width * -1;
            sideBar.View.Rect = frame;

            // The token is stored for Dispose to unsubscribe; MvvmCross messenger subscriptions
            // are weak by default, so the stored token also keeps this one alive.
            if (readerSideBarToken != null)
                return;

            readerSideBarToken = Messenger.SubscribeOnMainThread<IxvelioMessageInteraction>(msg =>
            {
                if (msg.Type == IXVELIOMessageType.NAVIGATION_SHOW_TOPBAR)
                    ShowSideBar();
                else if (msg.Type == IXVELIOMessageType.NAVIGATION_HIDE_TOPBAR)
                    CloseSideBar();
            });
        }

        protected virtual void AdjustUi(InterfaceOrientation orientation)
        {
            // Resizes the toolbar, rechecks whether taps are allowed, then slides the toolbar
            // closed.
            AdjustSideBar();
            CheckBarStatus();
            CloseSideBar();
        }

        private void AdjustSideBar()
        {
            var screenFrame = Mvx.IoCProvider.Resolve<IDeviceInfo>().GetScreenSize();
            var barRect = CoreRect.Copy(sideBar.View.Rect);
            // Width and height are swapped: a 768x1024 screen gives a toolbar 1024 wide and 768
            // high.
            barRect.Width = screenFrame.Height;
            barRect.Height = screenFrame.Width;
            sideBar.View.Rect = barRect;
        }

        private void CheckBarStatus()
        {
            if (EditionModel == null || tapGesture == null)
                return;

            var device = Mvx.IoCProvider.Resolve<IDeviceInfo>();
            // HasFlag enables taps only when Navigation contains the device's current orientation
            // flag.
            var allow = EditionModel.Navigation.HasFlag(device.InterfaceOrientation);
            tapGesture.Enabled = allow;
        }

        private void AddTapListener()
        {
            if (tapGesture != null)
                return;

            tapGesture = Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
            tapGesture.NumberOfTapsRequired = 1;
            tapGesture.Handler += (a) =>
            {
                ToggleSideBar();
            };

            uiContainer.AddGesture(tapGesture);
        }

        private void ToggleSideBar()
        {
            // Only an exact X of 0 counts as shown; any other position, including mid-animation,
            // opens the toolbar.
            if (sideBar.View.Rect.X == 0)
                CloseSideBar();
            else
                ShowSideBar();
        }

        private ICoreRect SideBarPosition()
        {
            // Gives the toolbar's rectangle with the container's current size, which CloseSideBar
            // uses as the slide distance.
            var frame = uiContainer.Bounds();
            var barRect = sideBar.View.Rect;
            barRect.Height = frame.Height;
            barRect.Width = frame.Width;

            return barRect;
        }

        private void ShowSideBar()
        {
            var animations = new List<ICoreViewAnimation>
            {
                new CoreViewAnimation
                {
                    FloatValue = 0,
                    Type = CoreViewAnimationType.AxisX
                },
                new CoreViewAnimation
                {
                    FloatValue = 1,
                    Type = CoreViewAnimationType.Alpha
                }
            };

            // Slides to X 0 and fades in, with the same timing and easing as CloseSideBar.
            sideBar.View.ApplyAnimations(animations, 0.3f, 0, CoreTransition.EaseInOut);
        }

        private void CloseSideBar()
        {
            var barRect = SideBarPosition();
            var animations = new List<ICoreViewAnimation>
            {
                new CoreViewAnimation
                {
                    // Moves left by the full container width and fades out, leaving X at -width so
                    // ToggleSideBar sees it as hidden.
                    FloatValue = -barRect.Width,
                    Type = CoreViewAnimationType.AxisX
                },
                new CoreViewAnimation
                {
                    FloatValue = 0,
                    Type = CoreViewAnimationType.Alpha
                }
            };

            sideBar.View.ApplyAnimations(animations, 0.3f, 0, CoreTransition.EaseInOut);
        }
    }
}
