using CyriLia.Framework.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using CyriLia.Framework.Net;
using System;

namespace CyriLia.Framework.Manager.Epub
{
	/// <summary>
	/// Access to e-book files, chapters, settings and reading progress.
	/// </summary>
	public interface IEpubService
	{
        /// <summary>
        /// Hook that can change the download request before an e-book is fetched.
        /// </summary>
        Func<IDownloadArgs, IEditionModel, Task<IDownloadArgs>> PrepareContentRequest{ get; set; }
		/// <summary>
		/// Prepares the service for the edition; the result reports success.
		/// </summary>
		Task<bool> Initialize(IEditionModel model);
        Task<Stream> EpubStream(IEditionModel edition);
        Task<List<IEpubChapter>> Chapters(IEditionModel edition);
        Task<List<IEpubContent>> Contents(IEditionModel model);

        Task<IEpubSettingsModel> Settings();
        Task<bool> UpdateSettings(IEpubSettingsModel settings);

        Task<IEditionHistoryReading> LastRead(IEditionModel edition);
        /// <summary>
        /// Stores the chapter and how far into it the reader has gone.
        /// </summary>
        Task RegisterChapterRead(IEditionModel edition, IEpubChapter chapter, float progressPercent);

        Task<Stream> DownloadEpub(IEditionModel model);
        Task<bool> IsDownloaded(IEditionModel model);
        /// <summary>
        /// A file of the book by its key (its path in the book), or null when the book has none such.
        /// </summary>
        Task<Stream> Resource(IEditionModel model, string file);
	}
}
