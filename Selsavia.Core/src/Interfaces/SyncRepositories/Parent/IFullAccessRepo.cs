/*
 * Extends the readable sync repository with async insert, update and push calls.
 */
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces.SyncRepositories.Parent
{
    public interface IFullAccessRepo<T> : IReadableRepo<T>
    {
        Task PushAsync();

        Task InsertAsync(T item);

        Task UpdateAsync(T item);
    }
}
