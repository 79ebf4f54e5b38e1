using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;

namespace IXVELIOMenuStandard.Droid.Base
{
    /// <summary>
    /// A list of one kind of row: each model is shown by a new TItem bound to it. Update replaces
    /// the models; a row that reports its model deleted drops out of the list.
    /// </summary>
    public class BaseRecycle<TModel, TItem> : RecyclerView
        where TItem : BaseRecycleItem<TModel>, new()
    {
        private readonly RecycleAdapter adapter = new RecycleAdapter();

        public BaseRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
            SetAdapter(adapter);
        }

        public BaseRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
            SetAdapter(adapter);
        }

        public BaseRecycle(Context ctx) : base(ctx)
        {
            SetAdapter(adapter);
        }

        /// <summary>
        /// Shows the models, in their order; null shows none.
        /// </summary>
        public void Update(List<TModel> models)
        {
            adapter.Models = models != null ? new List<TModel>(models) : new List<TModel>();
            adapter.NotifyDataSetChanged();
        }

        private class RecycleAdapter : Adapter
        {
            public List<TModel> Models { get; set; } = new List<TModel>();

            public override int ItemCount => Models.Count;

            public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                return new RowHolder(new TItem());
            }

            public override void OnBindViewHolder(ViewHolder holder, int position)
            {
                var item = (TItem)holder.ItemView;
                var model = Models[position];
                item.Deleted = () =>
                {
                    Models.Remove(model);
                    NotifyDataSetChanged();
                };
                item.Updated = () => NotifyDataSetChanged();
                item.Bind(model);
            }
        }

        private class RowHolder : ViewHolder
        {
            public RowHolder(View itemView) : base(itemView)
            {
            }
        }
    }
}
