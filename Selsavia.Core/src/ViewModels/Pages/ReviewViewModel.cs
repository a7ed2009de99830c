/*
 * Drives the screen where a freshly recorded video is reviewed before posting. Prepare keeps the
 * incoming video and saves it at once. Initialize reads the stored location-sharing preference
 * and, when sharing is on, looks up the device location. SetLocation then copies a cached location
 * onto the video or blanks it. Posting saves the video and hands its stream to the blob storage
 * repo. The result comes back later as a VideoUploadedMessage on the main thread, which either
 * returns to the home tabs or shows a failure popup and lets the user post again.
 */
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.ViewModels.Popup;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Selsavia.Core.ViewModels.Pages
{
    public class ReviewViewModel : MvxViewModel<RecordedVideo>
    {
        private readonly ILanguageConverter _languageConverter;
        private INavigationController _navigationController;
        private IRecordedVideoRepo _recordedVideoRepo;
        private IBlobStorageRepo _blobStorageRepo;
        private IMvxMessenger _messenger;
        private readonly ILocalPropertiesService _localPropertiesService;
        /// <summary>
        /// Holding the token keeps the upload-result subscription alive for as long as this view
        /// model lives.
        /// </summary>
        private readonly MvxSubscriptionToken _videoUploadedMessage;

        private RecordedVideo _recordedVideo;

        private bool _isPlaying;
        /// <summary>
        /// Starts true so that the first play press can be told apart from a resume; PlayPauseVideo
        /// clears it on that first press.
        /// </summary>
        private bool _videoIsReset = true;
        private bool _videoIsUploading;
        /// <summary>
        /// Read by CanPostVideo: cleared when a post starts and set again only when an upload
        /// reports failure.
        /// </summary>
        private bool _canPostVideo = true;
        private bool _canShareLocation;


        /// <summary>
        /// Cache of the last looked-up location, kept apart from the video's own fields so that
        /// turning sharing off and back on can restore it without a new lookup.
        /// </summary>
        private string _location;
        private string _countryCode;
        private string _latLong;

        public ReviewViewModel(INavigationController navigationController, IRecordedVideoRepo recordedVideoRepo, IBlobStorageRepo blobStorageRepo, IMvxMessenger messenger, ILocalPropertiesService localPropertiesService, ILanguageConverter languageConverter)
        {
            _messenger = messenger;
            _navigationController = navigationController;
            _recordedVideoRepo = recordedVideoRepo;
            _blobStorageRepo = blobStorageRepo;
            _localPropertiesService = localPropertiesService;
            _languageConverter = languageConverter;
            ReRecordCommand = new MvxCommand(ReRecord, CanReRecord);
            DiscardCommand = new MvxCommand(Discard, CanDiscard);
            PostVideoCommand = new MvxAsyncCommand(PostVideo, CanPostVideo);
            PlayPauseCommand = new MvxCommand(PlayPauseVideo, CanPlayPauseVideo);
            _videoUploadedMessage = _messenger.SubscribeOnMainThread<VideoUploadedMessage>(OnNewVideoUploaded);
        }

        public override void Prepare()
        {
            // leave this empty;
        }

        public override void Prepare(RecordedVideo parameter)
        {
            // The video is kept by reference, so every later change to its location or upload flag
            // is made on the caller's object.
            this._recordedVideo = parameter;
            // Marks the video as not yet uploaded and saves it immediately, so it is stored even
            // if the user leaves before posting; Discard deletes this saved entry.
            this._recordedVideo.HasUploaded = false;
            this._recordedVideoRepo.SaveVideoData(RecordedVideo);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Assigning through the property also writes the value back as the preference and
            // either applies the location to the video or blanks it.
            CanShareLocation = _localPropertiesService.GetLocationSharingPreference();
            if (CanShareLocation)
            {
                GetLocation();
            }
        }

        public RecordedVideo RecordedVideo { get => _recordedVideo; }
        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                SetProperty(ref _isPlaying, value);
                RaisePropertyChanged(nameof(CanRestartVideo));
            }
        }
        public bool VideoIsReset
        {
            get => _videoIsReset;
            set
            {
                SetProperty(ref _videoIsReset, value);
            }
        }

        public bool VideoIsUploading
        {
            get => _videoIsUploading;
            set
            {
                SetProperty(ref _videoIsUploading, value);
            }
        }

        public bool CanShareLocation
        {
            get => _canShareLocation;
            set
            {
                SetProperty(ref _canShareLocation, value);
                _localPropertiesService.SetLocationSharingPreference(value);

                // Turning sharing on starts a lookup only when nothing is cached. Otherwise, as
                // when turning sharing off, SetLocation with no arguments reapplies or blanks the
                // cached values on the video.
                if (value)
                {
                    if (_location == null)
                    {
                        GetLocation();
                    }
                    else
                    {
                        SetLocation();
                    }
                }
                else
                {
                    SetLocation();
                }
            }
        }

        public string Language { get => RecordedVideo.LangugeId; }

        /// <summary>
        /// These read the video's fields, which SetLocation fills. With sharing off they give
        /// "Unknown" and nulls even when a location is cached.
        /// </summary>
        public string Location { get => RecordedVideo.Location_Country; }


        public string CountryCode { get => RecordedVideo.Location_CountryCode; }

        public string LatLong { get => RecordedVideo.Location_LatLong; }

        public bool CanRestartVideo
        {
            // True only after playback has started once and is now paused. From the initial state
            // (not playing, reset), a first press gives (playing, not reset) and a second press
            // gives (paused, not reset), the first state in which this is true.
            get => !IsPlaying && !VideoIsReset;
        }

        private async Task GetLocation()
        {
            // Uses the last known fix rather than a fresh reading. When there is no fix, "Unknown"
            // is cached as the country and the cached code and coordinates stay as they were.
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                // Latitude 51.5 and longitude -0.12 give "51.5, -0.12", with the numbers in the
                // current culture's format.
                string latLongString = $"{location.Latitude}, {location.Longitude}";

                var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                // Only the first placemark is used. With none, the country name and code are null
                // and so keep their cached values in SetLocation.
                var placemark = placemarks?.FirstOrDefault();
                SetLocation(placemark?.CountryName, placemark?.CountryCode, latLongString);
            }
            else
            {
                SetLocation("Unknown");
            }
        }

        private void SetLocation(string location = null, string countryCode = null, string latlong = null)
        {
            // Null arguments leave the cache untouched, so SetLocation() with no arguments only
            // reapplies the cache to the video.
            if (location != null) 
            {
                this._location = location;
            }

            if (countryCode != null)
            {
                this._countryCode = countryCode;
            }

            if (latlong != null)
            {
                this._latLong = latlong;
            }


            // The backing field is read here because the CanShareLocation setter stores it before
            // calling this.
            if (_canShareLocation)
            { 
                RecordedVideo.Location_Country = this._location;
                RecordedVideo.Location_CountryCode = this._countryCode;
                RecordedVideo.Location_LatLong = this._latLong;
            }
            else
            {
                RecordedVideo.Location_Country = "Unknown";
                RecordedVideo.Location_CountryCode = null;
                RecordedVideo.Location_LatLong = null;
            }

            RaisePropertyChanged("Location");
        }

        #region Commands and Methods
        public MvxCommand ReRecordCommand { get; set; }
        private void ReRecord()
        {
            // Closes only this page and leaves the video data saved in Prepare in the repo.
            this._navigationController.Close(this); // goes back to recording page to re-record video
        }

        public bool CanReRecord()
        {
            return true;
        }


        public MvxCommand DiscardCommand { get; set; }
        private void Discard()
        {
            this._recordedVideoRepo.DeleteVideoData(_recordedVideo);
            this._navigationController.CloseToRoot(true);
        }

        public bool CanDiscard()
        {
            return true;
        }

        public MvxAsyncCommand PostVideoCommand { get; set; }
        private async Task PostVideo()
        {
            // Posting stays blocked for the whole upload and is re-enabled only by a failure
            // message.
            _canPostVideo = false;
            VideoIsUploading = true;

            this.LogEvent("Video_Review_BeginSaving");
            // Saving first stores the latest location and flags before the stream is read and
            // uploaded.
            _recordedVideoRepo.SaveVideoData(RecordedVideo);
            this.LogEvent("Video_Review_BeginPosted");

            // The awaited call does not end the flow: success or failure arrives as a
            // VideoUploadedMessage, which OnNewVideoUploaded handles.
            await _blobStorageRepo.BackgroundSafeUploadVideoAsync(_recordedVideoRepo.GetRecordedVideoStream(RecordedVideo), RecordedVideo);
        }
        public bool CanPostVideo()
        {
            return _canPostVideo;
        }

        private void OnNewVideoUploaded(VideoUploadedMessage obj)
        {
            // Review screens closed earlier stay subscribed until collected; only this video's upload concerns this one.
            if (obj.Video != RecordedVideo)
            {
                return;
            }
            // On success the video is marked uploaded and saved, the home page is told to show the
            // video wall tab, and navigation returns to the root page.
            if (obj.Success)
            {
                RecordedVideo.HasUploaded = true;
                _recordedVideoRepo.SaveVideoData(RecordedVideo);
                _messenger.Publish(new GoToHomePageTabMessage(this, HomePageTabs.VideoWall));
                this._navigationController.CloseToRoot(true);
                this.LogEvent("Video_Review_Posted", "VideoID", obj?.Video?.Id);
            }
            else
            {
                // Shows a localized failure popup tied to the review page context and lets the
                // user post again.
                _messenger.Publish(new DismissPopupMessage(this, new DismissPopupViewModel(_languageConverter.Convert("lblUploadFailedTitle"), _languageConverter.Convert("lblUploadFailedMessage"), _languageConverter.Convert("lblUploadFailedOk"))) { Context = MessageContext.ReviewPage });
                _canPostVideo = true;
                this.LogEvent("Video_Review_FailedPosted", "VideoID", obj?.Video?.Id);
            }
            // Cleared in both outcomes so that the uploading indicator stops.
            VideoIsUploading = false;
        }

        public MvxCommand PlayPauseCommand { get; set; }
        private void PlayPauseVideo()
        {
            // Only the very first press clears the reset flag. Later presses just toggle
            // IsPlaying, whose setter also re-raises CanRestartVideo.
            if (!IsPlaying && VideoIsReset)
            {
                VideoIsReset = false;
            }
            IsPlaying = !IsPlaying;
            this.LogEvent("Video_Review_Playing");
        }

        public bool CanPlayPauseVideo()
        {
            return true;
        }

        #endregion Commands and Methods

    }
}
