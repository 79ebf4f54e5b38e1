namespace CyriLia.Framework.Repository.Search
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Full-text search over the database file that SetDatabaseFile selects; call it before Search.
    /// </summary>
    public interface ISearchRepository : System.IDisposable
    {
        /// <summary>
        /// Procura os dados de la banca instalada no dispositivo
        /// </summary>
        /// <param name="userQuery">User query.</param>
        Task<List<ISearchResult>> Search (string userQuery);

        /// <summary>
        /// Procura um resultado de busca a partir de page_set_id
        /// </summary>
        /// <returns>ISearchResult</returns>
        /// <param name="PageSetId">Page set id.</param>
        Task<ISearchResult> SearchFromPage (int PageSetId);

        /// <summary>
        /// seta o arquivo DB a ser usado na busca
        /// </summary>
        /// <returns><c>true</c>, if database file was set, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        Task<bool> SetDatabaseFile (string path);

        /// <summary>
        /// Clears the current search state.
        /// </summary>
        void CleanSearch ();
    }
}
