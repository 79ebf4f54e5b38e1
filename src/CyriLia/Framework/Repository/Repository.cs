/*
 * Keeps one shared SQLite database for the app's model types and offers async create, read, update
 * and delete calls on it, plus synchronous overloads that run inside a transaction.
 * GetSqlConnection opens the file under the device's system directory on first use, behind a
 * semaphore. On that first open it creates a table for every type Models finds by reflection.
 * InTransaction runs a caller's action on the transaction's own SQLiteConnection and registers
 * that connection under a numeric id. The overloads taking inTransactionId look that connection up
 * and return false when the id is not registered.
 */
namespace CyriLia.Framework.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using MvvmCross;
    using Notification;
    using Utilities;
    using CyriLia.Framework.Model;
    using SQLite;
    using SQLiteNetExtensions.Extensions;
    using SQLiteNetExtensionsAsync.Extensions;
    using IO;
    using System.Reflection;

    [LazySingletonIoC]
    public class Repository : IRepository
    {
        /// <summary>
        /// Maps transaction ids to the SQLiteConnection each running transaction hands to its
        /// callback; every access locks the dictionary itself.
        /// </summary>
        private Dictionary<int, SQLiteConnection> transactions;
        /// <summary>
        /// Static, so every Repository instance shares one async connection; null means the next
        /// GetSqlConnection opens the file again.
        /// </summary>
        private static SQLiteAsyncConnection sqLiteConnection;
        /// <summary>
        /// Static semaphore with a count of one that serialises opening and dropping the shared
        /// connection; the constructor creates a new one each time it runs.
        /// </summary>
        private static SemaphoreSlim connectionLock;
        /// <summary>
        /// Static counter that is incremented before use, so the first transaction gets id 2; ids
        /// below 1 are never registered.
        /// </summary>
        private static int uniqueTransactionId = 1;

        private IRDPFileSystem fileSystem;
        private IDeviceInfo deviceInfo;
        private string customDatabaseName;

        /// <summary>
        /// Resolved from the MvvmCross container on first use and cached in the field.
        /// </summary>
        private IRDPFileSystem FileSystem => fileSystem ?? (fileSystem = Mvx.IoCProvider.Resolve<IRDPFileSystem>());

        private IDeviceInfo DeviceInfo => deviceInfo ?? (deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>());

        /// <summary>
        /// Only clears the shared reference without closing it; the next database call opens a new
        /// connection through GetSqlConnection.
        /// </summary>
        public void Dispose()
        {
            sqLiteConnection = null;
        }

        public Repository()
        {
            connectionLock = new SemaphoreSlim(1);
            transactions = new Dictionary<int, SQLiteConnection>();
        }

        /// <summary>
        /// Returns the connection registered for a running transaction. It returns null for ids
        /// below 1 and for ids no longer registered, such as after the action passed to
        /// InTransaction has returned.
        /// </summary>
        private SQLiteConnection TransactionConnection(int id)
        {
            if (id < 1)
                return null;

            SQLiteConnection con = null;
            lock (transactions)
            {
                if (transactions.ContainsKey(id))
                    con = transactions[id];
            }

            return con;
        }

        /// <summary>
        /// Runs raw SQL on the shared connection and returns the row count sqlite-net reports.
        /// </summary>
        public async Task<int> ExecuteSql(string query)
        {
            var con = await GetSqlConnection().ConfigureAwait(false);
            return await con.ExecuteAsync(query).ConfigureAwait(false);
        }

        /// <summary>
        /// Points later connections at a new GUID-named file in the system directory. Clearing the
        /// shared connection under the lock makes the next GetSqlConnection open that file and
        /// create its tables.
        /// </summary>
        public async Task RandomDatabaseName()
        {
            customDatabaseName = Guid.NewGuid().ToString();
            await connectionLock.WaitAsync();
            sqLiteConnection = null;
            connectionLock.Release();
        }

        /// <summary>
        /// ResetPool drops sqlite-net's pooled connections before the database file is deleted; the
        /// path uses the current name, default or GUID.
        /// </summary>
        public async Task DestroyConnection()
        {
            await connectionLock.WaitAsync();
            try
            {
                SQLiteAsyncConnection.ResetPool();
                sqLiteConnection = null;
                var fs = Mvx.IoCProvider.Resolve<IRDPFileSystem>();
                var path = DatabasePath();

                if (await fs.File.Exists(path))
                    await fs.File.Delete(path);
            }
            finally
            {
                connectionLock.Release();
            }
        }

        private string DatabasePath()
        {
            // Without a name set by RandomDatabaseName, the fixed default file name is used.
            var dbFileName = customDatabaseName ?? "ixvelioDatabase_v2.sqlite";
            return FileSystem.Path.Combine(DeviceInfo.SystemDir, dbFileName);
        }

        /// <summary>
        /// Opens and prepares the connection once while holding the semaphore, so concurrent first
        /// calls do not both create tables. If the directory, connection or table creation fails,
        /// the error is swallowed and null is returned. CreateTable checks for null, and Get and
        /// QueryFirst turn the resulting exception into null; the other callers dereference it
        /// directly.
        /// </summary>
        private async Task<SQLiteAsyncConnection> GetSqlConnection()
        {
            await connectionLock.WaitAsync();
            if (sqLiteConnection == null)
            {
                var path = DatabasePath();

                try
                {
                    // SQLite cannot create the database file in a directory that does not exist,
                    // so the directory is created first.
                    await FileSystem.Directory.Create(DeviceInfo.SystemDir).ConfigureAwait(false);
                    // Create makes the file if it is missing; SharedCache lets connections to the
                    // same file share one cache.
                    sqLiteConnection = new SQLiteAsyncConnection(path,
                        SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.SharedCache);
                    await CreateTables(sqLiteConnection).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    //ignore
                    sqLiteConnection = null;
                }
            }

            // The release comes after the catch, so a failed open still frees the semaphore.
            connectionLock.Release();
            return sqLiteConnection;
        }

        /// <summary>
        /// Errors from the transaction, including any thrown by the action, are sent as an error
        /// system message and not rethrown. Callers therefore cannot tell from the returned task
        /// whether the work committed.
        /// </summary>
        public async Task InTransaction(Action<int> action)
        {
            try
            {
                await InternalInTransaction(action).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
        }

        /// <summary>
        /// The id passed to the action is valid only while the action runs, and the inTransactionId
        /// overloads act on that transaction's connection.
        /// </summary>
        private async Task InternalInTransaction(Action<int> action)
        {
            var conn = await GetSqlConnection();
            await conn.RunInTransactionAsync((obj) =>
             {
                 // Records whether this callback added the entry, so it removes only an entry it
                 // owns.
                 var local = false;
                 // Each callback takes the next counter value as its id. The ContainsKey check
                 // below leaves an already registered id untouched, where Add would throw.
                 uniqueTransactionId++;
                 var currentTransactionId = uniqueTransactionId;

                 lock (transactions)
                 {
                     if (!transactions.ContainsKey(currentTransactionId))
                     {
                         transactions.Add(currentTransactionId, obj);
                         local = true;
                     }
                 }

                 try
                 {
                     // An exception thrown by the action leaves the transaction, which rolls back
                     // whatever ran before the failure, and reaches InTransaction.
                     action(currentTransactionId);
                 }
                 finally
                 {
                     // Removing the entry ends the id's validity, so later calls with it return
                     // false.
                     if (local)
                     {
                         lock (transactions)
                         {
                             transactions.Remove(currentTransactionId);
                         }
                     }
                 }
             });
        }

        /// <summary>
        /// Non-recursive delete; returns true once the delete completes.
        /// </summary>
        public Task<bool> Delete<T>(T instance) where T : class, IModelBase, new()
        {
            return Delete(instance, false);
        }

        /// <summary>
        /// The recursive flag is passed to the extension library's DeleteAsync; the result is true
        /// whenever no exception is thrown.
        /// </summary>
        public async Task<bool> Delete<T>(T instance, bool recursive) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.DeleteAsync(instance, recursive).ConfigureAwait(false);
            return true;
        }

        public bool Delete<T>(T instance, int inTransactionId) where T : class, IModelBase, new()
        {
            return Delete(instance, inTransactionId, false);
        }

        /// <summary>
        /// Returns false only when the id is not a running transaction. The delete runs
        /// synchronously on that transaction's connection and rolls back with it.
        /// </summary>
        public bool Delete<T>(T instance, int inTransactionId, bool recursive) where T : class, IModelBase, new()
        {
            var connection = TransactionConnection(inTransactionId);
            if (connection == null)
                return false;

            connection.Delete(instance, recursive);
            return true;
        }

        /// <summary>
        /// A null instance returns false. Otherwise the row is inserted or replaced, and true is
        /// returned whatever row count results.
        /// </summary>
        public async Task<bool> Save<T>(T instance, bool dispatchNotification = true) where T : class, IModelBase, new()
        {
            if (EqualityComparer<T>.Default.Equals(instance, default(T)))
                return false;

            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.InsertOrReplaceAsync(instance).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Works like the async Save but on the transaction's connection; returns false for a null
        /// instance or an unregistered id.
        /// </summary>
        public bool Save<T>(T instance, int inTransactionId, bool dispatchNotification = true) where T : class, IModelBase, new()
        {
            if (EqualityComparer<T>.Default.Equals(instance, default(T)))
                return false;

            var connection = TransactionConnection(inTransactionId);

            if (connection == null)
                return false;

            connection.InsertOrReplace(instance);

            return true;
        }

        /// <summary>
        /// Inserts or replaces the object together with its related children through the extension
        /// library.
        /// </summary>
        public async Task<bool> SaveAll(IModelBase instance)
        {
            if (instance == null)
                return false;

            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.InsertOrReplaceWithChildrenAsync(instance).ConfigureAwait(false);
            return true;
        }

        public bool SaveAll(IModelBase instance, int inTransactionId)
        {
            if (instance == null)
                return false;

            var connection = TransactionConnection(inTransactionId);

            if (connection == null)
                return false;

            connection.InsertOrReplaceWithChildren(instance);

            return true;
        }

        /// <summary>
        /// sqlite-net translates the expression to SQL, so it may only use members and operators
        /// that library can translate.
        /// </summary>
        public async Task<int> Count<T>(Expression<Func<T, bool>> expresssion) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            var count = await connection.Table<T>().Where(expresssion).CountAsync().ConfigureAwait(false);
            return count;
        }

        public Task<bool> Insert<T>(T instance) where T : class, IModelBase, new()
        {
            return Insert(instance, false);
        }

        /// <summary>
        /// With recursive true, InsertWithChildrenAsync also inserts the children recursively;
        /// otherwise only the row itself is inserted.
        /// </summary>
        public async Task<bool> Insert<T>(T instance, bool recursive) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            if (recursive)
                await connection.InsertWithChildrenAsync(instance, true).ConfigureAwait(false);
            else
                await connection.InsertAsync(instance).ConfigureAwait(false);

            return true;
        }

        public bool Insert<T>(T instance, int inTransactionId) where T : class, IModelBase, new()
        {
            return Insert(instance, inTransactionId, false);
        }

        public bool Insert<T>(T instance, int inTransactionId, bool recursive) where T : class, IModelBase, new()
        {
            var connection = TransactionConnection(inTransactionId);

            if (connection == null)
                return false;

            if (recursive)
                connection.InsertWithChildren(instance, true);
            else
                connection.Insert(instance);

            return true;
        }

        public Task<bool> Update<T>(T instance) where T : class, IModelBase, new()
        {
            return Update(instance, false);
        }

        /// <summary>
        /// The recursive path updates the object together with its relationships through the
        /// extension library.
        /// </summary>
        public async Task<bool> Update<T>(T instance, bool recursive) where T : class, IModelBase, new()
        {
            var model = instance as PageModel;

            var connection = await GetSqlConnection().ConfigureAwait(false);
            if (recursive)
                await connection.UpdateWithChildrenAsync(instance);
            else
                await connection.UpdateAsync(instance);

            return true;
        }

        public bool Update<T>(T instance, int inTransactionId) where T : class, IModelBase, new()
        {
            return Update(instance, inTransactionId, false);
        }

        public bool Update<T>(T instance, int inTransactionId, bool recursive) where T : class, IModelBase, new()
        {
            var connection = TransactionConnection(inTransactionId);

            if (connection == null)
                return false;

            if (recursive)
                connection.UpdateWithChildren(instance);
            else
                connection.Update(instance);

            return true;
        }

        /// <summary>
        /// Unlike Save, the result follows the row count and is true when at least one row was
        /// written.
        /// </summary>
        public async Task<bool> InsertOrUpdate<T>(T instance, bool dispatchNotification = true) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            var result = await connection.InsertOrReplaceAsync(instance).ConfigureAwait(false);
            return result > 0;
        }

        public bool InsertOrUpdate<T>(T instance, int inTransactionId, bool dispatchNotification = true) where T : class, IModelBase, new()
        {
            var connection = TransactionConnection(inTransactionId);

            if (connection == null)
                return false;

            var result = connection.InsertOrReplace(instance);
            return result > 0;
        }

        /// <summary>
        /// Loads the relationship named by propertyName into element in place; returns false only
        /// for a null element.
        /// </summary>
        public async Task<bool> GetChild<T>(T element, string propertyName) where T : class, IModelBase, new()
        {
            if (EqualityComparer<T>.Default.Equals(element, default(T)))
                return false;

            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.GetChildAsync(element, propertyName).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Fills all relationship properties of element in place; returns false only for a null
        /// element.
        /// </summary>
        public async Task<bool> GetChildren<T>(T element) where T : class, IModelBase, new()
        {
            if (EqualityComparer<T>.Default.Equals(element, default(T)))
                return false;

            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.GetChildrenAsync(element).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Any exception, including the one sqlite-net throws when no row has the key, yields null.
        /// </summary>
        public async Task<T> Get<T>(object pk) where T : class, IModelBase, new()
        {
            T result = null;
            try
            {
                var connection = await GetSqlConnection().ConfigureAwait(false);
                result = await connection.GetAsync<T>(pk).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Unlike Get, errors here reach the caller.
        /// </summary>
        public async Task<T> GetWithChildren<T>(object pk) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            var result = await connection.GetWithChildrenAsync<T>(pk).ConfigureAwait(false);
            return result;
        }

        public async Task<bool> UpdateWithChildren<T>(T model) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection().ConfigureAwait(false);
            await connection.UpdateWithChildrenAsync(model).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Wraps the table query in Query&lt;T&gt; so it can be filtered further before it runs.
        /// </summary>
        public async Task<IQuery<T>> Query<T>() where T : class, IModelBase, new()
        {
            var conn = await GetSqlConnection().ConfigureAwait(false);
            var query = new Query<T>(conn.Table<T>());
            return query;
        }

        /// <summary>
        /// Limits the filtered query to one row; an empty result or any exception yields null.
        /// </summary>
        public async Task<T> QueryFirst<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new()
        {
            T result = default(T);
            try
            {
                var q = await Query(expression).ConfigureAwait(false);
                var listResult = await q.Take(1).AsList().ConfigureAwait(false);
                result = listResult.FirstOrDefault();
            }
            catch (Exception)
            {
            }

            return result;
        }

        public async Task<IQuery<T>> Query<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new()
        {
            var connection = await GetSqlConnection();
            var query = new Query<T>(connection.Table<T>()).Where(expression);
            return query;
        }

        public async Task<List<T>> Execute<T>(Expression<Func<T, bool>> expression) where T : class, IModelBase, new()
        {
            SQLiteAsyncConnection conn = await GetSqlConnection();
            List<T> modelsList = null;
            // Query<T> is disposed once the list has been read.
            using (var query = new Query<T>(conn.Table<T>()).Where(expression))
            {
                modelsList = await query.AsList().ConfigureAwait(false);
            }

            return modelsList;
        }

        public async Task<List<T>> Execute<T>(Expression<Func<T, bool>> expression, T model) where T : class, IModelBase, new()
        {
            SQLiteAsyncConnection conn = await GetSqlConnection();
            List<T> modelsList = null;
            using (var query = new Query<T>(conn.Table<T>()).Where(expression))
            {
                modelsList = await query.AsList().ConfigureAwait(false);
            }

            return modelsList;
        }

        /// <summary>
        /// Reads every row of T's table into memory.
        /// </summary>
        public async Task<List<T>> GetAll<T>() where T : class, IModelBase, new()
        {
            var conn = await GetSqlConnection().ConfigureAwait(false);
            return await conn.Table<T>().ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false when the shared connection could not be opened.
        /// </summary>
        internal async Task<bool> CreateTable<T>() where T : class, IModelBase, new()
        {
            var conn = await GetSqlConnection().ConfigureAwait(false);
            if (conn == null)
                return false;

            await conn.CreateTableAsync<T>().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Collects exported, non-interface classes that implement IModelBase and lack
        /// IxvelioIgnoreModelAttribute. Every one of them becomes a table.
        /// </summary>
        public List<Type> Models()
        {
            var assemblies = AssembliesUtility.IXVELIOAssemblies;
            var listModels = new List<Type>();
            foreach (var assembly in assemblies)
            {
                IEnumerable<Type> models = assembly.ExportedTypes.Where(
                    t => t.GetCustomAttributes<IxvelioIgnoreModelAttribute>().Count() == 0 &&
                         typeof(IModelBase).IsAssignableFrom(t) &&
                         t.IsInterface == false &&
                         t.IsClass == true);
                listModels.AddRange(models);
            }

            return listModels;
        }

        /// <summary>
        /// Creates tables one type at a time, ignoring errors, then once more for all types
        /// together. Only that final call's result and errors reach the caller.
        /// </summary>
        private async Task<CreateTablesResult> CreateTables(SQLiteAsyncConnection conn)
        {
            var listModels = Models();
            // First throws when no model types are found; the exception is outside the try, so it
            // reaches GetSqlConnection, which leaves the connection null.
            var firstModel = listModels.First();
            try
            {
                foreach (var modelType in listModels)
                {
                    // With AllImplicit, sqlite-net treats a property named Id as an auto-increment
                    // primary key and indexes properties whose names end in Id.
                    await conn.CreateTablesAsync(CreateFlags.AllImplicit, modelType);
                }
            }
            catch (Exception)
            {
            }
            return await conn.CreateTablesAsync(CreateFlags.AllImplicit, listModels.ToArray()).ConfigureAwait(false);
        }

    }
}
