/*
 * Adds to the Like sync repository an async pull of the likes for one video id.
 */
using Selsavia.Core.Interfaces.SyncRepositories.Parent;
using Selsavia.Core.Models;
using System.Threading.Tasks;

namespace Selsavia.Core.Interfaces.SyncRepositories
{
    public interface ILikeRepository : IFullAccessRepo<Like>, IReadableRepo<Like>
    {
        Task PullLikeForVideo(string videoId);
    }
}
