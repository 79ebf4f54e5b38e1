/*
 * Hosts a transparent SkiaSharp canvas inside a custom container so an annotation layer can be
 * drawn and touched on Android. The constructor builds the container, adds a full-size canvas to
 * it, and wires the paint, touch and intercept handlers. It then puts the container in place of
 * the core view's native view, when a core view exists. Touches are taken only while the rich mode
 * is not Disabled, and each gesture is passed to the base class's InitEvent, UpdatePosition and
 * InteractionEnd.
 */
using System;
using CyriLia.Framework.Model;
using CyriLia.Framework.Modules;
using NorvaNex.Android.Views;
using NorvaNex.Wrapper;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Timers;
using Android.Content;
using Android.Graphics;
using Android.Views;
using CyriLia.Framework;

namespace NorvaNex.Android
{
    [CyriLia.Framework.IxvelioModuleAttributeIoCAttribute(SpecificType = typeof(ILayerComponent))]
    public class LayerComponentAndroid : NorvaNex.LayerComponent
    {
        SKCanvasView Canvas { get; set; }
        public CustomContainer Container { get; set; }

        /// <summary>
        /// The container, the canvas and all handlers are set up before View is checked, so they
        /// exist even when the native view swap is skipped.
        /// </summary>
        public LayerComponentAndroid()
        {
            Container = new CustomContainer(global::Android.App.Application.Context);

            Canvas = new SKCanvasView(global::Android.App.Application.Context);
            Container.InterceptTouch += InterceptTouch;
            Canvas.PaintSurface += DrawCanvas;
            Canvas.SetBackgroundColor(Color.Transparent);
            var matchParent = ViewGroup.LayoutParams.MatchParent;


            Canvas.Touch += Canvas_Touch;
            Container.AddView(Canvas, matchParent, matchParent);
            // With no core view the container is built but never attached, so nothing it draws is
            // shown.
            if (View == null)
            {
                System.Console.WriteLine("View do core não criada");
                return;
            }
            View.ReplaceNativeView<CustomContainer>(Container);
        }

        /// <summary>
        /// Lets the container claim touches whenever annotating is on, meaning any mode other than
        /// Disabled.
        /// </summary>
        bool InterceptTouch()
        {
            return RichOptions.RichMode != RichMode.Disabled;
        }

        /// <summary>
        /// The canvas and snapshot are nulled after disposal, so a later UpdateLayout's
        /// null-conditional invalidate does nothing.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Canvas?.Dispose();
            Canvas = null;
            CanvasSnapshot?.Dispose();
            CanvasSnapshot = null;
        }

        void Canvas_Touch(object sender, global::Android.Views.View.TouchEventArgs e)
        {
            if (RichOptions.RichMode == RichMode.Disabled)
            {
                // Leaving Handled false lets the touch reach the views below while annotating is
                // off.
                e.Handled = false;
                return;
            }
            e.Handled = true;
            var motionEvent = e.Event;
            // ActionMasked strips the pointer-index bits, so the cases below match for any
            // pointer, while x and y come from the first pointer, relative to the canvas.
            var motionAction = motionEvent.ActionMasked;

            var x = motionEvent.GetX();
            var y = motionEvent.GetY();

            switch (motionAction)
            {

                case MotionEventActions.Down:
                    InitEvent(x, y);
                    break;

                case MotionEventActions.Move:
                    UpdatePosition(x, y);
                    break;

                // Up, Cancel and Outside all end the interaction, so an interrupted gesture still
                // closes its stroke.
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    InteractionEnd(x, y);
                    break;

            }
        }

        public override void UpdateLayout()
        {
            base.UpdateLayout();
            // PostInvalidate queues a redraw, which can be requested from off the UI thread.
            Canvas?.PostInvalidate();
        }
    }
}
