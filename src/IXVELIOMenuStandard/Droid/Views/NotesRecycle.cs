/*
 * Lists pin notes in a BaseRecycle and defines the row for one. Bind shows the note text at once
 * and fills the page label once its title has loaded. A tap or the view button looks up the note's
 * page and goes there. The remove button deletes the note after confirmation, then raises Deleted.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Model;
using IXVELIOMenuStandard.Droid.Base;

namespace IXVELIOMenuStandard.Droid.Views
{
    /// <summary>
    /// The pin notes of the edition: page and text of each.
    /// </summary>
    public class NotesRecycle : BaseRecycle<IAnnotationModel, NoteListItem>
    {
        public NotesRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public NotesRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
        }

        public NotesRecycle(Context ctx) : base(ctx)
        {
        }
    }

    /// <summary>
    /// One pin note: a tap (or its view button) opens its page; its remove button deletes it once
    /// the user confirms.
    /// </summary>
    public class NoteListItem : BaseRecycleItem<IAnnotationModel>
    {
        private TextView PageLabel { get; set; }
        private TextView UserContent { get; set; }
        private IAnnotationModel Model { get; set; }

        public NoteListItem() : base(global::Android.App.Application.Context)
        {
            Inflate(Context, Resource.Layout.NoteItem, this);
            PageLabel = FindViewById<TextView>(Resource.Id.note_page_label);
            UserContent = FindViewById<TextView>(Resource.Id.userContent);
            FindViewById<View>(Resource.Id.note_btn_view).Click += OnView;
            FindViewById<View>(Resource.Id.note_btn_remove).Click += OnRemove;
            Click += OnView;
        }

        public override async void Bind(IAnnotationModel model)
        {
            base.Bind(model);
            Model = model;

            UserContent.Text = model.Content;
            // The label is cleared so a reused row does not show the previous note's page while
            // the new title loads.
            PageLabel.Text = null;
            var title = await DataUtilities.PageTitle(model);
            // Another Bind may have run during the await; the title is set only if this row still
            // holds the same note.
            if (Model == model)
                PageLabel.Text = title;
        }

        private async void OnView(object sender, EventArgs e)
        {
            if (Model == null)
                return;

            // A note carries only its page-set id, so the page model is looked up before
            // navigating, unlike highlights, whose model is passed directly.
            var page = await DataUtilities.FromPageset(Model.PageSetId);
            SystemUtilities.ChangeMenuVisibleStatus(false);
            await SharedUtilities.SharedUtilities.GoToPage(page);
        }

        private async void OnRemove(object sender, EventArgs e)
        {
            var model = Model;
            // The model is captured before awaiting the confirmation, so the note that was tapped
            // is the one deleted even if the row is rebound meanwhile.
            if (model == null || !await SharedUtilities.SharedUtilities.ConfirmDelete())
                return;

            await DataUtilities.Delete(model);
            Deleted?.Invoke();
        }
    }
}
