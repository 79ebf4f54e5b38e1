using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Base;
using IXVELIOMenuStandard.Model;

namespace IXVELIOMenuStandard.Droid.Views
{
    /// <summary>
    /// The summary: the sections (rich pack) or chapters (EPUB) of the edition.
    /// </summary>
    public class SummaryRecycle : BaseRecycle<SummarySectionWrapper, SummaryListItem>
    {
        public SummaryRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public SummaryRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
        }

        public SummaryRecycle(Context ctx) : base(ctx)
        {
        }
    }

    /// <summary>
    /// One section: indented by its level, in bold when it is a main one; a tap opens it.
    /// </summary>
    public class SummaryListItem : BaseRecycleItem<SummarySectionWrapper>
    {
        private const int IndentDp = 16;

        private TextView SummaryText { get; set; }
        private SummarySectionWrapper Model { get; set; }

        public SummaryListItem() : base(global::Android.App.Application.Context)
        {
            Inflate(Context, Resource.Layout.SummaryItem, this);
            SummaryText = FindViewById<TextView>(Resource.Id.summary_text);
            Click += OnClick;
        }

        public override void Bind(SummarySectionWrapper model)
        {
            base.Bind(model);
            Model = model;

            SummaryText.Text = model.SectionTitle;
            SummaryText.SetTypeface(null, model.IsMaster ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            var indent = (int)(model.Level * IndentDp * Resources.DisplayMetrics.Density);
            SummaryText.SetPadding(indent, 0, 0, 0);
        }

        /// <summary>
        /// A rich-pack section opens at its first page; an EPUB chapter by its index.
        /// </summary>
        private async void OnClick(object sender, EventArgs e)
        {
            if (Model == null)
                return;

            SystemUtilities.ChangeMenuVisibleStatus(false);
            if (Model.FirstPage != null)
                await SharedUtilities.SharedUtilities.GoToPage(Model.FirstPage);
            else
                await SharedUtilities.SharedUtilities.GoToPage(Model.PageSetId);
        }
    }
}
