/*
 * Search reads every EditionModel from the repository, views each through IEditionModel and
 * filters in memory with the compiled expression. Any condition over the interface therefore
 * works, and none of it is turned into a database query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Repository
{
    /// <summary>
    /// Searches the stored editions with a condition written against their interface.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(IRepositoryModel<IEditionModel>))]
    public class EditionRepositoryModel : IRepositoryModel<IEditionModel>
    {
        private readonly IRepository repository;

        public EditionRepositoryModel(IRepository repository)
        {
            this.repository = repository;
        }

        public async Task<List<IEditionModel>> Search(Expression<Func<IEditionModel, bool>> expression)
        {
            var editions = await repository.GetAll<EditionModel>().ConfigureAwait(false);
            // Compiled once per call. An empty table or no match gives an empty list, not null.
            return editions.Cast<IEditionModel>().Where(expression.Compile()).ToList();
        }
    }
}
