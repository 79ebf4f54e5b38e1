/*
 * Wraps a PopoverView anchored to an Android view and shows it over the application root view
 * group. Setup must run first, because it creates the popover and subscribes to orientation
 * messages. ShowPopover bridges this object's events onto the popover, converts the origin rect
 * and arrow enum, and shows it through LayoutUtil.ExecuteInUI. An orientation-change message
 * dismisses the popover without animation, and Dispose undoes the subscription and subscribers.
 */
using System;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using CyriLia.Framework.Utils;
using CyriLia.Framework.Components.Popover;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class IxvelioAndroidPopover : ICorePopover
    {
        private PopoverView popover;

        public event Action PopoverWillShow;

        public event Action PopoverDidShow;

        public event Action PopoverWillDismiss;

        public event Action PopoverDidDismiss;

        public void Dispose()
        {
            if (this.popover != null)
            {
                this.UnwatchDeviceRotation();
                this.popover.Dispose();
                this.popover = null;
            }

            // Clears this object's own event subscribers whether or not Setup ever ran.
            ClassUtilities.UnsubscribeAllEvents(this);
        }

        public void Setup(object data)
        {
            // The data must be an Android View; any other object makes the cast throw
            // InvalidCastException.
            Android.Views.View origin = (Android.Views.View)data;

            origin.Clickable = true;
            
            this.popover = new PopoverView(Android.App.Application.Context, origin);

            // subscribe for orientation changes
            this.WatchDeviceRotation();
        }

        // auto dismiss popover when device orientation changes
        private MvxSubscriptionToken orientationToken;

        private void WatchDeviceRotation()
        {
            this.orientationToken = this.Messenger.Subscribe<IxvelioMessageInteraction>(msg =>
            {
                if (msg.Type == IXVELIOMessageType.WillUpdateInterfaceOrientation)
                {
                    this.DissmissPopover(false);
                }
            });
        }

        private void UnwatchDeviceRotation()
        {
            this.Messenger.Unsubscribe<IxvelioMessageInteraction>(this.orientationToken);
        }

        // helper
        private IMvxMessenger Messenger
        {
            // Resolved again on every access, so subscribe and unsubscribe both use whatever
            // messenger the container currently returns.
            get { return Mvx.IoCProvider.Resolve<IMvxMessenger>(); }
        }

        public void SetContentSize(int width, int height)
        {
            ICoreSize screenSize = this.DeviceInfo.GetScreenSize();

            // Each dimension is capped at the screen size, so an adjusted width of 1200 on a
            // screen 1080 wide becomes 1080.
            var _width = Math.Min(screenSize.Width, this.DeviceInfo.AdjustDpi(width));
            var _height = Math.Min(screenSize.Height, this.DeviceInfo.AdjustDpi(height));

            popover.setContentSizeForViewInPopover(new Android.Graphics.Point(_width, _height));
        }

        private IDeviceInfo DeviceInfo
        {
            get { return Mvx.IoCProvider.Resolve<IDeviceInfo>(); }
        }

        public void ShowPopover(ICoreRect originRect, PopoverArrow arrowDirections, bool animated)
        {
            var parent = IxvelioApplication.RootView as Android.Views.ViewGroup;

            if (parent == null)
            {
                return;
            }

            // A forwarder is only attached when the event already has subscribers at show time;
            // each forwarder invokes the current delegate, so handlers added later to an already
            // non-null event are still reached.
            if (this.PopoverWillShow != null)
            {
                this.popover.PopoverWillShow += () =>
                {
                    this.PopoverWillShow?.Invoke();
                };
            }
            if (this.PopoverDidShow != null)
            {
                this.popover.PopoverDidShow += () =>
                {
                    this.PopoverDidShow?.Invoke();
                };
            }
            if (this.PopoverWillDismiss != null)
            {
                this.popover.PopoverWillDismiss += () =>
                {
                    this.PopoverWillDismiss?.Invoke();
                };
            }
            if (this.PopoverDidDismiss != null)
            {
                this.popover.PopoverDidDismiss += () =>
                {
                    this.PopoverDidDismiss?.Invoke();
                };
            }
            // Android's Rect takes right and bottom edges, so x=10 and width=100 give left 10 and
            // right 110.
            var x = originRect.AdjustDpi ? this.DeviceInfo.AdjustDpi(originRect.X) : originRect.X;
            var y = originRect.AdjustDpi ? this.DeviceInfo.AdjustDpi(originRect.Y) : originRect.Y;
            var width = originRect.AdjustDpi ? this.DeviceInfo.AdjustDpi(originRect.Width) : originRect.Width;
            var height = originRect.AdjustDpi ? this.DeviceInfo.AdjustDpi(originRect.Height) : originRect.Height;
            var elementRect = new Android.Graphics.Rect(x, y, x + width, y + height);

            // Any PopoverArrow value not matched below keeps the any-direction default.
            var arrowDirection = PopoverView.PopoverArrowDirectionAny;
            if (arrowDirections == PopoverArrow.DirectionAny)
            {
                arrowDirection = PopoverView.PopoverArrowDirectionAny;
            }
            else if (arrowDirections == PopoverArrow.DirectionDown)
            {
                arrowDirection = PopoverView.PopoverArrowDirectionDown;
            }
            else if (arrowDirections == PopoverArrow.DirectionUp)
            {
                arrowDirection = PopoverView.PopoverArrowDirectionUp;
            }
            else if (arrowDirections == PopoverArrow.DirectionLeft)
            {
                arrowDirection = PopoverView.PopoverArrowDirectionLeft;
            }
            else if (arrowDirections == PopoverArrow.DirectionRight)
            {
                arrowDirection = PopoverView.PopoverArrowDirectionRight;
            }

            LayoutUtil.ExecuteInUI(() => this.popover.ShowPopoverFromRectInViewGroup(parent, elementRect, arrowDirection, animated));
        }

        /// <summary>
        /// Also called from the orientation subscription; if the popover was never created, nothing
        /// happens.
        /// </summary>
        public void DissmissPopover(bool animated)
        {
            if (this.popover != null)
            {
                LayoutUtil.ExecuteInUI(() => this.popover.DissmissPopover(animated));
            }
        }
    }
}
