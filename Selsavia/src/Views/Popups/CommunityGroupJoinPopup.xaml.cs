/*
 * A full-screen overlay that slides a middle panel up into view, sends Yes or No taps to its view
 * model's commands, then slides the panel down and removes itself from its parent. The constructor
 * sizes the overlay to the main page and moves the panel down out of view. Show runs the slide-in,
 * and both button handlers end in Close.
 */
using System;
using Selsavia.Core.ViewModels.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunityGroupJoinPopup : Grid
    {
        public CommunityGroupJoinPopup()
        {
            InitializeComponent();
            _yesButton.Clicked += YesButton_Clicked;
            _noButton.Clicked += NoButton_Clicked;

            // The size is read once from the main page here, so later page resizes are not
            // followed.
            HeightRequest = Application.Current.MainPage.Height;
            WidthRequest = Application.Current.MainPage.Width;

            // The panel starts two-thirds of a page down, for example 600 on a page 900 high.
            _middlePopup.TranslationY = (Application.Current.MainPage.Height * 2) / 3;
        }

        void YesButton_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is CommunityGroupJoinPopupViewModel viewModel && viewModel.YesCommand != null)
            {
                // Yes passes CommandParameter, while No runs its command with no argument.
                viewModel.YesCommand.Execute(viewModel.CommandParameter);
            }

            // Close runs even when the binding context is another type or has no command.
            Close(this, null);
        }

        public Button YesButton
        {
            get
            {
                return _yesButton;
            }
        }

        public Button NoButton
        {
            get
            {
                return _noButton;
            }
        }

        void NoButton_Clicked(object sender, EventArgs e)
        {
            if(BindingContext is CommunityGroupJoinPopupViewModel viewModel && viewModel.NoCommand != null)
            {
                viewModel.NoCommand.Execute();
            }

            Close(this, null);
        }

        public void Show()
        {
            // The panel moves from its own height to 0 over 500 ms, one step every 24 ms, so it
            // first jumps from the constructor's offset to that height.
            var animation = new Animation(v => _middlePopup.TranslationY = v, _middlePopup.Height, 0, Easing.SinOut);
            animation.Commit(this, "ShowPopup", 24, 500, Easing.Linear, async (d, b) =>
            {
            });
        }

        public void Close(object sender, EventArgs e)
        {

            var animation = new Animation(v => _middlePopup.TranslationY = v, 0, _middlePopup.Height, Easing.SinIn);
            // Close reuses the "ShowPopup" name, so it takes the place of a slide-in still
            // running.
            animation.Commit(this, "ShowPopup", 24, 200, Easing.Linear, async (d, b) =>
            {
                // The overlay is removed in the finish callback, after the 200 ms slide-out, and
                // only when it still has a parent.
                if (Parent != null)
                    ((Grid)Parent).Children.Remove(this);
            });
        }
    }
}
