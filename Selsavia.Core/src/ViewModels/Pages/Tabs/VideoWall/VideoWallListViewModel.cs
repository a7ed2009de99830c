using System.Collections.Generic;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Interfaces;

namespace Selsavia.Core.ViewModels.Pages.Tabs.VideoWall
{
    /// <summary>
    /// Full-size feed opened from a tile of the main video wall.
    /// </summary>
    public class VideoWallListViewModel : BaseVideoFeedViewModel
    {
        /// <summary>
        /// Holds the most recently constructed feed; each new instance replaces it.
        /// </summary>
        public static BaseVideoFeedViewModel Instance { get; private set; }

        public override string AnalyticsScreenName => "VideoWallList";

        public VideoWallListViewModel(IMvxMessenger messenger, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, List<VideoPreview> videoPreviews, VideoPreview selectedPreview)
            : base(messenger, cloudService, localPropertiesService, nav, logProvider, navigationService, videoPreviews, selectedPreview)
        {
            Instance = this;
        }

        /// <summary>
        /// Closes this feed, then tells the video wall tab that its page is visible again.
        /// </summary>
        protected override void Close()
        {
            NavigationService.Close(this);
            VideoWallTabViewModel.Instance.SetPageIsVisible();
        }
    }
}
