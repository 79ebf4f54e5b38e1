namespace CyriLia.Framework.Components.Page
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriLia.Framework.Components.Primitive;
    using CyriLia.Framework.Manager.RichPacks.SubElements;

    /// <summary>
    /// Fragments element: its Url shown as a grid of Rows by Cols images that together fill the
    /// element. Like an image it takes no sub-elements.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IElementFragment))]
    public class ElementFragment : ElementBase, IElementFragment
    {
        private ICoreView masterView;
        private readonly List<ICoreImageView> cells = new List<ICoreImageView>();

        public override ICoreView View => masterView;

        public override void CreateViews()
        {
            base.CreateViews();
            AcceptSubElement = false;

            masterView = CreateView<ICoreView>();
            masterView.Name = "ElementFragment";
        }

        /// <summary>
        /// Does nothing unless ElementInfo is a Fragments with a Url. Rows or Cols of 0 count as 1.
        /// The cells split the element's size, the last row and column taking the remainder.
        /// </summary>
        internal override Task InternalLoadContent()
        {
            var info = ElementInfo as Fragments;
            if (info == null || string.IsNullOrEmpty(info.Url) || masterView == null)
                return Task.FromResult(0);

            RemoveCells();

            var rect = ElementRect ?? masterView.Rect;
            int rows = Math.Max(1, info.Rows);
            int cols = Math.Max(1, info.Cols);

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    var cell = CreateView<ICoreImageView>(false);
                    if (cell == null)
                        return Task.FromResult(0);

                    int x = rect.Width * col / cols;
                    int y = rect.Height * row / rows;
                    int width = rect.Width * (col + 1) / cols - x;
                    int height = rect.Height * (row + 1) / rows - y;

                    cell.Name = "ElementFragment|" + row + "x" + col;
                    cell.AdjustSize = false;
                    masterView.AddSubView(cell);
                    cell.Rect = CoreRect.Make(x, y, width, height, rect.AdjustDpi);
                    cell.Load(info.Url);
                    cells.Add(cell);
                }
            }

            return Task.FromResult(0);
        }

        private void RemoveCells()
        {
            foreach (var cell in cells)
            {
                ListViewsRef.Remove(cell);
                cell.Dispose();
            }

            cells.Clear();
        }

        public override void Dispose(bool disposing)
        {
            cells.Clear();
        }
    }
}
