/*
 * Lists highlights in a BaseRecycle and defines the row that shows one. The constructor inflates
 * the layout and wires the buttons and the row tap. Bind fills the texts and colour, then loads
 * the page title asynchronously. The handlers either open the page, or delete the highlight after
 * confirmation and then raise Deleted.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Model;
using IXVELIOMenuStandard.Droid.Base;

namespace IXVELIOMenuStandard.Droid.Views
{
    /// <summary>
    /// The highlights of the edition (PDF or EPUB): the marked text, the note and the colour.
    /// </summary>
    public class HighlightsRecycle : BaseRecycle<IHighlightBaseModel, HighlightListItem>
    {
        public HighlightsRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public HighlightsRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
        }

        public HighlightsRecycle(Context ctx) : base(ctx)
        {
        }
    }

    /// <summary>
    /// One highlight: a tap (or its view button) opens its page; its remove button deletes it
    /// once the user confirms.
    /// </summary>
    public class HighlightListItem : BaseRecycleItem<IHighlightBaseModel>
    {
        private TextView PageLabel { get; set; }
        private View ColorView { get; set; }
        private TextView ReferenceContent { get; set; }
        private TextView UserContent { get; set; }
        private IHighlightBaseModel Model { get; set; }

        public HighlightListItem() : base(global::Android.App.Application.Context)
        {
            Inflate(Context, Resource.Layout.AnnotationItem, this);
            PageLabel = FindViewById<TextView>(Resource.Id.note_page_label);
            ColorView = FindViewById<View>(Resource.Id.color);
            ReferenceContent = FindViewById<TextView>(Resource.Id.referenceContent);
            UserContent = FindViewById<TextView>(Resource.Id.userContent);
            // The view button and a tap anywhere on the row both run OnView.
            FindViewById<View>(Resource.Id.note_btn_view).Click += OnView;
            FindViewById<View>(Resource.Id.note_btn_remove).Click += OnRemove;
            Click += OnView;
        }

        public override async void Bind(IHighlightBaseModel model)
        {
            base.Bind(model);
            Model = model;

            ReferenceContent.Text = model.ReferenceContent;
            UserContent.Text = model.UserContent;
            if (!string.IsNullOrEmpty(model.Color))
                ColorView.SetBackgroundColor(Color.ParseColor(model.Color));

            // Clearing the label first keeps a reused row from showing the previous highlight's
            // title while the new one loads.
            PageLabel.Text = null;
            var title = await DataUtilities.PageTitle(model);
            // Rows are reused, so another Bind may run during the await; the title is applied only
            // if this row still holds the model it was loaded for.
            if (Model == model)
                PageLabel.Text = title;
        }

        private async void OnView(object sender, EventArgs e)
        {
            // Model is null until the first Bind, so a tap before binding does nothing.
            if (Model == null)
                return;

            SystemUtilities.ChangeMenuVisibleStatus(false);
            await SharedUtilities.SharedUtilities.GoToPage(Model);
        }

        private async void OnRemove(object sender, EventArgs e)
        {
            // Model is copied before the confirmation dialog is awaited, so a rebind while the
            // dialog is open cannot change which highlight gets deleted.
            var model = Model;
            if (model == null || !await SharedUtilities.SharedUtilities.ConfirmDelete())
                return;

            await DataUtilities.Delete(model);
            // Deleted is raised only after the delete finishes; a declined confirmation or a null
            // model returns before either step.
            Deleted?.Invoke();
        }
    }
}
