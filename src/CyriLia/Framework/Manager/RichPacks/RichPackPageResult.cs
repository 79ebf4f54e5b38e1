namespace CyriLia.Framework.Manager.RichPacks
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Model;
    using MvvmCross;
    using Repository;

    /// <summary>
    /// What checking a batch of pages found: the pages whose status changed, those now waiting for
    /// download and those found already downloaded.
    /// </summary>
    public class RichPackPageResult
    {
        public List<IPageModel> PagesUpdated { get; } = new List<IPageModel>();

        public List<IPageModel> PagesToDownload { get; } = new List<IPageModel>();

        public List<IPageModel> PagesDownloaded { get; } = new List<IPageModel>();

        /// <summary>
        /// Stores the new status and request time of every updated page in one transaction.
        /// </summary>
        public async Task ProcessResult()
        {
            if (PagesUpdated.Count == 0)
                return;

            await Mvx.IoCProvider.Resolve<IRepository>().InTransaction((transactionId) =>
            {
                foreach (var page in PagesUpdated)
                {
                    page.Update(transactionId);
                }
            }).ConfigureAwait(false);
        }
    }
}
