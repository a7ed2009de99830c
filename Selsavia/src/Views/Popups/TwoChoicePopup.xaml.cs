/*
 * Shows a full-screen grid whose bottom panel slides up on Show and back down on Close. Each of
 * the two buttons runs the matching command from a TwoChoicePopupViewModel binding context, when
 * one is set, and then closes. When the slide-down finishes, the popup removes itself from its
 * parent Grid.
 */
using System;
using System.Collections.Generic;
using Selsavia.Core.ViewModels.Popup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selsavia.Views.Popups
{
    public partial class TwoChoicePopup : Grid
    {
        public TwoChoicePopup()
        {
            InitializeComponent();
            
            _choice1Button.Clicked += Choice1Button_Clicked;
            _choice2Button.Clicked += Choice2Button_Clicked;
            
            // The size is read from the main page once, so later page resizes do not change it.
            HeightRequest = Xamarin.Forms.Application.Current.MainPage.Height;
            WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width;
            
            // For a 900-high page the panel starts 600 down; Show animates from the panel's own
            // height rather than from this offset.
            _bottomPopup.TranslationY = Xamarin.Forms.Application.Current.MainPage.Height * 2 / 3;
        }

        private void Choice1Button_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is TwoChoicePopupViewModel vm && vm.Choice1Command != null)
            {
                vm.Choice1Command.Execute();
            }
            // Closing happens even when there is no view model or no command, and only after the
            // command returns.
            Close(this, null);
        }

        private void Choice2Button_Clicked(object sender, EventArgs e)
        {
            if (BindingContext is TwoChoicePopupViewModel vm && vm.Choice2Command != null)
            {
                vm.Choice2Command.Execute();
            }
            Close(this, null);
        }

        public void Show()
        {
            new Animation((v) =>
                {
                    _bottomPopup.TranslationY = v;
                }, _bottomPopup.Height, 0, easing: Easing.SinOut).Commit(this, "ShowPopup", rate: 24, length: 500, easing: Easing.Linear, finished: async(d, b) =>
            {
                
            });
        }

        public void Close(object sender, EventArgs e)
        {
            // Committing under the same "ShowPopup" name aborts a still-running show animation on
            // this element.
            new Animation((v) =>
                {
                    _bottomPopup.TranslationY = v;
                    
                }, 0, _bottomPopup.Height, easing: Easing.SinIn).Commit(this, "ShowPopup", rate: 24, length: 200, easing: Easing.Linear, finished: async (d, b) =>
            {
                // The parent is cast to Grid, so the popup must be added as a Grid child.
                if (Parent != null)
                {
                    ((Grid) Parent).Children.Remove(this);
                }
                
            });
        }
    }
}
