/*
 * Backs one tile of a video wall. It copies a VideoDetail into bindable fields and tracks the
 * loading, playing and paused state of the inline video. It plays looping audio once the GIF
 * preview has loaded, and it handles like, share and report actions. Two static fields are shared
 * by all tiles: Played holds the audio URLs currently claimed by a playing tile, and
 * LastVideoPreviewPlaying holds the last tile that started loading. Init must be called with the
 * wall view model before audio can start. Likes are read and written through the like repository,
 * and each change is pushed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Selsavia.Audio;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Interfaces.SyncRepositories;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Utility;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using Selsavia.Core.ViewModels.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

using Microsoft.AppCenter.Analytics;

namespace Selsavia.Core.ViewModels
{
    public class VideoPreview : MvxViewModel
    {
        #region Private Variables
        /// <summary>
        /// Each stopwatch times one step for analytics: the audio download until load, the GIF from
        /// Init until loaded, and the likes pull.
        /// </summary>
        private readonly Stopwatch _watchAudio = new Stopwatch();
        private readonly Stopwatch _watchGif = new Stopwatch();
        private readonly Stopwatch _watchLikes = new Stopwatch();

        private BaseVideoWallViewModel _viewModel;
        private ILikeRepository _likeRepo;
        private ISimpleAudioPlayer _audioPlayer;
        private string _gifUrl;
        private bool _autoPlay;
        private bool _isLoadingVideo;
        private bool _isVideoPlaying;
        private bool _isVideoPaused;

        private Like _myLike;
        private bool _thumbnailLoaded;
        private bool _showGif = true;
        private bool _pageVisible;
        private bool _isEmptyListPlaceholder;

        private bool _audioLoaded;
        #endregion



        #region Public Properties
        public string Username { get; set; } = "Username";
        public string Country { get; set; } = "Country";
        public string Language { get; set; } = "Language";
        public string Community { get; set; } = "Community";

        public TimeSpan? CacheDuration { get; set; } = new TimeSpan(1, 0, 0, 0);
        public IMvxCommand ForcePlayCommand { get; set; }
        public IMvxCommand LikeCommand { get; set; }
        public IMvxCommand ShareCommand { get; set; }
        public IMvxCommand ReportCommand { get; set; }
        public VideoDetail Model { get; set; }
        public string Id { get; set; }
        public string GifPreviewUrl { get; set; }
        private bool showGif;
        public bool ShowGif
        {
            get { return _showGif; }
            set
            {
                // GifUrl and GifLoaded both read ShowGif, so both are re-raised whenever it
                // changes.
                SetProperty(ref _showGif, value);
                RaisePropertyChanged("GifUrl");
                RaisePropertyChanged("GifLoaded");
            }
        }
        public string GifUrl
        {
            get
            {
                // Hiding the GIF blanks the returned URL without clearing _gifUrl, so turning
                // ShowGif back on restores it.
                if (!ShowGif)
                    return "";
                return _gifUrl;
            }
            set { SetProperty(ref _gifUrl, value); }
        }
        public string VideoPreviewUrl { get; set; }
        public string VideoUrl { get; set; }
        public string AudioUrl { get; set; }
        public DateTimeOffset? PostedAt { get; set; }
        public bool AutoPlay
        {
            get { return _autoPlay; }
            set { SetProperty(ref _autoPlay, value); }
        }
        public string SmartTime
        {
            get { if (PostedAt.HasValue) return DateHelper.GetStringDateRelative(PostedAt.Value); return ""; }
        }
        public bool IsLoadingVideo
        {
            get { return _isLoadingVideo; }
            set
            {
                // Setting true makes this tile LastVideoPreviewPlaying and sets the loading flag
                // of the previous holder to false, so a new load cancels the loading state of the
                // tile that loaded before it. Setting false leaves the static untouched.
                SetProperty(ref _isLoadingVideo, value);
                if (IsLoadingVideo)
                {
                    if (LastVideoPreviewPlaying != null)
                    {
                        if (this != LastVideoPreviewPlaying)
                        {
                            LastVideoPreviewPlaying.IsLoadingVideo = false;
                        }
                    }
                    LastVideoPreviewPlaying = this;
                }
            }
        }
        public bool IsVideoPlaying
        {
            get { return _isVideoPlaying; }
            set
            {
                // When this tile starts playing while a different tile is LastVideoPreviewPlaying,
                // that tile's loading flag is cleared; the static itself is not reassigned here.
                SetProperty(ref _isVideoPlaying, value);
                if (IsVideoPlaying)
                {
                    if (LastVideoPreviewPlaying != null)
                    {
                        if (this != LastVideoPreviewPlaying)
                        {
                            LastVideoPreviewPlaying.IsLoadingVideo = false;
                            return;
                        }
                    }
                }
            }
        }
        public bool IsVideoPaused
        {
            get { return _isVideoPaused; }
            set { SetProperty(ref _isVideoPaused, value); }
        }
        private bool _isPlayButtonVisible = true;
        public bool IsPlayButtonVisible
        {
            get { return _isPlayButtonVisible; }
            set { SetProperty(ref _isPlayButtonVisible, value); }
        }
        private double _videoWidth = 100d;
        public double VideoWidth
        {
            get { return _videoWidth; }
            set
            {
                SetProperty(ref _videoWidth, value);
                RaisePropertyChanged("VideoHeight");
            }
        }
        /// <summary>
        /// Derived, not stored: with VideoWidth 300 and AspectRatio 0.5 the height is 150, and both
        /// setters re-raise it.
        /// </summary>
        public double VideoHeight
        {
            get { return VideoWidth * AspectRatio; }
        }

        private double _aspectRatio = 1;
        public double AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                SetProperty(ref _aspectRatio, value);
                RaisePropertyChanged("VideoHeight");
            }
        }

        /// <summary>
        /// An empty LikesCount means no likes, because UpdateLikeCount writes an empty string for a
        /// count of zero.
        /// </summary>
        public bool ThereIsALike => !string.IsNullOrEmpty(LikesCount);

        private string _likesCount = "";
        public string LikesCount
        {
            get { return _likesCount; }
            set
            {
                SetProperty(ref _likesCount, value);
                RaisePropertyChanged(() => ThereIsALike);
            }
        }
        public Like MyLike
        {
            get { return _myLike; }
            set
            {
                // Assigned without SetProperty, so bindings are told only about LikeColor and
                // LikeIcon, not MyLike itself.
                _myLike = value;
                RaisePropertyChanged(() => LikeColor);
                RaisePropertyChanged(() => LikeIcon);
            }
        }
        public string LikeColor
        {
            // A like counts only if it exists and is not marked Removed; a toggled-off like keeps
            // its object but shows the unliked colour and icon.
            get { return (MyLike != null && !MyLike.Removed) ? "#0da1da" : "#FFFFFF";  }
        }
        public string LikeIcon
        {
            get { return (MyLike != null && !MyLike.Removed) ? "wlike.png" : "like.png"; }
        }
        public bool ThumbnailLoaded
        {
            get { return _thumbnailLoaded; }
            set { SetProperty(ref _thumbnailLoaded, value); }
        }
        private bool _gifLoaded;
        public bool GifLoaded
        {
            // Reads false while ShowGif is off, even if the GIF finished loading.
            get { return _gifLoaded && ShowGif; }
            set
            {
                SetProperty(ref _gifLoaded, value);
                // Every set tries to start audio, which PlayAudio allows only once _gifLoaded is
                // true; GifPlay time is tracked only when the GIF is both loaded and shown.
                PlayAudio();

                if(_gifLoaded && ShowGif)
                {
                    _watchGif.Stop();
                    Analytics.TrackEvent("GifPlay", AnalyticTimeConverter.GifPlayConvertIntoEventDictionary(_watchGif.ElapsedMilliseconds));
                }

            }
        }
        /// <summary>
        /// Shared by all tiles: a URL listed here counts as already playing, and PlayAudio will not
        /// start it again until PauseAudio, StopAudio or the playback-ended handler removes it.
        /// </summary>
        public static List<string> Played = new List<string>();
        public bool ButtonsVisible
        {
            get
            {
                // Resolved on every read and never raised, so the view sees a login change only
                // when it reads the value again.
                var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
                if (cloudService.LoggedUser != null)
                    return true;
                return false;

            }
        }

        public bool PageVisible
        {
            get { return _pageVisible; }
            set
            {
                // Stored without change notification. Showing the page tries to start audio, and
                // hiding it pauses audio.
                _pageVisible = value;
                if (_pageVisible)
                {
                    PlayAudio();
                }
                else
                {
                    PauseAudio();
                }
            }
        }

        private bool _soundOn = true;
        public bool SoundOn
        {
            get { return _soundOn; }
            set
            {
                SetProperty(ref _soundOn, value);
                if (value)
                {
                    PlayAudio();
                }
                else
                {
                    PauseAudio();
                }
            }
        }

        public bool IsEmptyListPlaceholder
        {
            get { return _isEmptyListPlaceholder; }
            set
            {
                SetProperty(ref _isEmptyListPlaceholder, value);
            }
        }

        public string VideoWallBackgroundColor
        {
            // Transparent for placeholders, a translucent dark tint otherwise.
            get { return (_isEmptyListPlaceholder) ? "#00ffffff" : "#22000000"; }
        }

        /// <summary>
        /// True only for a placeholder tile whose model is missing or has no HLS v3, GIF or local
        /// file URI yet; Play will not start loading while it holds.
        /// </summary>
        public bool IsAwaitingCloudProcessing => _isEmptyListPlaceholder && (Model == null || (string.IsNullOrEmpty(Model.HslV3Uri) && string.IsNullOrEmpty(Model.GifUri) && string.IsNullOrEmpty(Model.LocalFileUri)));

        public bool ShowShare => CanShare();
        #endregion




        public VideoPreview() { }

        public VideoPreview(bool isEmptyListPlaceholder)
        {
            IsEmptyListPlaceholder = isEmptyListPlaceholder;
        }

        /// <summary>
        /// details must not be null, since it is dereferenced at once. Country and Language fall
        /// back to "Unknown" when null, and VideoUrl prefers the HLS URI over the local file.
        /// </summary>
        public VideoPreview(VideoDetail details, ILikeRepository likeRepo, bool showGif, bool isEmptyListPlaceholder = false)
        {
            _likeRepo = likeRepo;
            Model = details;
            GifPreviewUrl = details.ThumbUri;

            Id = Model.Id;

            VideoPreviewUrl = Model.ThumbUri;

            PostedAt = Model.RecordedAt;
            Username = Model.UserName;
            Country = (Model.Location_Country == null) ? "Unknown" : Model.Location_Country;
            Language = (Model.LangugeId == null) ? "Unknown" : Model.LangugeId;

            LikeCommand = new MvxCommand(Like);
            ReportCommand = new MvxCommand(Report);
            ForcePlayCommand = new MvxCommand(ForcePlay);
            ShareCommand = new MvxAsyncCommand(async () => await Share(), CanShare);

            AspectRatio = Model.AspectRatio;
            VideoUrl = (Model.HslUri ?? Model.LocalFileUri);
            ShowGif = showGif;
            IsEmptyListPlaceholder = isEmptyListPlaceholder;
        }

        public bool Initialized { get; set; }

        #region Public Methods

        /// <summary>
        /// Supplies GifUrl, AudioUrl and the wall view model that PlayAudio hands to the player.
        /// The GIF stopwatch restarts only if it is idle and the GIF is shown. GifUrl reads as
        /// empty while ShowGif is false, so a tile with its GIF hidden also increments
        /// StartingIndex, and viewModel must then be non-null. The likes check runs on a background
        /// task that is not awaited.
        /// </summary>
        public void Init(BaseVideoWallViewModel viewModel)
        {
            Initialized = true;
            _viewModel = viewModel;
            if (_watchGif != null && (!_watchGif.IsRunning && ShowGif))
            {
                _watchGif.Reset();
                _watchGif.Start();
            }

            if (Model != null)
                GifUrl = Model.GifUri;

            if (string.IsNullOrEmpty(GifUrl))
                _viewModel.StartingIndex++;

            if (Model != null)
                AudioUrl = Model.AudioUri;


            Task.Run(async () => await CheckLikes());
        }

        /// <summary>
        /// Does nothing for logged-out users. It pulls this video's likes from the server into the
        /// repository, then takes the logged-in user's like from local data and recounts.
        /// </summary>
        public async Task CheckLikes()
        {
            if (Model == null)
                return;

            ICloudService cloudServ = Mvx.IoCProvider.Resolve<ICloudService>();
            if (cloudServ.LoggedUser != null)
            {
                _watchLikes.Reset();
                _watchLikes.Start();
                await _likeRepo.PullLikeForVideo(Model.Id);
                _watchLikes.Stop();
                Analytics.TrackEvent("PullLikes", AnalyticTimeConverter.PullLikesConvertIntoEventDictionary(_watchLikes.ElapsedMilliseconds));

                List<Selsavia.Core.Models.Like> likes = await _likeRepo.GetItemsWhereAsync(l => l.VideoId == Model.Id && l.UserId == cloudServ.LoggedUser.Id);
                MyLike = likes.FirstOrDefault();

                UpdateLikeCount();
            }
        }

        /// <summary>
        /// Counts every user's non-removed likes for the video in local data: three likes give "3",
        /// zero gives an empty string, which makes ThereIsALike false. As async void it cannot be
        /// awaited, so the count may change after the caller continues.
        /// </summary>
        private async void UpdateLikeCount()
        {
            int count = (await _likeRepo.GetItemsWhereAsync(l => l.VideoId == Model.Id && !l.Removed)).Count();

            if (count == 0)
                LikesCount = "";
            else
                LikesCount = count.ToString();
        }

        public void InitVideo()
        {
            // Resets VideoUrl only when it matches neither model URI, for example after a caller
            // replaced it; the raise is needed because VideoUrl is an auto-property without
            // notification.
            if (VideoUrl != Model.HslUri && VideoUrl != Model.LocalFileUri)
            {
                VideoUrl = (Model.HslUri ?? Model.LocalFileUri);
                RaisePropertyChanged(() => VideoUrl);
            }
        }
        #region Audio
        /// <summary>
        /// Creates the player and streams the audio into it; _audioLoaded reports whether Load
        /// succeeded and stays false on any request failure, which drops the player again.
        /// </summary>
        private async Task InitAudio()
        {
            if(_audioPlayer == null)
            {
                // After a failed attempt the stopwatch is still running, so a retry's AudioPlay
                // time is measured from the first attempt.
                if (!_watchAudio.IsRunning)
                {
                    _watchAudio.Reset();
                    _watchAudio.Start();
                }

                _audioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
                _audioPlayer.Loop = true;

                // WebRequest.Create throws for a malformed URL outside this try block, and
                // PlayAudio's catch then absorbs the exception.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AudioUrl);
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync())
                    {
                        // _audioPlayer can be set to null by StopAudio while the response is awaited; in
                        // that case the stream is not loaded.
                        if (_audioPlayer != null)
                        {
                            _audioLoaded = _audioPlayer.Load(response.GetResponseStream());
                            _watchAudio.Stop();
                            Analytics.TrackEvent("AudioPlay", AnalyticTimeConverter.AudioPlayConvertIntoEventDictionary(_watchAudio.ElapsedMilliseconds));
                        }
                        else
                            _audioLoaded = false;
                    }
                }
                catch (Exception)
                {
                    _audioLoaded = false;
                    // The player is dropped so that the next PlayAudio downloads again.
                    _audioPlayer?.Dispose();
                    _audioPlayer = null;
                }
            }
        }

        /// <summary>
        /// Removing the URL from Played first is what lets the following PlayAudio call pass its
        /// Played check.
        /// </summary>
        private void AudioPlayer_PlaybackEnded(object sender, EventArgs e)
        {
            try
            {
                if (Played.Contains(AudioUrl))
                    Played.Remove(AudioUrl);
            }
            catch (Exception)
            {

            }
            PlayAudio();
        }

        public async void PlayAudio()
        {
            if (string.IsNullOrEmpty(AudioUrl))
                return;

            // Audio starts only when the page is visible, the GIF has loaded, sound is on and no
            // tile holds this URL in Played.
            if (!_pageVisible || !_gifLoaded || Played.Contains(AudioUrl) || !_soundOn)
                return;

            if (_audioPlayer != null && _audioPlayer.IsPlaying)
                return;

            // Loading runs off the calling thread; exceptions inside are swallowed, so a failed
            // download leaves the tile silent until the next call.
            await Task.Run(async () =>
            {
                try
                {
                    await InitAudio();

                    if (!_audioLoaded)
                    {
                        return;
                    }

                    if (_audioPlayer != null)
                    {
                        // The same conditions are checked again because visibility, sound or GIF
                        // state may have changed during the download.
                        if (!_pageVisible || !_gifLoaded || Played.Contains(AudioUrl) || !_soundOn)
                            return;

                        // The URL is claimed before Play, so another tile with the same audio
                        // stops at its Played check.
                        Played.Add(AudioUrl);
                        _audioPlayer.Play(_viewModel);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public void PauseAudio()
        {
            if (_audioPlayer != null)
            {
                // Pausing releases the URL but keeps the player and its loaded stream, so the next
                // PlayAudio resumes without downloading again.
                _audioPlayer.Pause();
                if (Played.Contains(AudioUrl))
                    Played.Remove(AudioUrl);
            }
        }

        public void StopAudio()
        {
            // Unlike PauseAudio, this disposes the player, so the next PlayAudio downloads the
            // audio again.
            _audioLoaded = false;

            if (_audioPlayer != null)
            {
                _audioPlayer?.Stop();
                _audioPlayer?.Dispose();
                _audioPlayer = null;
            }

            if (Played != null && Played.Contains(AudioUrl))
                Played.Remove(AudioUrl);
        }
        #endregion

        #endregion
        #region Button Commands

        // Commands
        private async void Like()
        {
            var cloudService = Mvx.IoCProvider.Resolve<ICloudService>();
            if (cloudService.LoggedUser == null)
                return;

            List<Selsavia.Core.Models.Like> newLike;

            // The first tap inserts a new like with a fresh GUID id; later taps flip Removed on
            // the same record instead of deleting it. In both cases the count is refreshed from
            // local data before the push, and MyLike is reloaded from the repository afterwards.
            if (_myLike == null)
            {
                MyLike = new Selsavia.Core.Models.Like
                {
                    Id = Guid.NewGuid().ToString(),
                    UserId = cloudService.LoggedUser.Id,
                    VideoId = Model.Id
                };

                await _likeRepo.InsertAsync(MyLike);
                UpdateLikeCount();

                await _likeRepo.PushAsync();

                newLike = await _likeRepo.GetItemsWhereAsync(l => l.VideoId == Model.Id && l.UserId == cloudService.LoggedUser.Id);
                MyLike = newLike.FirstOrDefault();
            }
            else
            {
                // LikeColor and LikeIcon are raised by hand because changing Removed does not go
                // through the MyLike setter.
                _myLike.Removed = !_myLike.Removed;

                await RaisePropertyChanged(() => LikeColor);
                await RaisePropertyChanged(() => LikeIcon);

                await _likeRepo.UpdateAsync(_myLike);
                UpdateLikeCount();

                await _likeRepo.PushAsync();

                newLike = await _likeRepo.GetItemsWhereAsync(l => l.VideoId == Model.Id && l.UserId == cloudService.LoggedUser.Id);
                MyLike = newLike.FirstOrDefault();
            }
        }

        public bool CanShare()
        {
            User user = Mvx.IoCProvider.Resolve<ICloudService>()?.LoggedUser;
            // Sharing is offered only to the logged-in user who owns the video.
            return user != null && Model.UserId == user.Id;
        }

        private async Task Share()
        {
            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            INavigationController navigationController = Mvx.IoCProvider.Resolve<INavigationController>();

            // No popup is opened here; a SharePopupMessage carrying a new SharePopupViewModel is
            // published, and a subscriber shows it.
            messenger.Publish(new SharePopupMessage(this, new SharePopupViewModel(Model, ShareContext.FromVideoFeedButton, messenger, navigationController)));
        }

        private void Report()
        {
            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Publishes the video id in a ReportMessage and leaves the response to subscribers.
            messenger.Publish(new ReportMessage(this, Model.Id));
        }

        /// <summary>
        /// Only moves an idle tile into loading. A tile that is playing, loading, paused or
        /// awaiting cloud processing is left as it is, so a paused tile needs ForcePlay to resume.
        /// </summary>
        public void Play()
        {
            if (!IsVideoPlaying)
            {
                if (!IsLoadingVideo
                    && !IsVideoPaused
                    && !IsAwaitingCloudProcessing)
                {
                    IsLoadingVideo = true;
                }
            }
        }
        /// <summary>
        /// The last tile whose IsLoadingVideo was set true, shared across all tiles.
        /// </summary>
        private static VideoPreview LastVideoPreviewPlaying = null;
        /// <summary>
        /// Toggles state: an idle or paused tile clears its pause and starts loading, while a
        /// loading or playing tile is marked paused and stops loading. IsVideoPlaying is not
        /// cleared here.
        /// </summary>
        public void ForcePlay()
        {
            if (!IsVideoPlaying)
            {
                if (!IsLoadingVideo)
                {
                    IsVideoPaused = false;
                    IsLoadingVideo = true;
                }
                else
                {
                    IsVideoPaused = true;
                    IsLoadingVideo = false;
                }
            }
            else
            {
                IsVideoPaused = true;
                IsLoadingVideo = false;
            }
        }

        /// <summary>
        /// Returns the tile to idle with the play button shown; audio is handled separately and
        /// keeps its state.
        /// </summary>
        public void Stop()
        {
            IsVideoPaused = false;
            IsVideoPlaying = false;
            IsLoadingVideo = false;
            IsPlayButtonVisible = true;
        }
        #endregion
    }
}
