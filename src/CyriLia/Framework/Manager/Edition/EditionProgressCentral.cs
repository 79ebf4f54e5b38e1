/*
 * Reports which editions are downloading, and whether there are any, by querying stored
 * EditionModel rows whose DownloadStatus is Downloading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Edition
{
    /// <summary>
    /// The editions whose download is under way, as the stored editions say.
    /// </summary>
    public class EditionProgressCentral : IEditionProgressCentral
    {
        private readonly IRepository repository;

        public EditionProgressCentral(IRepository repository)
        {
            this.repository = repository;
        }

        public async Task<bool> DownloadingEdition()
        {
            return (await Downloading().ConfigureAwait(false)).Count > 0;
        }

        public List<IEditionModel> ListEditionsDonnloading()
        {
            // Waits synchronously on the same query that the asynchronous check uses.
            return Downloading().Result;
        }

        private async Task<List<IEditionModel>> Downloading()
        {
            // The query runs on the concrete EditionModel, and the results are cast to the
            // interface for callers.
            var editions = await repository.Execute<EditionModel>(e => e.DownloadStatus == EditionDownloadStatus.Downloading).ConfigureAwait(false);
            return editions.Cast<IEditionModel>().ToList();
        }
    }
}
