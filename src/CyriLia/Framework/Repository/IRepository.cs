/*
 * Persistence contract for IModelBase types; every generic member requires a class with a public
 * parameterless constructor. Delete, Insert, Update, Save, SaveAll and InsertOrUpdate each come
 * both as a Task form that runs by itself and as a bool form taking inTransactionId.
 * InTransaction's action receives an int, the same type those inTransactionId parameters take.
 */
namespace CyriLia.Framework.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    using CyriLia.Framework.Model;

    public interface IRepository : IDisposable
    {
        /// <summary>
        /// Workarounds. Usado em alguns testes
        /// </summary>
        Task InTransaction(Action<int> action);

        /// <summary>
        /// Workarounds. Usado em alguns testes
        /// </summary>
        Task<int> ExecuteSql(string query);

        Task<bool> Delete<T>(T instance) where T : class, IModelBase, new();

        Task<bool> Delete<T>(T instance, bool recursive) where T : class, IModelBase, new();

        bool Delete<T>(T instance, int inTransactionId) where T : class, IModelBase, new();

        bool Delete<T>(T instance, int inTransactionId, bool recursive) where T : class, IModelBase, new();

        /// <summary>
        /// Obsolete without the error flag, so calls still compile but each use raises a compiler
        /// warning; dispatchNotification is true when omitted.
        /// </summary>
        [Obsolete]
        Task<bool> Save<T>(T instance, bool dispatchNotification = true) where T : class, IModelBase, new();

        [Obsolete]
        bool Save<T>(T instance, int inTransactionId, bool dispatchNotification = true) where T : class, IModelBase, new();

        /// <summary>
        /// The predicate is an expression tree, not a compiled delegate, so an implementation can
        /// inspect or translate it instead of only running it.
        /// </summary>
        Task<int> Count<T>(Expression<Func<T, bool>> expresssion) where T : class, IModelBase, new();

        [Obsolete]
        Task<bool> SaveAll(IModelBase instance);

        [Obsolete]
        bool SaveAll(IModelBase instance, int inTransactionId);

        Task<bool> Insert<T>(T instance) where T : class, IModelBase, new();

        Task<bool> Insert<T>(T instance, bool recursive) where T : class, IModelBase, new();

        bool Insert<T>(T instance, int inTransactionId) where T : class, IModelBase, new();

        bool Insert<T>(T instance, int inTransactionId, bool recursive) where T : class, IModelBase, new();

        Task<bool> Update<T>(T instance) where T : class, IModelBase, new();

        Task<bool> Update<T>(T instance, bool recursive) where T : class, IModelBase, new();

        bool Update<T>(T instance, int inTransactionId) where T : class, IModelBase, new();

        /// <summary>
        /// Because recursive has a default here, Update(x, id) binds to the two-parameter overload
        /// above, since C# prefers a candidate that needs no default arguments; this form runs only
        /// when recursive is passed.
        /// </summary>
        bool Update<T>(T instance, int inTransactionId, bool recursive = false) where T : class, IModelBase, new();

        [Obsolete]
        Task<bool> InsertOrUpdate<T>(T instance, bool dispatchNotification = true) where T : class, IModelBase, new();

        [Obsolete]
        bool InsertOrUpdate<T>(T instance, int inTransactionId, bool dispatchNotification = true) where T : class, IModelBase, new();

        /// <summary>
        /// The key is typed object, so a key of the wrong type is not caught at compile time.
        /// </summary>
        Task<T> Get<T>(object pk) where T : class, IModelBase, new();

        Task<bool> UpdateWithChildren<T>(T model) where T : class, IModelBase, new();

        Task<T> GetWithChildren<T>(object pk) where T : class, IModelBase, new();

        Task<bool> GetChildren<T>(T element) where T : class, IModelBase, new();

        Task<bool> GetChild<T>(T element, string propertyName) where T : class, IModelBase, new();

        /// <summary>
        /// Both Query overloads return an IQuery&lt;T&gt;, while Execute and GetAll hand back a
        /// List directly.
        /// </summary>
        Task<IQuery<T>> Query<T>() where T : class, IModelBase, new();

        Task<T> QueryFirst<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new();

        Task<IQuery<T>> Query<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new();

        Task<List<T>> Execute<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new();

        Task<List<T>> GetAll<T>() where T : class, IModelBase, new();
    }

    /// <summary>
    /// Constrains T only to IModelBase, without IRepository's class and new() requirements, and
    /// exposes a single predicate search.
    /// </summary>
    public interface IRepositoryModel<T> where T : IModelBase
    {
        Task<List<T>> Search(Expression<Func<T, bool>> Expression);
    }
}
