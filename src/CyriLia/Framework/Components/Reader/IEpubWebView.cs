/*
 * A controller for a web-hosted reader page. Content is given as HTML to LoadData, with an
 * optional base directory and a start percent defaulting to 0, and is then moved with
 * LoadAtPercent or ShowChapter. Load end, active pages and new highlights come back through
 * assignable callback properties.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Reader
{
    public interface IEpubWebView : ICoreViewController
    {
        float PercentLoad { get; set; }

        Action EndLoad { get; set; }

        Action<List<string>> ActivePagesUpdated { get; set; }

        Action<IHighlightEpubModel> NewHighlight { get; set; }

        /// <summary>
        /// Assignable Func taking two ints and returning a bool, unlike the other callbacks, which
        /// return nothing.
        /// </summary>
        Func<int, int, bool> ReadingProgressUpdated { get; set; }

        Task<string> ExecuteScript(string script);

        void LoadData(string html, string baseDirectory = null, float percent = 0);

        void LoadAtPercent(float percent, bool animated = false);

        Task ShowChapter(string chapter);

        void SetHorizontalNavigationSettings();

        int TotalPages();

        int CurrentPage();

        void Unload();
    }
}
