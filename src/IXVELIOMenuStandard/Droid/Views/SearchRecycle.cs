/*
 * Lists search hits in a BaseRecycle and defines the row for one. Bind sets the page caption and
 * the matched excerpt synchronously, so, unlike the note and highlight rows, no late result needs
 * checking. A tap hides the menu and goes to the hit's page model.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Base;
using IXVELIOMenuStandard.Model;

namespace IXVELIOMenuStandard.Droid.Views
{
    /// <summary>
    /// The search hits: the page and the text around the match.
    /// </summary>
    public class SearchRecycle : BaseRecycle<SearchResultWrapper, SearchListItem>
    {
        public SearchRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public SearchRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
        }

        public SearchRecycle(Context ctx) : base(ctx)
        {
        }
    }

    /// <summary>
    /// One search hit; a tap opens its page.
    /// </summary>
    public class SearchListItem : BaseRecycleItem<SearchResultWrapper>
    {
        private TextView PageTitle { get; set; }
        private TextView SearchContent { get; set; }
        private SearchResultWrapper Model { get; set; }

        public SearchListItem() : base(global::Android.App.Application.Context)
        {
            Inflate(Context, Resource.Layout.SearchItem, this);
            PageTitle = FindViewById<TextView>(Resource.Id.pageTitle);
            SearchContent = FindViewById<TextView>(Resource.Id.searchContent);
            Click += OnClick;
        }

        public override void Bind(SearchResultWrapper model)
        {
            base.Bind(model);
            Model = model;

            // With no PageModel the null-conditional gives null, and the concatenation yields
            // "Página " with nothing after it.
            PageTitle.Text = "Página " + model.PageModel?.PageLabel;
            SearchContent.Text = model.ContentSubstring;
        }

        private async void OnClick(object sender, EventArgs e)
        {
            // Model stays null until the first Bind, so a tap on an unbound row does nothing.
            if (Model == null)
                return;

            // The menu is hidden before navigating, so the page opens without the menu over it.
            SystemUtilities.ChangeMenuVisibleStatus(false);
            await SharedUtilities.SharedUtilities.GoToPage(Model.PageModel);
        }
    }
}
