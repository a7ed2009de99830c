/*
 * Returns the absolute URI string of a UriVideoSource, or null for any other source or a null Uri.
 * No network access happens here.
 */
using Selsavia.Video;
using System.Threading;
using System.Threading.Tasks;

namespace Selsavia.Droid.SourceHandlers
{
    public sealed class UriVideoSourceHandler : IVideoSourceHandler
    {
        public async Task<string> LoadVideoAsync(VideoSource source, CancellationToken cancellationToken = new CancellationToken())
        {
            string path = null;

            if (source is UriVideoSource uriVideoSource && uriVideoSource.Uri != null)
            {
                path = uriVideoSource.Uri.AbsoluteUri;
            }

            return await Task.FromResult(path);
        }
    }
}
