/*
 * Plays back a recorded video, sizing the player, the control grid and the scroll area from the
 * main page's width and height. It copies player events into the ReviewViewModel's IsPlaying and
 * VideoIsReset flags. The constructor wires the player, button and binding-context handlers and
 * subscribes to dismiss-popup messages. OnDataContextChanged computes the aspect ratio that
 * OnAppearing later uses for layout, so the binding context must be set before the page appears.
 */
using System;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.Core.ViewModels.Pages;
using MvvmCross;
using Selsavia.Interfaces;
using MvvmCross.Plugin.Messenger;
using Selsavia.Core.Messages;
using Selsavia.Video;
using Microsoft.AppCenter.Crashes;
using Selsavia.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;

namespace Selsavia.Views.Pages
{
    [MvxContentPagePresentation()]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewPage : MvxContentPage
    {
        /// <summary>
        /// Long side divided by short side of the recorded video, so it is at least 1 once set; it
        /// stays 0 until the binding context changes.
        /// </summary>
        private double _videoAspectRatio;
        /// <summary>
        /// Kept in a field because the MvvmCross messenger drops a subscription once its token is
        /// garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken _dismissMessageToken;

        public ReviewPage ()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent ();

            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _dismissMessageToken = messenger.SubscribeOnMainThread<DismissPopupMessage>(ShowDismissPopupMessage);

            // Height equals screen width, so the controls cover a square area.
            _playerControlsGrid.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Width;

            _restartButton.Clicked += OnReset;

            _videoPlayer.Playing += OnPlaying;
            _videoPlayer.Paused += OnPaused;
            _videoPlayer.Completed += OnCompleted;

            BindingContextChanged += OnDataContextChanged;

            // The scroll area gets the height left below that square, plus 20; for example, an 800
            // by 400 page gives 800 - 400 + 20 = 420.
            _scrollContainer.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Height - Xamarin.Forms.Application.Current.MainPage.Width + 20;

            _topBar.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Width;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the back button is padded down by the status bar height.
                var statusBarHeight = Mvx.IoCProvider.Resolve<IDeviceSizes>().StatusBarHeight;
                _backButton.Padding = new Thickness(0, statusBarHeight, 0, 0);
            }
        }

        protected override void OnAppearing()
        {
            var width = Xamarin.Forms.Application.Current.MainPage.Width;
            var height = Xamarin.Forms.Application.Current.MainPage.Width * _videoAspectRatio;
            // With a ratio of 1.78 and a width of 360, the height is 640 and diff is about -140,
            // so the tall player is shifted up to centre it in the square.
            var diff = width * (1 - _videoAspectRatio) / 2;

            _videoPlayer.Layout(new Rectangle(0, diff, width, height));

            _videoPlayer.FadeTo(1, 200, Xamarin.Forms.Easing.CubicIn);

            try
            {
                this.LogSetCurrentScreen("ReviewView");
                this.LogEvent("ReviewViewShown");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void OnDataContextChanged(object sender, EventArgs e)
        {
            // Orientation does not matter: 1920x1080 and 1080x1920 both give about 1.78.
            var longSide = Math.Max(((ReviewViewModel)ViewModel).RecordedVideo.VideoAspectRatioHeight, ((ReviewViewModel)ViewModel).RecordedVideo.VideoAspectRatioWidth);
            var shortSide = Math.Min(((ReviewViewModel)ViewModel).RecordedVideo.VideoAspectRatioHeight, ((ReviewViewModel)ViewModel).RecordedVideo.VideoAspectRatioWidth);
            _videoAspectRatio = (double)longSide / shortSide;

            _videoPlayer.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Width * _videoAspectRatio;
        }

        private void OnPaused(object sender, VideoPlayerEventArgs e)
        {
            ((ReviewViewModel)ViewModel).IsPlaying = false;
        }

        private void OnCompleted(object sender, VideoPlayerEventArgs e)
        {
            ((ReviewViewModel)ViewModel).VideoIsReset = true;
            ((ReviewViewModel)ViewModel).IsPlaying = false;
        }

        private void OnPlaying(object sender, VideoPlayerEventArgs e)
        {
            ((ReviewViewModel)ViewModel).IsPlaying = true;
        }

        private void OnReset(object sender, EventArgs e)
        {
            ((ReviewViewModel)ViewModel).VideoIsReset = true;
            _videoPlayer.Stop();
        }

        void ShowDismissPopupMessage(DismissPopupMessage msg)
        {
            // Every DismissPopupMessage reaches this subscriber, so messages meant for other pages
            // are ignored here.
            if (msg.Context != MessageContext.ReviewPage)
            {
                return;
            }

            var popup = new Popups.DismissPopup { BindingContext = msg.ViewModel };
            _mainGrid.Children.Add(popup);
            popup.Show();
        }
    }
}
