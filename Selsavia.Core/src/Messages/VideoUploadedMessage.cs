/*
 * Messenger notice carrying a RecordedVideo and whether its upload succeeded, both set at
 * construction.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Models;

namespace Selsavia.Core.Messages
{
    public class VideoUploadedMessage : MvxMessage
    {
        public RecordedVideo Video { get; set; }
        public bool Success { get; set; }

        public VideoUploadedMessage(object sender, RecordedVideo video, bool success) : base(sender)
        {
            Success = success;
            Video = video;
        }
    }
}
