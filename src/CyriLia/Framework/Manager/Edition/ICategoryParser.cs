/*
 * Declares a single asynchronous parse from a JSON string to a category list.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Edition
{
    public interface ICategoryParser
    {
        Task<List<ICategoryModel>> ParseCategories(string json);
    }
}
