/*
 * Handles the Android side of PDF text selection: ShowSelectionOptions opens a native popup menu
 * anchored to the selected view and sends each chosen item to a highlight, note or copy action.
 * The note item runs AddHighlight and then passes the new model to Edit, which opens a highlight
 * editor. Copying asks the active service for the selected text, puts it on the system clipboard,
 * shows a toast and then clears the selection. The optionsPopover field is shared by
 * CreateSelectionOptions, OptionSelected and Dispose, and each of them can clear it.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Components.Popover;
using CyriLia.Framework.Utilities;
using MvvmCross;
using Uri = Android.Net.Uri;

namespace CyriLia.Framework.Components.Pdf
{
    [InstanceIoC(SpecificType = typeof(ICorePdfMaker))]
    public class IxvelioAndroidPdfMaker : CorePdfMaker
    {
        /// <summary>
        /// Set to null on dismiss, when an option is selected and on disposal, so each reader
        /// checks it for null first.
        /// </summary>
        ICorePopover optionsPopover;
        Speak speak;
        private IHighlightPdfModel model;

        /// <summary>
        /// speak is only created when the application context implements IController. Otherwise it
        /// stays null.
        /// </summary>
        public IxvelioAndroidPdfMaker(ICorePDF pdfView) : base(pdfView)
        {
            var controller = Android.App.Application.Context as IController;
            if (controller == null)
                return;

            // TopController must be an Activity, because the cast throws InvalidCastException
            // otherwise and construction fails.
            Android.App.Activity context = (Android.App.Activity)controller.TopController;
            this.speak = new Speak(context);
        }

        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs first, then the popover is disposed and the field is cleared, so a
            // second Dispose call skips it.
            base.Dispose(disposing);

            if (optionsPopover != null)
            {
                optionsPopover.Dispose();
                optionsPopover = null;
            }
        }

        protected override void ShowSelectionOptions(ICoreView target, ICoreRect targetRect = null)
        {
            // A null target, or one with no native Android view, gets no menu.
            var view = target?.NativeView<Android.Views.View>();
            if (view == null)
                return;

            // The menu is built with the application context and anchored to the target view.
            var popupMenu = new Android.Widget.PopupMenu(Android.App.Application.Context.ApplicationContext, view);
            popupMenu.Inflate(CyriLia.Framework.Resource.Layout.PdfOptions);

            // "Note" first creates the highlight, then opens it for editing; "Copy" copies the
            // selected text.
            popupMenu.MenuItemClick += async (sender, e) =>
            {
                // An item id that matches none of the three checks below falls through and does
                // nothing.
                var id = e.Item.ItemId;


                if (id == Resource.Id.highlight)
                {
                    await AddHighlight();
                    return;
                }

                if (id == Resource.Id.note)
                {
                    // This local shadows the model field, so Edit gets the highlight that was just
                    // created.
                    var model = await AddHighlight();
                    Edit(model);
                    return;
                }

                if (id == Resource.Id.copy)
                    CopyText();

            };



            popupMenu.Show();
        }



        private IList<ICoreButton> CreateTextSelectionButtons(int buttonWidth, int buttonHeight)
        {

            return new List<ICoreButton>();
        }

        ICorePopover CreateSelectionOptions(ICoreView coreView, int width, int height)
        {
            // Both the popover and the screen size are resolved from the IoC container each time
            // this is called.
            var popover = Mvx.IoCProvider.Resolve<ICorePopover>();
            var screenSize = Mvx.IoCProvider.Resolve<IDeviceInfo>().GetScreenSize();

            // Clearing the field on dismiss stops OptionSelected from dismissing an already closed
            // popover.
            popover.PopoverDidDismiss += () =>
            {
                optionsPopover = null;
            };

            popover.Setup(coreView.NativeView<object>());

            // Content size is capped at the screen size.
            popover.SetContentSize(Math.Min(width, screenSize.Width), Math.Min(height, screenSize.Height));

            return popover;
        }

        private void OptionSelected(Action action)
        {
            {
                // The popover is closed before the action runs.
                if (optionsPopover != null)
                {
                    optionsPopover.DissmissPopover(true);
                    optionsPopover = null;
                }

                action();
            }
        }

        protected override async void CopyText()
        {
            var text = "";
            // Without a service or selection, an empty string is copied.
            if (ActiveService != null && Selection != null)
            {
                // The service turns the selection into text for the current page only.
                text = await ActiveService.TextSelected(Selection, currentPage);
            }

            var clipboard = (ClipboardManager)Android.App.Application.Context.GetSystemService(
                Context.ClipboardService);

            // Text stuff is deprecated as of API 11
            if ((int)Build.VERSION.SdkInt >= 11)
            {
                // "RPD" is only the clip label, and the copied content is the text.
                ClipData clip = ClipData.NewPlainText("RPD", text);
                clipboard.PrimaryClip = clip;

            }
            else
            {
#pragma warning disable 618
                clipboard.Text = text;
#pragma warning restore 618
            }


            // The toast is shown even when the copied text is empty.
            Toast.MakeText(IxvelioApplication.CurrentActivity, "Texto copiado para a área de transferêcia", ToastLength.Short).Show();
            // The selection is cleared once the text is on the clipboard.
            RemoveSelection();
        }

        public override void Edit(IHighlightPdfModel model)
        {


            // The editor only opens when the application context implements IController.
            if (!(Android.App.Application.Context is IController controller))
                return;

            // Each call creates a new editor view and sets it up with the model before showing it.
            var highlightPopover = new HighlightAndroidView();
            highlightPopover.Setup(model);

            highlightPopover.Show();

        }

        public override void Edit(IAnnotationModel model)
        {
            
        }
    }
}
