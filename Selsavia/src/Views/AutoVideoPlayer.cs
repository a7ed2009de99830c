/*
 * A video player view that adds nothing to BaseVideoPlayer except a parameterless constructor.
 */
using Selsavia.Video;

namespace Selsavia.Views
{
    public class AutoVideoPlayer : BaseVideoPlayer
    {
        public AutoVideoPlayer() 
        {
        }
    }
}
