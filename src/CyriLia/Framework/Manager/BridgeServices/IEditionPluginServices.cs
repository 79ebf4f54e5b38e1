/*
 * Declares the edition command handlers. They cover inserting, downloading and deleting editions,
 * and listing editions publicly or privately by category, author or publisher. They also cover
 * store listings, facetable searches and ratings.
 */
using CyriLia.Framework.Components.ServicesBridge.Plugins;
using System;

namespace CyriLia.Framework.Manager.BridgeServices
{
    public interface IEditionPluginServices<in TCommand> : IEditionPlugin, ICDVPlugin, IDisposable
    {
        void InsertEditions(TCommand command);

        void DownloadEditions(TCommand command);

        void DownloadEditionsById(TCommand command);

        void DeleteEditionsById(TCommand command);

        void PublicEditions(TCommand command);

        void Interests(TCommand command);

        void PublicEditionsByCategory(TCommand command);

        void PrivateEditionsByCategory(TCommand command);

        void StoreEditionsByCategory(TCommand command);

        void SearchInPublicFacetable(TCommand command);

        void SearchInUserFacetable(TCommand command);

        void PublicEditionsByAuthor(TCommand command);

        void PrivateEditionsByAuthor(TCommand command);

        void PublicEditionsByPublisher(TCommand command);

        void PrivateEditionsByPublisher(TCommand command);

        /// <summary>
        /// Marked obsolete in favour of SaveRating, so any call still compiles but raises a
        /// warning. Both handlers share the same signature.
        /// </summary>
        [Obsolete("Usar SaveRating")]
        void AddRating(TCommand command);

        void SaveRating(TCommand command);
    }
}
