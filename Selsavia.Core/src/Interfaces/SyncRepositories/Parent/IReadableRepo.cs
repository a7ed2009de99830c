using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces.SyncRepositories.Parent
{
    /// <summary>
    /// Pulls from the server and queries the local copy.
    /// </summary>
    public interface IReadableRepo<T>
    {
        /// <summary>
        /// The queryId argument names the pull; null is the default.
        /// </summary>
        Task PullAsync(string queryId = null);

        /// <summary>
        /// Pulls only items matching the condition.
        /// </summary>
        Task PullAsyncWhere(
            string queryId,
            Expression<Func<T, bool>> condition);

        Task<List<T>> GetItemsAsync();

        Task<List<T>> GetItemsWhereAsync(Expression<Func<T, bool>> predicate);
    }
}
