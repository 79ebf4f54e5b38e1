/*
 * Contract for a mask shown over a page view while it downloads, with a progress value.
 */
using System;

namespace CyriLia.Framework.Components.Page
{
    public interface IPageDownloadMaksView : IDisposable
    {
        IPageView PageView { get; set; }

        int DownloadProgress { get; set; }

        void ShowDownloadMask();

        void RemoveDownloadMask(bool animated = true);
    }
}
