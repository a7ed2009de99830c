/*
 * Grid cell for a video preview that sizes itself to a third of the page width and reacts to its
 * images loading. Each finished gif load, successful or not, makes the subclass advance the
 * starting index on its own singleton view model. A successful load also marks the bound preview's
 * gif as loaded. Binding a preview colours the still image's background from the preview's hex
 * value.
 */
using System;
using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Selsavia.Core.ViewModels.Pages.Tabs;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ErrorEventArgs = FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs;
using SuccessEventArgs = FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs;

namespace Selsavia.Views.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class BaseVideoPreviewCell : Grid
    {
        public BaseVideoPreviewCell()
        {
            InitializeComponent();
            // The page width is truncated to an integer before the division, so a 390-wide page
            // gives (390 - 60) / 3 = 110.
            HeightRequest = ((Int32)Application.Current.MainPage.Width - 60) / 3;
        }

        private void _prevImage_Error(object sender, ErrorEventArgs e)
        {
        }

        private void _prevImage_Success(object sender, SuccessEventArgs e)
        {
        }


        private void _gif_Error(object sender, ErrorEventArgs e)
        {
            // A failed gif still advances the index, the same as one that loaded.
            IncrementStartingIndex();
        }

        private void _gif_Success(object sender, SuccessEventArgs e)
        {
            var vm = this.BindingContext as VideoPreview;
            if (vm != null)
                vm.GifLoaded = true;

            IncrementStartingIndex();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            var vm = BindingContext as VideoPreview;
            if (vm != null)
            {
                this._prevImage.BackgroundColor = Color.FromHex(vm.VideoWallBackgroundColor);
            }
        }

        /// <summary>
        /// Each subclass chooses which shared singleton counter to bump.
        /// </summary>
        protected abstract void IncrementStartingIndex();
    }

    public class CommunityGroupVideoPreviewCell : BaseVideoPreviewCell
    {
        public CommunityGroupVideoPreviewCell()
        {
        }

        protected override void IncrementStartingIndex()
        {
            CommunityGroupVideoWallViewModel.Instance.StartingIndex++;
        }
    }

    public class VideoPreviewCell : BaseVideoPreviewCell
    {
        protected override void IncrementStartingIndex()
        {
            VideoWallTabViewModel.Instance.StartingIndex++;
        }
    }
}
