/*
 * Backs a feed of video previews where Play stops every other preview before starting the chosen
 * one, and report handling, disappearing and removal all stop previews first. While the view is
 * shown, the model holds a main-thread subscription to report messages and turns each one into a
 * report popup message. Each time the view appears, it refreshes likes for every preview in turn.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross;
using System.Collections.Generic;
using Selsavia.Core.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using Selsavia.Core.Messages;
using Selsavia.Core.ViewModels.Popup;

namespace Selsavia.Core.ViewModels.Pages.Tabs.VideoWall
{
    public class BaseVideoFeedViewModel : BaseViewModel
    {
        private MvxSubscriptionToken _reportMessageToken;
        private IMvxMessenger _messenger;
        private ILocalPropertiesService _localPropertiesService;

        /// <summary>
        /// Device width less 30, plus 190 for a logged-in tester or 140 otherwise; a width of 400
        /// gives 560 for a tester and 510 for anyone else.
        /// </summary>
        public int ItemsHeight => (int)(Mvx.IoCProvider.Resolve<Selsavia.Interfaces.IDeviceSizes>().DeviceWidth - 30 + (Mvx.IoCProvider.Resolve<ICloudService>().LoggedUser != null && Mvx.IoCProvider.Resolve<ICloudService>().LoggedUser.IsTester ? 190 : 140));

        MvxObservableCollection<VideoPreview> _previews = new MvxObservableCollection<VideoPreview>();
        public MvxObservableCollection<VideoPreview> Previews
        {
            get => _previews;
            set => SetProperty(ref _previews, value);
        }

        VideoPreview _selectedPreview;
        public VideoPreview SelectedPreview
        {
            get => _selectedPreview;
            set => SetProperty(ref _selectedPreview, value);
        }

        public BaseVideoFeedViewModel(IMvxMessenger messenger, ICloudService cloudService, ILocalPropertiesService localPropertiesService, INavigationController nav, IMvxLogProvider logProvider, IMvxNavigationService navigationService, List<VideoPreview> videoPreviews, VideoPreview selectedPreview)
            : base(cloudService, nav, logProvider, navigationService)
        {
            _localPropertiesService = localPropertiesService;

            _messenger = messenger;
            // Subscribed here so reports are handled from construction; ViewAppearing only
            // subscribes again after ViewDisappearing has cleared the token.
            _reportMessageToken = _messenger.SubscribeOnMainThread<ReportMessage>(ReportVideo);

            Previews = new MvxObservableCollection<VideoPreview>(videoPreviews);
            SelectedPreview = selectedPreview;
        }

        void ReportVideo(ReportMessage msg)
        {
            // Every preview, including a playing one, is stopped before the popup message goes out
            // so playback does not continue behind the popup.
            for (var i = 0; i < Previews.Count; i++)
                Previews[i].Stop();

            var languageConverter = Mvx.IoCProvider.Resolve<Interfaces.ILanguageConverter>();
            var recordedVideoRepo = Mvx.IoCProvider.Resolve<Interfaces.IRecordedVideoRepo>();
            // This model only builds the popup's view model for the reported item id; showing it
            // is left to whoever handles ReportPopupMessage.
            _messenger.Publish(new ReportPopupMessage(this, new ReportPopupViewModel(_cloudService, languageConverter, recordedVideoRepo, msg.ItemReportedId)));
        }

        public void Play(VideoPreview item)
        {
            for (var i = 0; i < Previews.Count; i++)
            {
                if (Previews[i] != item)
                {
                    Previews[i].Stop();
                }
            }

            item.Play();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            _reportMessageToken ??= _messenger.SubscribeOnMainThread<ReportMessage>(ReportVideo);

            // Not awaited: likes are checked in the background while the view appears.
            CheckLikes().ConfigureAwait(false);
        }

        public override void ViewDisappearing()
        {
            // The report subscription is dropped when the view leaves (and taken again when it
            // appears), and then every preview is stopped.
            _messenger.Unsubscribe<ReportMessage>(_reportMessageToken);
            _reportMessageToken = null;
            base.ViewDisappearing();

            for (var i = 0; i < Previews.Count; i++)
                Previews[i].Stop();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Only the audio is stopped once the view is shown; the previews themselves are not
            // stopped here.
            for (var i = 0; i < Previews.Count; i++)
                Previews[i].StopAudio();
        }

        public void RemoveReportedVideo(string videoId)
        {
            var preview = Previews.FirstOrDefault(x => x.Model.Id == videoId);
            if (preview != null)
            {
                preview.Stop();
                var idx = Previews.IndexOf(preview);
                if (idx >= 0 && idx <= Previews.Count)
                {
                    Previews.Remove(preview);
                    // The preview that shifted into the removed one's index plays next, or else
                    // the new last one; removing index 2 of 3 plays index 1, and removing the only
                    // preview plays nothing.
                    if (Previews.Count > idx)
                        Previews[idx].ForcePlay();
                    else if (idx > 0)
                        Previews[idx - 1].ForcePlay();
                }
            }
        }

        async Task CheckLikes()
        {
            // Awaited one at a time, so each preview's check finishes before the next starts.
            for (var i = 0; i < Previews.Count; i++)
                await Previews[i].CheckLikes();
        }
    }
}
