/*
 * Messenger notice that an upload of the carried RecordedVideo has started.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Models;

namespace Selsavia.Core.Messages
{
    public class VideoUploadStartedMessage : MvxMessage
    {
        public RecordedVideo Video { get; set; }

        public VideoUploadStartedMessage(object sender, RecordedVideo video) : base(sender)
        {
            Video = video; ;
        }
    }
}
