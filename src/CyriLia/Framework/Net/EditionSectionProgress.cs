/*
 * Summarizes download progress for one section of pages. Process reads a page list, and each
 * counter's setter recomputes a whole-number percentage and its text form, so the displayed values
 * follow whichever counter was written last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Utilities.Enum;
namespace CyriLia.Framework.Net
{
	public class EditionSectionProgress : IEditionSectionProgress
	{
		private int totalPages;
		private int downloadedPages;

		public string Name { get; set; }

		public int TotalPages
		{
			get
			{
				return totalPages;
			}
			set
			{
				totalPages = value;
				UpdateProgress();
			}
		}

		public int DownloadedPages
		{
			get
			{
				return downloadedPages;
			}
			set
			{
				downloadedPages = value;
				UpdateProgress();
			}
		}

		public int DownloadProgress { get; set; }

		public string DownloadProgressString { get; set; }

		/// <summary>
		/// Integer division truncates: 3 downloaded of 8 gives 300 / 8 = 37, shown as "37%". When
		/// either counter is zero or negative, the result is forced to 0 and "0%", which also
		/// avoids dividing by zero.
		/// </summary>
		private void UpdateProgress()
		{
			if (DownloadedPages > 0 && TotalPages > 0)
			{
				DownloadProgress = (DownloadedPages * 100) / TotalPages;
				DownloadProgressString = DownloadProgress + "%";
			}
			else
			{
				DownloadProgress = 0;
				DownloadProgressString = "0%";
			}
		}

		/// <summary>
		/// Takes the section's name from its first page and counts its pages and the downloaded ones.
		/// </summary>
		public Task Process(List<IPageModel> pages)
		{
			Name = pages.FirstOrDefault()?.SectionName;
			TotalPages = pages.Count;
			DownloadedPages = pages.Count(page => page.DownloadStatus == EditionDownloadStatus.Downloaded);
			return Task.CompletedTask;
		}

		public override string ToString()
		{
			return string.Format("[EditionSectionProgress: Name={0}, TotalPages={1}, DownloadedPages={2}, DownloadProgress={3}, DownloadProgressString={4}]", Name, TotalPages, DownloadedPages, DownloadProgress, DownloadProgressString);
		}

	}
}
