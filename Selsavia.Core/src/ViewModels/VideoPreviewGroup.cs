/*
 * A list of video tiles with a group name and a load-more flag. Without an explicit name, the
 * group takes the VerseId of the first tile's model, or "--" when the list is empty.
 */
using System.Linq;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels
{
    public class VideoPreviewGroup : MvxObservableCollection<VideoPreview>
    {
        public string Name { get; private set; }
        public bool CanLoadMore { get; set; }

        public VideoPreviewGroup(MvxObservableCollection<VideoPreview> videoList, bool canLoadMore = true) : base(videoList)
        {
            if (videoList.Any())
                Name = videoList[0].Model.VerseId;
            else
                Name = "--";

            CanLoadMore = canLoadMore;
        }

        public VideoPreviewGroup(string name, MvxObservableCollection<VideoPreview> videoList, bool canLoadMore = true) : base(videoList)
        {
            Name = name;
            CanLoadMore = canLoadMore;
        }
    }
}
