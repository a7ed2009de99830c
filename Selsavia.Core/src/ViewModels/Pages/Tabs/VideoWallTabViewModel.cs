/*
 * Fills the video wall with grouped previews through the base class hooks. PreInitGetVideos
 * supplies the first load, LoadMoreGetVideos pages each group, GetNewerVideos prepends to group 0,
 * and Refresh delegates to CheckAndAddNewItems. When no passage reference for today is set, each
 * of these loaders fetches prerelease videos instead. Starting a recording needs a logged-in user;
 * otherwise a popup offers signup or login, and a later login message resets the wall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Pages.Tabs.Modals;
using Selsavia.Core.ViewModels.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages.Tabs
{
    public class VideoWallTabViewModel : BaseVideoWallViewModel
    {
        /// <summary>
        /// The constructor sets this, so it refers to the most recently constructed instance.
        /// </summary>
        public static BaseVideoWallViewModel Instance {get; private set;}

        public override string AnalyticsScreenName { get { return "VideoWallTab"; } }

        public IMvxCommand SignupCommand { get; set; }
        public IMvxCommand LoginCommand { get; set; }

        /// <summary>
        /// The token is held so the weak messenger subscription to UserLoggedInEventMessage stays
        /// alive for this view model's lifetime.
        /// </summary>
        readonly MvxSubscriptionToken _userloggedInEventToken;

        public VideoWallTabViewModel(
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
            ILanguageConverter languageConverter) 
            : base(
                  likeRepository,
                  cloudService,
                  localPropertiesService,
                  nav,
                  logProvider,
                  navigationService,
                  recordedVideoRepo,
                  messenger,
                  bibleRepo,
                  memoryService,
                  videoRepo,
                  languageConverter)
        {
            Instance = this;
            OpenSortModalCommand = new MvxCommand(OpenSortModal);
            OpenFiltersModalCommand = new MvxCommand(OpenFiltersModal);
            // The modal view model is created once here. OpenFiltersModal shows it and its own
            // CloseCommand hides it.
            FiltersViewModel = new FiltersViewModel();

            _userloggedInEventToken = _messenger.SubscribeOnMainThread<UserLoggedInEventMessage>(OnUserLoggedInEvent);
            SignupCommand = new MvxCommand(Signup);
            LoginCommand = new MvxCommand(Login);

            FilterText = Mvx.IoCProvider.Resolve<ILanguageConverter>().Convert("lblShowingAll");
            // PreInit is called last, after the commands, the filters modal and the login
            // subscription are all set up.
            PreInit(STEPS);
        }

        protected override void OnStartRecord()
        {
            if(IsUserLoggedIn)
            {
                _navigationController.ShowRecord();
            }
            else
            {
                // The popup is published as a message rather than shown directly. Its two buttons
                // run SignupCommand and LoginCommand, and the VideoWall context tags where it came
                // from.
                _messenger.Publish(new BooleanChoosePopupMessage(this,
                        new BooleanChoosePopupViewModel(
                            _languageConverter.Convert("lblRegNeededTitle"),
                            _languageConverter.Convert("lblRegNeededContent"),
                            _languageConverter.Convert("btnSignUp"),
                            _languageConverter.Convert("btnAlreadySignIn"),
                            SignupCommand, 
                            LoginCommand
                            )) 
                {Context = MessageContext.VideoWall });
            }
        }

        public void Signup()
		{
			_navigationController.ShowSignup();
		}

		void Login()
		{
			_navigationController.ShowLogin();
		}

        void OnUserLoggedInEvent(UserLoggedInEventMessage obj)
        {
            // A login resets the wall. PreInitGetVideos picks a different query for a logged-in
            // user than for a guest.
            Reset(48);
        }

        void OpenSortModal()
        {
        }

        void OpenFiltersModal()
        {
            FiltersViewModel.IsVisible = true;
        }

        protected override async Task<List<VideoPreview>> PreInitGetVideos(int numberToLoad)
        {
            List<VideoPreview> videoPreviews;
            // There are three cases: no verse for today gives prerelease videos; a guest gets the
            // guest query, which ignores numberToLoad; a logged-in user gets the newest
            // numberToLoad videos for today's verse.
            if (string.IsNullOrEmpty(_passageRefToday))
            {
                videoPreviews = await _videoRepo.PrereleaseVideos(ShowGifs);
            }
            else
            {
                if (_cloudService.LoggedUser == null)
                {
                    videoPreviews = await _videoRepo.GuestVideosByVerseId(_passageRefToday, ShowGifs);
                }
                else
                {
                    videoPreviews = await _videoRepo.NewestVideosByVerseId(_passageRefToday, numberToLoad, true, ShowGifs);
                }
            }

            return videoPreviews;
        }

        protected override Task<List<VideoPreview>> LoadMoreGetVideos(int toAdd, int indexToLoad)
        {
            // Group index 0 pages today's verse, and any other index pages yesterday's verse.
            string verseId = indexToLoad == 0 ? _passageRefToday : _passageRefYesterday;
            if (string.IsNullOrEmpty(_passageRefToday))
            {
                return _videoRepo.PrereleaseVideos(ShowGifs);
            }
            else
            {
                // An existing, non-empty group continues from its last item's CreatedAt with toAdd
                // older videos. A missing or empty group starts from the newest. For example,
                // indexToLoad 1 with only group 0 present fetches the newest toAdd videos for
                // yesterday's verse.
                if (PreviewsGroupsVM.PreviewsGroups.Count > indexToLoad && PreviewsGroupsVM.PreviewsGroups[indexToLoad].Any())
                {
                    return _videoRepo.OlderVideosByVerseIdAndCreatedAt(verseId, PreviewsGroupsVM.PreviewsGroups[indexToLoad].Last().Model.CreatedAt, toAdd, ShowGifs);
                }
                else
                {
                    return _videoRepo.NewestVideosByVerseId(verseId, toAdd, true, ShowGifs);
                }
            }
        }

        protected async override Task GetNewerVideos()
        {
            if (string.IsNullOrEmpty(_passageRefToday))
            {
                var newPreviews = await _videoRepo.PrereleaseVideos(ShowGifs);
                // In prerelease mode, group 0 is replaced wholesale rather than merged.
                PreviewsGroupsVM.PreviewsGroups[0] = new VideoPreviewGroup("Today", new MvxObservableCollection<VideoPreview>(newPreviews), true);
            }
            else
            {
                // Videos newer than the newest item of group 0 are fetched; a local recording has
                // no CreatedAt and is passed over.
                var newPreviews = await _videoRepo.NewerVideosByVerseIdAndCreatedAt(_passageRefToday, PreviewsGroupsVM.PreviewsGroups[0].Max(vp => vp.Model?.CreatedAt), ShowGifs);
                // Nothing on the UI thread is touched unless the query returned at least one
                // video.
                if(newPreviews.Any())
                {
                    InvokeOnMainThread(async () =>
                    {
                        // New items are merged in only when group 0 is non-empty and every item
                        // has a model. Otherwise the group is replaced. They are taken oldest
                        // first and each is inserted at index 0, so items created at 10:00 and
                        // 10:05 end with 10:05 on top.
                        if (PreviewsGroupsVM.PreviewsGroups[0].Any() && PreviewsGroupsVM.PreviewsGroups[0].All(vp => vp.Model != null))
                        {
                            foreach (var newItem in newPreviews.OrderBy(vd => vd.Model.CreatedAt))
                            {
                                newItem.PageVisible = true;
                                newItem.SoundOn = SoundOn;
                                // Each inserted preview starts visible, uninitialized and with the
                                // wall's current sound setting.
                                newItem.Initialized = false;
                                PreviewsGroupsVM.PreviewsGroups[0].Insert(0, newItem);
                                await Task.Delay(10); //play nice, don't block UI thread though
                            }
                        }
                        else
                        {
                            PreviewsGroupsVM.PreviewsGroups[0] = new VideoPreviewGroup("Today", new MvxObservableCollection<VideoPreview>(newPreviews), true);
                        }
                    });
                }
            }
                
            // The tracked range is reset to the whole flattened list, and the view is told to
            // scroll back to the first item.
            _firstItem = 0;
            _lastItem = PreviewsGroupsVM.PreviewsCount() - 1;

            StartingIndex = 0;
            _messenger.Publish(new ScrollMessage(this, 0));
        }

        protected override Task Refresh()
        {
            return CheckAndAddNewItems(0, 12);
        }
    }
}
