// Stand-in for the Azure Mobile Apps client (not the real library): online tables and table queries. A query
// fetches the rows (from the server or the local store) and applies its where/order/skip/take on the client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> Skip(int count);
        IMobileServiceTableQuery<T> Take(int count);
        IMobileServiceTableQuery<T> IncludeTotalCount();
        Task<List<T>> ToListAsync();
        Task<IEnumerable<T>> ToEnumerableAsync();
    }

    public interface IMobileServiceTable<T> : IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
        Task DeleteAsync(T instance);
        Task<T> LookupAsync(string id);
        Task<IEnumerable<T>> ReadAsync();
        Task<IEnumerable<T>> ReadAsync(IMobileServiceTableQuery<T> query);
    }

    internal sealed class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly Func<CancellationToken, Task<IEnumerable<JObject>>> _source;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> _apply;

        public MobileServiceTableQuery(Func<CancellationToken, Task<IEnumerable<JObject>>> source, Func<IEnumerable<T>, IEnumerable<T>> apply = null)
        {
            _source = source;
            _apply = apply ?? (items => items);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            // Any predicate that compiles runs here, including ones the real client cannot turn
            // into OData and rejects with NotSupportedException.
            var test = predicate.Compile();
            return Then(items => items.Where(test));
        }

        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var key = keySelector.Compile();
            return Then(items => items.OrderBy(key));
        }

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var key = keySelector.Compile();
            return Then(items => items.OrderByDescending(key));
        }

        public IMobileServiceTableQuery<T> Skip(int count)
        {
            return Then(items => items.Skip(count));
        }

        public IMobileServiceTableQuery<T> Take(int count)
        {
            return Then(items => items.Take(count));
        }

        /// <summary>
        /// The total count is dropped here; the real client asks the server for it and exposes it
        /// on the result.
        /// </summary>
        public IMobileServiceTableQuery<T> IncludeTotalCount()
        {
            return this;
        }

        public async Task<List<T>> ToListAsync()
        {
            var rows = await _source(CancellationToken.None);
            return _apply(rows.Select(MobileServiceJson.ToItem<T>).ToList()).ToList();
        }

        public async Task<IEnumerable<T>> ToEnumerableAsync()
        {
            return await ToListAsync();
        }

        // The rows of the given ones that this query keeps, in its order.
        internal List<JObject> Select(IEnumerable<JObject> rows)
        {
            var pairs = rows.Select(r => new KeyValuePair<T, JObject>(MobileServiceJson.ToItem<T>(r), r)).ToList();
            return _apply(pairs.Select(p => p.Key)).Select(item => pairs.First(p => ReferenceEquals(p.Key, item)).Value).ToList();
        }

        private MobileServiceTableQuery<T> Then(Func<IEnumerable<T>, IEnumerable<T>> step)
        {
            var previous = _apply;
            return new MobileServiceTableQuery<T>(_source, items => step(previous(items)));
        }
    }

    internal sealed class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly MobileServiceClient _client;
        /// <summary>
        /// The path always comes from the class name here; the real client honours a DataTable or
        /// JsonObject title attribute on the model.
        /// </summary>
        private readonly string _path = "tables/" + typeof(T).Name;

        public MobileServiceTable(MobileServiceClient client)
        {
            _client = client;
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            // Each query downloads the whole table in one GET and then filters, orders and pages
            // it in memory; the real client sends these steps as OData options for the server to
            // apply. So Take(10) fetches ten rows there, but here it fetches every row and keeps
            // ten.
            return new MobileServiceTableQuery<T>(async token => ((JArray)await _client.SendAsync(HttpMethod.Get, _path, null, token) ?? new JArray()).OfType<JObject>());
        }

        /// <summary>
        /// Success here carries only a byte count, while the real event arguments carry image
        /// information and a loading result.
        /// </summary>
        public async Task InsertAsync(T instance)
        {
            var row = MobileServiceJson.ToRow(instance);
            if (string.IsNullOrEmpty(MobileServiceJson.Id(row)))
            {
                row.Remove("id");
            }
            MobileServiceJson.Populate(instance, await _client.SendAsync(HttpMethod.Post, _path, row, CancellationToken.None));
        }

        public async Task UpdateAsync(T instance)
        {
            var row = MobileServiceJson.ToRow(instance);
            var answer = await _client.SendAsync(new HttpMethod("PATCH"), _path + "/" + Uri.EscapeDataString(MobileServiceJson.Id(row)), row, CancellationToken.None, (string)row["version"]);
            MobileServiceJson.Populate(instance, answer);
        }

        public async Task DeleteAsync(T instance)
        {
            var row = MobileServiceJson.ToRow(instance);
            await _client.SendAsync(HttpMethod.Delete, _path + "/" + Uri.EscapeDataString(MobileServiceJson.Id(row)), null, CancellationToken.None, (string)row["version"]);
        }

        public async Task<T> LookupAsync(string id)
        {
            return MobileServiceJson.ToItem<T>((JObject)await _client.SendAsync(HttpMethod.Get, _path + "/" + Uri.EscapeDataString(id), null, CancellationToken.None));
        }

        public Task<IEnumerable<T>> ReadAsync()
        {
            return CreateQuery().ToEnumerableAsync();
        }

        public Task<IEnumerable<T>> ReadAsync(IMobileServiceTableQuery<T> query)
        {
            return query.ToEnumerableAsync();
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);
        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderBy(keySelector);
        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderByDescending(keySelector);
        public IMobileServiceTableQuery<T> Skip(int count) => CreateQuery().Skip(count);
        public IMobileServiceTableQuery<T> Take(int count) => CreateQuery().Take(count);
        public IMobileServiceTableQuery<T> IncludeTotalCount() => CreateQuery();
        public Task<List<T>> ToListAsync() => CreateQuery().ToListAsync();
        public Task<IEnumerable<T>> ToEnumerableAsync() => CreateQuery().ToEnumerableAsync();
    }
}

namespace Microsoft.WindowsAzure.MobileServices.Query
{
    // Names the local-store table a delete applies to (the code only clears whole tables).
    public sealed class MobileServiceTableQueryDescription
    {
        private MobileServiceTableQueryDescription(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        public static MobileServiceTableQueryDescription Parse(string tableName)
        {
            return new MobileServiceTableQueryDescription(tableName);
        }
    }
}
