/*
 * Six settable actions each receive an edition list: all, local, public, private, store and by
 * category. GetEditionsFromCategory instead returns its list as an awaited result.
 */
namespace CyriLia.Framework.Workflow 
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using CyriLia.Framework.Model;

    public interface IEditionWorkflow : IDisposable
    {
        Action<List<IEditionModel>> AllEditionsList { get; set; }
        Action<List<IEditionModel>> EditionLocal { get; set; }
        Action<List<IEditionModel>> EditionPublic { get; set; }
        Action<List<IEditionModel>> EditionPrivate { get; set; }
        Action<List<IEditionModel>> EditionStore { get; set; }
        Action<List<IEditionModel>> EditionFromCategory { get; set; }

        Task<List<IEditionModel>> GetEditionsFromCategory(string categoryName);

        /// <summary>
        /// Synchronous: takes a list and returns a list of the same element type.
        /// </summary>
        List<IEditionModel> UniqueEditionInstance(List<IEditionModel> list);
    }
}
