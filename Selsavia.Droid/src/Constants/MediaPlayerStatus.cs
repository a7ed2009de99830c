/*
 * Lists the states a media player moves through, including an error state.
 */
namespace Selsavia.Droid.Constants
{
    public enum MediaPlayerStatus
    {
        Error,
        Idle,
        Preparing,
        Prepared,
        Playing,
        Paused,
        PlaybackCompleted
    }
}
