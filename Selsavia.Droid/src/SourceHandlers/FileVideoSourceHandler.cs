/*
 * Resolves a file video source to its path. The completed task holds null when the source is not a
 * FileVideoSource, its path is empty, or no file exists there.
 */
using Selsavia.Video;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Selsavia.Droid.SourceHandlers
{
    public sealed class FileVideoSourceHandler : IVideoSourceHandler
    {
        public Task<string> LoadVideoAsync(VideoSource source, CancellationToken cancellationToken = default(CancellationToken))
        {
            string file = null;
            if (source is FileVideoSource fileSource && !string.IsNullOrEmpty(fileSource.File) && File.Exists(fileSource.File))
            {
                file = fileSource.File;
            }
            return Task.FromResult(file);
        }
    }
}
