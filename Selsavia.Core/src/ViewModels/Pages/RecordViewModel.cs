using System;
using System.Threading.Tasks;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Repositories;
using Selsavia.Core.ViewModels.Bible;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;

namespace Selsavia.Core.ViewModels.Pages
{
    public class RecordViewModel : MvxViewModel
    {
        INavigationController _navigationController;
        readonly IMvxMessenger _messenger;
        IRecordedVideoRepo _recordedVideoRepo;
        readonly ILocalPropertiesService _localPropertiesService;
        readonly IBibleRepo _bibleRepo;
        ICloudService _cloudService;
        Timer _countdownTimer;
        private string _verses = "";
        private string _copyright = "";

        /// <summary>
        /// Holds the most recently constructed instance; each new RecordViewModel overwrites it.
        /// </summary>
        public static RecordViewModel Instance { get; private set; }

        Bible.Bible _bible;

        public RecordViewModel(INavigationController navigationController, IMvxMessenger messenger, IRecordedVideoRepo recordedVideoRepo, IBibleRepo bibleRepo, ILocalPropertiesService localPropertiesService, ICloudService cloudService)
        {
            Instance = this;
            _navigationController = navigationController;
            _messenger = messenger;
            _recordedVideoRepo = recordedVideoRepo;
            _bibleRepo = bibleRepo;
            _localPropertiesService = localPropertiesService;
            _cloudService = cloudService;
            RecordCommand = new MvxCommand(ToggleRecord, CanToggleRecord);
            BackCommand = new MvxCommand(Back, CanBack);
            Init();
        }

        async Task Init()
        {
            try
            {
                // When no Bible is loaded, _bible?.Id passes null to GetTodaysVerse.
                _bible = await _bibleRepo.GetBible(_localPropertiesService.GetBibleSelected());
                Reading r = await _bibleRepo.GetTodaysVerse(_bible?.Id);
                if (r.Status == VerseStatus.OK)
                {
                    Verses = r.Verse.Content;
                    Copyright = r.Verse.Copyright;
                    IsError = false;
                }
                else
                {
                    IsError = true;
                }
            }
            catch (Exception)
            {
                // Any exception while loading clears the text, so the view shows an error instead
                // of old content.
                Verses = "";
                Copyright = "";
                IsError = true;
            }
            
            // Runs after both the success and the failure path, so saved videos are cleared even
            // when the verse fails to load.
            _recordedVideoRepo.ClearOutSavedVideos();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Lifecycle messages let other subscribers react when this page appears or disappears.
            _messenger.Publish(new ViewModelLifecycleEventMessage(this) { ViewModelEvent = ViewModelLifecycleEventType.ViewAppearing });
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            _messenger.Publish(new ViewModelLifecycleEventMessage(this) { ViewModelEvent = ViewModelLifecycleEventType.ViewDisappearing });
        }

        public string Verses
        {
            get { return _verses; }
            set { SetProperty(ref _verses, value); }
        }

        public string Copyright
        {
            get { return _copyright; }
            set { SetProperty(ref _copyright, value); }
        }

        bool _isError;
        public bool IsError
        {
            get { return _isError; }
            set { SetProperty(ref _isError, value); }
        }

        RecordingStatus _recordingStatus;
        public RecordingStatus RecordingStatus
        {
            get { return _recordingStatus; }

            set
            {
                // The derived flags have no setters of their own, so they are raised here by hand;
                // for example, moving to Recording logs "Video_Recording_Recording".
                SetProperty(ref _recordingStatus, value);
                RaisePropertyChanged(() => CountdownToRecordIsVisible);
                RaisePropertyChanged(() => IsIdle);
                RaisePropertyChanged(() => IsRecording);
                RaisePropertyChanged(() => IsNotRecording);
                this.LogEvent(string.Format("Video_Recording_{0}", RecordingStatus));
            }
        }

        /// <summary>
        /// Used in code behind to determine whether or not we can prompt the user to change the font size on this page
        /// </summary>
        public bool CanChangeFontSize => RecordingStatus == RecordingStatus.Idle;

        int _countdownToRecord;
        public int CountdownToRecord
        {
            get { return _countdownToRecord; }
            set { SetProperty(ref _countdownToRecord, value); }
        }

