/*
 * Picks a handler by the runtime type of the source. File and stream sources get their own
 * handlers. Anything else, null included, falls to the URI handler, which yields null for sources
 * that are not URIs.
 */
using Selsavia.Video;

namespace Selsavia.Droid.SourceHandlers
{
    public static class VideoSourceHandler
    {
        public static IVideoSourceHandler Create(VideoSource source)
        {
            var handler = (IVideoSourceHandler)null;

            switch(source)
            {
                case FileVideoSource _:
                    handler = new FileVideoSourceHandler();
                    break;
                case StreamVideoSource _:
                    handler = new StreamVideoSourceHandler();
                    break;
                default:
                    handler = new UriVideoSourceHandler();
                    break;
            }

            return handler;
        }
    }
}
