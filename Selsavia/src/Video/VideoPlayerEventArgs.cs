/*
 * Event arguments and states for the video player: each event carries a current time that defaults
 * to zero, and state changes add the new PlayerState. Also declares a platform-features contract
 * and a logger writing to debug output.
 */
using System;
using System.Diagnostics;

namespace Selsavia.Video
{
    public enum PlayerState
    {
        Idle,
        Loaded,
        Playing,
        Paused,
        Completed,
        Failed
    }

    public class VideoPlayerEventArgs : EventArgs
    {
        public VideoPlayerEventArgs(TimeSpan currentTime = default(TimeSpan))
        {
            CurrentTime = currentTime;
        }

        public TimeSpan CurrentTime { get; }
    }

    public class VideoPlayerStateChangedEventArgs : VideoPlayerEventArgs
    {
        public VideoPlayerStateChangedEventArgs(PlayerState currentState, TimeSpan currentTime = default(TimeSpan)) : base(currentTime)
        {
            CurrentState = currentState;
        }

        public PlayerState CurrentState { get; }
    }

    public interface IPlatformFeatures
    {
        string PackageName { get; }
        string HashSha1(string value);
        void Exit();
    }

    public static class Log
    {
        /// <summary>
        /// Debug.WriteLine is compiled only into debug builds, so release builds log nothing.
        /// </summary>
        public static void Info(string message) => Debug.WriteLine(message);
    }
}
