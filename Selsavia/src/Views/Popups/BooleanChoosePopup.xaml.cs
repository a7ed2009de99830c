/*
 * Presents a yes/no choice as a full-page Grid overlay. Its bottom panel slides up when Show is
 * called and slides down when Close runs, after which the overlay removes itself from its parent
 * Grid. Each button runs the matching command of a BooleanChoosePopupViewModel binding context, if
 * one is set, and then closes the popup.
 */
using System;
using System.Collections.Generic;
using Selsavia.Core.ViewModels.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Popups
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BooleanChoosePopup : Grid
    {

        public BooleanChoosePopup()
        {
            InitializeComponent();

            _positiveButton.Clicked += _positiveButton_Clicked;
            _negativeButton.Clicked += _negativeButton_Clicked;

            // Sized once from the main page, so a main page must already exist when the popup is
            // built.
            this.HeightRequest = Application.Current.MainPage.Height;
            this.WidthRequest = Application.Current.MainPage.Width;
            // Pushes the panel down by half the page height before Show animates it.
            _bottomPopup.TranslationY = Application.Current.MainPage.Height / 2;
        }

        void _negativeButton_Clicked(object sender, EventArgs e)
        {
            // Any other binding context skips the command, but the popup still closes.
            var vmData = this.BindingContext as BooleanChoosePopupViewModel;
            if (vmData != null)
            {
                if (vmData?.NegativeCommand != null)
                    vmData.NegativeCommand.Execute();
            }
            Close(this, null);
        }

        void _positiveButton_Clicked(object sender, EventArgs e)
        {
            var vmData = this.BindingContext as BooleanChoosePopupViewModel;
            if (vmData != null)
            {
                if (vmData?.PositiveCommand != null)
                {
                    vmData.PositiveCommand.Execute();
                }
            }

            Close(this, null);
        }

        public void Show()
        {
            // For a panel 300 high, TranslationY goes from 300 to 0 over 500 ms, updated every 24
            // ms.
            var animation = new Animation(v =>
            {
                _bottomPopup.TranslationY = v;
            }, _bottomPopup.Height, 0, Easing.SinOut);
            animation.Commit(this, "ShowPopup", 24, 500, Easing.Linear, async (d, b) =>
            {

            });
        }

        public void Close(object sender, EventArgs e)
        {
            var animation = new Animation(v =>
            {
                _bottomPopup.TranslationY = v;
            }, 0, _bottomPopup.Height, Easing.SinIn);
            // Shares its handle name with Show, so closing during the show animation replaces it.
            animation.Commit(this, "ShowPopup", 24, 200, Easing.Linear, async (d, b) =>
            {
                // Removal waits for the slide-down to finish; the parent must be a Grid or the
                // cast throws.
                if (Parent != null)
                {
                    ((Grid)Parent).Children.Remove(this);
                }
            });
        }
    }
}
