/*
 * Messenger notice reporting whether processing of a VideoDetail succeeded; both values are set at
 * construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Models;

namespace Selsavia.Core.Messages
{
    public class VideoProcessedMessage : MvxMessage
    {
        public VideoDetail Video { get; set; }
        public bool Success { get; set; }

        public VideoProcessedMessage(object sender, VideoDetail video, bool success) : base(sender)
        {
            Success = success;
            Video = video;
        }
    }
}
