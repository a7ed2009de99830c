/*
 * Shows the video feed for a community group, reusing the base feed behaviour under its own
 * analytics screen name. Each construction stores itself in the static Instance, so Instance
 * refers to the most recently created feed. Closing goes through the navigation service and then
 * marks the group video wall page visible again through that wall's static instance.
 */
using Selsavia.Core.Interfaces;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Selsavia.Core.ViewModels.Pages.Tabs.VideoWall
{
    public class CommunityGroupVideoFeedViewModel : BaseVideoFeedViewModel
    {
        public static BaseVideoFeedViewModel Instance { get; private set; }

        public override string AnalyticsScreenName => "CommunityGroupVideoFeed";

        public CommunityGroupVideoFeedViewModel(IMvxMessenger messenger, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, List<VideoPreview> videoPreviews, VideoPreview selectedPreview)
            : base(messenger, cloudService, localPropertiesService, nav, logProvider, navigationService, videoPreviews, selectedPreview)
        {
            Instance = this;
        }

        protected override void Close()
        {
            NavigationService.Close(this);
            // Called after the close request so the wall is marked visible once this feed is being
            // closed.
            CommunityGroupVideoWallViewModel.Instance.SetPageIsVisible();
        }
    }
}
