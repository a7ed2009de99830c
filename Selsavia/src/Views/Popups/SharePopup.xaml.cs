/*
 * A full-page overlay with a bottom sheet whose two buttons run the share or copy-link command of
 * a bound SharePopupViewModel and then close the sheet. Show slides the sheet up into view; Close
 * slides it back down and then detaches the overlay from a parent Grid.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selsavia.Core.ViewModels.Popup;
namespace Selsavia.Views.Popups
{   
    public partial class SharePopup : Grid
    {
        private async void _shareButton_Clicked(object sender, EventArgs e)
        {
            // If the binding context is not a SharePopupViewModel, or the command is null, the
            // popup still closes without running anything.
            var viewModel = BindingContext as SharePopupViewModel;
            if (viewModel?.ShareCommand != null)
            {
                await viewModel.ShareCommand.ExecuteAsync(null);

            }
            Close(this, null);
        }
        private async void _copylinkButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SharePopupViewModel;
            if (viewModel?.CopyLinkCommand != null)
            {
                await viewModel.CopyLinkCommand.ExecuteAsync(null);

            }
            Close(this, null);
        }

        public SharePopup()
        {

            InitializeComponent();
            _shareButton.Clicked += _shareButton_Clicked;
            _copylinkButton.Clicked += _copylinkButton_Clicked;

            // Size is read once at construction, so MainPage must already have its layout size.
            HeightRequest = Application.Current.MainPage.Height;
            WidthRequest = Application.Current.MainPage.Width;

            // Pushes the sheet down two thirds of the page height so it starts hidden until Show
            // runs.
            _bottomPopup.TranslationY = Application.Current.MainPage.Height * 2 / 3;
        }

        public void Show()
        {
            // Moves the sheet from its own height below its place up to 0 over 500 ms, one frame
            // every 24 ms.
            new Animation(v => _bottomPopup.TranslationY = v,
               _bottomPopup.Height, 0, Easing.SinOut)
            .Commit(this, "ShowPopup", 24, 500, Easing.Linear,
            async (d, b) =>
            {
            });
        }

        public void Close(object sender, EventArgs e)
        {
            // Reuses the name "ShowPopup", so committing this replaces a still-running Show
            // animation on the same element.
            new Animation(v => _bottomPopup.TranslationY = v,
               0, _bottomPopup.Height, Easing.SinIn)
            .Commit(this, "ShowPopup", 24, 200, Easing.Linear, async (d, b) => {
                // The overlay is removed only when its parent is a Grid; otherwise it stays
                // attached after sliding away.
                if (this.Parent is Grid grid)
                    grid.Children.Remove(this);
            });
        }
    }
}
