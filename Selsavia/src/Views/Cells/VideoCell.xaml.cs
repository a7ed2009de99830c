/*
 * Shows a preview image for a bound VideoPreview and plays its video over it. The static Playing
 * string, shared by every cell, holds the URL of the video last started. The player's Paused and
 * Playing events set the view model's play-button, playing and loading flags, and move the player
 * grid below or above the preview. On iOS they also switch whether the play button takes taps.
 */
using Selsavia.Core.ViewModels;
using Selsavia.Video;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoCell : Grid
    {
        /// <summary>
        /// Shared by all cells; an empty string means no URL is recorded.
        /// </summary>
        public static string Playing = "";
        public VideoCell()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the player's own controls are hidden.
                _videoPlayer.DisplayControls = false;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsLoadingVideo")
            {
                // If this URL is already recorded and still loading, return without calling Play
                // again. Once loading is false, clear the record and start again below.
                if (Playing == (BindingContext as VideoPreview).VideoUrl)
                {
                    if ((BindingContext as VideoPreview).IsLoadingVideo)
                    {
                        return;
                    }
                    else
                    {
                        Playing = "";
                    }
                }
                // Any other URL replaces the record, so only one URL is held at a time.
                Playing = (BindingContext as VideoPreview).VideoUrl;
                _videoPlayer.Play();
            }

        }
        private void _videoPlayer_Paused(object sender, VideoPlayerEventArgs e)
        {
            (BindingContext as VideoPreview).IsPlayButtonVisible = true;
            (BindingContext as VideoPreview).IsVideoPlaying = false;
            (BindingContext as VideoPreview).IsLoadingVideo = false;
            // Lowering the player grid lets the preview image show on top again.
            _videoGrid.LowerChild(_videoPlayerGrid);
            if (Device.RuntimePlatform == Device.iOS)
            {
                _playPauseButton.InputTransparent = false;
            }
        }

        private void _videoPlayer_Playing(object sender, VideoPlayerEventArgs e)
        {
            var vm = BindingContext as VideoPreview;
            if(vm != null)
            {
                // For example, VideoWidth 400 and AspectRatio 0.75 give 400 × 0.25 / 2 = 50, so
                // the player is laid out 50 units down.
                var notch = (vm.VideoWidth * (1 - vm.AspectRatio) / 2);
                _videoPlayer.Layout(new Rectangle(0, notch, vm.VideoWidth, vm.VideoHeight));
            }
            (BindingContext as VideoPreview).IsPlayButtonVisible = false;
            (BindingContext as VideoPreview).IsVideoPlaying = true;
            _videoGrid.RaiseChild(_videoPlayerGrid);
            if (Device.RuntimePlatform == Device.iOS)
            {
                // While playing, the button lets taps pass through to the elements beneath it.
                _playPauseButton.InputTransparent = true;
            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                _playPauseButton.InputTransparent = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _previewImage.Source = (BindingContext as VideoPreview).VideoPreviewUrl;
            // On iOS a newly bound item starts from the paused state, with the preview on top.
            if (Device.RuntimePlatform == Device.iOS)
            {
                (BindingContext as VideoPreview).IsPlayButtonVisible = true;
                (BindingContext as VideoPreview).IsVideoPlaying = false;
                (BindingContext as VideoPreview).IsLoadingVideo = false;
                _videoGrid.LowerChild(_videoPlayerGrid);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    _playPauseButton.InputTransparent = false;
                }
            }
        }
    }
}
