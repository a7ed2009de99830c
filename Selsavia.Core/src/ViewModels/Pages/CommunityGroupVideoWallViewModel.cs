/*
 * Shows the video wall for one community group, loading videos for today's and yesterday's
 * passages limited to that group. The base class drives paging through PreInitGetVideos and
 * LoadMoreGetVideos. This class chooses the passage and the starting point of each page. Refresh
 * fetches the group again before resetting, so later queries use its current data.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Models;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Selsavia.Core.ViewModels.Pages
{
    public class CommunityGroupVideoWallViewModel : BaseVideoWallViewModel
    {
        private ICommunityGroupRepo _communityGroupRepo;
        private CommunityGroupViewModel _communityGroupVM;

        public static CommunityGroupVideoWallViewModel Instance { get; private set; }

        public CommunityGroupViewModel CommunityGroupVM
        {
            get => _communityGroupVM;
            set => SetProperty(ref _communityGroupVM, value);
        }

        /// <summary>
        /// True only when some member of the current group is an admin and is also the logged-in
        /// user. It reads the group on each access, so it follows a group replaced by Refresh.
        /// </summary>
        public bool IsAdmin => CommunityGroupVM.CommunityGroup.GroupMembers.Any(m => m.IsAdmin && m.UserId == _cloudService.LoggedUser.Id);

        public override string AnalyticsScreenName => "CommunityGroupVideoWall";

        public CommunityGroupVideoWallViewModel(
            CommunityGroupViewModel communityGroupVM,
            ILikeRepository likeRepository,
            ICloudService cloudService,
            ILocalPropertiesService localPropertiesService,
            INavigationController nav, 
            IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IRecordedVideoRepo recordedVideoRepo,
            IMvxMessenger messenger,
            IBibleRepo bibleRepo,
            IMemoryService memoryService,
            IVideoRepo videoRepo,
            ILanguageConverter languageConverter,
            ICommunityGroupRepo communityGroupRepo) : base(likeRepository, cloudService, localPropertiesService, nav, logProvider, navigationService, recordedVideoRepo, messenger, bibleRepo, memoryService, videoRepo, languageConverter)
        {
            Instance = this;
            _communityGroupRepo = communityGroupRepo;
            
            _communityGroupVM = communityGroupVM;
            // The group name becomes the filter text before PreInit starts the first load.
            FilterText = (_communityGroupVM.CommunityGroup.CommunityGroupName);
            PreInit(STEPS);
        }

        protected override Task<List<VideoPreview>> PreInitGetVideos(int numberToLoad)
        {
            return _videoRepo.NewestCommunityVideosByVerseId(_communityGroupVM.CommunityGroup, _passageRefToday, numberToLoad, ShowGifs);
        }

        protected override Task<List<VideoPreview>> LoadMoreGetVideos(int toAdd, int indexToLoad)
        {
            // Index 0 loads today's passage, and every other index maps to yesterday's.
            string passageRef = indexToLoad == 0 ? _passageRefToday : _passageRefYesterday;

            // With no loaded videos at that index, the first page is fetched. Otherwise paging
            // continues after the CreatedAt of the last shown video: with 5 loaded, the next toAdd
            // videos start after the 5th.
            if (PreviewsGroupsVM.PreviewsGroups.Count <= indexToLoad || !PreviewsGroupsVM.PreviewsGroups[indexToLoad].Any())
            {
                return _videoRepo.NewestCommunityVideosByVerseId(_communityGroupVM.CommunityGroup, passageRef, toAdd, ShowGifs);
            }
            else
            {
                return _videoRepo.NextCommunityVideosByVerseId(_communityGroupVM.CommunityGroup, passageRef, PreviewsGroupsVM.PreviewsGroups[indexToLoad].Last().Model.CreatedAt, toAdd, ShowGifs);
            }
        }

        protected override Task GetNewerVideos()
        {
            // Newer videos are not fetched for group walls; returning a completed task makes this
            // a no-op.
            return Task.FromResult(0);
        }

        protected override async Task Refresh()
        {
            // Order matters: the group is fetched again first so that the queries run by Reset
            // read the refreshed group.
            await ResetCommunityGroup();
            await Reset(STEPS);
        }

        private async Task ResetCommunityGroup()
        {
            string currentGroupId = _communityGroupVM.CommunityGroup.Id;
            CommunityGroup comGroup = await _communityGroupRepo.GetCommunityGroupById(currentGroupId);
            // The new view model is built from the freshly loaded group and stored in the field
            // that the video queries read.
            _communityGroupVM = new CommunityGroupViewModel(comGroup, _cloudService, _languageConverter);
        }
    }
}
