/*
 * Wraps a SQLite table query, held either as an asynchronous or a synchronous query depending on
 * which constructor built it, behind the IQuery interface. Where, OrderBy, OrderByDescending and
 * Take each narrow the stored query and return the same object, so calls can be chained before
 * Count, AsList or enumeration runs the query. Each method picks the async query when it is set
 * and falls back to the sync one otherwise.
 */
using SQLite;
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;

namespace CyriLia.Framework.Repository
{
    public class Query<TModel> : IQuery<TModel>
    where TModel : class, new()
    {
        /// <summary>
        /// Only one of these two fields is set by the chosen constructor, and every method tests
        /// tableQuery for null to decide which to use.
        /// </summary>
        AsyncTableQuery<TModel> tableQuery;
        TableQuery<TModel> tableQuerySync;

        public Query(AsyncTableQuery<TModel> tableQuery)
        {
            this.tableQuery = tableQuery;
        }

        public Query(TableQuery<TModel> tableQuery)
        {
            this.tableQuerySync = tableQuery;
        }
        public async System.Threading.Tasks.Task<int> Count()
        {
            int count = 0;
            if (tableQuery != null)
            {
                count = await tableQuery.CountAsync();
            }
            else
            {
                count = tableQuerySync.Count();
            }
            return count;
        }

        public IEnumerator<TModel> GetEnumerator()
        {

            // Blocks on AsList, so the whole result is loaded into a list before enumeration
            // starts.
            return AsList().Result.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return AsList().Result.GetEnumerator();
        }

        public IQuery<TModel> Take(int count)
        {
            if (tableQuery != null)
            {
                // The underlying Take returns a new query, so the field is reassigned, and chained
                // calls keep changing this same instance.
                tableQuery = tableQuery.Take(count);
            }
            else
            {
                tableQuerySync = tableQuerySync.Take(count);
            }
            return this;
        }

        public IQuery<TModel> OrderBy<R>(Expression<Func<TModel, R>> orderExpr)
        {
            if (tableQuery != null)
            {
                tableQuery = tableQuery.OrderBy(orderExpr);
            }
            else
            {
                tableQuerySync = tableQuerySync.OrderBy(orderExpr);
            }
            return this;
        }

        public IQuery<TModel> OrderByDescending<R>(Expression<Func<TModel, R>> orderExpr)
        {
            if (tableQuery != null)
            {
                tableQuery = tableQuery.OrderByDescending(orderExpr);
            }
            else
            {
                tableQuerySync = tableQuerySync.OrderByDescending(orderExpr);
            }
            return this;
        }

        public IQuery<TModel> Where(Expression<Func<TModel, bool>> expression)
        {
            if (tableQuery != null)
            {
                tableQuery = tableQuery.Where(expression);
            }
            else
            {
                tableQuerySync = tableQuerySync.Where(expression);
            }
            return this;
        }

        public async System.Threading.Tasks.Task<List<TModel>> AsList()
        {
            if (tableQuery != null)
            {
                // ConfigureAwait(false) lets the continuation run off the caller's context, so
                // GetEnumerator's blocking .Result does not wait on a context that its own await
                // needs.
                return await tableQuery.ToListAsync().ConfigureAwait(false);

            }
            else
            {
                // Enumerating the synchronous query runs it and copies its rows into a new list.
                return new List<TModel>(tableQuerySync);
            }
        }

        public void Dispose()
        {
            // With both fields null, every method falls to the sync branch and hits a null query,
            // so the instance must not be used after this.
            tableQuery = null;
            tableQuerySync = null;
        }

        ~Query()
        {
        }
    }
}