        /// <summary>
        /// Setting this stamps the video with user, Bible, verse and device details, then opens
        /// review. Without a loaded _bible the Bible and language ids stay null.
        /// </summary>
        Models.RecordedVideo _recordedVideoForUpload;
        public Models.RecordedVideo RecordedVideoForUpload
        {
            get { return _recordedVideoForUpload; }
            set
            {
                SetProperty(ref _recordedVideoForUpload, value);
                _recordedVideoForUpload.UserId = _cloudService.LoggedUser.Id;
                _recordedVideoForUpload.UserName = _cloudService.LoggedUser.Username;
                _recordedVideoForUpload.RecordedAt = DateTimeOffset.Now;
                _recordedVideoForUpload.BibleVersionId = _bible?.Id;
                _recordedVideoForUpload.LangugeId = _bible?.Language.Name;
                _recordedVideoForUpload.VerseId = _bibleRepo.GetTodaysPassageReference();
                _recordedVideoForUpload.Platform = DeviceInfo.Platform.ToString();
                _recordedVideoForUpload.Manufacturer = DeviceInfo.Manufacturer.ToString();
                _recordedVideoForUpload.Model = DeviceInfo.Model.ToString();
                _recordedVideoForUpload.OSVersion = DeviceInfo.VersionString;
                _navigationController.ShowReview(_recordedVideoForUpload);
                // Two seconds after review is opened, the status is reset to Idle on a
                // continuation that is not awaited, so the page is ready to record again.
                Task.Delay(2000).ContinueWith((t) => RecordingStatus = RecordingStatus.Idle);
            }
        }

        /// <summary>
        /// True only during the 3-2-1 countdown phase.
        /// </summary>
        public bool CountdownToRecordIsVisible => RecordingStatus == RecordingStatus.CountdownToRecord;

        public bool IsRecording => RecordingStatus == RecordingStatus.Recording;
        public bool IsIdle => RecordingStatus == RecordingStatus.Idle;
        public bool IsNotRecording => RecordingStatus != RecordingStatus.Recording;

        /// <summary>
        /// Pressing record cancels the countdown or the preparing wait and returns to Idle, starts
        /// the sequence from Idle, and asks for a stop once recording was requested or is running.
        /// </summary>
        void ToggleRecord()
        {
            switch (RecordingStatus)
            {

                case RecordingStatus.CountdownToRecord:
                    RecordingStatus = RecordingStatus.Idle;
                    _countdownTimer.Dispose();
                    _countdownTimer.Stop();
                    _countdownTimer.Close();
                    CountdownToRecord = 0;
                    break;

                case RecordingStatus.PreparingToRecord:
                    // Setting Idle here makes the check after the 750 ms wait in
                    // StartRecordSequence skip the countdown.
                    RecordingStatus = RecordingStatus.Idle;
                    break;

                case RecordingStatus.Idle:
                    StartRecordSequence();
                    break;

                case RecordingStatus.RecordRequested:
                case RecordingStatus.Recording:
                    _messenger.Publish(new StartStopRecordMessage(this) { Start = false });
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Always true, so the record button is never disabled by the command.
        /// </summary>
        public bool CanToggleRecord()
        {
            return true;
        }

        async Task StartRecordSequence()
        {
            RecordingStatus = RecordingStatus.PreparingToRecord;
            // Waits 750 ms before the countdown, unless the user cancels during this wait.
            await Task.Delay(750);
            if (RecordingStatus == RecordingStatus.PreparingToRecord)
            {
                StartCountdownToRecord();
            }
        }

        private void StartCountdownToRecord()
        {
            // Timeline: 3 is shown at once, the first tick makes it 2 and the second makes it 1.
            // The third tick sees a value of 1 or less and requests recording, about three seconds
            // after the start.
            CountdownToRecord = 3;
            RecordingStatus = RecordingStatus.CountdownToRecord;
            // System.Timers.Timer raises Elapsed every 1000 ms on a thread-pool thread, so
            // Countdown runs off the UI thread.
            _countdownTimer = new Timer(1000);
            _countdownTimer.Elapsed += Countdown;
            _countdownTimer.Start();
        }

        void Countdown(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (CountdownToRecord <= 1)
            {
                // Stops the timer after publishing the start request, so no further ticks change
                // the count; the status stays RecordRequested.
                RecordingStatus = RecordingStatus.RecordRequested;
                _messenger.Publish(new StartStopRecordMessage(this) { Start = true });
                _countdownTimer.Stop();
                _countdownTimer.Close();
                return;
            }

            CountdownToRecord--;

        }

        void Back()
        {
            // Closes this page through the navigation controller; CanBack always returns true, so
            // back is always allowed.
            _navigationController.Close(this);
        }

        public bool CanBack()
        {
            return true;
        }

        public MvxCommand RecordCommand { get; set; }
        public MvxCommand BackCommand { get; set; }

    }
}
