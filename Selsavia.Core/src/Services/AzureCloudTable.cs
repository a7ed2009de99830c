/*
 * Implements ICloudTable on the mobile client's online table for T. Every call goes straight to
 * the server, and filters, ordering and paging become part of the query the client sends.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Models;

namespace Selsavia.Core.Services
{
    /// <summary>
    /// Online table of T on the mobile client; date-ordered reads are newest first.
    /// </summary>
    public class AzureCloudTable<T> : ICloudTable<T> where T : TableData
    {
        private readonly MobileServiceClient _client;
        private readonly IMobileServiceTable<T> _table;

        public AzureCloudTable(MobileServiceClient client)
        {
            _client = client;
            _table = client.GetTable<T>();
        }

        public async Task<T> CreateItemAsync(T item)
        {
            await _table.InsertAsync(item);
            // This is the same instance passed in, returned once the insert completes.
            return item;
        }

        public Task<T> ReadItemAsync(string id)
        {
            return _table.LookupAsync(id);
        }

        /// <summary>
        /// Null while a video has neither its branded file nor its GIF (still processing).
        /// </summary>
        public async Task<T> ReadDownloadableItemAsync(string id)
        {
            var item = await _table.LookupAsync(id);
            // Only VideoDetail items are checked; any other T is returned as found. A video with a
            // GIF but no branded file is still returned.
            return item is VideoDetail video && string.IsNullOrEmpty(video.BrandedVideoFileUri) && string.IsNullOrEmpty(video.GifUri) ? null : item;
        }

        public async Task<T> UpdateItemAsync(T item)
        {
            await _table.UpdateAsync(item);
            return item;
        }

        public Task DeleteItemAsync(T item)
        {
            return _table.DeleteAsync(item);
        }

        public Task<List<T>> ReadAllItemsAsync()
        {
            return _table.ToListAsync();
        }

        public Task<List<T>> ReadItemsAsyncWhere(Expression<Func<T, bool>> condition)
        {
            return _table.Where(condition).ToListAsync();
        }

        public Task<List<T>> SmartReadItemsAsyncWhereWithPaging(Expression<Func<T, bool>> condition, Expression<Func<T, DateTimeOffset?>> orderbydate, int first, int number)
        {
            // The order is applied before paging, so first = 20 and number = 10 gives the 21st to
            // 30th newest items.
            return _table.Where(condition).OrderByDescending(orderbydate).Skip(first).Take(number).ToListAsync();
        }

        public Task<List<T>> SmartReadItemsAsyncWhere(Expression<Func<T, bool>> condition, Expression<Func<T, DateTimeOffset?>> orderbydate, int number)
        {
            return _table.Where(condition).OrderByDescending(orderbydate).Take(number).ToListAsync();
        }

        public Task<List<VideoDetail>> ReadVideoDetailsByPassageRefAsync(string passageRef)
        {
            // This ignores T and _table and always queries the VideoDetail table, newest first.
            return _client.GetTable<VideoDetail>().Where(v => v.VerseId == passageRef).OrderByDescending(v => v.CreatedAt).ToListAsync();
        }
    }
}
