using System.Threading;
using System.Threading.Tasks;
using Selsavia.Video;

namespace Selsavia.Droid.SourceHandlers
{
    /// <summary>
    /// Turns a video source into a path or address the native player can open; null when it can't.
    /// </summary>
    public interface IVideoSourceHandler
    {
        Task<string> LoadVideoAsync(VideoSource source, CancellationToken cancellationToken = default(CancellationToken));
    }
}
