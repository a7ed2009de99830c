/*
 * Messenger notice about one video download. The video and id come through the constructor, while
 * the status, download URI and local file location are public fields the publisher fills in
 * afterwards.
 */
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Repositories;
using Selsavia.Core.Models;

namespace Selsavia.Core.Messages
{
    public class VideoDownloadMessage : MvxMessage
    {

        public DownloadStatus DownloadStatus;
        public string Id;
        public string DownloadUri;
        public string DownloadedFileLocation;

        public VideoDetail Video { get; set; }

        public VideoDownloadMessage(object sender, VideoDetail video, string id) : base(sender)
        {
            Video = video;
            Id = id;
        }
    }
}
