/*
 * Runs a scrolling wall of video previews split into a "Today" group (index 0) and, once that
 * group can load no more, a second group filled from the previous passage. Subclasses do the
 * fetching through the four abstract hooks: PreInit builds group 0, LoadMore appends pages or
 * creates group 1, and CheckAndAddNewItems fetches newer items or calls Reset when the day's
 * passage reference changes. The visible range given to Init drives StartingIndex, which starts
 * Init on background tasks for previews not yet initialized. A five-second timer can switch GIF
 * previews off under memory pressure. Messenger events update group 0 in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Pages.Tabs.Modals;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages
{

    public abstract class BaseVideoWallViewModel : BaseTabbedViewModel
    {
        /// <summary>
        /// Page size: the default number of previews requested per load, the count of placeholder
        /// previews built by the constructor, and the wall size at which a guest user is limited.
        /// </summary>
        public const int STEPS = 24;

        public IMvxCommand RemainingItemsThresholdReachedCommand { get; set; }

        public IMvxCommand OpenSortModalCommand { get; set; }
        public IMvxCommand OpenFiltersModalCommand { get; set; }
        public IMvxCommand SwitchSoundCommand { get; set; }


        public bool ManuallyLoadMore { get; set; }


        /// <summary>
        /// -1 means initialization has not started yet; SetPageIsVisible sets it to 0 on its first
        /// run only when it is still -1.
        /// </summary>
        private int _startingIndex = -1;
        /// <summary>
        /// The setter ignores a value at or beyond the preview count, a value above _lastItem, and
        /// any value while progressive loading is stopped. Previews that are already initialized
        /// are skipped by recursing with value + 1. For example, if previews 0 to 2 are initialized
        /// and 3 is not, assigning 0 walks to 3 and starts Init on preview 3 on a background task.
        /// </summary>
        public int StartingIndex
        {
            get { return _startingIndex; }
            set
            {
                if (value >= PreviewsGroupsVM.PreviewsCount()) { return; }
                if (value > _lastItem) { return; }
                if (!_progressiveLoad) { return; }
                _startingIndex = value;
                if (PreviewsGroupsVM.GetVideoPreviewByWallIndex(_startingIndex).Initialized)
                {
                    // The recursion ends because each step raises the index until it reaches a
                    // preview that is not initialized, the preview count, or _lastItem.
                    StartingIndex = _startingIndex + 1;
                    return;
                }
                Task.Run(() =>
                {
                    PreviewsGroupsVM.GetVideoPreviewByWallIndex(_startingIndex).Init(this);
                });
            }
        }
        /// <summary>
        /// The subscriptions are weak, so the messenger does not keep this view model alive; the
        /// tokens are held in fields for as long as the view model exists.
        /// </summary>
        private readonly MvxSubscriptionToken _videoProcessedMessage;
        private readonly MvxSubscriptionToken _videoUploadedMessage;

        protected ILikeRepository _likeRepository;
        private IAudioService _audioService;
        private ILocalPropertiesService _localPropertiesService;
        protected IVideoRepo _videoRepo;
        private IRecordedVideoRepo _recordedVideoRepo;
        protected IMvxMessenger _messenger;
        private readonly IBibleRepo _bibleRepo;
        private IMemoryService _memoryService;
        protected ILanguageConverter _languageConverter;

        public bool PageVisible;

        /// <summary>
        /// Compared against the repository's current reference to detect a day change, which
        /// triggers Reset. A null or empty value after PreInit also stops the automatic move to the
        /// second group.
        /// </summary>
        protected string _passageRefToday;
        protected string _passageRefYesterday;

        /// <summary>
        /// Gate for StartingIndex. StopInit clears it; Init (when the range changes) and PreInit
        /// set it again.
        /// </summary>
        private bool _progressiveLoad = true;

        protected abstract Task Refresh();
        /// <summary>
        /// The returned count feeds the canLoadMore decision in PreInit, where fewer than
        /// numberToLoad previews, counting merged local thumbnails, mark group 0 as finished.
        /// </summary>
        protected abstract Task<List<VideoPreview>> PreInitGetVideos(int numberToLoad);
        /// <summary>
        /// indexToLoad is 0 or 1. A value of 1 while only one group exists asks for the first page
        /// of the second group, which LoadMore then creates.
        /// </summary>
        protected abstract Task<List<VideoPreview>> LoadMoreGetVideos(int toAdd, int indexToLoad);
        /// <summary>
        /// Called by CheckAndAddNewItems only after the passage reference is confirmed unchanged
        /// and not null.
        /// </summary>
        protected abstract Task GetNewerVideos();

        private PreviewsViewModel _previewsGroupsVM = new PreviewsViewModel();
        public PreviewsViewModel PreviewsGroupsVM
        {
            get { return _previewsGroupsVM; }
            set
            {
                SetProperty(ref _previewsGroupsVM, value);
            }
        }

        /// <summary>
        /// Also serves as LoadMore's re-entry guard. It is set before the background load starts
        /// and cleared on the main thread 500 ms after the load ends.
        /// </summary>
        private bool _isLoadingMore;
        public bool IsLoadingMore
        {
            get { return _isLoadingMore; }
            set
            {
                SetProperty(ref _isLoadingMore, value);
            }
        }

        private VideoPreview _selectedPreview;
        public VideoPreview SelectedPreview
        {
            get { return _selectedPreview; }
            set
            {
                SetProperty(ref _selectedPreview, value);
            }
        }

        private int _previewsHeight = 120;
        public int PreviewsHeight
        {
            get { return _previewsHeight; }
            set
            {
                SetProperty(ref _previewsHeight, value);
            }
        }

        private string _filterText = "";
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                SetProperty(ref _filterText, value);
            }
        }

        public int WallHeight
        {
            get { return _wallHeight; }
            set
            {
                SetProperty(ref _wallHeight, value);
            }
        }
        private int _wallHeight;

        private bool _volumeToastVisibleShown;
        private bool _volumeToastVisible;

        /// <summary>
        /// Visible range reported by the view through Init. _lastItem starts at STEPS, so the
        /// constructor builds placeholders 0 to 23. PreInit and LoadMore later reset it to the last
        /// wall index (count - 1), and Init's play loop treats it as inclusive.
        /// </summary>
        protected int _firstItem;
        protected int _lastItem = STEPS;

        public int ItemHeight { set; get; }

        /// <summary>
        /// True when there is no group collection, when there are zero or one groups, or when the
        /// last group can still load. With a single finished group it still returns true, so
        /// LoadMore can go on to create the second group; with two groups only group 1's flag
        /// decides.
        /// </summary>
        public bool CanLoadMoreElements
        {
            get
            {
                return PreviewsGroupsVM.PreviewsGroups == null ||
                      PreviewsGroupsVM.PreviewsGroups.Count() <= 1 ||
                     PreviewsGroupsVM.PreviewsGroups.LastOrDefault().CanLoadMore;
            }
        }

        private bool _soundOn = true;
        /// <summary>
        /// The setter also raises SoundImage, so the bound icon switches between the two image
        /// names.
        /// </summary>
        public bool SoundOn
        {
            get { return _soundOn; }
            set
            {
                SetProperty(ref _soundOn, value);
                RaisePropertyChanged(() => SoundImage);
            }
        }

        public string SoundImage
        {
            get
            {
                if (_soundOn) { return "soundon.png"; }
                return "soundoff.png";
            }
        }


        /// <summary>
        /// Flips the wall-wide flag, copies it onto every preview by wall index, and then starts
        /// Init for each preview on its own background task.
        /// </summary>
        void SwitchSound()
        {
            SoundOn = !SoundOn;
            for (int i = 0; i < PreviewsGroupsVM.PreviewsCount(); i++)
            {
                PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).SoundOn = SoundOn;
                // Each task needs its own copy of the index. The for-loop variable is shared, so a
                // lambda that captured i would read it after it had advanced.
                int index = i;
                Task.Run(() =>
                {
                    PreviewsGroupsVM.GetVideoPreviewByWallIndex(index).Init(this);
                });
            }
        }


        #region Smart Refresh

        /// <summary>
        /// Starts at DateTime.MinValue, so ItemsRefreshNeeded stays true until PreInit or
        /// CheckAndAddNewItems stamps it.
        /// </summary>
        private DateTime _lastRefresh;
        /// <summary>
        /// The toast can be shown only once. The first true is stored and marks it as shown; every
        /// later assignment, including false, is ignored.
        /// </summary>
        public bool VolumeToastVisible
        {
            get { return _volumeToastVisible; }
            set
            {
                if (!_volumeToastVisibleShown) { SetProperty(ref _volumeToastVisible, value); }
                if (value) { _volumeToastVisibleShown = true; }
            }
        }

        /// <summary>
        /// True when more than three minutes have passed since the last stamp. For example, 3.5
        /// minutes after a refresh it returns true, and 2 minutes after it returns false.
        /// </summary>
        public bool ItemsRefreshNeeded
        {
            get
            {
                if (DateTime.Now.Subtract(_lastRefresh).TotalMinutes > 3)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The setter also raises IsNotRefreshing, so bindings to either form update together.
        /// </summary>
        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                SetProperty(ref _isRefreshing, value);
                RaisePropertyChanged(() => IsNotRefreshing);
            }
        }

        public bool IsNotRefreshing
        {
            get
            {
                return !_isRefreshing;
            }
        }

        #endregion


        #region Memory protection

        private bool _showGifs;
        public bool ShowGifs
        {
            get { return _showGifs; }
            set
            {
                SetProperty(ref _showGifs, value);
            }
        }

        #endregion


        public BaseVideoWallViewModel(ILikeRepository likeRepository, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav,
                                      IMvxLogProvider logProvider, IMvxNavigationService navigationService, IRecordedVideoRepo recordedVideoRepo, IMvxMessenger messenger, IBibleRepo bibleRepo,
                                      IMemoryService memoryService, IVideoRepo videoRepo, ILanguageConverter languageConverter) : base(cloudService, nav, logProvider, navigationService)
        {
            // OpenSortModalCommand and OpenFiltersModalCommand are not assigned here.
            RemainingItemsThresholdReachedCommand = new MvxCommand(LoadMore);

            SwitchSoundCommand = new MvxCommand(SwitchSound);

            _likeRepository = likeRepository;
            _cloudService = cloudService;
            _localPropertiesService = localPropertiesService;
            _videoRepo = videoRepo;
            _recordedVideoRepo = recordedVideoRepo;
            _bibleRepo = bibleRepo;
            _messenger = messenger;
            _memoryService = memoryService;
            _navigationController = nav;
            _languageConverter = languageConverter;
            // Both handlers run on the main thread because they modify the bound collections in
            // group 0.
            _videoProcessedMessage = _messenger.SubscribeOnMainThread<VideoProcessedMessage>(OnNewVideoProcessed, MvxReference.Weak);
            _videoUploadedMessage = _messenger.SubscribeOnMainThread<VideoUploadedMessage>(OnNewVideoUploaded, MvxReference.Weak);

            // The memory check runs once right away and then every 5000 ms. System.Timers.Timer
            // raises Elapsed on a thread-pool thread.
            if (!_localPropertiesService.GetGifsDisabled())
            {
                CheckMemory(this, null);
                Timer memManager = new Timer
                {
                    Interval = 5000
                };
                memManager.Elapsed += CheckMemory;
                memManager.Start();
            }

            // Gives the wall a "Today" group of STEPS empty previews (indices _firstItem 0 up to
            // _lastItem 24, exclusive) so there are rows before data arrives. PreInit later
            // replaces this group.
            PreviewsGroupsVM.PreviewsGroups.Add(new VideoPreviewGroup("Today", new MvxObservableCollection<VideoPreview>(), true));
            for (int i = _firstItem; i < _lastItem; i++)
            {
                PreviewsGroupsVM.PreviewsGroups[0].Add(new VideoPreview());
            }

            // Resolved from the IoC container rather than taken as a constructor parameter.
            _audioService = Mvx.IoCProvider.Resolve<IAudioService>();

            PullToRefreshCommand = new MvxAsyncCommand(() => Refresh());
        }

        /// <summary>
        /// Chooses one of three outcomes. If max memory is below 104857600 (100 × 1024 × 1024),
        /// GIFs are turned off for this tick and an event is logged; because nothing is saved, this
        /// repeats on every tick. If usage is above 0.5 while GIFs show, they are turned off on
        /// every preview and the setting is saved, so later ticks take the final else. Otherwise
        /// GIFs are turned on.
        /// </summary>
        void CheckMemory(object sender, ElapsedEventArgs e)
        {
            if (!_localPropertiesService.GetGifsDisabled())
            {
                int minReqMemory = 104857600;
                double usageThreshold = .5;


                MemoryInfo memInfo = _memoryService.GetInfo();
                if (memInfo.MaxMemory < minReqMemory)
                {
                    ShowGifs = false;
                    // Max memory is reported rounded to millions and usage as a rounded
                    // percentage. For example, 256000000 with usage 0.6 reports "256 x 10^6" and
                    // "60".
                    Analytics.TrackEvent("GifsDisabled_LowMaxMemory", new Dictionary<string, string> { { "Max Memory", (Math.Round(memInfo.MaxMemory / 1000000.0)).ToString() + " x 10^6" },
                                                                                                      { "% Memory Used", Math.Round(memInfo.Usage() * 100).ToString() }
                                                                                                   });
                }
                else if (ShowGifs && memInfo.Usage() > usageThreshold)
                {
                    // UpdateShowGif also mutes every preview, not only hiding GIFs.
                    UpdateShowGif(false);
                    _localPropertiesService.SetGifsDisabled(true);

                    Analytics.TrackEvent("GifsDisabled_PercentMemoryUsed", new Dictionary<string, string> { { "Max Memory", (Math.Round(memInfo.MaxMemory / 1000000.0)).ToString() + " x 10^6" },
                                                                                                      { "% Memory Used", Math.Round(memInfo.Usage() * 100).ToString() }
                                                                                                   });
                }
                else
                {
                    ShowGifs = true;
                }
            }
            else
            {
                ShowGifs = false;
            }
        }

        /// <summary>
        /// _isResetting blocks overlapping resets and tells LoadMore to stop after
        /// CheckAndAddNewItems has started one. _initialized makes PreInit run only once until
        /// Reset clears it.
        /// </summary>
        protected bool _isResetting;
        private bool _initialized;
        /// <summary>
        /// Clears the wall, waits 200 ms, and rebuilds it through PreInit. Exceptions are reported
        /// to Crashes, and the guard is always released in finally.
        /// </summary>
        protected async Task Reset(int numberToLoad = STEPS)
        {
            // The flag is set before the first await, so a Reset that a caller does not await is
            // already visible to _isResetting checks that follow it.
            if (_isResetting) { return; }
            try
            {
                _isResetting = true;
                _initialized = false;
                // The guest limit depends on the preview count, which is about to change.
                RaisePropertyChanged(() => IsGuestUserLimited);

                await PreviewsGroupsVM.ClearVideoPreviews();
                await Task.Delay(200);

                await PreInit(numberToLoad);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                _isResetting = false;
            }
        }


        /// <summary>
        /// Stops audio and clears Initialized on previews before firstIndexVisible and from
        /// lastIndexVisible onward, so StartingIndex will initialize them again when they return to
        /// view. For example, with 30 previews and a range of 6 to 12, indices 0 to 5 and 12 to 29
        /// are reset.
        /// </summary>
        public void ResetAudiosAndGifs(int firstIndexVisible, int lastIndexVisible)
        {
            for (int i = 0; i < firstIndexVisible; i++)
            {
                this.PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).StopAudio();
                this.PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).Initialized = false;
            }
            for (int i = lastIndexVisible; i < this.PreviewsGroupsVM.PreviewsCount(); i++)
            {
                this.PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).StopAudio();
                this.PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).Initialized = false;
            }
        }

        public int LastItem
        {
            get { return _lastItem; }
        }

        /// <summary>
        /// Runs on a background task and does nothing when the range has not changed. Otherwise it
        /// resets the previews outside the new range, stores the range, restarts progressive
        /// initialization at firstItem, and plays audio from firstItem through lastItem inclusive,
        /// limited by the preview count.
        /// </summary>
        public void Init(int firstItem, int lastItem)
        {
            Task.Run(() =>
            {
               
                if (_firstItem != firstItem || _lastItem != lastItem)
                {
                    ResetAudiosAndGifs(firstItem, lastItem);
                    _progressiveLoad = true;
                    this._firstItem = firstItem;
                    this._lastItem = lastItem;
                    StartingIndex = firstItem;
                    for (int i = _firstItem; i < PreviewsGroupsVM.PreviewsCount() && i <= _lastItem; i++)
                    {
                        PreviewsGroupsVM.GetVideoPreviewByWallIndex(i).PlayAudio();
                    }
                }
            });
        }

        /// <summary>
        /// Later StartingIndex assignments are ignored until Init sees a new range or PreInit runs.
        /// </summary>
        public void StopInit()
        {
            _progressiveLoad = false;
        }

        /// <summary>
        /// While true, upload messages are ignored. The first SetPageIsVisible call clears it and
        /// merges saved thumbnails.
        /// </summary>
        protected bool _firstRun = true;

        /// <summary>
        /// Fetches the first page and merges today's locally saved thumbnails that are missing by
        /// Id, inserting each one at the front. It then replaces group 0 and restarts
        /// initialization at index 0. Because _initialized is set before the fetch, a failed fetch
        /// still blocks later calls until Reset clears the flag.
        /// </summary>
        public async Task PreInit(int numberToLoad = STEPS)
        {
            if (_initialized) { return; }
            _lastRefresh = DateTime.Now;
            _initialized = true;

            IsLoadingMore = true;

            try
            {
                _passageRefToday = _bibleRepo.GetTodaysPassageReference(0);

                List<VideoPreview> serviceThumbs = await PreInitGetVideos(numberToLoad);

                MvxObservableCollection<VideoPreview> videosToShow = new MvxObservableCollection<VideoPreview>();
                for (int i = 0; i < serviceThumbs.Count; i++)
                {
                    serviceThumbs[i].SoundOn = SoundOn;
                    videosToShow.Add(serviceThumbs[i]);
                }
                List<VideoDetail> localThumbs = _recordedVideoRepo.GetTodaysSavedVideoThumbnails();
                if (localThumbs != null && localThumbs.Any())
                {
                    foreach (VideoDetail localThumb in localThumbs)
                    {
                        if (!videosToShow.Any(vid => vid.Id == localThumb.Id))
                        {
                            // Inserting at 0 places the saved thumbnails above the fetched ones,
                            // in the reverse of the repository's order.
                            videosToShow.Insert(0, new VideoPreview(localThumb, _likeRepository, showGif: ShowGifs) { SoundOn = SoundOn });
                        }
                    }
                }


                // Local thumbnails count toward the page. For example, 20 fetched plus 4 local
                // with numberToLoad 24 gives 24, so the group can still load more.
                bool canLoadMore = videosToShow.Count >= numberToLoad;
                _lastItem = videosToShow.Count - 1;

                //Replace
                if (videosToShow.Any())
                {
                    PreviewsGroupsVM.PreviewsGroups[0] = (new VideoPreviewGroup(name: "Today", videoList: videosToShow, canLoadMore));
                }
                else
                {
                    // An empty result does not leave the group empty; it holds a single preview
                    // built with the true flag instead.
                    videosToShow.Add(new VideoPreview(true));
                    PreviewsGroupsVM.PreviewsGroups[0] = (new VideoPreviewGroup(name: "Today", videoList: videosToShow, canLoadMore));
                }

                _progressiveLoad = true;
                // Starts initializing from the top, skipping previews that are already
                // initialized.
                StartingIndex = 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally // Ensure that we stop the "loading more" indicator
            {
                RaisePropertyChanged(() => IsGuestUserLimited);
                IsLoadingMore = false;
            }
            // When today has no more items, LoadMore is called directly. It moves on to yesterday
            // because group 0 can no longer load. The prerelease list (no passage today) has no yesterday.
            if (!PreviewsGroupsVM.PreviewsGroups[0].CanLoadMore && !string.IsNullOrEmpty(_passageRefToday))
            {
                // This is such a fricking hack. Despite the list effectively being being empty,
                // xamarin does not report it as such, so the list doesn't attempt to autoload
                await Task.Delay(500);
                LoadMore();
            }
        }

        public bool IsGuestUserLimited
        {
            // True for a guest (no logged user) once PreviewsCount reaches STEPS. For example, 24
            // previews block both LoadMore and CheckAndAddNewItems.
            get => _cloudService.LoggedUser == null && ((PreviewsGroupsVM.PreviewsCount() >= STEPS) ? true : false);
        }

        public long MaxMemoryForImageCaching { get; set; }

        public IMvxCommand PullToRefreshCommand { get; set; }

        /// <summary>
        /// Chooses a target group. With one group it picks 0 if that group can still load,
        /// otherwise 1 to create the second group. With two groups it picks 1 if that group can
        /// still load, otherwise it stops. With no groups the background task resets instead, and
        /// with more than two groups it stays at 0.
        /// </summary>
        public void LoadMore()
        {
            if (IsGuestUserLimited) return;
            if (_isLoadingMore || !CanLoadMoreElements)
            {
                return;
            }

            int indexToLoad = 0;
            if (PreviewsGroupsVM.PreviewsGroups.Any())
            {
                if (PreviewsGroupsVM.PreviewsGroups.Count == 1) { 
                    if (PreviewsGroupsVM.PreviewsGroups[0].CanLoadMore)
                    {
                        indexToLoad = 0;
                    }
                    else
                    {
                        indexToLoad = 1;
                    }
                } else if (PreviewsGroupsVM.PreviewsGroups.Count == 2)
                {
                    if (PreviewsGroupsVM.PreviewsGroups[1].CanLoadMore)
                    {
                        indexToLoad = 1;
                    }
                    else
                    {

                        return;
                    }
                }
            }
            // Set synchronously, before the task starts, so a second call in the meantime returns
            // at the guard above.
            IsLoadingMore = true;


            Task.Run(async () =>
            {
                try
                {
                    if (!PreviewsGroupsVM.PreviewsGroups.Any())
                    {
                        await Reset(STEPS);
                        return;
                    }

                    await CheckAndAddNewItems();
                    // A changed passage started a reset, which reloads the wall itself.
                    if (_isResetting) { return; }

                    // Refreshed so subclasses see current references in LoadMoreGetVideos.
                    _passageRefToday = _bibleRepo.GetTodaysPassageReference(0);
                    _passageRefYesterday = _bibleRepo.GetTodaysPassageReference(-1);
                    int numberToLoad = STEPS;
                    if (PreviewsGroupsVM.PreviewsGroups.Count > indexToLoad)
                    {
                        // Pads the request by the group's count modulo 3. For example, a group of
                        // 25 requests 24 + 1 = 25, and a group of 24 requests 24.
                        if (PreviewsGroupsVM.PreviewsGroups[indexToLoad].Count % 3 > 0) { numberToLoad += PreviewsGroupsVM.PreviewsGroups[indexToLoad].Count % 3; }
                    }

                    //get more videos
                    List<VideoPreview> remoteVideoPreviews =
                        await LoadMoreGetVideos(numberToLoad, indexToLoad);

                    //remove duplicated

                    remoteVideoPreviews = RemoveDuplicatedItems(remoteVideoPreviews, indexToLoad);

                    foreach (VideoPreview p in remoteVideoPreviews)
                    {
                        p.PageVisible = true;
                        p.SoundOn = SoundOn;
                    }

                    // First page of the second group: it becomes a new group under the localized
                    // header with CanLoadMore true, and placeholder previews are then dropped from
                    // group 0. If nothing comes back, no group is created and no flag is cleared
                    // below, because group 1 does not exist yet.
                    if (indexToLoad == 1 && PreviewsGroupsVM.PreviewsGroups.Count == 1)
                    {
                        if (remoteVideoPreviews.Any())
                        {
                            MvxObservableCollection<VideoPreview> yesterdayPreviews = new MvxObservableCollection<VideoPreview>();
                            for (int i = 0; i < remoteVideoPreviews.Count; i++)
                            {
                                remoteVideoPreviews[i].SoundOn = SoundOn;
                                yesterdayPreviews.Add(remoteVideoPreviews[i]);
                            }
                            PreviewsGroupsVM.PreviewsGroups.Add(new VideoPreviewGroup(name: _languageConverter.Convert("lblVideoWallHeaderYesterday"),
                                                                                           videoList: yesterdayPreviews, true));

                            // Placeholders are previews without a Model, such as the ones the
                            // constructor builds.
                            var placeholderPreviews = PreviewsGroupsVM.PreviewsGroups[0].Where(vp => vp.Model == null).ToList();
                            if (placeholderPreviews != null && placeholderPreviews.Any())
                            {
                                await Task.Delay(100);
                                foreach (VideoPreview p in placeholderPreviews)
                                {
                                    int index = PreviewsGroupsVM.PreviewsGroups[0].IndexOf(p);
                                    if (index > -1) { PreviewsGroupsVM.PreviewsGroups[0].RemoveAt(index); }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when appending to group 0, or to group 1 once it exists.
                        PreviewsGroupsVM.PreviewsGroups[indexToLoad].AddRange(remoteVideoPreviews);
                    }

                    // A short page marks the end of the group. For example, 10 of 24 clears
                    // CanLoadMore, and with two groups CanLoadMoreElements then becomes false.
                    if (remoteVideoPreviews.Count < numberToLoad)
                    {
                        if (PreviewsGroupsVM.PreviewsGroups.Count > indexToLoad)
                        {
                            PreviewsGroupsVM.PreviewsGroups[indexToLoad].CanLoadMore = false;
                        }
                    }

                    // Extends the range that StartingIndex will walk to cover the whole wall, and
                    // the next line restarts that walk at 0.
                    _lastItem = PreviewsGroupsVM.PreviewsCount() - 1;



                    StartingIndex = 0;

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                finally // Ensure that we stop the "loading more" indicator
                {

                    // The guard stays set for this 500 ms, so load requests arriving just after a
                    // page is added are ignored.
                    await Task.Delay(500);
                    InvokeOnMainThread(() => IsLoadingMore = false, true);
                }
            });
        }

        /// <summary>
        /// Returns the input unchanged when the target group is missing or empty. Otherwise it
        /// copies the list and, for each incoming item whose Id is already in the group, removes
        /// the first copy with that Id. Repeated incoming items that match the group are each
        /// removed on their own iteration.
        /// </summary>
        List<VideoPreview> RemoveDuplicatedItems(List<VideoPreview> videoPreviews, int indexToLoad)
        {
            if (PreviewsGroupsVM.PreviewsGroups.Count <= indexToLoad || !PreviewsGroupsVM.PreviewsGroups[indexToLoad].Any()) { return videoPreviews; }

            List<VideoPreview> finalList = new List<VideoPreview>(videoPreviews);
            for (int i = 0; i < videoPreviews.Count; i++)
            {
                if (PreviewsGroupsVM.PreviewsGroups[indexToLoad].Select(vd => vd.Id).Contains(videoPreviews[i].Id))
                {
                    finalList.Remove(finalList.Where(v => v.Id == videoPreviews[i].Id).FirstOrDefault());
                }
            }
            return finalList;
        }

        /// <summary>
        /// Does nothing before the page has first become visible or when the upload failed;
        /// otherwise the uploaded video goes to the top of group 0.
        /// </summary>
        private void OnNewVideoUploaded(VideoUploadedMessage message)
        {
            if (_firstRun) { return; }
            if (!message.Success) { return; }

            InsertLocalThumbnail(message.Video.GetVideoDetail());
        }
        
        /// <summary>
        /// A thumbnail goes in when group 0 holds only placeholders. If group 0 has real items, it
        /// goes in only when its Id is missing and it was recorded after the last item in group 0.
        /// For example, with a last item recorded at 09:00, a thumbnail from 08:00 is skipped and
        /// one from 10:00 is inserted.
        /// </summary>
        private void CheckForSavedThumbnails()
        {
            List<VideoDetail> localThumbs = _recordedVideoRepo.GetTodaysSavedVideoThumbnails();
            if (localThumbs == null) { return; }
            if (localThumbs.Any())
            {
                foreach (VideoDetail localThumb in localThumbs)
                {
                    if (PreviewsGroupsVM.PreviewsGroups[0].All(p => p.Model == null))
                    {
                        InsertLocalThumbnail(localThumb);
                    } else if (!PreviewsGroupsVM.PreviewsGroups[0].Any(vid => vid.Model.Id == localThumb.Id))
                    {
                        if (PreviewsGroupsVM.PreviewsGroups[0].Any())
                        {
                            if (!(localThumb.RecordedAt > PreviewsGroupsVM.PreviewsGroups[0].LastOrDefault().Model.RecordedAt)) { continue; }
                        }
                        InsertLocalThumbnail(localThumb);
                    }
                }
            }
        }

        /// <summary>
        /// A group 0 that is empty or holds only placeholders is replaced by a new "Today" group
        /// containing just this preview; otherwise the preview is inserted at insertPos, which is
        /// the top. Either way its Init starts in the background and a share popup message is
        /// published for the video.
        /// </summary>
        protected void InsertLocalThumbnail(VideoDetail newVideo)
        {
            int insertPos = 0;
            VideoPreview newPrev = new VideoPreview(newVideo, _likeRepository, showGif: ShowGifs);
            if (!PreviewsGroupsVM.PreviewsGroups[0].Any() || PreviewsGroupsVM.PreviewsGroups[0].All(p => p.Model == null))
            {
                MvxObservableCollection<VideoPreview> vps = new MvxObservableCollection<VideoPreview>();
                vps.Add(newPrev);
                PreviewsGroupsVM.PreviewsGroups[0] = new VideoPreviewGroup("Today", vps, true);
            } else if (PreviewsGroupsVM.PreviewsGroups[0].Count <= insertPos)
            {
                PreviewsGroupsVM.PreviewsGroups[0].Add(newPrev);
            }
            else
            {
                PreviewsGroupsVM.PreviewsGroups[0].Insert(insertPos, newPrev);

            }
            Task.Run(() =>
            {
                newPrev.Init(this);
            });

            _messenger.Publish(new SharePopupMessage(this, new Popup.SharePopupViewModel(newVideo, Popup.ShareContext.FromUpload, _messenger, _navigationController)));
        }

        /// <summary>
        /// Only group 0 is searched. The matching preview has its audio stopped, is muted and
        /// stopped, and is replaced at the same slot by a new preview built from the processed
        /// detail. The new preview is then initialized in the background.
        /// </summary>
        private void OnNewVideoProcessed(VideoProcessedMessage message)
        {
            VideoDetail newVideo = message.Video;
            if (message.Success && PreviewsGroupsVM.PreviewsGroups[0].Any(pre => pre.Id == newVideo.Id))
            {
                VideoPreview newPreview = new VideoPreview(newVideo, _likeRepository, showGif: ShowGifs)
                {
                    SoundOn = SoundOn
                };
                VideoPreview old = PreviewsGroupsVM.PreviewsGroups[0].First(pre => pre.Id == newPreview.Id);
                old.StopAudio();

                int index = PreviewsGroupsVM.PreviewsGroups[0].IndexOf(old);
                PreviewsGroupsVM.PreviewsGroups[0][index].SoundOn = false;
                PreviewsGroupsVM.PreviewsGroups[0][index].Stop();
                PreviewsGroupsVM.PreviewsGroups[0][index] = newPreview;
                Task.Run(() =>
                {

                    PreviewsGroupsVM.PreviewsGroups[0][index].Init(this);
                });
            }

        }

        /// <summary>
        /// If today's passage reference is known and has changed, it starts a Reset without
        /// awaiting it and returns. Otherwise a background task completes the first-run setup,
        /// marks previews visible, shows the volume toast when the volume is 0, starts a refresh
        /// without awaiting it when the data is stale, and restarts initialization at index 0.
        /// </summary>
        public void SetPageIsVisible()
        {
            PageVisible = true;
            if (_passageRefToday != null)
            {
                string oldPassRef = _passageRefToday;
                _passageRefToday = _bibleRepo.GetTodaysPassageReference(0);
                if (_passageRefToday != oldPassRef)
                {
                    Reset(STEPS);
                    return;
                }
            }

            Task.Run(() =>
            {
                if (PreviewsGroupsVM.PreviewsGroups[0] != null)
                {
                    if (_firstRun)
                    {
                        if (StartingIndex == -1)
                        {
                            StartingIndex = 0;
                        }
                        _firstRun = false;
                        CheckForSavedThumbnails();
                    }
                    foreach(VideoPreviewGroup group in PreviewsGroupsVM.PreviewsGroups)
                    {
                        // The same starting index, _firstItem, is applied to each group's own
                        // positions.
                        for(int i = _firstItem; i < group.Count; i++)
                        {
                            group[i].PageVisible = true;
                        }
                    }
                }

                if (_audioService.GetCurrentVolume() <= 0)
                {
                    VolumeToastVisible = true;
                }

                if (ItemsRefreshNeeded)
                {
                    Refresh();
                }
                StartingIndex = 0;

            });
        }

        /// <summary>
        /// Does nothing for a limited guest; in that case the refresh indicator is never raised. A
        /// changed or null passage reference starts a Reset without awaiting it, and the
        /// _isResetting flag set inside Reset makes LoadMore stop. Exceptions are swallowed, and
        /// the indicator is always cleared in finally.
        /// </summary>
        public async Task CheckAndAddNewItems(int from = 0, int count = 12)
        {
            if (IsGuestUserLimited) return;
            IsRefreshing = true;

            try
            {
                _lastRefresh = DateTime.Now;

                string oldPassRef = _passageRefToday;
                _passageRefToday = _bibleRepo.GetTodaysPassageReference(0);
                if (_passageRefToday != oldPassRef || _passageRefToday == null)
                {
                    Reset(STEPS);
                    return;
                }

                await GetNewerVideos();
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                IsRefreshing = false;
            }
        }


        /// <summary>
        /// Marks the page and every preview in every group as not visible. Exceptions raised while
        /// walking the groups are ignored.
        /// </summary>
        public override void ViewDisappearing()
        {
            PageVisible = false;
            base.ViewDisappearing();
            try
            {
                foreach (VideoPreviewGroup group in PreviewsGroupsVM.PreviewsGroups)
                {
                    for (int i = 0; i < group.Count; i++)
                    {
                        group[i].PageVisible = false;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// Besides setting the GIF flag on each preview, this mutes every preview while leaving the
        /// wall-wide SoundOn unchanged.
        /// </summary>
        public void UpdateShowGif(bool show)
        {
            ShowGifs = show;

            foreach(VideoPreviewGroup group in PreviewsGroupsVM.PreviewsGroups)
            {
                for (int i = 0; i < group.Count; i++)
                {
                    group[i].ShowGif = ShowGifs;
                    group[i].SoundOn = false;
                }
            }
        }

        /// <summary>
        /// Removes the preview with the given Id, then plays the preview that moved into its
        /// position, or the one before it if the removed preview was last. For example, removing
        /// index 9 of 10 leaves 9 previews, so index 8 plays. Removing the only preview plays
        /// nothing.
        /// </summary>
        public void RemoveReportedVideo(string videoId)
        {
            VideoPreview reportedVideo = PreviewsGroupsVM.GetVideoPreviewById(videoId);

            if (reportedVideo != null)
            {
                int index = PreviewsGroupsVM.GetIndexByVideoPreview(reportedVideo);
                if (index >= 0 && index <= PreviewsGroupsVM.PreviewsCount())
                {
                    PreviewsGroupsVM.RemoveVideoPreview(reportedVideo);
                    if (PreviewsGroupsVM.PreviewsCount() > index)
                    {
                        PreviewsGroupsVM.GetVideoPreviewByWallIndex(index).ForcePlay();
                    }
                    else if (index > 0)
                    {
                        PreviewsGroupsVM.GetVideoPreviewByWallIndex(index - 1).ForcePlay();
                    }
                }
            }
        }

        public FiltersViewModel FiltersViewModel { get; set; }
    }
}
