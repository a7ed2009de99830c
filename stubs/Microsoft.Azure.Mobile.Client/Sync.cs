// Stand-in for the Azure Mobile Apps offline sync (not the real library): sync tables write the local store and
// queue operations; PushAsync sends the queue to /tables/{Table}; PullAsync pushes first, then merges the server rows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceLocalStore
    {
        Task DeleteAsync(MobileServiceTableQueryDescription query);
    }

    public interface IMobileServiceSyncContext
    {
        IMobileServiceLocalStore Store { get; }
        bool IsInitialized { get; }
        long PendingOperations { get; }
        Task InitializeAsync(IMobileServiceLocalStore store);
        Task PushAsync();
        Task PushAsync(CancellationToken cancellationToken);
    }

    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task<List<T>> ToListAsync();
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
        Task DeleteAsync(T instance);
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query);
        Task PullAsync(string queryId, IMobileServiceTableQuery<T> query, CancellationToken cancellationToken);
        Task PurgeAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken);
    }

    public class MobileServiceLocalStoreException : Exception
    {
        public MobileServiceLocalStoreException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(IList<MobileServiceTableOperationError> errors)
        {
            Errors = new ReadOnlyCollection<MobileServiceTableOperationError>(errors);
        }

        public ReadOnlyCollection<MobileServiceTableOperationError> Errors { get; }
    }

    public class MobileServicePushFailedException : Exception
    {
        internal MobileServicePushFailedException(MobileServicePushCompletionResult pushResult, Exception innerException)
            : base("Push operation has failed. See the PushResult for details.", innerException)
        {
            PushResult = pushResult;
        }

        public MobileServicePushCompletionResult PushResult { get; }
    }

    // A queued operation the server refused; the three calls settle it.
    public class MobileServiceTableOperationError
    {
        private readonly MobileServiceSyncContext _context;
        private readonly string _operationId;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, JObject operation, HttpStatusCode status, JObject result)
        {
            _context = context;
            _operationId = MobileServiceJson.Id(operation);
            TableName = (string)operation["tableName"];
            Item = (JObject)operation["item"].DeepClone();
            Status = status;
            Result = result;
        }

        public HttpStatusCode? Status { get; }
        public string TableName { get; }
        public JObject Item { get; }
        public JObject Result { get; }

        public Task UpdateOperationAsync(JObject item)
        {
            _context.Settle(_operationId, TableName, item, keepOperation: true);
            return Task.CompletedTask;
        }

        public Task CancelAndUpdateItemAsync(JObject item)
        {
            _context.Settle(_operationId, TableName, item, keepOperation: false);
            return Task.CompletedTask;
        }

        public Task CancelAndDiscardItemAsync()
        {
            _context.Settle(_operationId, TableName, Item, keepOperation: false, discard: true);
            return Task.CompletedTask;
        }
    }

    internal sealed class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private const string Operations = "__operations";
        private readonly MobileServiceClient _client;
        private readonly SemaphoreSlim _pushGate = new SemaphoreSlim(1, 1);
        private MobileServiceSQLiteStore _store;

        public MobileServiceSyncContext(MobileServiceClient client)
        {
            _client = client;
        }

        public MobileServiceClient Client => _client;
        public IMobileServiceLocalStore Store => _store;
        public bool IsInitialized => _store != null;
        public long PendingOperations => _store == null ? 0 : _store.Rows(Operations).Count;

        internal MobileServiceSQLiteStore LocalStore => _store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        public Task InitializeAsync(IMobileServiceLocalStore store)
        {
            // Any store that is not a MobileServiceSQLiteStore is refused here with
            // ArgumentException, while the Azure library's InitializeAsync accepts any
            // IMobileServiceLocalStore implementation.
            _store = store as MobileServiceSQLiteStore ?? throw new ArgumentException("Only MobileServiceSQLiteStore is supported.", nameof(store));
            return Task.CompletedTask;
        }

        public Task PushAsync()
        {
            return PushAsync(CancellationToken.None);
        }

        public async Task PushAsync(CancellationToken cancellationToken)
        {
            var store = LocalStore;
            await _pushGate.WaitAsync(cancellationToken);
            try
            {
                var errors = new List<MobileServiceTableOperationError>();
                foreach (var operation in store.Rows(Operations).OrderBy(o => (long)o["sequence"]))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var kind = (string)operation["kind"];
                    var item = (JObject)operation["item"];
                    var path = "tables/" + operation["tableName"];
                    var itemPath = path + "/" + Uri.EscapeDataString((string)operation["itemId"]);
                    try
                    {
                        var answer = kind == "insert" ? await _client.SendAsync(HttpMethod.Post, path, item, cancellationToken)
                            : kind == "update" ? await _client.SendAsync(new HttpMethod("PATCH"), itemPath, item, cancellationToken, (string)item["version"])
                            : await _client.SendAsync(HttpMethod.Delete, itemPath, null, cancellationToken, (string)item["version"]);
                        Complete(operation, answer as JObject);
                    }
                    catch (MobileServiceInvalidOperationException e)
                    {
                        JObject result = null;
                        try
                        {
                            result = MobileServiceJson.Parse(await e.Response.Content.ReadAsStringAsync()) as JObject;
                        }
                        catch (Exception)
                        {
                        }
                        errors.Add(new MobileServiceTableOperationError(this, operation, e.Response.StatusCode, result ?? new JObject()));
                    }
                    catch (HttpRequestException e)
                    {
                        throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), e);
                    }
                    catch (MobileServiceLocalStoreException e)
                    {
                        throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), e);
                    }
                }
                if (errors.Count > 0)
                {
                    throw new MobileServicePushFailedException(new MobileServicePushCompletionResult(errors), null);
                }
            }
            finally
            {
                _pushGate.Release();
            }
        }

        internal bool HasPending(string table)
        {
            return LocalStore.Rows(Operations).Any(o => (string)o["tableName"] == table);
        }

        // Writes the local row and queues the operation, merged with one already queued for the same item.
        internal void Enqueue(string table, string kind, JObject row)
        {
            var store = LocalStore;
            var id = MobileServiceJson.Id(row);
            lock (store.Gate)
            {
                var operations = store.Rows(Operations);
                var operation = operations.FirstOrDefault(o => (string)o["tableName"] == table && (string)o["itemId"] == id);
                if (operation == null)
                {
                    operation = new JObject
                    {
                        ["id"] = Guid.NewGuid().ToString(),
                        ["sequence"] = operations.Count == 0 ? 1 : operations.Max(o => (long)o["sequence"]) + 1,
                        ["kind"] = kind,
                        ["tableName"] = table,
                        ["itemId"] = id
                    };
                }
                else if ((string)operation["kind"] != "insert")
                {
                    operation["kind"] = kind == "delete" ? "delete" : "update";
                }
                if ((string)operation["kind"] == "insert" && kind == "delete")
                {
                    store.Delete(Operations, MobileServiceJson.Id(operation));
                }
                else
                {
                    operation["item"] = row;
                    store.Upsert(Operations, operation);
                }
                if (kind == "delete")
                {
                    store.Delete(table, id);
                }
                else
                {
                    store.Upsert(table, row);
                }
                store.Save();
            }
        }

        // Server rows of a pull: items with queued local changes keep their local copy.
        internal void Merge(string table, IEnumerable<JObject> rows)
        {
            var store = LocalStore;
            lock (store.Gate)
            {
                var pending = new HashSet<string>(store.Rows(Operations).Where(o => (string)o["tableName"] == table).Select(o => (string)o["itemId"]));
                foreach (var row in rows.Where(r => !pending.Contains(MobileServiceJson.Id(r))))
                {
                    if ((bool?)row["deleted"] == true)
                    {
                        store.Delete(table, MobileServiceJson.Id(row));
                    }
                    else
                    {
                        store.Upsert(table, row);
                    }
                }
                store.Save();
            }
        }

        internal void Purge(string table, IEnumerable<JObject> rows)
        {
            var store = LocalStore;
            lock (store.Gate)
            {
                foreach (var row in rows)
                {
                    store.Delete(table, MobileServiceJson.Id(row));
                }
                store.Save();
            }
        }

        internal void Settle(string operationId, string table, JObject item, bool keepOperation, bool discard = false)
        {
            var store = LocalStore;
            lock (store.Gate)
            {
                var operation = store.Lookup(Operations, operationId);
                if (operation != null && keepOperation)
                {
                    operation["item"] = item;
                    store.Upsert(Operations, operation);
                }
                else
                {
                    store.Delete(Operations, operationId);
                }
                if (discard)
                {
                    store.Delete(table, MobileServiceJson.Id(item));
                }
                else if (!(keepOperation && (string)operation?["kind"] == "delete"))
                {
                    store.Upsert(table, item);
                }
                store.Save();
            }
        }

        // A sent operation leaves the queue unless the item changed meanwhile; the server's row replaces the local one.
        private void Complete(JObject sent, JObject answer)
        {
            var store = LocalStore;
            lock (store.Gate)
            {
                var current = store.Lookup(Operations, MobileServiceJson.Id(sent));
                if (current != null && JToken.DeepEquals(current, sent))
                {
                    store.Delete(Operations, MobileServiceJson.Id(sent));
                    if (answer != null && (string)sent["kind"] != "delete")
                    {
                        store.Upsert((string)sent["tableName"], answer);
                    }
                }
                else if (current != null && (string)current["kind"] == "insert")
                {
                    current["kind"] = "update";
                    current["item"]["version"] = answer?["version"];
                    store.Upsert(Operations, current);
                }
                store.Save();
            }
        }
    }

    internal sealed class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext _context;
        private readonly string _name = typeof(T).Name;

        public MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            _context = context;
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T>(_ => Task.FromResult<IEnumerable<JObject>>(_context.LocalStore.Rows(_name)));
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);

        public Task<List<T>> ToListAsync() => CreateQuery().ToListAsync();

        public Task InsertAsync(T instance)
        {
            var row = MobileServiceJson.ToRow(instance);
            if (string.IsNullOrEmpty(MobileServiceJson.Id(row)))
            {
                row["id"] = Guid.NewGuid().ToString();
                MobileServiceJson.Populate(instance, new JObject { ["id"] = row["id"] });
            }
            _context.Enqueue(_name, "insert", row);
            return Task.CompletedTask;
        }

        public Task UpdateAsync(T instance)
        {
            _context.Enqueue(_name, "update", MobileServiceJson.ToRow(instance));
            return Task.CompletedTask;
        }

        public Task DeleteAsync(T instance)
        {
            _context.Enqueue(_name, "delete", MobileServiceJson.ToRow(instance));
            return Task.CompletedTask;
        }

        public Task PullAsync(string queryId, IMobileServiceTableQuery<T> query)
        {
            return PullAsync(queryId, query, CancellationToken.None);
        }

        /// <summary>
        /// This stub ignores queryId: every pull fetches the whole table in one GET and applies the
        /// query on the client. The Azure library instead uses queryId to remember the last
        /// updatedAt for incremental pulls, and sends the query to the server with paging.
        /// </summary>
        public async Task PullAsync(string queryId, IMobileServiceTableQuery<T> query, CancellationToken cancellationToken)
        {
            if (_context.HasPending(_name))
            {
                await _context.PushAsync(cancellationToken);
            }
            var rows = await _context.Client.SendAsync(HttpMethod.Get, "tables/" + _name, null, cancellationToken) as JArray ?? new JArray();
            _context.Merge(_name, ((MobileServiceTableQuery<T>)query).Select(rows.OfType<JObject>()));
        }

        /// <summary>
        /// This stub ignores queryId. In the Azure library, a purge given a queryId also resets the
        /// incremental-pull state stored for that query.
        /// </summary>
        public Task PurgeAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken)
        {
            var table = typeof(U).Name;
            if (_context.HasPending(table))
            {
                throw new InvalidOperationException("The table cannot be purged because it has pending operations.");
            }
            _context.Purge(table, ((MobileServiceTableQuery<U>)query).Select(_context.LocalStore.Rows(table)));
            return Task.CompletedTask;
        }
    }
}
