/*
 * Runs a video download for sharing and reports its progress on screen while rotating through
 * localized tips. Prepare receives the video, starts a timer that advances the tip every six
 * seconds, and launches the download on a background task. The download reports back only through
 * VideoDownloadMessage events. OnVideoDownloadProgress maps these to status, error and retry
 * state, and on completion with a file it shares the file and closes. Close stops the timer and
 * sets a flag that makes later progress messages be ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using Selsavia.Core.Interfaces;
using Selsavia.Core.Messages;
using Selsavia.Core.Models;
using Selsavia.Core.Repositories;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages
{
    public class DownloadViewModel : MvxViewModel<VideoDetail>
    {
        protected INavigationController _navigationController;
        private IMvxMessenger _messenger;
        private IVideoDownloadRepo _downloadRepo;
        private IShareService _shareService;
        private ILanguageConverter _languageConverter;

        /// <summary>
        /// Kept for the object's lifetime because an MvvmCross messenger subscription stays active
        /// only while its token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _videoDownloadProgressMessage;
        private Timer _messageTimer;

        public IMvxCommand CloseCommand { get; private set; }
        public IMvxCommand RetryCommand { get; private set; }

        /// <summary>
        /// Set in the constructor and cleared by Close; progress handling returns early while it is
        /// false.
        /// </summary>
        private bool _isOpen;
        private VideoDetail _video;
        public VideoDetail Video
        {
            get => _video;
            set => SetProperty(ref _video, value);
        }

        private string _status;
        private bool _thereIsAnError;
        private bool _showRetryButton;
        private int _messageCounter;
        private List<string> _messages;

        public DownloadViewModel(
            IMvxMessenger messenger,
            IVideoDownloadRepo downloadRepo,
            IShareService shareService,
            ILanguageConverter languageConverter,
            INavigationController navigationController)
        {
            _navigationController = navigationController;
            _messenger = messenger;
            _downloadRepo = downloadRepo;
            _shareService = shareService;
            _languageConverter = languageConverter;

            // Must run before Prepare, which takes the range of the random start index from the
            // loaded tips.
            GetMessages();

            CloseCommand = new MvxCommand(Close);
            RetryCommand = new MvxCommand(RetryDownload);

            _isOpen = true;

            // Listen for video download progress
            _videoDownloadProgressMessage = _messenger.SubscribeOnMainThread<VideoDownloadMessage>(async message =>
            {
                await OnVideoDownloadProgress(message);
            });
        }

        /// <summary>
        /// Does nothing; setup happens only in the overload that receives the video.
        /// </summary>
        public override void Prepare()
        {
        }

        public override void Prepare(VideoDetail parameter)
        {
            Video = parameter;

            Random rnd = new Random();
            // Picks a start index in [0, count), so different downloads can open on different
            // tips.
            _messageCounter = rnd.Next(0, _messages.Count); // start at a random message

            // Rotates the tip every 6 seconds. Elapsed fires on a timer thread; Close stops and
            // disposes the timer.
            _messageTimer = new Timer(6000);
            _messageTimer.Elapsed += ChangeMessage;
            _messageTimer.AutoReset = true;
            _messageTimer.Enabled = true;

            Setup();
        }

        private void Setup()
        {
            // Started without awaiting so Prepare returns at once. Exceptions are swallowed
            // because progress messages report failures.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Each attempt gets a fresh GUID string, so a retry is issued as a new
                    // request.
                    await _downloadRepo.DownloadVideo(Video, 30, Guid.NewGuid().ToString());
                }
                catch(Exception)
                {
                    // We use events to progress the UI, so
                    // no point in doing anything here
                }
            });
        }

        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public bool ThereIsAnError
        {
            get => _thereIsAnError;
            set => SetProperty(ref _thereIsAnError, value);
        }

        private string _errorText = "";
        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        public bool ShowRetryButton
        {
            get => _showRetryButton;
            set => SetProperty(ref _showRetryButton, value);
        }

        public string Message
        {
            // The modulo keeps the ever-growing counter in range: with 3 tips, counter 7 shows tip
            // 1.
            get => _messages[_messageCounter % _messages.Count];
        }

        /// <summary>
        /// Reads keys lblDidYouKnowFact0, 1, 2 and so on until the first one that converts to null
        /// or empty. With facts 0 to 2 present and 3 missing, three tips load and no later key is
        /// read.
        /// </summary>
        private void GetMessages()
        {
            _messages = new List<string>();

            bool more = true;
            int i = 0;

            while (more)
            {
                string msgConverted = _languageConverter.Convert($"lblDidYouKnowFact{i++}");

                if (!string.IsNullOrEmpty(msgConverted))
                {
                    _messages.Add(msgConverted);
                }
                else
                {
                    more = false;
                }
            }
        }

        /// <summary>
        /// Raised from the timer's thread. It only increments the counter, and Message wraps the
        /// counter into range.
        /// </summary>
        private void ChangeMessage(object sender, ElapsedEventArgs e)
        {
            _messageCounter ++;
            RaisePropertyChanged(() => Message);
        }

        /// <summary>
        /// Starts a fresh download without resetting the error state; the next progress message
        /// updates that state.
        /// </summary>
        private void RetryDownload()
        {
            Setup();
        }

        /// <summary>
        /// The messenger subscription itself stays registered, so the _isOpen flag is what silences
        /// it after closing.
        /// </summary>
        protected virtual void Close()
        {
            _isOpen = false; // stop listening to messages
            _messageTimer?.Stop();
            _messageTimer?.Dispose();
            _navigationController.Close(this);
        }

        private async Task OnVideoDownloadProgress(VideoDownloadMessage message)
        {
            // Messages about any other video are ignored.
            if (!_isOpen || message.Video.Id != Video.Id)
                return;

			switch (message.DownloadStatus)
			{
                case DownloadStatus.Complete:
                    Status = _languageConverter.Convert("lblShareStatus_Complete");
                    ThereIsAnError = false;
                    ShowRetryButton = false;
                    // Sharing and closing happen only when a file location was reported. Otherwise
                    // the screen stays open and shows the complete status.
                    if (!string.IsNullOrEmpty(message.DownloadedFileLocation))
                    {
                        await _shareService.ShareFile(message);
                        Close();
                    }
                    break;
                case DownloadStatus.Processing:
                    Status = _languageConverter.Convert("lblShareStatus_Preparing");
					ThereIsAnError = false;
					ShowRetryButton = false;
                    break;
				case DownloadStatus.Downloading:
                    Status = _languageConverter.Convert("lblShareStatus_Downloading");
					ThereIsAnError = false;
					ShowRetryButton = false;
                    break;
				// A processing failure offers no retry; only a download failure shows the retry
				// button.
				case DownloadStatus.ProcessingFailed:
					ThereIsAnError = true;
					ShowRetryButton = false;
                    Status = _languageConverter.Convert("lblShareStatus_PrepFailed");
                    ErrorText = _languageConverter.Convert("lblShareStatus_PrepError");
                    break;
                case DownloadStatus.DownloadingFailed:
					ThereIsAnError = true;
					ShowRetryButton = true;
                    Status = _languageConverter.Convert("lblShareStatus_DownloadFailed");
                    ErrorText = _languageConverter.Convert("lblShareStatus_DownloadError");
                    break;
			}
        }
    }
}
