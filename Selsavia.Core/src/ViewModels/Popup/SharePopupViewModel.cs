/*
 * Drives a share popup for one video through two async commands. ShareCommand downloads the video
 * and shares the resulting file, and CopyLinkCommand shares a link built from the video's Id. Both
 * commands can run only when the logged-in user owns the video. Share also needs no download to be
 * in progress. IsDownloading is set around the download and also notifies IsNotDownloading. The
 * share context passed to the constructor picks one of two layout flags.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using Selsavia.Core.Models;
using Selsavia.Core.Interfaces;
using MvvmCross.Plugin.Messenger;
using static Microsoft.AppCenter.Crashes.Crashes;
using MvvmCross;
using Selsavia.Core.Messages;
using MvvmCross.Plugin.File;

namespace Selsavia.Core.ViewModels.Popup
{
    public class SharePopupViewModel: MvxViewModel
    {
        private IMvxFileStore _fileStore;
        private IMvxFileStoreAsync _fileStoreAsync;
        private IMvxMessenger _messenger;
        protected INavigationController _navigationController;
        private ShareContext _shareContext;
        private readonly MvxSubscriptionToken VideoProcessedMessage;

        private VideoDetail _video;
        public VideoDetail Video
        {
            get { return _video; }
            set { SetProperty(ref _video, value); }
        }

        private bool _isDownloading;
        public bool IsDownloading
        {
            get { return _isDownloading; }
            // IsNotDownloading is computed and has no setter, so its change notification has to be
            // raised here or bindings to it would keep the old value.
            set { SetProperty(ref _isDownloading, value); RaisePropertyChanged("IsNotDownloading"); }
        }

        public bool IsNotDownloading { get => !IsDownloading; }

        /// <summary>
        /// For any share context other than the two compared here, both layout flags are false.
        /// </summary>
        public bool IsConciseLayout { get => _shareContext == ShareContext.FromVideoFeedButton; }

        public bool IsExplicitLayout { get => _shareContext == ShareContext.FromUpload; }

        public MvxAsyncCommand ShareCommand { get; set; }

        public MvxAsyncCommand CopyLinkCommand { get; set; }

        public SharePopupViewModel(VideoDetail video, ShareContext shareContext, IMvxMessenger messenger, INavigationController navigationController)
        {
            // Setup runs before the navigation controller is stored, but the commands only use it
            // when they execute, so the order does no harm.
            Setup(shareContext, video);

            _navigationController = navigationController;
            _messenger = messenger;
        }

        private void Setup(ShareContext shareContext, VideoDetail video)
        {
            _shareContext = shareContext;

            ShareCommand = new MvxAsyncCommand(async () => { await Share(); }, CanShare);
            
            CopyLinkCommand = new MvxAsyncCommand(async () => { await CopyLink(); }, CanCopyLink);

            Video = video;
        }
        public bool CanCopyLink()
        {
            User u = Mvx.IoCProvider.Resolve<ICloudService>()?.LoggedUser;
            // Returns false when nobody is logged in, or when the resolved cloud service is null,
            // because the ?. operator then yields a null user.
            return u != null && Video.UserId == u.Id;
        }

        private async Task CopyLink()
        {
            // Does nothing when Video or its Id is null or empty.
            if (!string.IsNullOrEmpty(Video?.Id))
            {
                var shareService = Mvx.IoCProvider.Resolve<IShareService>();
                await shareService.ShareUri(Video.Id);
            }
        }

        public bool CanShare()
        {
            User u = Mvx.IoCProvider.Resolve<ICloudService>()?.LoggedUser;
            // Uses the same ownership test as CanCopyLink and also requires that no download is in
            // progress.
            return u != null && Video.UserId == u.Id && !IsDownloading;
        }

        private async Task Share()
        {
            if(!string.IsNullOrEmpty(Video?.Id))
            {
                var shareService = Mvx.IoCProvider.Resolve<IShareService>();
                var videoDownloadRepo = Mvx.IoCProvider.Resolve<IVideoDownloadRepo>();
                IsDownloading = true;
                // Each share starts a download with a fresh GUID as its id and at most one retry.
                var path = await videoDownloadRepo.DownloadVideo(Video, numberOfRetries: 1, downloadId: Guid.NewGuid().ToString());
                IsDownloading = false;
                // A null or empty path counts as a failed download, so the user is sent to the
                // download page for the video instead.
                if (!String.IsNullOrEmpty(path))
                {
                    await shareService.ShareFile(path);
                }
                else
                {
                    _navigationController.GoToDownloadPage(Video);
                }
            }
        }
    }
}
